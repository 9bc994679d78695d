/*
 * Shows a character on a piece model. It binds character and background materials through
 * PieceVisual's static table and pools, so it draws on the same spare materials as PieceVisual
 * instances. Each frame it sets its depth from the row of the space its parent piece occupies.
 * SetParent must come before SetCharaType, because ShowNormal reads background sprites from the
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PieceVisualModel : EngineBehaviour
    {
        public EPanelColor ColorType { get; private set; }
        public PuzzleChara CharaInfo { get; private set; }
        public bool IsAnimDone { get { return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f; } }
        public PieceBase ParentOrb { get; private set; }

        public Animator Anim;
        public MeshRenderer[] BGMesh;
        public MeshRenderer[] CharaMesh;

        private PuzzleStage stage;

        private void Start()
        {
            stage = (Engine.SceneBase as PuzzleScene).PuzzleStage;
        }

        /// <summary>
        /// Sets z from the assigned space's y, so a y of 2 gives a z of -180; the step is skipped
        /// while there is no parent or no space.
        /// </summary>
        private void Update()
        {
            if (ParentOrb == null || ParentOrb.AssignedSpace == null)
                return;

            Vector3 pos = transform.localPosition;
            pos.z = -(ParentOrb.AssignedSpace.Position.y * 90);
            transform.localPosition = pos;
        }

        public void SetParent(PieceBase orb)
        {
            ParentOrb = orb;
        }

        /// <summary>
        /// Both play methods do nothing when no Animator is assigned, and they reset the speed to
        /// 1.
        /// </summary>
        public void PlayOpen()
        {
            if (Anim == null) return;

            Anim.Play("Open");
            Anim.speed = 1.0f;
        }

        public void PlayAnim(string anim)
        {
            if (Anim == null) return;

            Anim.Play(anim);
            Anim.speed = 1.0f;
        }

        /// <summary>
        /// The character must not be null, because its colour and sprite are read directly; null
        /// mesh entries are skipped.
        /// </summary>
        public void SetCharaType(PuzzleChara chara)
        {            
            CharaInfo = chara;
            ColorType = chara.ColorType;

            //character
            Texture charaTexture = null;
            charaTexture = chara.CharaSprite.texture;
            SetCharaIconsVisible(true);

            if (charaTexture != null)
            {
                Material charaMaterial = PieceVisual.GetMaterial(charaTexture);
                if (charaMaterial == null && PieceVisual.PooledCharaMaterials.Count > 0)
                {
                    charaMaterial = PieceVisual.PooledCharaMaterials[0];
                    PieceVisual.PooledCharaMaterials.RemoveAt(0);
                    PieceVisual.AddToMaterialList(charaTexture, charaMaterial);
                }
                for (int i = 0; i < CharaMesh.Length; ++i)
                {
                    if (CharaMesh[i] == null) continue;
                    CharaMesh[i].material = charaMaterial;
                }
            }            

            ShowNormal();
        }

        public void ShowNormal()
        {
            // Unlike PieceVisual.ShowNormal there is no jewel case, so the sprite tables need an
            // entry for every colour used.
            var _BaseSprite = ParentOrb.PanelBaseSprites[(int)ColorType];
            if (CharaInfo != null && CharaInfo.UseSecondaryColor)
            {
                _BaseSprite = ParentOrb.PanelBaseSprites2[(int)ColorType];
                SetCharaIconsVisible(true);
            }
            Material material = PieceVisual.GetMaterial(_BaseSprite.texture);
            if (material == null && PieceVisual.PooledBGMaterials.Count > 0)
            {
                material = PieceVisual.PooledBGMaterials[0];
                PieceVisual.PooledBGMaterials.RemoveAt(0);
                PieceVisual.AddToMaterialList(_BaseSprite.texture, material);
            }
           
            for (int i = 0; i < BGMesh.Length; ++i)
            {
                if (BGMesh[i] == null) continue;
                BGMesh[i].material = material;
            }
        }

        /// <summary>
        /// Affects only the character meshes, since this model has no stand mesh.
        /// </summary>
        private void SetCharaIconsVisible(bool set)
        {
            for (int i = 0; i < CharaMesh.Length; ++i)
            {
                if (CharaMesh[i] == null) continue;
                CharaMesh[i].gameObject.SetActive(set);
            }
        }
    }    
}
