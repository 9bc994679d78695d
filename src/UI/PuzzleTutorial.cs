/*
 * Runs three scripted battle tutorials on top of a PuzzleStage. Setup picks one by comparing the
 * stage's enemy id with three tutorial enemy ids from the global settings. It also sets the public
 * flags that other code reads (BlockControl, BlockSkills, NoBombs, FollowUpMult and the rest),
 * overrides the boss HP and creates the intro and popup objects. Each frame Update runs the tick
 * for the chosen tutorial: a step machine that shows a popup, waits for it to close or for a board
 * condition, then advances the shared step counter. The hint helpers place highlights and set
 * startTrans and endTrans, which ArrowMoveCoroutine reads to slide the pointing arrow between
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace UI
{
	/// <summary>
	/// Setup must run before Update does anything useful, because until then TutorialType stays
	/// None and no tick runs. Stage, popup and the intro banner are all assigned in Setup.
	/// </summary>
	public class PuzzleTutorial : EngineBehaviour
	{
		/// <summary>
		/// Cloned from the TutorialPopup prefab in Setup. PauseGame and nearly every step read its
		/// IsShowing.
		/// </summary>
		private TutorialPopup popup;

		public GameObject ToDoRoot;
		public GameObject ToDoMask;
		public TextMeshProUGUI ToDoText;
		public OneShotEffect GoodEffect;
		public GameObject HPHighlight;
		public GameObject TimerHighlight;
		/// <summary>
		/// Index i highlights locations[i] in SetMovePieces, so the array needs as many entries as
		/// the longest location list (five, in tutorial 1's second guided move).
		/// </summary>
		public GameObject[] PieceHighlight;
		public GameObject MoveFromHighlight;
		public GameObject MoveToHighlight;
		public GameObject TapImg;
		public GameObject Arrow;
		public GameObject FeverHighlight;
		public GameObject CharaHighlight;
		public GameObject CharaPushHighlight;
		public GameObject RushTimeHighlight;
		public GameObject MoveToRawHighlight;
		public GameObject MoveFromRawHighlight;
		public GameObject TwoCharaHighlight;
		public GameObject EnemyHighlight;

		/// <summary>
		/// Cloned in Setup and kept inactive until the Intro step of each tutorial shows it.
		/// </summary>
		private BattleTutorialIntro TutorialIntro;

		/// <summary>
		/// Sprites passed to popup.SetImage together with the matching text keys in the tick
		/// methods.
		/// </summary>
		public Sprite Image1000040;
		public Sprite Image1000060;
		public Sprite Image1000090;
		public Sprite Image1000110;
		public Sprite Image1000145;

		public Sprite Image2000011;
		public Sprite Image2000013;
		public Sprite Image2000016;
		public Sprite Image2000017;
		public Sprite Image2000021;

		public Sprite Image4000040;
		public Sprite Image4000090;
		public Sprite Image4000100;

		/// <summary>
		/// One step counter shared by all three tick methods. It is cast to ESteps1, ESteps2 or
		/// ESteps3, so step++ moves to the next enum member and each enum's member order is the
		/// order its tutorial plays in.
		/// </summary>
		private int step;
		/// <summary>
		/// Seconds left before a waiting step may proceed. Each tick subtracts Engine.GameDeltaTime
		/// while it is positive, and steps test it against zero.
		/// </summary>
		private float delay;
		private int matchCount;

		public PuzzleStage Stage { get; private set; }
		public StageInfo StageInfo { get; private set; }
		/// <summary>
		/// Arrow path endpoints read by ArrowMoveCoroutine. startTrans is the space moved from and
		/// endTrans the destination highlight. Each hint helper sets both before it activates
		/// Arrow.
		/// </summary>
		private Transform startTrans;
		private Transform endTrans;
		private float arrowTimer;
		/// <summary>
		/// Last pair suggested by FindAutoMatch or FindStandAutoMatch. When the pair changes, the
		/// arrow animation restarts from its start.
		/// </summary>
		private HexSpace prevFrom;
		private HexSpace prevTo;
		/// <summary>
		/// Set during tutorial 3's rush explanation together with Time.timeScale = 0. timeScale
		/// holds the scale to restore, and popupPos the text window position that is replaced by
		/// the centre meanwhile.
		/// </summary>
		private bool pauseGame;
		private float timeScale;
		private Vector3 popupPos;

		/// <summary>
		/// Boss HP values passed to StageInfo.OverrideBossHP in Setup, one per tutorial in order.
		/// </summary>
		[Header("敵のHP")]
		public ulong Boss1HP;
		public ulong Boss2HP;
		public ulong Boss3HP;

		[Header("チュート３のラッシュタイム")]
		public float OverrideRushTime;

		/// <summary>
		/// Arrow cycle timing in seconds: ArrowMoveTime for the slide from start to end, then
		/// ArrowHoldTime resting at the end before it jumps back.
		/// </summary>
		[Header("操作ヒントの移動時間")]
		public float ArrowMoveTime;
		public float ArrowHoldTime;
		private float timer;

		/// <summary>
		/// True while a popup is open or while tutorial 3 is paused for the rush explanation.
		/// </summary>
		public bool PauseGame { get { return popup.IsShowing || pauseGame; } }
		/// <summary>
		/// Starts true in Setup. Steps clear it only when the player is meant to act and set it
		/// again once that action is detected.
		/// </summary>
		public bool BlockControl { get; private set; }
		public bool BlockSkills { get; private set; }
		public bool BossImmunity { get; private set; }
		public bool NoBombs { get; private set; }
		public bool ShowResult { get; private set; }
		public bool ProcessBattleResult { get; private set; }
		public bool NoSkills { get; private set; }
		public float FollowUpMult { get; private set; }
		public bool AllowRot { get; private set; }
		public bool IsDone { get; private set; }
		public bool AllowRush { get; private set; }
		public bool IsIntroDone { get; private set; }

		/// <summary>
		/// Set in Setup to tut1SpawnList or tut3SpawnList1; tutorial 2 leaves it unset.
		/// </summary>
		public int[] SpawnList { get; private set; }
		/// <summary>
		/// The space the player must drag from (or tap, in tutorial 1's TapBox); FixedSwapSpace is
		/// the required destination. Both are set back to null once the expected action is seen.
		/// </summary>
		public HexSpace MoveSpace { get; private set; }
		public HexSpace FixedSwapSpace { get; private set; }


		/// <summary>
		/// Steps of tutorial 1. LostWait and VictoryWait are reached only by direct assignment from
		/// WaitKill. LostWait returns to WaitKill, while VictoryWait continues with step++ into
		/// Text140.
		/// </summary>
		private enum ESteps1
		{
			Intro,
			WaitStart,
			Text10,
			Text20,
			Text30,
			Text40,
			MovePiece,
			Text50Wait,
			Text50,
			Text60Wait,
			Text60,
			Text70,
			RespawnPieces,
			MovePiece2,
			Text80Wait,
			Text80,
			Text90Wait,
			Text90,
			Text100,
			TapBox,
			Text110Wait,
			Text110,
			Text120,
			Text130,
			WaitKill,
			LostWait,
			VictoryWait,
			Text140,
			Text145,
			End,
		}

		/// <summary>
		/// Steps of tutorial 2. Every transition is a plain step++, so the order here is the play
		/// order.
		/// </summary>
		private enum ESteps2
		{
			Intro,
			WaitStart,
			Text1,
			FeverHighlight,
			Text2,
			Text3,
			ChargeGauge,
			Text11,
			Text12,
			RespawnPieces,
			MovePiece,
			ShowMatch,
			Text13,
			Text14,
			RespawnPieces2,
			MovePiece2,
			ShowMatch2,
			Text15,
			ShowGauge,
			Text21,
			Text22,
			WaitAttack,
			Text23Wait,
			Text23,
			VictoryWait,
			Text25,
			End,
		}

		/// <summary>
		/// Steps of tutorial 3, advanced only by step++ in this order.
		/// </summary>
		private enum ESteps3
		{
			Intro,
			WaitStart,
			SetStandup,
			Text1,
			HighlightSkill,
			Text2,
			ChargeSkill,
			Text3,
			UseSkill,
			Text4Wait,
			Text4,
			Text5,
			WaitStandMode,
			WaitRush,
			Text6,
			Text7,
			Text8,
			WaitEnd,
			Text9,
			Text10,
			End,
		}

		/// <summary>マッチしたことを通知</summary>
		public void AddMatchCount(int count)
		{
			// Adds the count as given, with no check on its sign.
			matchCount += count;
		}


		public ETutorialType TutorialType { get; private set; }
		/// <summary>
		/// None is what remains when the stage's enemy matches no tutorial id; Update then ticks
		/// nothing.
		/// </summary>
		public enum ETutorialType
		{
			None,
			Tutorial1,
			Tutorial2,
			Tutorial3,
		}


		/// <summary>
		/// Call once before the first Update. The intro is created before the type branches because
		/// each branch calls TutorialIntro.SetText. The enemy id is tested against
		/// TutorialEnemy1Id, then 2, then 3, and the first match wins. With no match, only
		/// BlockControl changes among the flags, but GoodEffect, the popup and the arrow coroutine
		/// are still set up.
		/// </summary>
		public void Setup(PuzzleStage stage, StageInfo info)
		{
			Stage = stage;
			this.StageInfo = info;

			//Intro
			GameObject introObj = ResourceManager.LoadAsset<GameObject>("BattleTutorialIntro", false);
			if (introObj != null)
			{
				GameObject introClone = EngineBehaviour.InstantiateUiPrefab(introObj);
				TutorialIntro = introClone.GetComponent<BattleTutorialIntro>();
				TutorialIntro.gameObject.SetActive(false);
			}

			//チュートリアルの種類設定
			GlobalSettings global = ResourceManager.GlobalDatabase.GetGlobalSettings();
			TextDatabase text = ResourceManager.TextDatabase;

			// Control starts blocked in every tutorial.
			BlockControl = true;

			if (this.StageInfo.EnemyData.EnemyId == global.TutorialEnemy1Id)
			{
				TutorialType = ETutorialType.Tutorial1;
				SpawnList = tut1SpawnList;
				BlockSkills = true;
				ShowResult = false;
				ProcessBattleResult = false;
				NoSkills = true;
				FollowUpMult = 0;
				AllowRush = false;
				AllowRot = true;
				TutorialIntro.SetText(text.GetCommonText("Tutrial100Title"), text.GetCommonText("Tutrial100TitleSub"));
				// Replaces the enemy's HP for this battle with the inspector value.
				this.StageInfo.OverrideBossHP(Boss1HP);
			}
			else if (this.StageInfo.EnemyData.EnemyId == global.TutorialEnemy2Id)
			{
				// Tutorial 2 sets no SpawnList. It is the only branch that turns NoBombs and
				// BossImmunity on from the start, and its boss HP is later drained directly by
				// Text23Wait.
				TutorialType = ETutorialType.Tutorial2;
				BlockSkills = true;
				NoBombs = true;
				ShowResult = false;
				ProcessBattleResult = false;
				NoSkills = true;
				FollowUpMult = 1;
				BossImmunity = true;
				AllowRush = false;
				AllowRot = false;
				TutorialIntro.SetText(text.GetCommonText("Tutrial200Title"), text.GetCommonText("Tutrial200TitleSub"));
				this.StageInfo.OverrideBossHP(Boss2HP);
			}
			else if (this.StageInfo.EnemyData.EnemyId == global.TutorialEnemy3Id)
			{
				// The only branch that shows and processes the battle result and leaves NoSkills
				// false. Skills stay blocked through BlockSkills until the Text3 step.
				TutorialType = ETutorialType.Tutorial3;
				SpawnList = tut3SpawnList1;
				BlockSkills = true;
				ShowResult = true;
				ProcessBattleResult = true;
				NoSkills = false;
				AllowRush = true;
				FollowUpMult = 1.7f;
				AllowRot = true;
				TutorialIntro.SetText(text.GetCommonText("Tutrial400Title"), text.GetCommonText("Tutrial400TitleSub"));
				this.StageInfo.OverrideBossHP(Boss3HP);
			}

			GoodEffect.gameObject.SetActive(true);

			//Popup
			GameObject popupObj = ResourceManager.LoadAsset<GameObject>("TutorialPopup", false);
			if (popupObj != null)
			{
				GameObject popupClone = EngineBehaviour.InstantiateUiPrefab(popupObj);
				popup = popupClone.GetComponent<TutorialPopup>();
				popup.gameObject.SetActive(false);
			}

			// Started by name, so the coroutine method must keep this exact name. Nothing in this
			// class stops it.
			StartCoroutine("ArrowMoveCoroutine");
		}

		/// <summary>
		/// Runs exactly one tick per frame for the chosen tutorial.
		/// </summary>
		void Update()
		{
			switch (TutorialType)
			{
				case ETutorialType.Tutorial1:
					TickTutorial1();
					break;
				case ETutorialType.Tutorial2:
					TickTutorial2();
					break;
				case ETutorialType.Tutorial3:
					TickTutorial3();
					break;
			}
		}

		/// <summary>
		/// Loops forever, one pass per frame. While Arrow is inactive it only resets arrowTimer, so
		/// each new hint starts from the beginning of its slide. Example with ArrowMoveTime 1 and
		/// ArrowHoldTime 0.5: at 0.25 s the arrow is a quarter of the way along; from 1 s to 1.5 s
		/// it sits at the end; past 1.5 s it snaps back to the start and the timer restarts.
		/// </summary>
		private IEnumerator ArrowMoveCoroutine()
		{
			while (true)
			{
				yield return null;
				if (!Arrow.activeSelf)
				{
					arrowTimer = 0;
					continue;
				}

				// The same offset is added to both endpoints, so the path keeps its length and
				// direction and is only shifted. The arrow keeps its own z.
				Vector3 offset = new Vector3(30, -50, 0);
				Vector3 start = new Vector3(startTrans.position.x, startTrans.position.y, Arrow.transform.position.z) + offset;
				Vector3 end = new Vector3(endTrans.position.x, endTrans.position.y, Arrow.transform.position.z) + offset;

				arrowTimer += Engine.GameDeltaTime;
				if (arrowTimer < ArrowMoveTime)
				{
					float t = arrowTimer / ArrowMoveTime;
					Arrow.transform.position = Vector3.Lerp(start, end, t);
				}
				else if (arrowTimer >= ArrowMoveTime && arrowTimer < ArrowMoveTime + ArrowHoldTime)
				{
					Arrow.transform.position = end;
				}
				else
				{
					arrowTimer = 0;
					Arrow.transform.position = start;
				}
			}
		}


		#region チュートリアル共通の便利メソッド

		/// <summary>
		/// Destination cells tried in this order by FindStandAutoMatch. The first one holding
		/// another character's piece that is not in a combo becomes the hint target.
		/// </summary>
		private Vector2[] standMoveList = new Vector2[]
		{
			new Vector2(4, 3),
			new Vector2(4, 2),
			new Vector2(4, 4),
			new Vector2(3, 4),
			new Vector2(2, 4),
			new Vector2(4, 1),
			new Vector2(3, 1),
			new Vector2(2, 1),
			new Vector2(1, 1),
			new Vector2(1, 2),
			new Vector2(1, 3),
			new Vector2(1, 4),
		};

		//locations: 消去対象のピース位置
		//from: 移動開始位置
		//dest: 移動先位置
		private void SetMovePieces(Vector2[] locations, Vector2 from, Vector2 dest)
		{
			// Both from and every location must hold a piece, because their AssignedPiece is read.
			// The arrow and the from-highlight are parented to the dragged piece's PieceRoot, so
			// they follow it while it moves.
			MoveSpace = Stage.GetSpaceAt(from);

			Arrow.SetActive(true);
			Arrow.transform.SetParent(MoveSpace.AssignedPiece.PieceRoot.transform);
			Arrow.transform.localPosition = new Vector3(50, 20, -505);

			MoveFromHighlight.SetActive(true);
			MoveFromHighlight.transform.SetParent(MoveSpace.AssignedPiece.PieceRoot.transform);
			MoveFromHighlight.transform.localPosition = new Vector3(50, -50, -500);

			// The arrow path starts at the board space, not the piece, so its start stays fixed
			// while the piece is dragged.
			startTrans = MoveSpace.transform;

			// Cleared and refilled in the same order as locations, so the calling step can test
			// moveSpaces[0] or moveSpaces[1] for a formed combo.
			moveSpaces.Clear();
			for (int i = 0; i < locations.Length; i++)
			{
				HexSpace space = Stage.GetSpaceAt(locations[i]);
				PieceHighlight[i].SetActive(true);
				PieceHighlight[i].transform.position = space.AssignedPiece.transform.position;

				// The world position is set first, then local z is forced to -100. This keeps the
				// highlight over the piece but at a fixed depth under its own parent.
				Vector3 pos = PieceHighlight[i].transform.localPosition;
				pos.z = -100;
				PieceHighlight[i].transform.localPosition = pos;

				moveSpaces.Add(space);
			}

			FixedSwapSpace = Stage.GetSpaceAt(dest);
			MoveToHighlight.SetActive(true);
			MoveToHighlight.transform.position = FixedSwapSpace.transform.position;

			Vector3 lpos = MoveToHighlight.transform.localPosition;
			lpos.z = -100;
			MoveToHighlight.transform.localPosition = lpos;

			// The arrow ends at the destination highlight, and endTrans keeps pointing there until
			// another helper replaces it.
			endTrans = MoveToHighlight.transform;


			// Releasing matching and control last hands the move to the player. The calling step
			// then waits for a combo on moveSpaces.
			Stage.SetBlockMatching(false);

			BlockControl = false;
		}

		private void FindAutoMatch()
		{
			// Asks for a suggestion only while the board is idle, with no active combos and every
			// piece stable. Otherwise from and to stay null and the else branch hides all three
			// hint objects, so hints vanish during cascades and return once the board settles.
			HexSpace from = null;
			HexSpace to = null;

			if (Stage.GetAllActiveCombos().Count == 0 && Stage.AllPiecesStable())
			{
				Stage.GetAutoMatchSuggestion(out from, out to);
			}

			if (from != null && to != null)
			{
				// The hint is re-placed every frame, so the arrow timer is reset only when the
				// suggested pair actually changes.
				if ((prevFrom != from) || (prevTo != to))
				{
					arrowTimer = 0;
					prevFrom = from;
					prevTo = to;
				}

				MoveFromRawHighlight.SetActive(true);
				MoveFromRawHighlight.transform.SetParent(from.AssignedPiece.PieceRoot.transform);
				MoveFromRawHighlight.transform.localPosition = new Vector3(50, -50, -500);
				MoveFromRawHighlight.transform.localScale = Vector3.one;

				startTrans = from.transform;

				MoveToRawHighlight.SetActive(true);
				// The target highlight takes the destination piece's position and then a fixed
				// local z, the same way SetMovePieces places MoveToHighlight.
				MoveToRawHighlight.transform.position = to.AssignedPiece.transform.position;

				Vector3 pos = MoveToRawHighlight.transform.localPosition;
				pos.z = -100;
				MoveToRawHighlight.transform.localPosition = pos;

				endTrans = MoveToRawHighlight.transform;

				Arrow.SetActive(true);
				Arrow.transform.SetParent(from.AssignedPiece.PieceRoot.transform);
				Arrow.transform.localPosition = new Vector3(50, 20, -600);
				Arrow.transform.localScale = Vector3.one;
			}
			else
			{
				Arrow.SetActive(false);
				MoveFromRawHighlight.SetActive(false);
				MoveToRawHighlight.SetActive(false);
			}
		}

		private void FindStandAutoMatch()
		{
			// Hint for tutorial 2's phase where only main-character pieces spawn: from is a
			// main-character piece not in a combo, and to is the first standMoveList cell holding
			// another character's piece outside any combo.
			HexSpace from = null;
			HexSpace to = null;

			// Scans backwards and takes from only while it is still null, so the highest-index
			// eligible space wins. Any flipping piece met during the scan clears from and stops
			// the scan. That hides the hint for this frame even if a candidate had already been
			// found.
			for (int i = Stage.HexList.Length - 1; i >= 0; i--)
			{
				if (Stage.HexList[i].AssignedPiece == null)
					continue;

				if (Stage.HexList[i].AssignedPiece.PieceType.PieceVisual.IsFlipping)
				{
					from = null;
					break;
				}

				//メインキャラが対象
				if (Stage.HexList[i].AssignedPiece.CharaInfo != Stage.MainCharaInfo)
					continue;

				if (Stage.IsInComboList(Stage.HexList[i]))
					continue;

				if (from == null)
				{
					from = Stage.HexList[i];
				}
			}

			for (int i = 0; i < standMoveList.Length; i++)
			{
				// A null space is skipped along with empty cells, main-character pieces and pieces
				// in combos.
				HexSpace space = Stage.GetSpaceAt(standMoveList[i], false);
				if (space == null || space.AssignedPiece == null || space.AssignedPiece.CharaInfo == Stage.MainCharaInfo)
					continue;

				if (Stage.IsInComboList(space))
					continue;

				to = space;
				break;
			}

			// From here the placement is the same as in FindAutoMatch; only the way from and to
			// are chosen differs.
			if (from != null && to != null)
			{
				if ((prevFrom != from) || (prevTo != to))
				{
					arrowTimer = 0;
					prevFrom = from;
					prevTo = to;
				}


				MoveFromRawHighlight.SetActive(true);
				MoveFromRawHighlight.transform.SetParent(from.AssignedPiece.PieceRoot.transform);
				MoveFromRawHighlight.transform.localPosition = new Vector3(50, -50, -500);
				MoveFromRawHighlight.transform.localScale = Vector3.one;

				startTrans = from.transform;

				MoveToRawHighlight.SetActive(true);
				MoveToRawHighlight.transform.position = to.AssignedPiece.transform.position;

				Vector3 pos = MoveToRawHighlight.transform.localPosition;
				pos.z = -100;
				MoveToRawHighlight.transform.localPosition = pos;

				endTrans = MoveToRawHighlight.transform;

				Arrow.SetActive(true);
				Arrow.transform.SetParent(from.AssignedPiece.PieceRoot.transform);
				Arrow.transform.localPosition = new Vector3(50, 20, -600);
				Arrow.transform.localScale = Vector3.one;
			}
			else
			{
				Arrow.SetActive(false);
				MoveFromRawHighlight.SetActive(false);
				MoveToRawHighlight.SetActive(false);
			}
		}

		#endregion




		#region チュートリアル攻撃 != チュートリアル

		/// <summary>
		/// Initial spawn order for tutorial 1, exposed through SpawnList. The fixed coordinates of
		/// the guided moves depend on the board these values produce, so editing an entry can
		/// misplace the hints.
		/// </summary>
		private int[] tut1SpawnList = new int[]
		{
			5, 4, 5, 3, 3, 2, 1, 2, 0, 0, 1, 1, 5, 1, 4, 0, 5, 4, 4, 3, 2, 5, 1, 2, 2, 1, 4, 1, 3, 3, 5, 5, 2, 0, 2, 1,
		};
		/// <summary>
		/// Passed to Stage.SetRespawnList at Text70, before the second guided move.
		/// </summary>
		private int[] tut1SpawnList2 = new int[]
		{
			5, 4, 1, 2, 3, 2, 3, 2, 0, 3, 1, 1, 1, 0, 4, 0, 0, 4, 4, 3, 0, 4, 5, 2, 0, 4, 3, 1, 0, 3, 1, 5, 2, 4, 2, 1,
		};

		/// <summary>
		/// Spaces highlighted by the last SetMovePieces call, in location order.
		/// </summary>
		private List<HexSpace> moveSpaces = new List<HexSpace>();

		/// <summary>
		/// Both countdowns run before the switch, so a delay set by one step is already reduced
		/// when the next frame tests it.
		/// </summary>
		private void TickTutorial1()
		{
			if (delay > 0)
				delay -= Engine.GameDeltaTime;

			if (timer > 0)
				timer -= Engine.GameDeltaTime;


			switch ((ESteps1)step)
			{
				// Waits until the stage is ready and the loading window is gone, then shows the
				// intro and blocks matching.
				case ESteps1.Intro:
					if (Stage.IsGameReady() && !UIManager.LoadingWindow.IsActive)
					{
						TutorialIntro.gameObject.SetActive(true);
						Stage.SetBlockMatching(true);
						step++;
					}
					break;

				case ESteps1.WaitStart:
					if (!IsIntroDone && TutorialIntro.IsAnimDone)
					{
						TutorialIntro.gameObject.SetActive(false);
						IsIntroDone = true;
					}

					// delay is held at 0.05 while the battle is not Playing, so the first popup
					// appears only after Playing has lasted 0.05 s of game time. The intro banner
					// is dismissed on its own whenever its animation finishes.
					if (Stage.ClearState != PuzzleStage.EClearState.Playing)
					{
						delay = 0.05f;
					}
					else if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0010"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text10:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0020"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text20:
					if (!popup.IsShowing)
					{
						TwoCharaHighlight.SetActive(true);
						// Places the highlight halfway between the first two models, raised by 50
						// units, so Stage.Models needs at least two entries.
						TwoCharaHighlight.transform.position = Vector3.Lerp(Stage.Models[0].transform.position, Stage.Models[1].transform.position, 0.5f);
						TwoCharaHighlight.transform.position += new Vector3(0, 50, 0);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0030"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text30:
					if (!popup.IsShowing)
					{
						TwoCharaHighlight.SetActive(false);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0040"));
						popup.SetImage(Image1000040);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text40:
					if (!popup.IsShowing)
					{
						BlockControl = false;


						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial100ToDo0010");

						Vector2[] move = new Vector2[]
						{
							new Vector2(2, 1),
							new Vector2(3, 1),
							new Vector2(3, 2),
						};

						// First guided move: drag from (3,5) to (3,3). Success is checked on
						// moveSpaces[0], the space at (2,1).
						SetMovePieces(move, new Vector2(3, 5), new Vector2(3, 3));
						step++;
					}
					break;

				case ESteps1.MovePiece:
					// Every frame, any drag that did not start on the guided piece is cancelled.
					// Battle time is held at its maximum and the stop-spawn timer set to 1.
					if (Stage.TouchPiece != MoveSpace.AssignedPiece)
					{
						Stage.CancelDrag();
					}

					Stage.SetBattleTime(Stage.MaxBattleTime);
					Stage.SetStopSpawnTimer(1);

					ComboData combo = Stage.GetAssignedCombo(moveSpaces[0]);
					// Success needs a combo on the first highlighted space that is already
					// pulsing, not merely assigned. Tutorial 2's moves accept any assigned combo.
					if (combo != null && combo.IsPulsing)
					{
						//到達
						GoodEffect.PlayEffect(1);
						BlockControl = true;
						Stage.CancelDrag();

						for (int i = 0; i < PieceHighlight.Length; i++)
						{
							PieceHighlight[i].SetActive(false);
						}
						Arrow.SetActive(false);

						MoveSpace = null;
						MoveFromHighlight.SetActive(false);

						FixedSwapSpace = null;
						MoveToHighlight.SetActive(false);

						// Gives the match 1.7 s to play out before the HP popup, and sets the
						// stop-spawn timer to 2 once more.
						delay = 1.7f;
						Stage.SetStopSpawnTimer(2);
						step++;
					}
					break;

				case ESteps1.Text50Wait:
					if (delay <= 0)
					{
						HPHighlight.SetActive(true);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0050"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text50:
					if (!popup.IsShowing)
					{
						HPHighlight.SetActive(false);
						// After the popup, the stop-spawn value drops to 0.001 and matching is
						// blocked. Text60Wait then waits until every piece has settled.
						Stage.SetStopSpawnTimer(0.001f);
						Stage.SetBlockMatching(true);
						step++;
					}
					break;

				case ESteps1.Text60Wait:
					if (Stage.AllPiecesStable())
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0060"));
						popup.SetImage(Image1000060);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text60:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0070"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text70:
					if (!popup.IsShowing)
					{
						// The new respawn list is set before RespawnPieces waits for the board to
						// settle and places the second move.
						Stage.SetRespawnList(tut1SpawnList2);
						BlockControl = true;
						Stage.CancelDrag();

						step++;
					}
					break;

				case ESteps1.RespawnPieces:
					Stage.SetBattleTime(Stage.MaxBattleTime);

					if (Stage.AllPiecesStable())
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial100ToDo0020");


						Vector2[] move2 = new Vector2[]
						{
							new Vector2(2, 1),
							new Vector2(1, 2),
							new Vector2(3, 2),
							new Vector2(4, 2),
							new Vector2(2, 3),
						};

						// Second guided move, from (4,4) to (2,2) with five highlighted pieces.
						// Success is checked on moveSpaces[1], the space at (1,2).
						SetMovePieces(move2, new Vector2(4, 4), new Vector2(2, 2));
						step++;
					}
					break;

				case ESteps1.MovePiece2:
					if (Stage.TouchPiece != MoveSpace.AssignedPiece)
					{
						Stage.CancelDrag();
					}

					Stage.SetBattleTime(Stage.MaxBattleTime);
					Stage.SetStopSpawnTimer(1);

					ComboData combo2 = Stage.GetAssignedCombo(moveSpaces[1]);
					if (combo2 != null && combo2.IsPulsing)
					{
						GoodEffect.PlayEffect(1);
						Stage.SetBlockMatching(true);
						BlockControl = true;
						Stage.CancelDrag();

						for (int i = 0; i < PieceHighlight.Length; i++)
						{
							PieceHighlight[i].SetActive(false);
						}
						Arrow.SetActive(false);

						MoveSpace = null;
						MoveFromHighlight.SetActive(false);

						FixedSwapSpace = null;
						MoveToHighlight.SetActive(false);

						// A 2.2 s wait, longer than after the first move. Text80Wait then calls
						// StartSpawnMode.
						delay = 2.2f;

						step++;
					}
					break;

				case ESteps1.Text80Wait:
					if (delay <= 0)
					{
						Stage.StartSpawnMode();
						HPHighlight.SetActive(true);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0080"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text80:
					// While the HP popup is open, control and matching are forced off on every
					// frame, not just once.
					BlockControl = true;
					Stage.CancelDrag();
					Stage.SetBlockMatching(true);

					if (!popup.IsShowing)
					{
						HPHighlight.SetActive(false);

						moveSpaces.Clear();

						// The tap lesson reuses MoveSpace for the space at (2,3) and sets
						// FixedSwapSpace to that same space. TapImg and the highlight are
						// reparented to this object instead of to the piece.
						MoveSpace = Stage.GetSpaceAt(new Vector2(2, 3));
						TapImg.SetActive(true);
						TapImg.transform.SetParent(transform);
						TapImg.transform.position = MoveSpace.transform.position + new Vector3(30, -40, 0);

						Vector3 pos = TapImg.transform.localPosition;
						pos.z = -105;
						TapImg.transform.localPosition = pos;


						MoveFromHighlight.SetActive(true);
						MoveFromHighlight.transform.SetParent(transform);
						MoveFromHighlight.transform.position = MoveSpace.transform.position;

						pos = MoveFromHighlight.transform.localPosition;
						pos.z = -100;
						MoveFromHighlight.transform.localPosition = pos;

						FixedSwapSpace = MoveSpace;
						
						delay = 0.5f;
						step++;
					}
					break;

				case ESteps1.Text90Wait:
					if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0090"));
						popup.SetImage(Image1000090);
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text90:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0100"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text100:
					if (!popup.IsShowing)
					{
						BossImmunity = true;

						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial100ToDo0030");

						Stage.SetBlockMatching(true);
						BlockControl = false;

						step++;
					}
					break;


				// Holds battle time and cancels touches on any other piece. The tap hints hide
				// once the piece at MoveSpace plays its effect, and GoodEffect replays only after
				// its last run is complete. While that space holds a bomb-type piece, delay is
				// reset to 0.5 and the step exits before touching matching. Once it does not,
				// matching stays unblocked until delay runs out. Then matching is blocked again,
				// and the step advances when no combos remain.
				case ESteps1.TapBox:
					Stage.SetBattleTime(Stage.MaxBattleTime);

					if (Stage.TouchPiece != MoveSpace.AssignedPiece)
					{
						Stage.CancelDrag();
					}
					if (MoveSpace.AssignedPiece != null)
					{
						if (MoveSpace.AssignedPiece.IsPlayingPieceEffect)
						{
							TapImg.SetActive(false);
							MoveFromHighlight.SetActive(false);

							if (GoodEffect.IsComplete)
							{
								GoodEffect.PlayEffect(1);
							}
						}
						if (MoveSpace.AssignedPiece.IsBombType)
						{
							delay = 0.5f;
							break;
						}
					}

					Stage.SetBlockMatching(false);
					if (delay > 0)
						break;

					Stage.SetBlockMatching(true);
					if (Stage.GetAllActiveCombos().Count == 0)
					{
						BlockControl = true;
						Stage.CancelDrag();
						FixedSwapSpace = null;

						delay = 0.5f;
						step++;
					}
					break;

				case ESteps1.Text110Wait:
					if (delay <= 0)
					{
						Stage.SetBattleTime(Stage.MaxBattleTime);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0110"));
						popup.SetImage(Image1000110);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps1.Text110:
					if (!popup.IsShowing)
					{
						TimerHighlight.SetActive(true);
						// TimerHighlight and EnemyHighlight are moved onto the time gauge and boss
						// portrait at the moment they are shown.
						TimerHighlight.transform.position = Stage.TimeGauge.transform.position;

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0120"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text120:
					if (!popup.IsShowing)
					{
						TimerHighlight.SetActive(false);
						EnemyHighlight.SetActive(true);
						EnemyHighlight.transform.position = Stage.BossPortraitRoot.transform.position;
						EnemyHighlight.transform.position += new Vector3(0, 50, 0);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0130"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text130:
					if (!popup.IsShowing)
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial100ToDo0040");

						EnemyHighlight.SetActive(false);
						// The real fight begins: control and boss damage are allowed again, and
						// RestartBattle resets the battle before WaitKill watches it.
						BlockControl = false;
						BossImmunity = false;

						Stage.SetBlockMatching(false);
						Stage.RestartBattle();

						step++;
					}
					break;

				// Shows auto-match hints whenever the player is not touching, and forces
				// ShowResult false each frame. A loss shows a retry popup and jumps to LostWait; a
				// boss life of zero or less jumps to VictoryWait. The loss test comes first, so a
				// frame where both hold ends in LostWait.
				case ESteps1.WaitKill:

					if (Stage.TouchState == PuzzleStage.ETouchState.None)
					{
						FindAutoMatch();
					}

					ShowResult = false;
					if (Stage.ClearState == PuzzleStage.EClearState.LostWait)
					{
						Arrow.SetActive(false);
						MoveFromRawHighlight.SetActive(false);
						MoveToRawHighlight.SetActive(false);
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0150"));
						popup.ShowBlackBG(true);
						step = (int)ESteps1.LostWait;
					}
					else if (Stage.BossPortrait.Life <= 0)
					{
						Arrow.SetActive(false);
						MoveFromRawHighlight.SetActive(false);
						MoveToRawHighlight.SetActive(false);
						GoodEffect.PlayEffect(1);
						step = (int)ESteps1.VictoryWait;
					}
					break;

				// After the retry popup closes, the battle and its BGM restart and control returns
				// to WaitKill. This loop repeats until the boss is beaten.
				case ESteps1.LostWait:
					if (!popup.IsShowing)
					{
						Stage.RestartBattle();
						CriAudioManager.Instance.StopBGM();
						CriAudioManager.Instance.PlayBGM(SoundId.BGM_05_Battle);
						step = (int)ESteps1.WaitKill;
					}
					break;

				// delay was last set before Text110Wait and is already used up, so this step turns
				// ShowResult on and waits for ClearWait and a finished battle end window.
				case ESteps1.VictoryWait:
					if (delay <= 0)
					{
						ShowResult = true;

						if (Stage.ClearState == PuzzleStage.EClearState.ClearWait)
						{
							PuzzleScene battle = Engine.SceneBase as PuzzleScene;
							// The end window may not exist yet, so the step retries on later
							// frames until it does.
							if (battle.BattleEndWindow == null)
								break;

							if (battle.BattleEndWindow.IsVisible && battle.BattleEndWindow.IsDone)
							{
								popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0140"));
								popup.ShowBlackBG(false);
								step++;
							}
						}
					}
					break;

				case ESteps1.Text140:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial100Text0145"));
						popup.SetImage(Image1000145);
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps1.Text145:
					if (!popup.IsShowing)
					{
						step++;
					}
					break;

				// Unlike the other two tutorials, End here also waits for the popup to close
				// before it sets IsDone. The step stays at End afterward.
				case ESteps1.End:
					if (!popup.IsShowing)
					{
						IsDone = true;
					}
					break;
			}
		}

		#endregion



		#region チュートリアル規制 != チュートリアル

		/// <summary>
		/// Respawn lists set at Text12 and Text14, one before each guided move of tutorial 2.
		/// </summary>
		private int[] tut2SpawnList1 = new int[]
		{
			5, 4, 5, 3, 3, 2, 1, 0, 3, 2, 0, 1, 5, 0, 0, 1, 3, 4, 4, 1, 2, 3, 0, 2, 2, 4, 5, 1, 3, 3, 5, 5, 2, 4, 0, 1,
		};
		private int[] tut2SpawnList2 = new int[]
		{
			0, 0, 5, 3, 3, 2, 1, 2, 3, 4, 1, 0, 5, 4, 0, 2, 0, 4, 4, 3, 0, 0, 1, 2, 2, 0, 2, 1, 3, 3, 5, 0, 2, 4, 0, 1,
		};

		/// <summary>
		/// Same countdown and step pattern as tutorial 1. From Text11 to ShowMatch2, each step
		/// resets follow-up time to FollowUpActiveTime every frame, so follow-up mode cannot run
		/// out while popups are read or moves are made.
		/// </summary>
		private void TickTutorial2()
		{
			if (delay > 0)
				delay -= Engine.GameDeltaTime;

			if (timer > 0)
				timer -= Engine.GameDeltaTime;


			switch ((ESteps2)step)
			{
				case ESteps2.Intro:
					if (Stage.IsGameReady() && !UIManager.LoadingWindow.IsActive)
					{
						TutorialIntro.gameObject.SetActive(true);
						Stage.SetBlockMatching(true);
						Stage.CancelDrag();
						step++;
					}
					break;

				case ESteps2.WaitStart:
					if (!IsIntroDone && TutorialIntro.IsAnimDone)
					{
						TutorialIntro.gameObject.SetActive(false);
						IsIntroDone = true;
					}

					if (Stage.ClearState != PuzzleStage.EClearState.Playing)
					{
						delay = 0.05f;
					}
					else if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0010"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text1:
					if (!popup.IsShowing)
					{
						FeverHighlight.SetActive(true);

						// Calls CountFollowUpGauge with 1 each frame until FollowUpCounter is no
						// more than half of FollowUpActiveCount, using integer division (an active
						// count of 7 gives a limit of 3). Only then does the 1 s highlight wait
						// begin.
						if (Stage.FollowUpCounter > Stage.FollowUpActiveCount / 2)
						{
							Stage.CountFollowUpGauge(1, null, Vector3.zero, 0, false, false);
						}
						else
						{
							delay = 1.0f;
							step++;
						}
					}
					break;

				case ESteps2.FeverHighlight:
					if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0011"));
						popup.SetImage(Image2000011);
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps2.Text2:
					if (!popup.IsShowing)
					{
						FeverHighlight.SetActive(false);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0012"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text3:
					if (!popup.IsShowing)
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial200ToDo0010");

						AllowRot = false;
						step++;
					}
					break;

				// FollowUpMult is 2 during this step and returns to 1 once follow-up time is under
				// way. Until then, or while the fever start is showing, matching and control
				// follow IsFollowUpTime and delay is held at 0.3. As a result, the explanation
				// opens 0.3 s after the fever start display ends.
				case ESteps2.ChargeGauge:
					if (Stage.TouchState == PuzzleStage.ETouchState.None)
					{
						FindAutoMatch();
					}

					FollowUpMult = 2;
					Stage.SetBattleTime(Stage.MaxBattleTime);
					if (!Stage.IsFollowUpTime || Stage.IsFeverStartShowing)
					{
						Stage.SetBlockMatching(Stage.IsFollowUpTime);
						BlockControl = Stage.IsFollowUpTime;

						if (Stage.IsFeverStartShowing)
						{
							Stage.SetFollowUpTime(Stage.FollowUpActiveTime);
						}


						if (GoodEffect.IsComplete && Stage.IsFollowUpCharged)
						{
							GoodEffect.PlayEffect(1);
						}

						delay = 0.3f;
					}
					else
					{
						MoveFromRawHighlight.SetActive(false);
						MoveToRawHighlight.SetActive(false);
						Arrow.SetActive(false);

						// Hints are cleared, the board is frozen and follow-up time is pinned each
						// frame until the popup opens.
						Stage.SetFollowUpTime(Stage.FollowUpActiveTime);
						Stage.SetBlockMatching(true);
						BlockControl = true;
						FollowUpMult = 1;
						Stage.CancelDrag();

						if (delay <= 0)
						{
							ToDoRoot.SetActive(false);

							popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0013"));
							popup.SetImage(Image2000013);
							popup.ShowBlackBG(true);
							step++;
						}
					}
					break;

				case ESteps2.Text11:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0014"));
						popup.ShowBlackBG(true);
						// AllowRot has been false for this tutorial since Setup and is turned on
						// here, before the guided moves.
						AllowRot = true;
						step++;
					}
					break;

				case ESteps2.Text12:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (!popup.IsShowing)
					{
						Stage.SetRespawnList(tut2SpawnList1);
						step++;
					}
					break;

				case ESteps2.RespawnPieces:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (Stage.AllPiecesStable())
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial200ToDo0020");

						Vector2[] move = new Vector2[]
						{
							new Vector2(1, 1),
							new Vector2(1, 2),
							new Vector2(2, 2),
						};

						// First guided move of tutorial 2, from (4,3) to (2,3). Any combo on
						// moveSpaces[0], the space at (1,1), counts as success.
						SetMovePieces(move, new Vector2(4, 3), new Vector2(2, 3));
						step++;
					}
					break;

				case ESteps2.MovePiece:
					if (Stage.TouchPiece != MoveSpace.AssignedPiece)
					{
						Stage.CancelDrag();
					}

					Stage.SetBattleTime(Stage.MaxBattleTime);
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					ComboData combo = Stage.GetAssignedCombo(moveSpaces[0]);
					if (combo != null)
					{
						//到達
						GoodEffect.PlayEffect(1);

						for (int i = 0; i < PieceHighlight.Length; i++)
						{
							PieceHighlight[i].SetActive(false);
						}
						Arrow.SetActive(false);

						MoveSpace = null;
						MoveFromHighlight.SetActive(false);

						FixedSwapSpace = null;
						MoveToHighlight.SetActive(false);

						// Matching is blocked again at once, and the 1.5 s delay lets the combo
						// play before the next popup.
						Stage.SetBlockMatching(true);
						BlockControl = true;
						Stage.CancelDrag();

						delay = 1.5f;
						step++;
					}
					break;

				case ESteps2.ShowMatch:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (delay <= 0)
					{
						ToDoRoot.SetActive(false);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0015"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text13:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0016"));
						popup.SetImage(Image2000016);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text14:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (!popup.IsShowing)
					{
						Stage.SetRespawnList(tut2SpawnList2);
						step++;
					}
					break;

				case ESteps2.RespawnPieces2:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (Stage.AllPiecesStable())
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial200ToDo0030");

						Vector2[] move2 = new Vector2[]
						{
							new Vector2(2, 2),
							new Vector2(2, 3),
							new Vector2(3, 3),
						};

						// Second move, from (4,2) to (3,2), checked on moveSpaces[0] at (2,2).
						// Unlike the first move, matching is not blocked on success here;
						// ShowMatch2 blocks it when its delay ends.
						SetMovePieces(move2, new Vector2(4, 2), new Vector2(3, 2));
						step++;
					}
					break;

				case ESteps2.MovePiece2:
					if (Stage.TouchPiece != MoveSpace.AssignedPiece)
					{
						Stage.CancelDrag();
					}

					Stage.SetBattleTime(Stage.MaxBattleTime);
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					ComboData combo2 = Stage.GetAssignedCombo(moveSpaces[0]);
					if (combo2 != null)
					{
						//到達
						GoodEffect.PlayEffect(1);

						for (int i = 0; i < PieceHighlight.Length; i++)
						{
							PieceHighlight[i].SetActive(false);
						}
						Arrow.SetActive(false);

						MoveSpace = null;
						MoveFromHighlight.SetActive(false);

						FixedSwapSpace = null;
						MoveToHighlight.SetActive(false);

						BlockControl = true;
						Stage.CancelDrag();

						delay = 1.5f;
						step++;
					}
					break;

				case ESteps2.ShowMatch2:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (delay <= 0)
					{
						ToDoRoot.SetActive(false);
						Stage.SetBlockMatching(true);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0017"));
						popup.SetImage(Image2000017);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text15:
					if (!popup.IsShowing)
					{
						FeverHighlight.SetActive(true);
						delay = 1.5f;

						BlockControl = true;
						Stage.CancelDrag();
						Stage.SetBlockMatching(true);

						step++;
					}
					break;

				case ESteps2.ShowGauge:
					if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0018"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps2.Text21:
					if (!popup.IsShowing)
					{
						FeverHighlight.SetActive(false);

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0019"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps2.Text22:
					if (!popup.IsShowing)
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial200ToDo0040");

						Stage.SetBlockMatching(false);
						// Fifteen spawn entries, all MainCharaInfo. This is the board
						// FindStandAutoMatch expects when it looks for a main-character piece to
						// move.
						List<PuzzleChara> list = new List<PuzzleChara>();
						for (int i = 0; i < 15; i++)
						{
							list.Add(Stage.MainCharaInfo);
						}
						Stage.SetSpawnList(list);

						BlockControl = false;
						step++;
					}
					break;

				// While FollowUpTimer is positive, hints come from FindStandAutoMatch; otherwise
				// they are hidden. The step holds until neither IsFollowUpTime nor
				// IsWaitFollowUpEnd is true, then blocks matching, plays GoodEffect and waits 0.3
				// s.
				case ESteps2.WaitAttack:
					if (Stage.FollowUpTimer > 0)
					{
						FindStandAutoMatch();
					}
					else
					{
						Arrow.SetActive(false);
						MoveFromRawHighlight.SetActive(false);
						MoveToRawHighlight.SetActive(false);
					}

					if (Stage.IsFollowUpTime || Stage.IsWaitFollowUpEnd)
						break;

					Arrow.SetActive(false);
					MoveFromRawHighlight.SetActive(false);
					MoveToRawHighlight.SetActive(false);

					Stage.SetBlockMatching(true);

					delay = 0.3f;

					GoodEffect.PlayEffect(1);
					step++;
					break;

				case ESteps2.Text23Wait:
					if (delay <= 0)
					{
						GlobalSettings global = ResourceManager.GlobalDatabase.GetGlobalSettings();
						// Once delay has run out, boss life drops by 100 per frame and is clamped
						// at 0; a life of 250 reads 150, 50, then 0 over three frames. The step
						// keeps draining until ClearPrepare, then hides the boss HP and to-do UI
						// and shows the win popup.
						if (Stage.BossPortrait.Life > 100)
						{
							Stage.BossPortrait.SetLife(Stage.BossPortrait.Life - 100);
						}
						else
						{
							Stage.BossPortrait.SetLife(0);
						}

						ShowResult = true;
						if (Stage.ClearState == PuzzleStage.EClearState.ClearPrepare)
						{
							Stage.BossHPRoot.SetActive(false);
							ToDoRoot.SetActive(false);

							popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0020"));
							popup.ShowBlackBG(true);
							step++;
						}
					}
					break;

				case ESteps2.Text23:
					if (!popup.IsShowing)
					{
						step++;
					}
					break;

				// delay ran out before Text23Wait finished, so this step only waits for the battle
				// end window to exist, be visible and be done.
				case ESteps2.VictoryWait:
					if (delay <= 0)
					{
						PuzzleScene battle = Engine.SceneBase as PuzzleScene;
						if (battle.BattleEndWindow == null)
							break;

						if (battle.BattleEndWindow.IsVisible && battle.BattleEndWindow.IsDone)
						{
							popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial200Text0021"));
							popup.SetImage(Image2000021);
							popup.ShowBlackBG(false);
							step++;
						}
					}
					break;

				case ESteps2.Text25:
					if (!popup.IsShowing)
					{
						step++;
					}
					break;

				// IsDone is set as soon as End is reached, since Text25 already waited for the
				// last popup.
				case ESteps2.End:
					IsDone = true;
					break;
			}
		}

		#endregion



		#region チュートリアルラッシュ != チュートリアル

		/// <summary>
		/// SpawnList for tutorial 3, assigned in Setup.
		/// </summary>
		private int[] tut3SpawnList1 = new int[]
		{
			5, 4, 0, 3, 3, 2, 1, 0, 4, 0, 4, 1, 5, 2, 0, 2, 3, 4, 4, 1, 0, 5, 1, 2, 2, 4, 0, 1, 3, 3, 5, 5, 2, 4, 0, 1,
		};

		/// <summary>
		/// Tutorial 3 starts inside follow-up mode: WaitStart fills the gauge to
		/// FollowUpActiveCount and starts it. Later steps pin follow-up time while skills are
		/// explained.
		/// </summary>
		private void TickTutorial3()
		{
			if (delay > 0)
				delay -= Engine.GameDeltaTime;

			if (timer > 0)
				timer -= Engine.GameDeltaTime;

			switch ((ESteps3)step)
			{
				case ESteps3.Intro:
					if (Stage.IsGameReady() && !UIManager.LoadingWindow.IsActive)
					{
						TutorialIntro.gameObject.SetActive(true);
						Stage.SetBlockMatching(true);
						Stage.CancelDrag();
						step++;
					}
					break;

				case ESteps3.WaitStart:
					if (!IsIntroDone && TutorialIntro.IsAnimDone)
					{
						TutorialIntro.gameObject.SetActive(false);
						IsIntroDone = true;
					}

					if (Stage.ClearState != PuzzleStage.EClearState.Playing)
					{
						delay = 0.05f;
					}
					else if (delay <= 0)
					{
						Stage.CountFollowUpGauge(Stage.FollowUpActiveCount, null, Vector3.zero, 0, false, false);
						Stage.TryStartFollowUp();
						delay = 0.3f;
						step++;
					}
					break;

				case ESteps3.SetStandup:
					if (delay <= 0)
					{
						// The first popup waits 0.3 s and then for the fever start display to
						// finish.
						if (Stage.IsFeverStartShowing)
							break;

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0010"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps3.Text1:
					if (!popup.IsShowing)
					{
						CharaHighlight.SetActive(true);
						CharaHighlight.transform.position = Stage.Models[0].transform.position + new Vector3(0, -20, 0);

						delay = 1.0f;
						step++;
					}
					break;

				case ESteps3.HighlightSkill:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0020"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps3.Text2:
					if (!popup.IsShowing)
					{
						step++;
					}
					break;

				case ESteps3.ChargeSkill:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					// The main skill gauge gains 2.0 each frame. delay stays at 1.5 while
					// SkillGauge[0].CurrentRate is below 1, so the popup appears 1.5 s after the
					// gauge is full.
					Stage.AddSkillGauge(ECharaRank.Main, 2.0f);
					if (Stage.SkillGauge[0].CurrentRate < 1)
					{
						delay = 1.5f;
					}
					else if (delay <= 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0030"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps3.Text3:
					if (!popup.IsShowing)
					{
						CharaHighlight.SetActive(false);
						CharaPushHighlight.SetActive(true);
						CharaPushHighlight.transform.position = Stage.Models[0].transform.position;

						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial400ToDo0010");

						Stage.SetBlockMatching(true);
						// Control stays blocked but BlockSkills is cleared, so the skill is the
						// only action left to the player.
						BlockControl = true;
						Stage.CancelDrag();
						BlockSkills = false;
						step++;
					}
					break;

				case ESteps3.UseSkill:
					Stage.SetFollowUpTime(Stage.FollowUpActiveTime);

					// Any active skill counts. Its start hides the push highlight and unblocks
					// matching.
					if (Stage.IsAnySkillActive())
					{
						ToDoMask.SetActive(false);
						Stage.SetBlockMatching(false);
						CharaPushHighlight.SetActive(false);
						Arrow.SetActive(false);
						CharaHighlight.SetActive(false);

						step++;
					}
					break;

				case ESteps3.Text4Wait:
					Stage.SetBattleTime(Stage.MaxBattleTime);

					// delay is held at 0.3 while a skill is active. After the skill ends,
					// GoodEffect plays when idle, and the popup opens once delay drops strictly
					// below zero.
					if (Stage.IsAnySkillActive())
					{
						delay = 0.3f;
					}
					else
					{
						ToDoMask.SetActive(true);

						if (GoodEffect.IsComplete)
						{
							GoodEffect.PlayEffect(1);
						}
					}

					if (delay < 0)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0040"));
						popup.SetImage(Image4000040);
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps3.Text4:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0050"));
						popup.ShowBlackBG(true);
						step++;
					}
					break;

				case ESteps3.Text5:
					if (!popup.IsShowing)
					{
						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial400ToDo0020");

						Stage.SetBlockMatching(false);
						BlockControl = false;
						BlockSkills = false;

						step++;
					}
					break;

				// Waits for follow-up mode and its ending to finish before the rush phase.
				case ESteps3.WaitStandMode:
					if (Stage.IsFollowUpTime || Stage.IsWaitFollowUpEnd)
						break;

					GoodEffect.PlayEffect(1);
					step++;
					break;

				case ESteps3.WaitRush:
					// Drains boss life by 100 on every frame of this step, clamped at 0. Until
					// rush time starts, battle time is held at maximum and delay is reset to 1 s.
					// After rush time starts, the to-do text hides and, one second later, the game
					// pauses for the explanation.
					GlobalSettings global = ResourceManager.GlobalDatabase.GetGlobalSettings();
					if (Stage.BossPortrait.Life > 100)
					{
						Stage.BossPortrait.SetLife(Stage.BossPortrait.Life - 100);
					}
					else
					{
						Stage.BossPortrait.SetLife(0);
					}

					if (!Stage.IsRushTime)
					{
						Stage.SetBattleTime(Stage.MaxBattleTime);
						delay = 1.0f;
						break;
					}

					ToDoRoot.SetActive(false);
					if (delay <= 0)
					{
						pauseGame = true;
						// The current time scale is saved before it is set to 0, and the text
						// window position is saved before the window is centred. Text8 restores
						// both, so these two steps must stay paired.
						timeScale = Time.timeScale;
						Time.timeScale = 0;

						popupPos = popup.TextRoot.transform.localPosition;
						popup.SetTextWindowLocalPos(new Vector3(0, 0, 0));

						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0060"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps3.Text6:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0070"));
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps3.Text7:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0080"));
						popup.ShowBlackBG(false);
						RushTimeHighlight.SetActive(true);
						step++;
					}
					break;

				case ESteps3.Text8:
					if (!popup.IsShowing)
					{
						// Restores the saved window position and time scale and releases
						// pauseGame, then reopens the board with control and skills allowed.
						popup.SetTextWindowLocalPos(popupPos);
						RushTimeHighlight.SetActive(false);
						pauseGame = false;
						Time.timeScale = timeScale;


						ToDoRoot.SetActive(true);
						ToDoText.text = ResourceManager.TextDatabase.GetCommonText("Tutrial400ToDo0030");

						Stage.SetBlockMatching(false);
						BlockControl = false;
						BlockSkills = false;

						step++;
					}
					break;

				case ESteps3.WaitEnd:
					// ShowResult is set every frame here. The step waits for ClearWait and a
					// visible, finished battle end window.
					ShowResult = true;

					if (Stage.ClearState == PuzzleStage.EClearState.ClearWait)
					{
						PuzzleScene battle = Engine.SceneBase as PuzzleScene;
						if (battle.BattleEndWindow == null)
							break;

						if (battle.BattleEndWindow.IsVisible && battle.BattleEndWindow.IsDone)
						{
							popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0090"));
							popup.SetImage(Image4000090);
							popup.ShowBlackBG(false);
							step++;
						}
					}
					break;

				case ESteps3.Text9:
					if (!popup.IsShowing)
					{
						popup.ShowMenu(ResourceManager.TextDatabase.GetCommonText("Tutrial400Text0100"));
						popup.SetImage(Image4000100);
						popup.ShowBlackBG(false);
						step++;
					}
					break;

				case ESteps3.Text10:
					if (!popup.IsShowing)
					{
						step++;
					}
					break;

				// IsDone is set as soon as End is reached, since Text10 already waited for the
				// last popup.
				case ESteps3.End:
					IsDone = true;
					break;
			}
		}

		#endregion
	}
}
