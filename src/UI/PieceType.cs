/*
 * Holds the current kind of one puzzle piece (a chara and its color, optional special piece data,
 * or nothing) and drives that kind's visuals and special effects. Setup creates the piece's visual
 * under its parent piece and must run first. SetVoid, SetCharaType and SetPieceType then switch
 * the kind, each stopping running coroutines and clearing old effect objects before applying the
 * new one. Most flags are read from PieceTypeData and fall back to plain-piece defaults when there
 * is none, and the stored effect amounts are divided by 100. Constant effects run as coroutines
 * started by SetPieceType, match and skill effects go through ProcMatchEff and ProcOnSkillEffect,
 * tap effects go through ProcTapEff, and most of them end by calling SetPanel on the parent piece.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// パズル駒の種類クラス
	/// </summary>
	public class PieceType : EngineBehaviour
	{
		#region Common

		/// <summary>
		/// workParamA is the hit counter for the durable effects: TickDurableEff and
		/// ProcDurableOnMatch raise it and compare it with ConstantParamA or MatchParamA, and
		/// SetPieceType resets both work values to 0.
		/// </summary>
		private int workParamA = 0;
		private int workParamB = 0;

		/// <summary>
		/// Looked up by id from the shape database each time SetPieceType runs; TapShape is the
		/// area handed to GetBestShapeList by the shape bomb and the erase bomb.
		/// </summary>
		private Shape ConstantShape = null;
		private Shape MatchShape = null;
		private Shape TapShape = null;
		
		/// <summary>
		/// Optional model found on the same instantiated visual prefab as VisualData; while one
		/// exists, the flat piece visual is hidden and the model is shown instead.
		/// </summary>
		private PieceVisualModel VisualModel = null;

		/// <summary>
        /// 親となる駒
        /// </summary>
		public PieceBase ParentPiece{ get; private set; }

        /// <summary>
        /// 駒表示
        /// </summary>
		public PieceVisual PieceVisual{ get; private set; }

		/// <summary>
        /// 親となるステージ
        /// </summary>
		public PuzzleStage Stage{ get; private set; }

		/// <summary>
        /// このタイプのデータ
        /// </summary>
		public PieceTypeData PieceData{ get; private set; }

		/// <summary>
        /// このタイプの核
        /// </summary>
		public PuzzleChara Chara{ get; private set; }

		/// <summary>
        /// 変換色
        /// </summary>
		public EPanelColor Color{ get; private set; }

		/// <summary>
        /// 最後に変換を受け付けてた核の値
        /// </summary>
		public PuzzleChara LastValidChara{ get; private set; }

		/// <summary>
        /// マッチに使う核
        /// </summary>
		public PuzzleChara MatchChara
		{
			// Prefers the current Chara. A type that takes color but has no Chara matches as its
			// last accepted chara, and a colorless type with no Chara yields null, which
			// CanMatchWith treats as no normal match.
			get
			{
				if( Chara != null ) return Chara;
				if( HasColor ) return LastValidChara;
				return null;
			}
		}

		/// <summary>
        /// 指定した核または駒データタイプと等しいか
        /// </summary>
		public bool IsSameAs( PuzzleChara chara, PieceTypeData data )
		{
			// A void type equals nothing, not even another void type.
			if( IsVoid ) return false;
			// Normal-category data counts the same as a plain chara piece, so it is dropped before
			// comparing; data is read here without a null check, so callers must pass a non-null
			// value.
			if( data.PieceCategory == EPieceCategory.Normal ) data = null;
			if( data == null && PieceData == null ) return Chara == chara;
			// When both sides hold special (non-Normal) data, they compare by data alone and
			// ignore chara.
			if( PieceData != null && 
				data != null &&
				data.PieceCategory != EPieceCategory.Normal ) return PieceData == data;

			if( Chara == null && chara == null ) return PieceData == data;
			// Otherwise a match on either chara or data is enough; for example, a special piece
			// holding chara X equals a plain piece of chara X.
			return Chara == chara || PieceData == data;
		}

		/// <summary>
        /// 指定した駒とのマッチが可能か
        /// </summary>
		public bool CanMatchWith( PieceType piece )
		{
			// Vetoes come first: a piece still playing an effect, or one that cannot match at all,
			// rejects before any chara or id is compared.
			if( IsPlayingEffect || piece.IsPlayingEffect ) return false;

			if( CantMatch || piece.CantMatch ) return false;

			// Normal match: both sides allow it and share the same non-null MatchChara.
			if( CanMatchNormal && piece.CanMatchNormal && MatchChara != null && 
				MatchChara == piece.MatchChara ) return true;

			// The remaining rules need data on both sides, so a plain piece facing a special one
			// stops here.
			if( ( PieceData == null ) || ( piece.PieceData == null ) ) return false;

			// Self matching is read from this side's data only.
			if( MatchesWithSelf && PieceData.PieceTypeId == piece.PieceData.PieceTypeId ) return true;

			// Either side naming the other's id as matchable is enough, so the link only has to be
			// set in one direction.
			if( PieceData.MatchablePieceId == piece.PieceData.PieceTypeId ||
				piece.PieceData.MatchablePieceId == PieceData.PieceTypeId ) return true;

                
            return false;
		}

		/// <summary>
        /// 画像の定義データ
        /// </summary>
		public PieceVisualData VisualData{ get; private set; }

		/// <summary>
        /// このタイプが空タイプか
        /// </summary>
		public bool IsVoid{ get{ return Chara == null && Color == EPanelColor.None && PieceData == null; } }

		/// <summary>
		/// 通常地形駒か
		/// </summary>
		public bool IsStandardType{ get{ return Color >= EPanelColor.Color1 && Color <= EPanelColor.Color8 && ( PieceData == null || PieceData.PieceCategory == EPieceCategory.Normal ); } }
		
        /// <summary>
        /// 消えることが不可能な型か
        /// </summary>
		public bool CantMatch
		{
			// True only when all three match routes are closed: no normal matching, no self
			// matching, and matchable id 0. A plain piece with no data can therefore always match.
			get{ return !CanMatchNormal && !MatchesWithSelf && MatchablePieceId == 0; }
		}

		/// <summary>
		/// 元素駒か
		/// </summary>
		public bool IsElementalType{ get{ return IsElemental( PieceData ); } }

		/// <summary>
		/// 敵駒か
		/// </summary>
		public bool IsEnemyType{ get{ return IsEnemy( PieceData ); } }

		/// <summary>
		/// バフ駒か
		/// </summary>
		public bool IsBuffType{ get{ return IsBuff( PieceData ); } }

		/// <summary>
		/// デバフ駒か
		/// </summary>
		public bool IsDeBuffType{ get{ return IsDeBuff( PieceData ); } }

		/// <summary>
		/// 爆弾駒か
		/// </summary>
		public bool IsBombType{ get{ return IsBomb( PieceData ); } }

		/// <summary>
		/// 空白駒か
		/// </summary>
		public bool IsBlankType{ get{ return IsBlank( PieceData ); } }

		/// <summary>
		/// 指定した駒データが元素駒か
		/// </summary>
		public static bool IsElemental( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.Elemental; }

		/// <summary>
		/// 指定した駒データが敵駒か
		/// </summary>
		public static bool IsEnemy( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.Enemy; }

		/// <summary>
		/// 指定した駒データがバフ駒か
		/// </summary>
		public static bool IsBuff( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.Buff; }

		/// <summary>
		/// 指定した駒データがデバフ駒か
		/// </summary>
		public static bool IsDeBuff( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.DeBuff; }

		/// <summary>
		/// 指定した駒データが爆弾駒か
		/// </summary>
		public static bool IsBomb( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.Bomb; }

		/// <summary>
		/// 指定した駒データが空白駒か
		/// </summary>
		public static bool IsBlank( PieceTypeData data ){ return data == null ? false : data.PieceCategory == EPieceCategory.Blank; }

        /// <summary>
        /// マッチが可能な駒ID
        /// </summary>
		public int MatchablePieceId{ get{ return ( PieceData == null ? 0 : PieceData.MatchablePieceId ); } }

        /// <summary>
        /// 通常駒とマッチが可能か
        /// </summary>
		public bool CanMatchNormal{ get{ return ( PieceData == null ? true : PieceData.CanMatchNormal ); } }

        /// <summary>
        /// 色が付いているか
        /// </summary>
		public bool HasColor{ get{ return ( PieceData == null ? true : PieceData.HasColor ); } }

        /// <summary>
        /// ドラッグ出来るか
        /// </summary>
		public bool CanDrag{ get{ return ( PieceData == null ? true : PieceData.CanDrag ); } }

        /// <summary>
        /// 重力に引かれるか
        /// </summary>
		public bool HasGravity{ get{ return ( PieceData == null ? true : PieceData.HasGravity ); } }

        /// <summary>
        /// 重力を防げるか
        /// </summary>
		public bool BlocksGravity{ get{ return ( PieceData == null ? false : PieceData.BlocksGravity ); } }

        /// <summary>
        /// 同タイプ同士でマッチが可能か
        /// </summary>
		public bool MatchesWithSelf{ get{ return ( PieceData == null ? true : PieceData.MatchesWithSelf ); } }

        /// <summary>
        /// 駒移動で掴まれた駒を上書きできるか
        /// </summary>
		public bool CanOverride{ get{ return ( PieceData == null ? true : PieceData.CanOverride ); } }

        /// <summary>
        /// Without data a piece can always be blown up; both bomb coroutines drop spaces whose
        /// piece returns false here, except the tapped piece itself.
        /// </summary>
        public bool DeletableByBomb{ get{ return ( PieceData == null ? true : PieceData.DeletableByBomb ); } }

        /// <summary>
        /// 通常消しでスコアが入るか
        /// </summary>
		public bool ScoreOnNormalErase{ get{ return ( PieceData == null ? true : PieceData.ScoreOnNormalErase ); } }

        /// <summary>
        /// スキル消しでスコアが入るか
        /// </summary>
		public bool ScoreOnSkillErase{ get{ return ( PieceData == null ? true : PieceData.ScoreOnSkillErase ); } }

		/// <summary>
        /// ラッシュ時に残るか
        /// </summary>
		public bool LeaveAtRush{ get{ return ( PieceData == null ? true : PieceData.LeaveAtRush ); } }

		/// <summary>
        /// 効果量1
        /// </summary>
        public float ConstantParamA{ get{ return ( PieceData == null ? 0 : PieceData.ConstantParamA / 100f ); } }

        /// <summary>
        /// 効果量2
        /// </summary>
        public float ConstantParamB{ get{ return ( PieceData == null ? 0 : PieceData.ConstantParamB / 100f ); } }

        /// <summary>
        /// マッチ時の効果量1
        /// </summary>
        public float MatchParamA{ get{ return ( PieceData == null ? 0 : PieceData.MatchParamA / 100f ); } }

        /// <summary>
        /// マッチ時の効果量2
        /// </summary>
        public float MatchParamB{ get{ return ( PieceData == null ? 0 : PieceData.MatchParamB / 100f ); } }

        /// <summary>
        /// タップ時の効果量1
        /// </summary>
        public float TapParamA{ get{ return ( PieceData == null ? 0 : PieceData.TapParamA / 100f ); } }

       	/// <summary>
        /// タップ時の効果量2
        /// </summary>
        public float TapParamB{ get{ return ( PieceData == null ? 0 : PieceData.TapParamB / 100f ); } }

		#endregion

		#region EffectControl
		/// <summary>
		/// Seconds each bubble-bombed piece waits after its change effect starts before it turns
		/// back into a plain piece; ProcBubbleBomb also adds this to its total wait.
		/// </summary>
		private float bubbleChangeDelay = 0.3f;//泡タイプ効果発動しててからの変換タイミング

		/// <summary>
		/// Spawned one-shot effects are kept here so ClearVisualData can destroy the ones that have
		/// finished.
		/// </summary>
		private List<OneShotEffect> eraseEffects = new List<OneShotEffect>();
		private List<OneShotEffect> procEffects = new List<OneShotEffect>();

		private List<PieceBase> workList = new List<PieceBase>();//作業用リスト

		/// <summary>
        /// 効果再生中か
        /// </summary>
		public bool IsPlayingEffect{ get; private set; }

		/// <summary>
        /// 駒の効果再生中状態をセットする
        /// </summary>
		public void SetPlayingEffect( bool set )
		{
			IsPlayingEffect = set;
		}

        public bool HasPieceEraseEffect{ get{ return ( VisualData == null ? false : VisualData.EraseEffect != null ); } }
        /// <summary>
        /// Returns null when the visual data has no erase effect. Otherwise it spawns the effect
        /// under the parent's effect root, pins it to this piece's current world x and y while
        /// keeping the effect's own z, and records it for later cleanup.
        /// </summary>
        public OneShotEffect PlayPieceEraseEffect()
        {
//			プレハブと消去エフェクトの取得
        	if( !HasPieceEraseEffect ) return null;
			GameObject prefab = VisualData.EraseEffect;
			GameObject obj = InstantiatePrefab( prefab, ParentPiece.EffectRoot );
			OneShotEffect effect = obj.GetComponent<OneShotEffect>();
			effect.transform.localPosition = Vector3.zero;
            effect.SetLockPos( true, new Vector3( transform.position.x, transform.position.y, effect.transform.position.z ) );
			effect.PlayEffect();

			eraseEffects.Add( effect );
			return effect;
        }

		public bool HasPieceStandEffect{ get{ return ( VisualData == null ? false : VisualData.StandEffect != null ); } }
		public GameObject PieceStandEffectPrefab{ get{ return HasPieceStandEffect ? VisualData.StandEffect : null; } }

		public bool HasPieceProcEffect{ get{ return ( VisualData == null ? false : VisualData.ProcEffect != null ); } }
		/// <summary>
		/// Same spawn-and-pin steps as PlayPieceEraseEffect, for the proc effect;
		/// ProcDurableOnMatch plays it each time a durable piece survives a match.
		/// </summary>
		public OneShotEffect PlayPieceProcEffect()
        {
//			プレハブと発動エフェクトの取得
        	if( !HasPieceProcEffect ) return null;
			GameObject prefab = VisualData.ProcEffect;
			GameObject obj = InstantiatePrefab( prefab, ParentPiece.EffectRoot );
			OneShotEffect effect = obj.GetComponent<OneShotEffect>();
			effect.transform.localPosition = Vector3.zero;
            effect.SetLockPos( true, new Vector3( transform.position.x, transform.position.y, effect.transform.position.z ) );
			effect.PlayEffect();

			procEffects.Add( effect );
			return effect;
        }
		#endregion

        /// <summary>
        /// タイプをプレハブ分生成する
        /// </summary>
        public void Setup( PuzzleStage stage, PieceBase parent )
        {
            // Setup must run before any other method, because nearly all of them go through the
            // PieceVisual created here.
            Stage = stage;
            ParentPiece = parent;
            GameObject obj = InstantiatePrefab( ParentPiece.PiecePrefab, ParentPiece.PieceRoot );
            PieceVisual = obj.GetComponent<PieceVisual>();
            PieceVisual.SetParent( ParentPiece );
			// Puts the new visual first among its siblings under the piece root.
			PieceVisual.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// 駒の型を空にする
        /// </summary>
        public void SetVoid()
        {
        	// Cancels any running timer or bomb coroutine, so an old effect cannot later call
        	// SetPanel on the emptied piece.
        	StopAllCoroutines();
        	
			ClearVisualData();

			// With chara, color and data all cleared, IsVoid becomes true.
			Chara = null;
			Color = EPanelColor.None;
			PieceData = null;

			IsPlayingEffect = false;
            PieceVisual.SetPieceType( this );
		}

		/// <summary>
        /// 駒の型を作成する
        /// </summary>
		public void SetCharaType( PuzzleChara chara )
		{
			// Gives a plain chara piece with the same cleanup as SetVoid. The chara also becomes
			// LastValidChara, so later colored types can fall back to it. chara must be non-null,
			// because its ColorType is read.
			StopAllCoroutines();

			ClearVisualData();

			Chara = chara;
			Color = Chara.ColorType;
			LastValidChara = chara;
            PieceVisual.SetPieceType( this );
            PieceVisual.SetPieceVisible( true );
            PieceVisual.SetCoverTexture( null );

            IsPlayingEffect = false;

			PieceData = null;
		}

		/// <summary>
        /// モデルの表示状態をセットする
        /// </summary>
		public void SetModelVisible( bool set )
        {
            PieceVisual.SetModelVisible( set );
        }

		public void PlayFold( Vector3 diff, float foldTime )
		{
			PieceVisual.PlayFold( diff, foldTime );
		}

		/// <summary>
		/// スキルエフェクト再生中か
		/// </summary>
		public bool IsSkillEffectPlaying{ get{ return PieceVisual.IsSkillEffectPlaying; } }

		public void PlaySkillEraseEffect( GameObject prefab )
		{
			PieceVisual.PlaySkillEraseEffect( prefab );
		}

		/// <summary>
		/// 消去エフェクト再生中か
		/// </summary>
		public bool IsEraseEffectPlaying{ get{ return PieceVisual.IsEraseEffectPlaying; } }

		/// <summary>
        /// 消去エフェクトを行う
        /// </summary>
		public void PlayEraseEffect()
		{
			PieceVisual.PlayEraseEffect();
		}

		/// <summary>
		/// 変換エフェクト再生中か
		/// </summary>
		public bool IsChangeEffectPlaying{ get{ return PieceVisual.IsChangeEffectPlaying; } }

		/// <summary>
        /// 変換エフェクトを行う
        /// </summary>
		public void PlayChangeEffect( float speed = 1f )
		{
			PieceVisual.PlayChangeEffect( speed );
		}

		/// <summary>
		/// 削除エフェクト再生中か
		/// </summary>
		public bool IsRemoveEffectPlaying{ get{ return PieceVisual.IsRemoveEffectPlaying; } }

		/// <summary>
        /// 削除エフェクトを行う
        /// </summary>
		public void PlayRemoveEffect()
		{
			PieceVisual.PlayRemoveEffect();
		}

		/// <summary>
        /// エフェクトを非表示にする
        /// </summary>
		public void HideEffects()
		{
			PieceVisual.HideEffects();
		}

		public void SetDisabled( bool set )
		{
			PieceVisual.SetDisabled( set );
		}

		/// <summary>
        /// 駒の大きさをセットする
        /// </summary>
		public void SetPieceScale( float scale )
		{
			PieceVisual.transform.localScale = new Vector3( scale, scale, scale );
		}

		/// <summary>
        /// 駒の枠を表示状態にする
        /// </summary>
		public void ShowFrame( bool set )
		{
			PieceVisual.ShowFrame( set );
		}

		/// <summary>
        /// 待機状態にする
        /// </summary>
        public void ShowStand( bool set, bool force )
        {
        	// With a model, the stand state swaps views. Entering it shows the flat visual plus
        	// the stand effect and hides the model; leaving it hides the flat visual and shows the
        	// model again.
        	if( VisualModel != null )
        	{
        		PieceVisual.SetPieceVisible( set );
        		if( set ) SetStandEffect( PieceStandEffectPrefab );
				else SetStandEffect( null );
        		VisualModel.gameObject.SetActive( !set );
			}

            PieceVisual.ShowStand( set, force );

			// The overlay texture is cleared while standing and restored afterward if the visual
			// data has one.
			if( set ) PieceVisual.SetCoverTexture( null );
			else if( VisualData != null && VisualData.OverlayTexture != null ) 
				PieceVisual.SetCoverTexture( VisualData.OverlayTexture );
        }

		/// <summary>
        /// 待機時のパルス表示状態にする
        /// </summary>
		public void ShowPulse( bool set )
		{
			PieceVisual.ShowPulse( set );
		}

        /// <summary>
        /// 駒にヒント表示をする
        /// </summary>
        public void ShowHint( bool set )
        {
            PieceVisual.ShowHint( set );
        }

        /// <summary>
        /// 駒を拡大させる
        /// </summary>
		public void SetPanelSize( float size )
		{
			var scale = new Vector3( size, size, size );
			// Shifts the visual as it grows and moves it forward in z. For example, with
			// BasePieceSize 1 and size 2, posZ = (1 + 1) / 2 = 1, which gives position (2, -2,
			// -BaseCanvasPriority - 20).
			var posZ = (ParentPiece.BasePieceSize + (size / 2)) / 2;
			var pos = new Vector3( posZ * size, -posZ * size, -ParentPiece.BaseCanvasPriority - (10f * size) );

			PieceVisual.SetScaleAndPos( pos, scale );
		}

		/// <summary>
        /// 駒のエフェクトを生成する
        /// </summary>
		public void SetStandEffect( GameObject prefab )
		{
			PieceVisual.SetStandEffect( prefab );
		}

		/// <summary>
        /// プレハブに指定した玉と駒設定を生成する
        /// </summary>
        public void SetPieceType( PieceTypeData data, PuzzleChara chara )
        {
			// Stopping coroutines first ends the previous type's timers before the new data
			// replaces them.
			StopAllCoroutines();

        	workList.Clear();

			IsPlayingEffect = false;

			workParamA = 0;
			workParamB = 0;

			// data must be non-null, because its shape ids and other fields are read below without
			// checks.
			PieceData = data;
			// A colored type takes the given chara. When none is given, it keeps its current Chara
			// or falls back to LastValidChara, then refreshes Color; if neither exists, Chara and
			// Color stay unchanged. A colorless type drops Chara but keeps Color and
			// LastValidChara.
			if( HasColor )
        	{
				if( chara != null )
				{
					Chara = chara;
					Color = chara.ColorType;
					LastValidChara = Chara;
				}else if( LastValidChara != null )
				{
					if( Chara == null ) Chara = LastValidChara;
					Color = Chara.ColorType;
				}
			}
			else{
				Chara = null;
			}

			var shapeDb = ResourceManager.ShapeDatabase;
			ConstantShape = shapeDb.GetShape( PieceData.ConstantShapeId );
			MatchShape = shapeDb.GetShape( PieceData.MatchShapeId );
			TapShape = shapeDb.GetShape( PieceData.TapShapeId );
			
            // Old visuals are cleared after the new data is set and before the new prefab is made.
            ClearVisualData();

            PieceVisual.SetPieceVisible( true );
			PieceVisual.SetPieceType( this );

			if( PieceData.MatchEffectId == EPieceEffectType.ScoreBoost )
			{
				EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0920_PiecePowerUp );
			}

			// The help popup shows only when help text exists for this data and the saved flag
			// under HelpSaveKey is missing or not 1.
			if( ResourceManager.TextDatabase.HasCommonText( PieceData.HelpTextKey ) )
			{
				if( !PlayerPrefs.HasKey( PieceData.HelpSaveKey ) || 
					PlayerPrefs.GetInt( PieceData.HelpSaveKey ) != 1 )
					Stage.ShowPopupTutorial( PieceData );
			}

            // Without a visual prefab the piece keeps its default visual, and only the constant
            // effect starts.
            if( string.IsNullOrEmpty( PieceData.VisualPrefab ) ) 
            {
            	StartConstantEffRoutine();

                return;
			}

			var prefab = ResourceManager.LoadAsset<GameObject>( PieceData.VisualPrefab );
			var obj = InstantiatePrefab( prefab, PieceVisual.gameObject );
			VisualData = obj.GetComponent<PieceVisualData>();
			
			// The boss flags replace the chara texture with one of the stage's boss icons;
			// UseBoss1Tex wins when both are set.
			if( VisualData.UseBoss1Tex ) 
			{
				VisualData.CharaTexture = Stage.BossPortrait.BossIcon1;
			}
			else if( VisualData.UseBoss2Tex ) 
			{
				VisualData.CharaTexture = Stage.BossPortrait.BossIcon2;
			}

			if( VisualData.OverlayTexture != null ) PieceVisual.SetCoverTexture( VisualData.OverlayTexture );
			if( VisualData.CharaTexture != null ) 
			{
				PieceVisual.SetCharaTexture( VisualData.CharaTexture );
                PieceVisual.SetCharaIconsVisible( true );
			}

			if( VisualData.BaseTexture != null ) 
			{
				PieceVisual.SetBGTexture( VisualData.BaseTexture );
				if( VisualData.BaseTexture != null ) PieceVisual.SetBGMeshVisible( true );
			}

			// VisualModel comes from the same instance as VisualData, so ClearVisualData destroys
			// that single object through VisualModel.
			VisualModel = obj.GetComponent<PieceVisualModel>();
			
			if( VisualModel != null )
			{
				VisualModel.SetParent( ParentPiece );
				// The model is given LastValidChara, so it still has a chara when this type is
				// colorless.
				VisualModel.SetCharaType( LastValidChara );

				PieceVisual.SetPieceVisible( false );
			}

        	// The constant-effect coroutine starts last, once the visuals are ready.
        	StartConstantEffRoutine();
        }

		private void ClearVisualData()
		{
            PieceVisual.SetCoverTexture( null );

			// Both loops run backwards so RemoveAt skips nothing; effects still playing stay
			// listed until a later call finds them complete.
			for( int i = eraseEffects.Count - 1; i >= 0; i-- )
			{
				if( !eraseEffects[i].IsComplete ) continue;

				GameObject.DestroyObject( eraseEffects[i].gameObject );
				eraseEffects.RemoveAt(i);
			}

			for( int i = procEffects.Count - 1; i >= 0; i-- )
			{
				if( !procEffects[i].IsComplete ) continue;

				GameObject.DestroyObject( procEffects[i].gameObject );
				procEffects.RemoveAt(i);
			}

			if( VisualData != null ) 
			{
				// When a model exists, VisualData sits on the same GameObject that the block below
				// destroys, so it is destroyed here only when there is no model.
				if( VisualModel == null ) DestroyImmediate( VisualData.gameObject );
				VisualData = null;
			}

			if( VisualModel != null ) 
			{
				VisualModel.gameObject.SetActive(false);
				DestroyImmediate( VisualModel.gameObject );
				VisualModel = null;
			}
		}

		/// <summary>
        /// 変形持ちか
        /// </summary>
		public bool HasTransfrom
		{
			// Only the Durable constant effect counts as a transform.
			get{ 
				if( PieceData == null ) return false;

				switch( PieceData.ConstantEffectId )
				{
					case EPieceEffectType.Durable: return true;
				}

				return false;
			}
		}

		/// <summary>
        /// スキル時の効果を計算する
        /// </summary>
		public bool ProcOnSkillEffect()
		{
			// Returns true only for DurableOnMatch while the piece still has hits left after this
			// one; every other case applies its effect and returns false.
			if( PieceData == null ) return false;

			switch( PieceData.ConstantEffectId )
			{
				case EPieceEffectType.Durable:
					// A Durable piece's counter jumps straight to its threshold, truncated; for a
					// whole threshold such as 3.0, this ends TickDurableEff's loop at its next
					// check.
					workParamA = (int)ConstantParamA;
					return false;
			}

			switch( PieceData.MatchEffectId )
			{
				case EPieceEffectType.ScoreBoost:
					// Passes the combo assigned to the piece's space, which may be null; the Proc
					// methods check for that.
					var data = Stage.GetAssignedCombo( ParentPiece.AssignedSpace );
					ProcScoreBoost( data );
					return false;

				case EPieceEffectType.DurableOnMatch:
					var data2 = Stage.GetAssignedCombo( ParentPiece.AssignedSpace );
					ProcDurableOnMatch( data2 );
					// For example, with MatchParamA 3.0 (stored as 300), the first hit leaves
					// workParamA at 1, and 1 < 3 gives true; after the third hit it is 3, giving
					// false.
					return workParamA < MatchParamA;

				case EPieceEffectType.ScoreBoostSplit:
					var data3 = Stage.GetAssignedCombo( ParentPiece.AssignedSpace );
					ProcScoreBoostSplit( data3 );
					return false;
			}

			return false;
		}

		public void StartConstantEffRoutine()
		{
			// Starts one coroutine per constant effect kind; any other kind starts nothing.
			if( PieceData == null ) return;

			switch( PieceData.ConstantEffectId )
			{
				case EPieceEffectType.Durable:
					StartCoroutine( TickDurableEff() );
					break;
				case EPieceEffectType.DeleteTimer:
					StartCoroutine( TickDeleteTimerEff() );
					break;
				case EPieceEffectType.ChangeTimer:
					StartCoroutine( TickChangeTimerEff() );
					break;
				case EPieceEffectType.MatchNum:
					StartCoroutine( TickMatchNumEff() );
					break;
				case EPieceEffectType.TimeChange:
					StartCoroutine( TickTimeChangeEff() );
					break;
            }
        }

		/// <summary>
		/// 常時効果処理を行う
		/// </summary>
		public void TickConstantEff()
		{
			if( PieceData == null ) return;
		}
		#region Constant Effect Routine

		/// <summary>
		/// Waits frame by frame until workParamA reaches ConstantParamA, then turns the piece into
		/// the standard bomb piece with the same chara.
		/// </summary>
		private IEnumerator TickDurableEff()
		{
			var adjacentSpaces = new List<HexSpace>();
			HexSpace currentSpace = null;
			var checkedSpaces = new List<HexSpace>();
			var combos = new List<ComboData>();

			while( workParamA < ConstantParamA )
			{
				yield return null;

				// Counting is skipped on frames where the assigned space reports no piece near it.
				if( ParentPiece.AssignedSpace != null && !ParentPiece.AssignedSpace.IsPieceNearSpace() ) continue;

				// The neighbor list is rebuilt only when the piece moves to another space; it
				// holds those of the four orthogonal neighbors that exist on the stage.
				if( currentSpace != ParentPiece.AssignedSpace )
				{
					if( ParentPiece.AssignedSpace != null )
					{
						adjacentSpaces.Clear();

						adjacentSpaces.Add( Stage.GetSpaceAt( ParentPiece.AssignedSpace.Position + new Vector2( -1, 0 ) ) );
						adjacentSpaces.Add( Stage.GetSpaceAt( ParentPiece.AssignedSpace.Position + new Vector2( 1, 0 ) ) );
						adjacentSpaces.Add( Stage.GetSpaceAt( ParentPiece.AssignedSpace.Position + new Vector2( 0, -1 ) ) );
						adjacentSpaces.Add( Stage.GetSpaceAt( ParentPiece.AssignedSpace.Position + new Vector2( 0, 1 ) ) );

						for( int i = adjacentSpaces.Count - 1; i >= 0; i-- )
							if( adjacentSpaces[i] == null ) adjacentSpaces.RemoveAt( i );
					}

					currentSpace = ParentPiece.AssignedSpace;
				}
				
				if( currentSpace == null ) continue;

				Stage.GetAllActiveCombos( combos );

				for( int i = 0; i < combos.Count; i++ )
				{
					// Only pulsing combos that do not include this piece's own space count.
					if( !combos[i].IsPulsing || combos[i].ContainsBlock( ParentPiece.AssignedSpace ) ) continue;

					for( int j = 0; j < adjacentSpaces.Count; j ++ )
					{
						if( combos[i].ContainsBlock( adjacentSpaces[j] ) )
						{
							// A neighbor counts once while inside a combo and is forgotten
							// whenever a checked combo does not contain it, so it can count again
							// later. For example, ConstantParamA 3.0 needs three such hits.
							if( !checkedSpaces.Contains( adjacentSpaces[j] ) )
							{
								checkedSpaces.Add( adjacentSpaces[j] );
								workParamA ++;
							}
						}
						else
						{
							if( checkedSpaces.Contains( adjacentSpaces[j] ) ) checkedSpaces.Remove( adjacentSpaces[j] );
						}
					}
				}
			}

			// Once the threshold is reached, the flag blocks matching during the change effect and
			// the 0.1 s wait.
			IsPlayingEffect = true;
			ParentPiece.PlayChangeEffect();

			if( HasPieceEraseEffect ) PlayPieceEraseEffect();

			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			yield return new WaitForSeconds( 0.1f );

			// The replacement is the standard bomb piece named in the global settings.
			var bombId = ResourceManager.GlobalDatabase.GetGlobalSettings().StandardBombPieceId;
			var data = ResourceManager.CharacterDatabase.GetPiece( bombId );

			IsPlayingEffect = false;

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0870_Recovery );
			ParentPiece.SetPanel( LastValidChara, data );
		}

		private IEnumerator TickDeleteTimerEff()
		{
			// ConstantParamA is the wait passed to Stage.WaitForGameTime; a stored 500 gives 5.0.
			var timer = ConstantParamA;

			yield return StartCoroutine( Stage.WaitForGameTime( timer ) );

			IsPlayingEffect = true;
			PlayRemoveEffect();

			yield return new WaitForSeconds( 0.2f );

			IsPlayingEffect = false;
			// SetPanel(null, null) empties the piece, and a short spawn delay is queued only if
			// none is already queued.
			ParentPiece.SetPanel( null, null );

			if( !Stage.IsQueuedSpawnDelay ) Stage.SetSpawnDelay( 0.1f );
		}

		private IEnumerator TickChangeTimerEff()
		{
			var timer = ConstantParamA;

			yield return StartCoroutine( Stage.WaitForGameTime( timer ) );

			IsPlayingEffect = true;
			ParentPiece.PlayChangeEffect();

			yield return new WaitForSeconds( 0.1f );

			IsPlayingEffect = false;
			// When the timer runs out, the piece turns back into a plain piece of its last chara.
			ParentPiece.SetPanel( LastValidChara, null );
		}

		private IEnumerator TickMatchNumEff()
		{
			// Checked every frame until the effect fires once.
			while( true )
			{
				yield return null;

				// 自分と繋がってる駒の数を取得し、一定数以下だったら発動しないようにする
				var matchList = Stage.GetConnectedSameHexList( ParentPiece.AssignedSpace );
				// For example, a stored 400 gives 4.0, so only groups of four or more qualify.
				if( matchList.Count < ConstantParamA ) continue;

				// リスト内の駒が近くに駒があるかどうかを確認する
				var abort = false;
				for( var i = 0; i < matchList.Count; i++ )
				{
					if( !matchList[i].IsPieceNearSpace() ) 
					{
						abort = true;
						break;
					}
				}
				if( abort ) continue;

				// ブロックのピースリストを作り、すべての駒に発動指示を出す
				var pieces = new List<PieceBase>();
				Stage.HexToPieceList( pieces, matchList );
				for( var i = 0; i < pieces.Count; i++ )
				{
					pieces[i].PieceType.PlayMatchNumEff();
				}
				// Each piece in the group runs its own removal coroutine; the loop then ends, so
				// the effect fires only once.
				break;
			}

			yield return null;
		}

		public void PlayMatchNumEff()
		{
			StartCoroutine( PlayMatchNum() );
		}
		/// <summary>
		/// Removes this piece after a 0.1 s removal effect and blocks matching meanwhile.
		/// </summary>
		private IEnumerator PlayMatchNum()
		{
			IsPlayingEffect = true;
			PlayRemoveEffect();

			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			yield return new WaitForSeconds( 0.1f );

			IsPlayingEffect = false;

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0870_Recovery );
			ParentPiece.SetPanel( null, null );

			if( !Stage.IsQueuedSpawnDelay ) Stage.SetSpawnDelay( 0.1f );
		}

		private IEnumerator TickTimeChangeEff()
		{
			var timer = ConstantParamA;

			yield return StartCoroutine( Stage.WaitForGameTime( timer ) );

			IsPlayingEffect = true;
			ParentPiece.PlayChangeEffect();

			yield return new WaitForSeconds( 0.1f );

			IsPlayingEffect = false;
			// ConstantParamB is used raw here as a piece id, not divided by 100 as the
			// ConstantParamB property does.
			var pieceType = ResourceManager.CharacterDatabase.GetPiece( PieceData.ConstantParamB );
			ParentPiece.SetPanel( LastValidChara, pieceType );
		}

		#endregion

		#region Match Effect Routine

		/// <summary>
		/// Called with the combo that matched this piece; only three match effects do anything.
		/// </summary>
		public void ProcMatchEff( ComboData data )
		{
			if( PieceData == null ) return;

			switch( PieceData.MatchEffectId )
			{
				case EPieceEffectType.ScoreBoost:
					ProcScoreBoost( data );
					break;
				case EPieceEffectType.DurableOnMatch:
					ProcDurableOnMatch( data );
					break;
				case EPieceEffectType.ScoreBoostSplit:
					ProcScoreBoostSplit( data );
					break;
			}
		}

		private void ProcScoreBoost( ComboData data )
		{
			// Uses MatchParamB both as the bonus count, truncated (1.5 becomes 1), and as the
			// skill gauge amount, then reverts to a plain piece.
			if( data != null ) data.AddBonusScoreCount( (int)MatchParamB );
			Stage.AddAllSkillGauge( LastValidChara, MatchParamB );
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			ParentPiece.SetPanel( LastValidChara, null );
		}

		private void ProcDurableOnMatch( ComboData data )
		{
			// Each match raises the hit counter. While it is below MatchParamA, the piece
			// survives: it restarts its show state, plays the proc effect and leaves the combo so
			// it is not erased.
			workParamA++;
			if( workParamA < MatchParamA ) 
			{
				ParentPiece.ShowPulse( false );
				ParentPiece.OverridePulseTime( 0f );
				ParentPiece.StartShow();
				PlayPieceProcEffect();

				if( data != null ) data.RemovePieceFromCombo(ParentPiece);

				if( VisualModel != null )
				{
					// The animation name is the number of hits left; with MatchParamA 3.0, the
					// first hit plays "State2".
					var anim = "State"+(MatchParamA-workParamA);
					VisualModel.PlayAnim( anim );
				}

				return;
			}
		}

		private void ProcScoreBoostSplit( ComboData data )
		{
			// Unlike ScoreBoost, the bonus count comes from MatchParamA and the gauge amount from
			// MatchParamB.
			if( data != null ) data.AddBonusScoreCount( (int)MatchParamA );
			Stage.AddAllSkillGauge( LastValidChara, MatchParamB );
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			ParentPiece.SetPanel( LastValidChara, null );
		}

		#endregion

		#region Tap Event Routine

		public void ProcTapEff()
		{
			if( PieceData == null ) return;

			// Each tap kind starts its coroutine and hides the hint; HasTapEffect lists the same
			// four kinds and must stay in step with this switch.
			switch( PieceData.TapEffectId )
			{
				case EPieceEffectType.ShapeBomb:
					StartCoroutine( ProcShapeBomb() );
					Stage.HideHint(true);
                    break;
				case EPieceEffectType.PieceReturn:
					StartCoroutine( ProcPieceReturn() );
					Stage.HideHint(true);
                    break;
				case EPieceEffectType.BubbleBomb:
					StartCoroutine( ProcBubbleBomb() );
					Stage.HideHint(true);
                    break;
				case EPieceEffectType.EraseBomb:
					StartCoroutine( ProcEraseBomb() );
					Stage.HideHint(true);
                    break;
			}
		}

		public bool HasTapEffect()
		{
			if( PieceData == null ) return false;

			switch( PieceData.TapEffectId )
			{
				case EPieceEffectType.ShapeBomb: return true;
				case EPieceEffectType.PieceReturn: return true;
				case EPieceEffectType.BubbleBomb: return true;
				case EPieceEffectType.EraseBomb: return true;
			}

			return false;
		}

		private IEnumerator ProcShapeBomb()
		{
			// Taps are ignored while an effect is still playing on this piece.
			if( IsPlayingEffect ) yield break;

			Stage.ResetComboTimer( true );

			var centerPiece = PieceVisual.ParentPiece;
			var centerSpace = centerPiece.AssignedSpace;

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0860_Bomb );
			IsPlayingEffect = true;
			if( VisualModel != null ) VisualModel.PlayOpen();
			Stage.AddBombPopCount();
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			yield return null;

			// Raises the tapped piece's canvas priority by 100 for the 0.7 s bomb animation.
			centerPiece.SetCanvasPriority( centerPiece.BaseCanvasPriority + 100 );

			yield return new WaitForSeconds( 0.7f );

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0890_PieceAppear );
			// Empty spaces are kept in the list here, unlike in the erase bomb, so they can be
			// refilled below.
			var bombList = Stage.GetBestShapeList( centerSpace, TapShape, false, false );

			//eraseComboに入っているブロックは外しておく
			//吹き飛ばし不可能駒は外しておく
			for( int i = bombList.Count - 1; i >= 0; i-- )
			{
				if( bombList[i].AssignedPiece == null ) continue;

				var assignedPiece = bombList[i].AssignedPiece;

				// The tapped piece stays even if bombs cannot delete it; other such pieces are
				// dropped, and so are pieces already in a combo outside follow-up time.
				if( !assignedPiece.PieceType.DeletableByBomb && assignedPiece != centerPiece )
				{
					bombList.RemoveAt(i);
				}
				else if( !Stage.IsFollowUpTime && Stage.IsInComboList( bombList[i].AssignedPiece ) )
				{
					bombList.RemoveAt( i );
				}
			}

			for( int i = 0; i < bombList.Count; i++ )
			{
				var piece = bombList[i].AssignedPiece;

				if( piece == null ) 
				{
					// An empty space gets a free piece from the stage; if none is free, the space
					// only gets the combo handling.
					piece = Stage.GetFreePiece();
                    if( piece != null )
                    {
					    bombList[i].SetPiece( piece, true, true );
					    piece.StartShow();
                    }
				}

				// An unfinished follow-up combo covering a bombed space is cancelled.
				if( Stage.IsInFollowUpCombo( bombList[i] ) )
				{
					var combo = Stage.GetAssignedCombo( bombList[i] );
					if( combo != null && !combo.IsDone )
					{
						combo.CancelCombo();
					}
				}

				if( piece == null ) continue;

				// Every remaining piece becomes a plain piece of this bomb's last chara and is
				// marked with the bomb nullifier flag; combos are then registered.
				piece.SetPanel( LastValidChara, null );
				piece.StartShow();
				piece.SetToBombNullifier(true);
			}

			IsPlayingEffect = false;
			Stage.RegisterCombos();
		}

		private IEnumerator ProcPieceReturn()
		{
			if( IsPlayingEffect ) yield break;

			IsPlayingEffect = true;
			// Plays the change effect, waits 0.8 s, then reverts to a plain piece of its last
			// chara.
			ParentPiece.PlayChangeEffect();
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );
			yield return new WaitForSeconds( 0.8f );
			IsPlayingEffect = false;
			ParentPiece.SetPanel( LastValidChara, null );
		}

		private IEnumerator ProcBubbleBomb()
		{
			if( IsPlayingEffect ) yield break;

			Stage.ResetComboTimer( true );
			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0860_Bomb );
			
			IsPlayingEffect = true;

			// Each piece in the connected group starts its own bubble effect, staggered by 0.075 s
			// per index.
			var connectedList = Stage.GetConnectedSameHexList( ParentPiece.AssignedSpace );

			for( int i = 0; i < connectedList.Count; i++ )
			{
				var hex = connectedList[i];
				hex.AssignedPiece.PieceType.PlayBubbleBombEffect( i * 0.075f );
			}

			// For example, 4 pieces give 4 * 0.075 + 0.3 = 0.6 s, which is passed to
			// WaitAutoAttack.
			var wait = connectedList.Count * 0.075f + bubbleChangeDelay;
			Stage.WaitAutoAttack( wait );

			IsPlayingEffect = false;
		}

		public void PlayBubbleBombEffect( float delay )
		{
			StartCoroutine( PlayBubbleBomb( delay ) );
		}

		private IEnumerator PlayBubbleBomb( float delay )
		{	
			// The flag is set before the delay, so the piece cannot match while waiting.
			IsPlayingEffect = true;

			yield return new WaitForSeconds( delay );

			Stage.ResetComboTimer( true );

			PlayChangeEffect();
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );

			yield return new WaitForSeconds( bubbleChangeDelay );

			IsPlayingEffect = false;
			
			ParentPiece.SetPanel( LastValidChara, null );
		}

		private IEnumerator ProcEraseBomb()
		{
			if( IsPlayingEffect ) yield break;
			// The skill multiplier is taken from TapParamB before anything changes and is applied
			// at registration.
			var mult = TapParamB;
			Stage.ResetComboTimer( true );

			var centerPiece = PieceVisual.ParentPiece;
			var centerSpace = centerPiece.AssignedSpace;

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0860_Bomb );
			IsPlayingEffect = true;
			Stage.BossPortrait.CheckPieceEraseCondition( PieceData );			
			
			centerPiece.SetCanvasPriority( centerPiece.BaseCanvasPriority + 100 );

			// 消す組み合わせ予備用
			var eraseCombo = Stage.GetAvailableComboData();
			eraseCombo.Reset();
			eraseCombo.SetSpecialUse();

			EngineSingleton<CriAudioManager>.Instance.PlaySound( SoundId.SE_0890_PieceAppear );
			//消す駒一覧
			var bombList = Stage.GetBestShapeList( centerSpace, TapShape, true, false );

			//null指定されてるのは消さない
			//吹き飛ばし不可能駒は消さない
			//followup中でなく、コンボに入ってる駒は消さない
			for( int i = bombList.Count - 1; i >= 0; i-- )
			{
				if( bombList[i].AssignedPiece == null )
				{
					bombList.RemoveAt( i );
				}else{
					var assignedPiece = bombList[i].AssignedPiece;

					if( !assignedPiece.PieceType.DeletableByBomb && assignedPiece != centerPiece )
					{
						bombList.RemoveAt(i);
					}		
					else if( !Stage.IsFollowUpTime && Stage.IsInComboList( bombList[i].AssignedPiece ) )
					{
						bombList.RemoveAt( i );
					}
				}
			}

			var breakList = new List<ComboData>();

			// Follow-up combos covering the blast are collected now but cancelled only after
			// erasing finishes.
			for( int i = 0; i < bombList.Count; i++ )
			{
				if( Stage.IsInFollowUpCombo( bombList[i] ) )
				{
					var combo = Stage.GetAssignedCombo( bombList[i] );
					if( combo != null && !combo.IsDone )
					{
						breakList.Add( combo );
					}
				}
			}

			// Sorts the spaces by their piece's ShapeOrder, ascending, so erasing proceeds in
			// waves.
			bombList.Sort( ( HexSpace a, HexSpace b ) => { 
				var pieceA = (a.AssignedPiece == null ? 0 : a.AssignedPiece.ShapeOrder);
				var pieceB = (b.AssignedPiece == null ? 0 : b.AssignedPiece.ShapeOrder);

				return (int)(pieceA - pieceB);
			} );

			eraseCombo.AddToBlockList( bombList );
			// The pulse timer covers every wave plus 100; for example, 5 spaces with an interval
			// of 0.1 give 100.5.
			eraseCombo.SetPulseTimer( (bombList.Count * VisualData.ShapeOrderInterval) + 100 );

			var index = 0;
			var turn = -1;
			// Pieces sharing a ShapeOrder are erased together, and a change of order waits
			// ShapeOrderInterval first. For example, with orders 0, 0, 1, both 0s hide at once,
			// then after one wait the 1 hides.
			while( index < eraseCombo.BlockList.Count )
			{
				var piece = eraseCombo.BlockList[index].AssignedPiece;

				if( turn == -1 ) turn = piece.ShapeOrder;
				if( turn == piece.ShapeOrder )
				{
					piece.SetSkillErasePrefab( VisualData.EraseEffect );
					piece.PlaySkillEraseEffect();
					piece.SetToBombNullifier(true);
					piece.SetIgnoreEraseEffect( true );
					piece.StartHide();

					index++;
				}
				else
				{
					yield return new WaitForSeconds( VisualData.ShapeOrderInterval );
					turn = -1;
				}
			}

			for( int i = 0; i < breakList.Count; i++ )
			{
				// Only unfinished follow-up combos not in special use are cancelled, so the erase
				// combo itself is never cancelled.
				if( breakList[i] != null && !breakList[i].IsSpecialUse && !breakList[i].IsDone && breakList[i].IsFollowUpCombo ) 
				{
					breakList[i].CancelCombo();
				}
			}
			
			IsPlayingEffect = false;
			eraseCombo.SetSkillCombo(true);
			eraseCombo.SetSkillMultiplier(mult);
			// Registered as a skill combo with the multiplier taken at the start; CheckPulseStart
			// follows once special use is cleared.
			Stage.RegisterCombo( eraseCombo );

			eraseCombo.SetSpecialUse( false );

			Stage.CheckPulseStart();
		}

		#endregion
	}
}
