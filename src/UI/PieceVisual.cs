/*
 * Drives the look of one puzzle piece: a background mesh, character meshes and a stand mesh whose
 * materials come from static pools shared by every instance, plus Animator states for folding,
 * flipping and idling, and one-shot effects placed under the owning piece's effect root. Each
 * Awake adds materials to the pools, and the first texture that needs one claims a pooled material
 * and keeps it in a texture-keyed table, so later pieces with that texture share it. SetParent
 * must run before any display or effect call, because those read sprites and the effect root from
 * ParentPiece.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PieceVisual : EngineBehaviour
    {
        public EPanelColor ColorType { get; private set; }
        public PuzzleChara CharaInfo { get; private set; }
        public Vector3 ToScale { get; private set; }
        public Vector3 ToLocalPos { get; private set; }
        /// <summary>
        /// True once layer 0's current state has played through its length at least once, meaning
        /// normalizedTime is 1.0 or more.
        /// </summary>
        public bool IsAnimDone { get { return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f; } }
        /// <summary>
        /// True only while layer 0 is in the PieceFlip state and less than 80% of the way through
        /// it; any other state reads as not flipping.
        /// </summary>
        public bool IsFlipping
        {
            get
            {
                if (!Anim.GetCurrentAnimatorStateInfo(0).IsName("PieceFlip")) return false;
                return Anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.8f;
            }
        }
        public PieceBase ParentPiece { get; private set; }

        public GameObject PieceRoot;  // Overall Piece Object Root
        public GameObject VisibleRoot;
        public Animator Anim;
        public MeshRenderer BGMesh;
        public MeshRenderer[] CharaMesh;
        public MeshRenderer StandMesh;

        public GameObject Frame;
        public Image CoverImage;
        public Image HintImage;
        public Image PulseImage;
        public Image DisableImage;

        public bool IsStandState { get; private set; }

        public GameObject SizeUpEffectPrefab;
        private GameObject sizeUpEffect;
        private TMPro.TextMeshProUGUI sizeUpText;
        private OneShotEffect skillEffect;

        public GameObject EraseEffectPrefab;
        private OneShotEffect eraseEffect;

        public GameObject ChangeEffectPrefab;
        private OneShotEffect changeEffect;

        public GameObject RemoveEffectPrefab;
        private OneShotEffect removeEffect;

        //shared list of textures and materials
        public static Dictionary<Texture, Material> MaterialList = new Dictionary<Texture, Material>();
        /// <summary>
        /// Spare materials gathered from each instance's meshes in Awake; lookups take from the
        /// front and bind the material to a texture in MaterialList, so a pool can run dry, after
        /// which new textures get a null material.
        /// </summary>
        public static List<Material> PooledCharaMaterials = new List<Material>();
        public static List<Material> PooledStandMaterials = new List<Material>();
        public static List<Material> PooledBGMaterials = new List<Material>();
        public ParticleSystem AuraParticle;
        public Color[] AuraColorList;
        public Color[] AuraColorList2;

        private bool showStandEffect;
        private GameObject standEffectPrefab;
        private GameObject standEffect;

        /// <summary>
        /// Length of the PieceRollDown clip, found in Start and used as the base length for every
        /// fold direction; it stays 0 if no clip has that name.
        /// </summary>
        private float foldDuration;

        private PuzzleStage stage;
        /// <summary>
        /// Static, so the two fold sounds alternate across all pieces rather than per piece.
        /// </summary>
        private static bool fold1 = false;

        /// <summary>
        /// The first binding wins: if the texture is already mapped, the call returns and the given
        /// material's texture is left as it was.
        /// </summary>
        public static void AddToMaterialList(Texture tex, Material mat)
        {
            if (MaterialList.ContainsKey(tex)) return;

            mat.mainTexture = tex;
            MaterialList.Add(tex, mat);
        }

        /// <summary>
        /// Returns null for a null texture or one not yet bound, and callers take that as the cue
        /// to draw from a pool.
        /// </summary>
        public static Material GetMaterial(Texture tex)
        {
            Material material = null;
            if (tex != null)
                MaterialList.TryGetValue(tex, out material);
            return material;
        }

        /// <summary>
        /// Drops every binding and spare material; instances created afterwards refill the pools in
        /// their Awake.
        /// </summary>
        public static void ClearMaterialList()
        {
            MaterialList.Clear();
            PooledCharaMaterials.Clear();
            PooledStandMaterials.Clear();
            PooledBGMaterials.Clear();
        }

        /// <summary>
        /// Gives the first material of each character mesh, the stand mesh and the background mesh
        /// to the shared pools, so the pools grow with the number of pieces created.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < CharaMesh.Length; ++i)
                PooledCharaMaterials.Add(CharaMesh[i].materials[0]);
            PooledStandMaterials.Add(StandMesh.materials[0]);
            PooledBGMaterials.Add(BGMesh.materials[0]);
        }

        /// <summary>
        /// Requires the current scene to be a PuzzleScene, because the as-cast gives null
        /// otherwise; the cached stage is used by Update.
        /// </summary>
        private void Start()
        {
            stage = (Engine.SceneBase as PuzzleScene).PuzzleStage;

            var clips = Anim.runtimeAnimatorController.animationClips;
            for (int i = 0; i < clips.Length; ++i)
            {
                if (clips[i].name == "PieceRollDown")
                {
                    foldDuration = clips[i].length;
                    break;
                }
            }

            // The size-up label is created once and hidden, then toggled by MoveToPosAndScale and
            // SizeUpKillRoutine.
            sizeUpEffect = InstantiatePrefab(SizeUpEffectPrefab, gameObject, false);
            sizeUpText = sizeUpEffect.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            sizeUpEffect.SetActive(false);
        }

        /// <summary>
        /// While the aura is active, it is cleared during a skill intro and restarted once the
        /// intro ends; checking isStopped keeps each change from firing every frame.
        /// </summary>
        private void Update()
        {
            if (AuraParticle.gameObject.activeInHierarchy)
            {
                bool bSkillPlaying = stage.IsPlayingSkillIntro();

                if (bSkillPlaying && !AuraParticle.isStopped)
                {
                    AuraParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
                else if (!bSkillPlaying && AuraParticle.isStopped)
                {
                    AuraParticle.Play(true);
                }
            }
        }

        public void SetModelVisible(bool set)
        {
            VisibleRoot.SetActive(set);
        }

        public void SetPieceVisible(bool set)
        {
            PieceRoot.SetActive(set);
        }

        public void SetParent(PieceBase piece)
        {
            ParentPiece = piece;
        }

        /// <summary>
        /// Horizontal movement takes precedence: any nonzero x picks left or right, then a negative
        /// y picks up, and a positive y or no movement falls back to down.
        /// </summary>
        public void PlayFold(Vector3 diff, float foldTime)
        {
            var foldAnim = "PieceRollDown";
            if (diff.x < 0)
                foldAnim = "PieceRollLeft";
            else if (diff.x > 0)
                foldAnim = "PieceRollRight";
            else if (diff.y < 0)
                foldAnim = "PieceRollUp";
            else
                foldAnim = "PieceRollDown";

            // Clamping keeps the speed division below finite and positive.
            if (foldTime <= 0)
                foldTime = 0.01f;

            Anim.Play(foldAnim);
            // Scales the clip to fit the requested time; for example, a 0.5 s clip with a foldTime
            // of 0.25 plays at speed 2.
            Anim.speed = foldDuration / foldTime;

            if (fold1) EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0810_Fold1, false);
            else EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0820_Fold2, false);

            fold1 = !fold1;
        }

        /// <summary>
        /// Clears the stand state and stand effect, binds the character and stand materials, and
        /// picks the aura colour from two tables indexed by colour value, so both AuraColorList
        /// arrays need an entry for every EPanelColor in use. A null character hides the icons and
        /// leaves the earlier materials on the meshes.
        /// </summary>
        public void SetPieceType(PieceType type)
        {
            CharaInfo = type.Chara;
            ColorType = type.Color;
            IsStandState = false;

            SetStandEffect(null);

            //character
            Texture charaTexture = null, standTexture = null;
            bool bUseSecondColor = false;
            if (CharaInfo != null)
            {
                charaTexture = CharaInfo.CharaSprite.texture;
                standTexture = CharaInfo.StandSprite.texture;
                bUseSecondColor = CharaInfo.UseSecondaryColor;
                SetCharaIconsVisible(true);
            }
            else
            {
                SetCharaIconsVisible(false);
            }

            var particleMain = AuraParticle.main;
            if(!bUseSecondColor) particleMain.startColor = AuraColorList[(int)ColorType];
            else particleMain.startColor = AuraColorList2[(int)ColorType];
              

            if (charaTexture != null)
            {
                Material charaMaterial = GetMaterial(charaTexture);
                // A texture seen before reuses its bound material; otherwise the front pooled
                // material is claimed for it, and when the pool is empty the meshes receive null.
                if (charaMaterial == null && PooledCharaMaterials.Count > 0)
                {
                    charaMaterial = PooledCharaMaterials[0];
                    PooledCharaMaterials.RemoveAt(0);
                    AddToMaterialList(charaTexture, charaMaterial);
                }
                for (int i = 0; i < CharaMesh.Length; ++i)
                    CharaMesh[i].material = charaMaterial;
            }
            if (standTexture != null)
            {
                Material standMaterial = GetMaterial(standTexture);
                if (standMaterial == null && PooledStandMaterials.Count > 0)
                {
                    standMaterial = PooledStandMaterials[0];
                    PooledStandMaterials.RemoveAt(0);
                    AddToMaterialList(standTexture, standMaterial);
                }
                StandMesh.material = standMaterial;
            }

            if (IsStandState)
                ShowFever();
            else
                ShowNormal();
        }

        /// <summary>
        /// Jewel pieces have no background; other pieces use the base sprite for their colour,
        /// switching to the secondary table when the character asks for it.
        /// </summary>
        public void ShowNormal()
        {
            if (ColorType != EPanelColor.JEWEL)
            {
                BGMesh.gameObject.SetActive(true);

                var _BaseSprite = ParentPiece.PanelBaseSprites[(int)ColorType];
                if (CharaInfo != null && CharaInfo.UseSecondaryColor)
                {
                    _BaseSprite = ParentPiece.PanelBaseSprites2[(int)ColorType];
                    SetCharaIconsVisible(true);
                }
                SetBGTexture(_BaseSprite);
            }
            else
            {
                BGMesh.gameObject.SetActive(false);
            }
        }

        public void SetBGMeshVisible(bool set)
        {
            BGMesh.gameObject.SetActive(set);
        }

        /// <summary>
        /// Works like ShowNormal but draws from the follow-up sprite tables;
        /// PieceVisualAnim.FlipAnimCallback also calls it.
        /// </summary>
        public void ShowFever()
        {
            if (ColorType != EPanelColor.JEWEL)
            {
                BGMesh.gameObject.SetActive(true);

                var _FeverSprite = ParentPiece.PanelFollowUpSprites[(int)ColorType];
                if (CharaInfo != null && CharaInfo.UseSecondaryColor)
                {
                    _FeverSprite = ParentPiece.PanelFollowUpSprites2[(int)ColorType];
                    SetCharaIconsVisible(true);
                }
                SetBGTexture(_FeverSprite);
            }
            else
            {
                BGMesh.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Entering stand restarts PieceFlip only when the piece is not already standing, unless
        /// forced; leaving goes back to the base sprite and PieceIdle only when standing, unless
        /// forced. A repeated call with the same value and no force does nothing.
        /// </summary>
        public void ShowStand(bool set, bool force = false)
        {
            if ((!IsStandState || force) && set)
            {
                // Pulse and hint are cleared here because once the piece is standing, ShowPulse
                // and ShowHint will not turn them back on.
                ShowPulse(false);
                ShowHint(false);
                Anim.Play("PieceFlip", 0, 0f);
                Anim.speed = 1f;
                IsStandState = set;

                // The stand effect appears only if SetStandEffect has supplied a prefab.
                if (standEffect != null)
                    standEffect.SetActive(showStandEffect);

                EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0950_StandUp, false);
            }
            // Hide Stand & Show Base Sprite
            else if ((IsStandState || force) && !set)
            {
                ShowNormal();                
                Anim.Play("PieceIdle", 0, 0f);
                Anim.speed = 1f;

                if (standEffect != null)
                    standEffect.SetActive(false);

                IsStandState = set;
            }
        }

        /// <summary>
        /// A null prefab hides the effect but keeps the instance; the same prefab reuses the
        /// existing instance; a different prefab destroys the old one and creates a new one. In
        /// every non-null case the effect's visibility follows IsStandState.
        /// </summary>
        public void SetStandEffect(GameObject prefab)
        {
            if (prefab == null)
            {
                showStandEffect = false;
                if (standEffect != null)
                    standEffect.SetActive(false);
                return;
            }

            showStandEffect = true;
            if (standEffectPrefab == prefab && standEffect != null)
            {
                standEffect.SetActive(IsStandState);
                return;
            }

            if (standEffect != null)
            {
                GameObject.DestroyObject(standEffect);
                standEffect = null;
            }

            standEffectPrefab = prefab;
            standEffect = InstantiatePrefab(standEffectPrefab, gameObject, false);
            standEffect.SetActive(IsStandState);
        }

        public void SetCharaIconsVisible(bool set)
        {
            for (int i = 0; i < CharaMesh.Length; ++i)
            {
                CharaMesh[i].gameObject.SetActive(set);
            }
            StandMesh.gameObject.SetActive(set);
        }

        /// <summary>
        /// The sound depends on the exact target x scale: 2 and 3 each have their own, 4 or more
        /// share one, and other values play nothing. When the object is inactive, only the target
        /// values are stored and no movement runs.
        /// </summary>
        public void SetScaleAndPos(Vector3 pos, Vector3 scale)
        {
            ToLocalPos = pos;
            ToScale = scale;
        
            if (scale.x == 2f)
            {
                EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0960_SizeUp1, false);
            }
            else if (scale.x == 3f)
            {
                EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0970_SizeUp2, false);
            }
            else if (scale.x >= 4f)
            {
                EngineSingleton<CriAudioManager>.Instance.PlaySound(SoundId.SE_0980_SizeUp3, false);
            }
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(MoveToPosAndScale());
            }
        }

        /// <summary>
        /// Growing restarts the size-up label and plays PieceFlip, while shrinking or keeping the
        /// same size hides the label. The move then eases linearly over 0.2 s of game time, or
        /// snaps at once when the target x scale is 1.
        /// </summary>
        private IEnumerator MoveToPosAndScale()
        {
            var startScale = transform.localScale;
            var startPos = transform.localPosition;

            if (startScale.x < ToScale.x)
            {
                // Deactivating first makes the activation restart the effect even if it was
                // already showing.
                sizeUpEffect.SetActive(false);
                sizeUpEffect.SetActive(true);
                sizeUpText.text = "サイズ" + ToScale.x;

                // Polish: to prevent size up effect lingering
                if (sizeUpkillTimer <= 0)
                {
                    sizeUpkillTimer = 1.0f;
                    StartCoroutine(SizeUpKillRoutine());
                }
                sizeUpkillTimer = 1.0f;

                Anim.Play("PieceFlip");
                Anim.speed = 1.0f;
            }
            else
            {
                sizeUpEffect.SetActive(false);
            }
            
            float duration = ToScale.x == 1 ? 0.0f : 0.2f;
            float time = duration;
            while (time > 0)
            {
                // The interpolation factor rises from 0 toward 1; with a duration of 0.2 and a
                // time of 0.15 it is 0.25.
                transform.localScale = Vector3.Lerp(startScale, ToScale, 1 - (time / duration));
                transform.localPosition = Vector3.Lerp(startPos, ToLocalPos, 1 - (time / duration));
                yield return null;
                time -= Engine.GameDeltaTime;
            }

            // The final assignment lands exactly on the target, because the loop stops before the
            // factor reaches 1.
            transform.localScale = ToScale;
            transform.localPosition = ToLocalPos;
            yield return null;
        }

        private float sizeUpkillTimer;
        private IEnumerator SizeUpKillRoutine()
        {
            while (sizeUpkillTimer > 0)
            {
                sizeUpkillTimer -= Engine.GameDeltaTime;
                yield return null;
            }
            sizeUpEffect.SetActive(false);
        }

        /// <summary>
        /// False until an effect has been created; after that it mirrors whether the effect's
        /// object is still active.
        /// </summary>
        public bool IsSkillEffectPlaying { get { return skillEffect == null ? false : skillEffect.gameObject.activeInHierarchy; } }
        /// <summary>
        /// Unlike the other effects, the skill effect is destroyed and recreated on every call, and
        /// it is pinned at the effect root's world position.
        /// </summary>
        public void PlaySkillEraseEffect(GameObject prefab)
        {
            if (prefab == null) return;

            if (skillEffect != null)
            {
                DestroyImmediate(skillEffect.gameObject);
                skillEffect = null;
            }

            var instance = InstantiatePrefab(prefab, ParentPiece.EffectRoot);
            skillEffect = instance.GetComponent<OneShotEffect>();
            skillEffect.transform.localPosition = Vector3.zero;
            skillEffect.SetLockPos(true, skillEffect.transform.position);
            skillEffect.PlayEffect(1);
        }

        public bool IsEraseEffectPlaying { get { return eraseEffect == null ? false : eraseEffect.gameObject.activeInHierarchy; } }
        /// <summary>
        /// Created once and reused; each play pins it at this piece's current x and y while keeping
        /// the effect's own z.
        /// </summary>
        public void PlayEraseEffect()
        {
            if (eraseEffect == null)
            {
                var instance = InstantiatePrefab(EraseEffectPrefab, ParentPiece.EffectRoot);
                eraseEffect = instance.GetComponent<OneShotEffect>();
            }
            eraseEffect.transform.localPosition = Vector3.zero;
            eraseEffect.SetLockPos(true, new Vector3(transform.position.x, transform.position.y, eraseEffect.transform.position.z));
            eraseEffect.PlayEffect(1);
        }

        public bool IsChangeEffectPlaying { get { return changeEffect == null ? false : changeEffect.gameObject.activeInHierarchy; } }
        /// <summary>
        /// Reused like the erase effect but not position-locked, and its playback speed comes from
        /// the caller.
        /// </summary>
        public void PlayChangeEffect(float speed = 1.0f)
        {
            if (changeEffect == null)
            {
                var instance = InstantiatePrefab(ChangeEffectPrefab, ParentPiece.EffectRoot);
                changeEffect = instance.GetComponent<OneShotEffect>();
                changeEffect.transform.localPosition = Vector3.zero;
            }
            else
            {
                changeEffect.transform.localPosition = Vector3.zero;
            }
            changeEffect.PlayEffect(speed);
        }

        public bool IsRemoveEffectPlaying { get { return removeEffect == null ? false : removeEffect.gameObject.activeInHierarchy; } }
        /// <summary>
        /// Pinned at its own world position after being reset to the effect root's origin.
        /// </summary>
        public void PlayRemoveEffect()
        {
            if (removeEffect == null)
            {
                var instance = InstantiatePrefab(RemoveEffectPrefab, ParentPiece.EffectRoot);
                removeEffect = instance.GetComponent<OneShotEffect>();
            }
            removeEffect.transform.localPosition = Vector3.zero;
            removeEffect.SetLockPos(true, new Vector3(removeEffect.transform.position.x, removeEffect.transform.position.y, removeEffect.transform.position.z));
            removeEffect.PlayEffect(1);
        }

        /// <summary>
        /// Only hides the instances; they stay alive for reuse by the play methods.
        /// </summary>
        public void HideEffects()
        {
            if (skillEffect != null)
            {
                skillEffect.gameObject.SetActive(false);
            }
            if (eraseEffect != null)
            {
                eraseEffect.gameObject.SetActive(false);
            }
            if (changeEffect != null)
            {
                changeEffect.gameObject.SetActive(false);
            }
            if (removeEffect != null)
            {
                removeEffect.gameObject.SetActive(false);
            }
        }

        public void SetDisabled(bool set)
        {
            DisableImage.gameObject.SetActive(set);
        }

        /// <summary>
        /// Pulse and hint cannot be shown while the piece is standing.
        /// </summary>
        public void ShowPulse(bool set)
        {
            if (IsStandState) set = false;

            PulseImage.gameObject.SetActive(set);
        }
        public void ShowHint(bool set)
        {
            if (IsStandState) set = false;

            HintImage.gameObject.SetActive(set);
        }

        /// <summary>
        /// A null sprite hides the cover image.
        /// </summary>
        public void SetCoverTexture(Sprite sprite)
        {
            CoverImage.sprite = sprite;
            CoverImage.gameObject.SetActive(sprite != null);
        }

        /// <summary>
        /// Uses the same pool-and-share lookup as SetPieceType; the sprite must not be null.
        /// </summary>
        public void SetCharaTexture(Sprite sprite)
        {
            Material material = GetMaterial(sprite.texture);
            if (material == null && PooledCharaMaterials.Count > 0)
            {
                material = PooledCharaMaterials[0];
                PooledCharaMaterials.RemoveAt(0);
                AddToMaterialList(sprite.texture, material);
            }
            for (int i = 0; i < CharaMesh.Length; ++i)
                CharaMesh[i].material = material;
        }

        /// <summary>
        /// Background counterpart of SetCharaTexture, drawing from the background pool.
        /// </summary>
        public void SetBGTexture(Sprite sprite)
        {
            Material material = GetMaterial(sprite.texture);
            if (material == null && PooledBGMaterials.Count > 0)
            {
                material = PooledBGMaterials[0];
                PooledBGMaterials.RemoveAt(0);
                AddToMaterialList(sprite.texture, material);
            }
            BGMesh.material = material;
        }

        public void ShowFrame(bool set)
        {
            Frame.SetActive(set);
        }
    }

    /// <summary>
    /// Finds the PieceVisual above it and forwards FlipAnimCallback to that piece's ShowFever,
    /// which switches the background to the follow-up sprite.
    /// </summary>
    public class PieceVisualAnim : EngineBehaviour
    {
        private PieceVisual Piece;

        private void Awake()
        {
            Piece = GetComponentInParent<PieceVisual>();
        }

        public void FlipAnimCallback()
        {
            Piece.ShowFever();
        }
    }
}
