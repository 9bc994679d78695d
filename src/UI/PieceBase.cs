/*
 * Holds one board piece's state and sends its look through a PieceType component that Setup adds.
 * Setup must run first: the other members use that component, and Update does nothing while Stage
 * is null. SetPanel changes the shown character and piece data and saves the previous pair. When a
 * timer set by SetPanelTimer runs out in Update, that saved panel comes back. Pulse, follow-up,
 * bomb and erase flags are plain state that StartHide clears together. Timers count down by the
 * stage's GameTick, not frame time.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// One piece on the puzzle board: its type (PieceType), the space it sits on and its pulse / erase state
	/// </summary>
	public class PieceBase : EngineBehaviour
	{
		public GameObject PiecePrefab;
		public GameObject PieceRoot;
		public GameObject EffectRoot;

		public Sprite[] PanelBaseSprites;
		public Sprite[] PanelBaseSprites2;
		public Sprite[] PanelFollowUpSprites;
		public Sprite[] PanelFollowUpSprites2;

		public float BasePieceSize = 1f;

		public PuzzleStage Stage { get; private set; }
		public PieceType PieceType { get; private set; }
		public HexSpace AssignedSpace { get; private set; }

		public PuzzleChara CharaInfo { get { return PieceType.Chara; } }
		public PieceTypeData PieceTypeData { get { return PieceType.PieceData; } }

		public bool IsStandardType { get { return PieceType.IsStandardType; } }
		public bool IsEnemyType { get { return PieceType.IsEnemyType; } }
		public bool IsBombType { get { return PieceType.IsBombType; } }
		public bool IsElementalType { get { return PieceType.IsElementalType; } }
		public bool IsPlayingPieceEffect { get { return PieceType.IsPlayingEffect; } }

		public bool IsVisible { get; private set; }
		public bool IsPulsing { get; private set; }
		public float PulseTimer { get; private set; }
		public bool IsInFollowUpCombo { get; private set; }
		public bool IsBombReserved { get; private set; }
		public bool IsBombNullifier { get; private set; }
		public bool IgnoreEraseEffect { get; private set; }
		public int ShapeOrder { get; private set; }
		public int BaseCanvasPriority { get; private set; }
		public int CanvasPriority { get; private set; }

		private GameObject skillErasePrefab;
		private float panelTimer;
		private PuzzleChara prevChara;
		private PieceTypeData prevType;

		private static GameObject blankVisual;

		public void Setup(PuzzleStage stage, int priority)
		{
			Stage = stage;
			BaseCanvasPriority = priority;
			CanvasPriority = priority;
			// Missing roots become empty children, and a missing prefab or sprite array falls back
			// to shared blank ones, so later code finds no null roots or sprite arrays. The second
			// and follow-up arrays fall back to the base array.
			if (PieceRoot == null)
			{
				PieceRoot = new GameObject("PieceRoot");
				PieceRoot.transform.SetParent(transform, false);
			}
			if (EffectRoot == null)
			{
				EffectRoot = new GameObject("EffectRoot");
				EffectRoot.transform.SetParent(transform, false);
			}
			if (PiecePrefab == null)
				PiecePrefab = BlankVisual();
			PanelBaseSprites = PanelBaseSprites ?? BlankSprites();
			PanelBaseSprites2 = PanelBaseSprites2 ?? PanelBaseSprites;
			PanelFollowUpSprites = PanelFollowUpSprites ?? PanelBaseSprites;
			PanelFollowUpSprites2 = PanelFollowUpSprites2 ?? PanelBaseSprites;

			// Each Setup call adds another PieceType component, and the piece starts void.
			PieceType = gameObject.AddComponent<PieceType>();
			PieceType.Setup(stage, this);
			PieceType.SetVoid();
		}

		// blank stand-in for the piece art: a visual whose parts are plain objects
		private static GameObject BlankVisual()
		{
			// Built once and cached in a static field and kept across scene loads, so every piece
			// without a prefab gets the same object as its PiecePrefab.
			if (blankVisual != null)
				return blankVisual;

			var obj = new GameObject("PieceVisual");
			// Inactive, so its components don't update or render while it serves as a template.
			obj.SetActive(false);
			DontDestroyOnLoad(obj);
			var visual = obj.AddComponent<PieceVisual>();
			visual.PieceRoot = BlankChild(obj, "PieceRoot");
			visual.VisibleRoot = BlankChild(obj, "VisibleRoot");
			visual.Anim = obj.AddComponent<Animator>();
			visual.BGMesh = BlankChild(obj, "BG").AddComponent<MeshRenderer>();
			visual.CharaMesh = new MeshRenderer[] { BlankChild(obj, "Chara").AddComponent<MeshRenderer>() };
			visual.StandMesh = BlankChild(obj, "Stand").AddComponent<MeshRenderer>();
			visual.Frame = BlankChild(obj, "Frame");
			visual.CoverImage = BlankChild(obj, "Cover").AddComponent<UnityEngine.UI.Image>();
			visual.HintImage = BlankChild(obj, "Hint").AddComponent<UnityEngine.UI.Image>();
			visual.PulseImage = BlankChild(obj, "Pulse").AddComponent<UnityEngine.UI.Image>();
			visual.DisableImage = BlankChild(obj, "Disable").AddComponent<UnityEngine.UI.Image>();
			visual.AuraParticle = BlankChild(obj, "Aura").AddComponent<ParticleSystem>();
			// One slot per EPanelColor value plus one: five values give arrays of six colours, all
			// left at the default clear black.
			int colors = System.Enum.GetValues(typeof(EPanelColor)).Length + 1;
			visual.AuraColorList = new Color[colors];
			visual.AuraColorList2 = new Color[colors];
			var sizeUp = new GameObject("SizeUp");
			sizeUp.SetActive(false);
			DontDestroyOnLoad(sizeUp);
			// SizeUp is a separate root object, not a child of the visual, and it is also kept
			// across scenes.
			BlankChild(sizeUp, "Text").AddComponent<TMPro.TextMeshProUGUI>();
			visual.SizeUpEffectPrefab = sizeUp;
			blankVisual = obj;
			return blankVisual;
		}

		private static GameObject BlankChild(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static Sprite[] BlankSprites()
		{
			// A single 1×1 sprite fills every slot, sized like the colour arrays (EPanelColor
			// count plus one).
			var tex = new Texture2D(1, 1);
			var sprite = Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.zero);
			var list = new Sprite[System.Enum.GetValues(typeof(EPanelColor)).Length + 1];
			for (int i = 0; i < list.Length; i++)
				list[i] = sprite;
			return list;
		}

		public void SetAssignedSpace(HexSpace space)
		{
			AssignedSpace = space;
		}

		public void SetPosition(Vector3 pos)
		{
			transform.position = pos;
		}

		public void SetPanel(PuzzleChara chara, PieceTypeData data, bool playEffect = false)
		{
			// The current pair is saved before the change so Update can restore it. Zeroing
			// panelTimer drops any restore still pending.
			prevChara = PieceType.Chara;
			prevType = PieceType.PieceData;
			panelTimer = 0;
			// Both null clears the piece, and null data alone gives a character-only panel.
			// Otherwise the piece data is set with the given character, which may be null.
			if (data == null && chara == null)
				PieceType.SetVoid();
			else if (data == null)
				PieceType.SetCharaType(chara);
			else
				PieceType.SetPieceType(data, chara);
			if (playEffect)
				PlayChangeEffect();
		}

		// the panel goes back to what it was after the given game time
		public void SetPanelTimer(float time)
		{
			panelTimer = time;
		}

		public void StartShow()
		{
			IsVisible = true;
			PieceRoot.SetActive(true);
			PieceType.SetModelVisible(true);
		}

		public void StartHide()
		{
			// Clears every pulse, combo, bomb and erase flag and ShapeOrder, so a piece hidden and
			// later shown again by StartShow carries none of them over.
			IsVisible = false;
			IsPulsing = false;
			PulseTimer = 0;
			IsInFollowUpCombo = false;
			IsBombReserved = false;
			IsBombNullifier = false;
			IgnoreEraseEffect = false;
			ShapeOrder = 0;
			PieceType.ShowPulse(false);
			PieceRoot.SetActive(false);
		}

		public void ShowPulse(bool set, float time = 0f, bool playSound = true, bool showFrame = true)
		{
			IsPulsing = set;
			// Turning the pulse off zeroes the timer whatever time is passed. A time of 0 gives a
			// pulse with no countdown. Update counts the timer down to 0 but never turns the pulse
			// off itself.
			PulseTimer = set ? time : 0f;
			PieceType.ShowPulse(set);
			if (showFrame)
				PieceType.ShowFrame(set);
		}

		public void ShowPulsePrepare(float delay, bool set, float time)
		{
			StartCoroutine(PulsePrepare(delay, set, time));
		}

		private IEnumerator PulsePrepare(float delay, bool set, float time)
		{
			// The delay follows the stage's game time, not real time. ShowPulse then runs with its
			// defaults, so showFrame stays true.
			yield return StartCoroutine(Stage.WaitForGameTime(delay));
			ShowPulse(set, time);
		}

		public void OverridePulseTime(float time)
		{
			PulseTimer = time;
		}

		public void SetDisabled(bool set)
		{
			PieceType.SetDisabled(set);
		}

		public void SetSkillErasePrefab(GameObject prefab)
		{
			skillErasePrefab = prefab;
		}

		public void PlaySkillEraseEffect()
		{
			PieceType.PlaySkillEraseEffect(skillErasePrefab);
		}

		public void PlayChangeEffect()
		{
			// Only plays when the current visual has a change effect prefab; otherwise nothing
			// happens.
			if (PieceType.PieceVisual.ChangeEffectPrefab != null)
				PieceType.PlayChangeEffect();
		}

		public void SetFoldToPos(HexSpace space)
		{
			// A null space leaves the piece where it is.
			if (space == null)
				return;
			SetPosition(space.transform.position);
		}

		public void SetCanvasPriority(int priority)
		{
			CanvasPriority = priority;
			var pos = PieceRoot.transform.localPosition;
			// Overwrites the root's local z with the negated priority: priority 3 sets z to -3.
			pos.z = -priority;
			PieceRoot.transform.localPosition = pos;
		}

		public void SetShapeOrder(int order)
		{
			ShapeOrder = order;
		}

		public void SetToFollowUpCombo(bool set)
		{
			IsInFollowUpCombo = set;
			PieceType.ShowStand(set, false);
		}

		public void SetBombReserve(bool set)
		{
			IsBombReserved = set;
		}

		public void SetToBombNullifier(bool set)
		{
			IsBombNullifier = set;
		}

		public void SetIgnoreEraseEffect(bool set)
		{
			IgnoreEraseEffect = set;
		}

		private void Update()
		{
			if (Stage == null)
				return;
			// Example: PulseTimer 0.5 with ticks of 0.2 goes to 0.3, then 0.1, then 0 through the
			// clamp.
			float tick = Stage.GameTick;
			if (IsPulsing && PulseTimer > 0)
				PulseTimer = Mathf.Max(0, PulseTimer - tick);
			if (panelTimer > 0)
			{
				panelTimer -= tick;
				// The saved pair is restored with no effect. For example, a timer of 0.3 with
				// ticks of 0.2 restores on the second frame (0.1, then -0.1).
				if (panelTimer <= 0)
					SetPanel(prevChara, prevType);
			}
		}
	}
}
