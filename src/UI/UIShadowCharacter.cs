/*
 * Turns a character model into a flat shadow drawn among the UI. Start swaps each skinned mesh's
 * shader for that of a shared shadow material, then applies facing, sorting and shadow-casting
 * settings before setting IsReady. SetDir, SetOffset and SetColor can be called at any time. Each
 * starts a coroutine that waits for IsReady and then writes per-renderer shader values through a
 * MaterialPropertyBlock. The shadow material is loaded once into a static field and reused by
 * later instances.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.Rendering;


namespace UI
{
    public class UIShadowCharacter : MonoBehaviour
    {
        /// <summary>
        /// Set at the end of Start; the Set coroutines wait on it because meshRenderer is filled in
        /// Start.
        /// </summary>
        public bool IsReady { get; set; } = false;
        private Animator anim;

        //影用のマテリアル
        private static Material shadowCharacterMaterial;
        //キャラのレンダラー
        private SkinnedMeshRenderer[] meshRenderer;
        //このオブジェクトでソート
        private SortingGroup sortingGroup;
        //ソートレイヤーの指定
        private int sortingLayerID = 1555762863;

        IEnumerator Start()
        {
            anim = GetComponent<Animator>();
            if (anim != null && anim.HasState(0, Animator.StringToHash("wait")))
            {
                anim.Play("wait", 0, UnityEngine.Random.Range(0f, 1f));
            }

            // The null check happens before the wait, so instances that start while a load is
            // still pending each issue their own load.
            if (shadowCharacterMaterial == null)
            {
                ResourceWrapper res = ResourceManager.LoadAssetAsync<Material>("ShadowCharacter", false);
                yield return new WaitUntil(() => res.IsDone);
                shadowCharacterMaterial = res.GetAsset<Material>();
            }

            meshRenderer = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // If the material did not load, meshes keep their own shaders, but the rest of the
            // setup still runs.
            if (shadowCharacterMaterial != null)
            {
                for (int i = 0; i < meshRenderer.Length; ++i)
                {
                    var item = meshRenderer[i];
                    // Accessing .material gives each renderer its own material instance, so only
                    // that copy's shader changes.
                    meshRenderer[i].material.shader = shadowCharacterMaterial.shader;
                }
            }

            // Facing comes from the y component of the parent's rotation quaternion: 0 gives 1,
            // anything else gives -1. The coroutine applies it only after IsReady is set below.
            SetDir(transform.parent.localRotation.y == 0f ? 1 : -1);

            var Sls = this.gameObject.AddComponent<SortingLayerSetter>();
            Sls.SetSortingLayer(SortingLayerSetter.ESortingLayer.UI);
            //ソートオブジェクトを追加
            sortingGroup = this.gameObject.AddComponent<SortingGroup>();
            // Uses whatever SetSortingLayerId stored before this point.
            sortingGroup.sortingLayerID = sortingLayerID;

            for (int i = 0; i < meshRenderer.Length; ++i)
            {
                // The shadow meshes neither receive nor cast real shadows.
                meshRenderer[i].receiveShadows = false;
                meshRenderer[i].shadowCastingMode = ShadowCastingMode.Off;
            }
            IsReady = true;
            yield break;
        }

        public void SetDir(float dir)
        {
            StartCoroutine(setDir(dir));
        }

        IEnumerator setDir(float dir)
        {
            yield return new WaitUntil(() => IsReady);

            // The renderer's current block is read first, so values written by the other Set
            // methods are kept.
            var mpb = new MaterialPropertyBlock();

            for (int i = 0; i < meshRenderer.Length; ++i)
            {
                var item = meshRenderer[i];
                item.GetPropertyBlock(mpb);
                mpb.SetFloat("_ShadowDir", dir);
                meshRenderer[i].SetPropertyBlock(mpb);
            }
        }

        public void SetOffset(float ox, float oy, float oz)
        {
            StartCoroutine(setOffset(ox, oy, oz));
        }

        IEnumerator setOffset(float ox, float oy, float oz)
        {
            yield return new WaitUntil(() => IsReady);

            var mpb = new MaterialPropertyBlock();

            for (int i = 0; i < meshRenderer.Length; ++i)
            {
                var item = meshRenderer[i];
                item.GetPropertyBlock(mpb);
                mpb.SetFloat("_ShadowOX", ox);
                mpb.SetFloat("_ShadowOY", oy);
                mpb.SetFloat("_ShadowOZ", oz);
                meshRenderer[i].SetPropertyBlock(mpb);
            }
        }

        public void SetColor(float r, float g, float b, float a)
        {
            StartCoroutine(setColor(r, g, b, a));
        }

        IEnumerator setColor(float r, float g, float b, float a)
        {
            yield return new WaitUntil(() => IsReady);

            var mpb = new MaterialPropertyBlock();

            for (int i = 0; i < meshRenderer.Length; ++i)
            {
                var item = meshRenderer[i];
                item.GetPropertyBlock(mpb);
                mpb.SetColor("_ShadowColor", new Color(r, g, b, a));
                meshRenderer[i].SetPropertyBlock(mpb);
            }
        }

        /// <summary>
        /// ソートレイヤーの設定(初期化前でも可)
        /// </summary>
        /// <param name="layerId"></param>
        public void SetSortingLayerId(int layerId)
        {
            // Only stored here; Start copies it into the SortingGroup, so a call after that step
            // does not change the group.
            sortingLayerID = layerId;
        }

        public void PlayAnim(string name)
        {
            // Unknown state names are ignored; anim is null until Start runs, so calls made before
            // then do nothing.
            if (anim != null && anim.HasState(0, Animator.StringToHash(name)))
            {
                anim.Play(name);
            }
        }
    }
}
