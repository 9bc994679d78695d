/*
 * Drives the pre-battle screen: it picks the enemy for the current story card, loads leader, sub
 * and enemy models with their stand models into fixed slots, offers four boost items priced by
 * ticket, coin or diamond, and starts the battle through a server request chosen by card type.
 * Start and OnEnable both call setupEnemy before filling cur_id and launching one loadModel
 * coroutine per model type; loadModel compares cur_id with org_id so only changed units are
 * rebuilt. Model loads go through loadModelOne, which shares a static name-to-prefab cache and a
 * counter that makes a load wait while another holds it. Battle start runs tryStartBattle, then
 * either lessStamina or startBattle, whose sub-coroutine sets apiError before startBattle decides
 * whether to switch pages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Home
{
	public class BattlePrepare : PageBase
	{
		/// <summary>
		/// Values double as indexes into cur_id, org_id and levelText, and times two give the first
		/// modelObj slot: Leader 0, Sub 2, Enemy 4.
		/// </summary>
		enum ModelType
		{
			Leader,
			Sub,
			Enemy,
		}
        /// <summary>
        /// Indexed by boost item id 0 to 3; entry 4 is the text shown when an item is switched off.
        /// </summary>
        static string[] itemDescKey = new string[] {
			"BoostItem01Desc",
			"BoostItem02Desc",
			"BoostItem03Desc",
			"BoostItem04Desc",
			"BoostItemDefaultDesc"
		};

		public Sprite iconCoin;
		public Sprite iconDia;
		public Sprite[] iconTicket;
		public TextMeshProUGUI enemyName;
		public TextMeshProUGUI stageDesc;
		public TextMeshProUGUI itemDesc;
		public TextMeshProUGUI textAtkPower;
		public TextMeshProUGUI mansionBuff;
		public Transform[] modelRootLeader;
		public Transform[] modelRootSub;
		public Transform[] modelRootEnemy1_1;
		public Transform[] modelRootEnemy2_1;
		public Transform[] modelRootEnemy2;
		/// <summary>
		/// Points at either modelRootEnemy1_1 or modelRootEnemy2_1, picked in loadModel by whether
		/// the enemy has a second visual.
		/// </summary>
		Transform[] modelRootEnemy1;
		public UnityEngine.UI.Text[] levelText;
        public GameObject bossTag;
		public GameObject[] bonusTag;
		public GameObject auraPrefab;
		/// <summary>
		/// Two slots, one per enemy visual, filled only when the boss tag is showing; loadModelOne
		/// indexes it with its boss argument.
		/// </summary>
		private StandAttack[] standAura;
		/// <summary>
		/// Colour of the last aura created, reused by OnEnable to replay the aura loop.
		/// </summary>
		private EPanelColor auraColor;
		public Animator startAnim;
		public Transform itemRoot;
		public Button coindiaButton;
		public TextMeshProUGUI coindiaText;
		public Button helpButton;
		public GameObject bonusIconRoot;
		public Transform[] bonusIcons;
		public TextMeshProUGUI bonusText;
		/// <summary>
		/// Model instances by slot: type times two for the character, plus one for its stand; slots
		/// 6 and 7 hold a second enemy visual and its stand.
		/// </summary>
		private GameObject[] modelObj;
		private BattlePrepareItem[] boostItem;

		/// <summary>
		/// Static, so the coin or diamond choice survives across instances of this page until
		/// ResetCoinDiaSetting clears it.
		/// </summary>
		private static bool coindiaInitialized = false;
		private static bool coindia;
		/// <summary>
		/// Prefab cache keyed by model name and shared by all instances; cleared on battle start,
		/// and on Start or OnEnable once it reaches 20 entries.
		/// </summary>
		private static Dictionary<string, GameObject> modelCache = new Dictionary<string, GameObject>();

		/// <summary>
		/// org_id holds the ids whose models are currently built, cur_id the ids wanted now;
		/// loadModel rebuilds a type only when the two differ.
		/// </summary>
		private ulong[] org_id;
		private ulong[] cur_id;
		private UITutorial tutorial;
	    private ulong enemyId;
        private int enemyLevel;

		/// <summary>
		/// Set in Awake and cleared in OnDestroy; setupEnemy reaches the boss tag through it.
		/// </summary>
		private static BattlePrepare Instance;
		/// <summary>
		/// Holds the battle start coroutine from tryStartBattle until it finishes, fails or is
		/// stopped; while it is non-null IsBattleStarted is true.
		/// </summary>
		private IEnumerator coStartBattle = null;

		/// <summary>
		/// Id of the card whose banner was last loaded; starts at 0 and is also sent as the card id
		/// in battle start requests.
		/// </summary>
		private int cardId;

		public const float DIALOG_OZ = -20f;

        private bool loadCardEnemy;
		/// <summary>
		/// Counter that loadModelOne waits on before loading and decrements when done, so a new
		/// load waits while another is in progress.
		/// </summary>
		private int modelLoadCount;

		public static int PreloadState { get { return -1; } }
		public static void PreloadCharaController(){}
		public static void ResetModelCache()
		{
			modelCache.Clear();
		}
		public static void ResetCoinDiaSetting()
		{
			coindiaInitialized = false;
		}

		public bool IsCoinDia { get { return coindia; } }

        private bool isEnableDia { get { return WebApiManager.CheckAssetBundleVersion(20181214); } }

		/// <summary>
		/// True from the moment tryStartBattle builds the coroutine, and after any page has been
		/// chosen; the input handlers use it to refuse clicks.
		/// </summary>
		public bool IsBattleStarted { get { return this.coStartBattle != null || Selected != PageId.None; } }

		void Awake()
		{
			Instance = this;
			DiscardCache = true;
		}

		/// <summary>
		/// Order matters here: setupEnemy must fill enemyId before cur_id is built, and the boost
		/// items must be set up before SetBoost reads their ConsumeStat values.
		/// </summary>
		void Start()
		{
			tutorial = HomeScene.Instance.Tutorial;

			// At 20 or more cached prefabs everything is dropped and models reload from assets.
			if (modelCache.Count >= 20) { modelCache.Clear(); }

			StartCoroutine(setStoryCardBanner());
			loadStoryCardEnemy();

			PlayerData player_data = ResourceManager.PlayerData;
			boostItem = itemRoot.GetComponentsInChildren<BattlePrepareItem>();
			if (boostItem != null)
			{
				for (int i = 0; i < boostItem.Length; i++)
				{
					boostItem[i].Reset();
				}
			}
			if (!coindiaInitialized)
			{
				coindia = isEnableDia;
				coindiaInitialized = true;
			}
			int[] tickets = new int[]
			{
				player_data.BoostTicket1,
				player_data.BoostTicket2,
				player_data.BoostTicket3,
				player_data.BoostTicket4
			};
			// An item shows its ticket count when the player holds tickets for it, otherwise its
			// price. Coin prices are Price[0..3] and diamond prices Price[4..7], so item 2 in
			// diamond mode shows Price[6]. tickets has four entries, so more than four boost items
			// would index past it.
			for (int i = 0; i < boostItem.Length; i++)
			{
				if (tickets[i] > 0)
				{
					boostItem[i].Setup(this, i, tickets[i], iconTicket[i]);
				}
				else if (!coindia)
				{
					boostItem[i].Setup(this, i, ResourceManager.GlobalDatabase.GetGlobalSettings().Price[i], iconCoin);
				}
				else
				{
					boostItem[i].Setup(this, i, ResourceManager.GlobalDatabase.GetGlobalSettings().Price[4 + i], iconDia);
				}
			}
			// Sends the initial consumption state of the first four items to player data, which
			// needs at least four boost items.
			player_data.SetBoost(new int[] {
				boostItem[0].ConsumeStat,
				boostItem[1].ConsumeStat,
				boostItem[2].ConsumeStat,
				boostItem[3].ConsumeStat
				});
			setPowerText();

			// Ten slots cover the leader, sub and enemy pairs plus the second enemy pair.
			modelObj = new GameObject[10];
			// The number of labels in levelText sets how many model types load; each index is cast
			// to ModelType and read from cur_id, which has three entries.
			int model_count = levelText.Length;
			for (int i = 0; i < model_count; i++)
			{
				levelText[i].text = "0";
			}
            bossTag.SetActive(false);

			setupEnemy();

			// org_id starts at zero for every type, so any nonzero id differs on the first pass
			// and its model loads.
			org_id = new ulong[model_count];
			cur_id = new ulong[] {
				ResourceManager.PlayerData.LeaderCharaID,
				ResourceManager.PlayerData.SubCharaID,
				enemyId
			};

			modelLoadCount = 0;
			setBonusTag();

			List<GameObject> aura_list = new List<GameObject>();
			standAura = new StandAttack[2];

			for (int i = 0; i < model_count; i++)
			{
				StartCoroutine(loadModel((ModelType)i));
			}

			// The switch button appears only when the diamond check passes; its label names the
			// other currency, using the Coin key while in diamond mode.
			if (coindiaButton != null && isEnableDia)
			{
				coindiaButton.gameObject.SetActive(true);
				coindiaButton.onClick.AddListener(() => { onClickedCoinDia(); });
				coindiaText.text = ResourceManager.TextDatabase.GetCommonText("BoostItemSwitch" + (coindia ? "Coin" : "Dia"));
			}

			helpButton.onClick.AddListener(() => { onClickedHelp(true); });

			// IsReady gates the reload work in OnEnable, so the enable that comes before Start
			// does not repeat it.
			IsReady = true;
		}

		/// <summary>
		/// Opens the help flow without a click sound, but only when there is no running tutorial
		/// and CheckBattlePreparation returns false.
		/// </summary>
		public override void OpenSpotTutorial()
		{
			// チュートリアルを開始
			if (tutorial == null && !AppClient.SpotTutorial.CheckBattlePreparation())
			{
				onClickedHelp(false);
			}
		}

		/// <summary>
		/// On re-enable the enemy is chosen again and cur_id refreshed, so changed leader, sub or
		/// enemy models rebuild while unchanged ones only refresh level, power and bonus text.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			if (IsReady)
			{
				if (modelCache.Count >= 20) { modelCache.Clear(); }
				StartCoroutine(setStoryCardBanner());
				loadStoryCardEnemy();
				modelLoadCount = 0;
				setupEnemy();
				if (cur_id != null)
				{
					cur_id[0] = ResourceManager.PlayerData.LeaderCharaID;
					cur_id[1] = ResourceManager.PlayerData.SubCharaID;
					cur_id[2] = enemyId;

					for (int i = 0; i < cur_id.Length; i++)
					{
						StartCoroutine(loadModel((ModelType)i));
					}
				}
				// Aura objects survive the disable, so their loop animation is restarted with the
				// stored colour.
				if (standAura != null)
				{
					for (int i = 0; i < standAura.Length; i++)
					{
						if (standAura[i] != null)
						{
							standAura[i].ShowAuraOnly(auraColor, "StandAttackLoop");
						}
					}
				}
			}
			// Clearing the page choice makes IsBattleStarted false again unless a start coroutine
			// is still held.
			Selected = PageId.None;
		}

		/// <summary>
		/// Leaving for the mansion switches off each of the four boost items still on by calling
		/// OnClicked(true), then writes the player's coin total straight into the header.
		/// </summary>
		private void OnDisable()
		{
			if (Selected == PageId.Mansion)
			{
				for (int i = 0; i < 4; ++i)
				{
					if (boostItem[i].IsOn) { boostItem[i].OnClicked(true); }
				}
				HomeScene.Instance.UIHeaderCoin.SetDirect(ResourceManager.PlayerData.Coins);
			}
		}

		/// <summary>
		/// Runs AppClient.LoadStoryCardEnemy once per page instance; the flag is not cleared
		/// anywhere in this class.
		/// </summary>
		private void loadStoryCardEnemy()
		{
			if (!loadCardEnemy)
			{
				AppClient.LoadStoryCardEnemy();
				loadCardEnemy = true;
			}
		}

		/// <summary>
		/// Chooses enemyId and enemyLevel in priority order: the tutorial enemy at its minimum
		/// level during the mansion tutorial, then the options override enemy with the override
		/// level, then the mission's own enemy with its boss flag, then a per-card enemy remembered
		/// by AppClient, and finally a random pick that is stored and saved for the card. The last
		/// two use the card level.
		/// </summary>
		private void setupEnemy()
		{
			StoryCardInfo story_card = ResourceManager.StoryCardDatabase.GetCurrentCard();
			MissionIndex mission_idx = ResourceManager.StoryCardDatabase.GetMissionIndex(story_card, story_card.progress.mission_idx);
			MissionInfo mission_info = ResourceManager.StoryCardDatabase.GetMission(mission_idx.Id);

			// The override lookup runs first, but its result is only used outside the mansion
			// tutorial.
			EnemyData enemy_data = ResourceManager.CharacterDatabase.GetEnemyData(AppClient.AppOptions.EnemyOverrideID);
			bool boss = false;
			// If the tutorial enemy is missing, enemyId and enemyLevel keep their previous values.
			if (tutorial != null && tutorial.IsMansion)
			{
				enemy_data = ResourceManager.CharacterDatabase.GetEnemyData(ResourceManager.GlobalDatabase.GetGlobalSettings().TutorialEnemy3Id);
				if (enemy_data != null)
				{
					enemyId = enemy_data.EnemyId;
					enemyLevel = enemy_data.LevelMin;
				}
			}
			else if (enemy_data != null)
			{
				enemyId = enemy_data.EnemyId;
				enemyLevel = AppClient.AppOptions.EnemyOverrideLevel;
			}
			else
			{
				if (mission_idx.EnemyId > 0)
				{
					enemyId = mission_idx.EnemyId;
					enemyLevel = mission_idx.EnemyLevel;
					boss = ResourceManager.StoryCardDatabase.IsCurrentEnemyBoss();
				}
				else
				{
					// A remembered enemy keeps the same opponent for this card across visits until
					// startBattle resets the stored enemies.
					StoryCardEnemy seed = AppClient.GetStoryCardEnemy(story_card.Id);
					if (seed != null)
					{
						enemyId = seed.enemy_id;
					}
					else
					{
						EnemyData[] enemies = ResourceManager.CharacterDatabase.GetEnemyList((int)story_card.CardMode);
						// An empty list for the card mode falls back to the debug list;
						// Random.Range with int bounds excludes the top, so r runs from 0 to
						// Length minus 1.
						if (enemies == null || enemies.Length == 0)
						{
							enemies = ResourceManager.CharacterDatabase.DebugGetEnemyList();
						}
						int r = Random.Range(0, enemies.Length);

						enemyId = enemies[r].EnemyId;

						AppClient.SetStoryCardEnemy(story_card.Id, enemyId);
						AppClient.SaveStoryCardEnemy();
					}
					enemyLevel = story_card.CardLevel;
				}
			}

			// boss stays false on every path except a mission enemy, so the tag hides for all
			// other enemy sources.
			if (Instance != null && Instance.bossTag != null)
			{ Instance.bossTag.SetActive(boss); }
		}

		/// <summary>
		/// Rebuilds the models for one type when its wanted id changed, otherwise only refreshes
		/// the leader or sub level text, power and bonus tags. For a change it destroys the two
		/// slots for that type, records the id in org_id, starts one loadModelOne per character or
		/// stand, then waits for each of them in order.
		/// </summary>
		private IEnumerator loadModel(ModelType type)
		{
			int type_i = (int)type;
			if (cur_id[type_i] != org_id[type_i])
			{
				// Type 1 clears slots 2 and 3; type 2 clears 4 and 5.
				for (int i = type_i * 2; i <= type_i * 2 + 1; i++)
				{
					if (modelObj[i] != null)
					{
						Destroy(modelObj[i], 0f);
						modelObj[i] = null;
					}
				}
				List<Coroutine> coLoad = new List<Coroutine>();

				// org_id is updated before loading finishes, so a second call for the same id
				// while loading takes the refresh path.
				ulong unit_id = org_id[type_i] = cur_id[type_i];
				UnitInfo unit_info;
				string model_name;
				switch (type)
				{
					case ModelType.Leader:
					case ModelType.Sub:
						Transform[] parents = type == ModelType.Leader ? modelRootLeader : modelRootSub;
						unit_info = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
						if (unit_info != null)
						{
							model_name = ResourceManager.CharacterDatabase.GetCharaModelName(unit_info.Id);
							coLoad.Add(StartCoroutine(loadModelOne(model_name, parents[0], type_i * 2)));
							// The level label index matches the type index.
							levelText[type_i].text = unit_info.variant.Level.ToString();
						}
						if (unit_info != null && unit_info.HasStand)
						{
							model_name = ResourceManager.CharacterDatabase.GetStandModelName(unit_info.Id);
							coLoad.Add(StartCoroutine(loadModelOne(model_name, parents[1], type_i * 2 + 1)));
						}

						setPowerText();
						setBonusTag();
						break;
					case ModelType.Enemy:
						if (standAura != null)
						{
							for (int i = 0; i < standAura.Length; i++)
							{
								if (standAura[i] != null)
								{
									Destroy(standAura[i].gameObject);
									standAura[i] = null;
								}
							}
						}

						// Two-visual enemies use the second root set and hide the single-visual
						// roots, and the reverse otherwise; the parent of the chosen set's first
						// root is the one shown.
						EnemyData enemy_data = ResourceManager.CharacterDatabase.GetEnemyData(enemyId);
						if (enemy_data.VisualId2 > 0)
						{
							modelRootEnemy1 = modelRootEnemy2_1;
							modelRootEnemy2_1[0].parent.gameObject.SetActive(true);
							modelRootEnemy1_1[0].parent.gameObject.SetActive(false);
						}
						else
						{
							modelRootEnemy1 = modelRootEnemy1_1;
							modelRootEnemy1_1[0].parent.gameObject.SetActive(true);
							modelRootEnemy2_1[0].parent.gameObject.SetActive(false);
						}
						unit_info = ResourceManager.CharacterDatabase.GetUnitData(enemy_data.VisualId1);
						model_name = ResourceManager.CharacterDatabase.GetCharaModelName(enemy_data.FilePrefix);

						// With the boss tag on, the first visual gets aura index 0 and the second
						// index 1; otherwise -1 requests no aura. The panel colour comes from the
						// visual's unit data, or None if it has none.
						coLoad.Add(StartCoroutine(loadModelOne(model_name, modelRootEnemy1[0], type_i * 2, bossTag.activeSelf ? 0 : -1, unit_info != null ? unit_info.UnitPanelColorType : EPanelColor.None)));
					
						levelText[type_i].text = enemyLevel.ToString();
						if (enemyName != null) { enemyName.text = enemy_data.Name; }
						if (stageDesc != null)
						{ 
							stageDesc.text = enemy_data.StageText; 
							// The stage text panel shows only when the enemy has stage text.
							stageDesc.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(stageDesc.text));
						}

						if (unit_info != null && unit_info.HasStand)
						{
							model_name = ResourceManager.CharacterDatabase.GetStandModelName(unit_info.Id);
							coLoad.Add(StartCoroutine(loadModelOne(model_name, modelRootEnemy1[1], type_i * 2 + 1)));
						}
						if (enemy_data.VisualId2 > 0)
						{
							unit_info = ResourceManager.CharacterDatabase.GetUnitData(enemy_data.VisualId2);
							model_name = ResourceManager.CharacterDatabase.GetCharaModelName(enemy_data.FilePrefix2);
							// The second enemy visual goes to slot 6 and its stand to slot 7.
							coLoad.Add(StartCoroutine(loadModelOne(model_name, modelRootEnemy2[0], type_i * 2 + 2, bossTag.activeSelf ? 1 : -1, unit_info != null ? unit_info.UnitPanelColorType : EPanelColor.None)));

							if (unit_info != null && unit_info.HasStand)
							{
								model_name = ResourceManager.CharacterDatabase.GetStandModelName(unit_info.Id);
								coLoad.Add(StartCoroutine(loadModelOne(model_name, modelRootEnemy2[1], type_i * 2 + 3)));
							}
						}

						if (standAura != null)
						{
							for (int i = 0; i < standAura.Length; i++)
							{
								if (standAura[i] != null)
								{
									Destroy(standAura[i].gameObject);
									standAura[i] = null;
								}
							}
						}
						break;
					default:
						unit_info = null;
						break;
				}
				// Waits for each started load, so this coroutine ends only after all of this
				// type's models are in place.
				int len = coLoad.Count;
				for (int i = 0; i < len; i++)
				{
					yield return coLoad[i];
				}
			}
			else
			{
				// Same id means nothing is rebuilt, but the level may have changed, so the label,
				// power and bonus tags are refreshed.
				if (type == ModelType.Leader || type == ModelType.Sub)
				{
					ulong unit_id = cur_id[type_i];
					UnitInfo unit_info = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
					if (unit_info != null)
					{
						levelText[type_i].text = unit_info.variant.Level.ToString();
					}

					setPowerText();
					setBonusTag();
				}
			}
		}

		/// <summary>
		/// Loads one prefab into parent and records it in modelObj[k]. It waits for other loads via
		/// modelLoadCount, takes the prefab from modelCache or loads it, and if the instance lacks
		/// a valid CharaController it unloads and reloads the bundle and tries once more from a
		/// synchronous load. A valid model starts its BattleWait motion, gets a shadow and is moved
		/// back into place once playing. A boss value of 0 or 1 adds an aura stored in
		/// standAura[boss].
		/// </summary>
		private IEnumerator loadModelOne(string modelName, Transform parent, int k, int boss = -1, EPanelColor panelColor = EPanelColor.None)
		{
			if (modelLoadCount > 0)
			{
				yield return new WaitUntil(() => modelLoadCount <= 0);
			}

			modelLoadCount++;

			GameObject src = null;
			if (modelCache.ContainsKey(modelName))
			{
				src = modelCache[modelName];
			}
			// A cached entry whose object has been destroyed reads as null, so it is removed and
			// loaded again.
			if (src == null)
			{
				modelCache.Remove(modelName);

				var res = ResourceManager.LoadAssetAsync<GameObject>(modelName);
				yield return new WaitUntil(() => res.IsDone);

				src = res.GetAsset<GameObject>();
				if (!modelCache.ContainsKey(modelName))
				{ modelCache.Add(modelName, src); }
			}

			GameObject obj = Instantiate(src, parent, false);

			// The instance is moved 10000 units back on local z and restored only after its motion
			// plays successfully.
			Vector3 _pos = obj.transform.localPosition;
			_pos.z -= 10000f;
			obj.transform.localPosition = _pos;

			CharaController controller;
			controller = obj.GetComponent<CharaController>();
			// On a missing or invalid controller the instance is destroyed, the bundle is unloaded
			// and reloaded, and the prefab is loaded again synchronously.
			if (controller == null || !controller.IsValid)
			{
				controller = null;
				DestroyImmediate(obj);

				string bundleName = AssetBundleManager.UnloadBundleWithAssetAndReload(modelName);
				if (!string.IsNullOrEmpty(bundleName))
				{
					bool complete = false;
					AssetBundleManager.LoadAssetBundle(bundleName, (success, error) =>
					{
						complete = true;
					});

					// The reload callback sets complete whether or not it succeeded, so the wait
					// ends either way.
					yield return new WaitUntil(() => complete);
				}

				// If this load returns null, nothing is instantiated, controller stays null and
				// the slot stays empty; the motion setup below is then skipped.
				src = ResourceManager.LoadAsset<GameObject>(modelName);
				if (src != null)
				{
					// The freshly loaded prefab replaces any cached entry for this name.
					modelCache.Remove(modelName);

					obj = Instantiate(src, parent, false);

					_pos = obj.transform.localPosition;
					_pos.z -= 10000f;
					obj.transform.localPosition = _pos;

					controller = obj.GetComponent<CharaController>();
					if (!modelCache.ContainsKey(modelName))
					{ modelCache.Add(modelName, src); }
				}
			}

			if (controller != null && controller.IsValid)
			{
				ECharaMotion motion = ECharaMotion.BattleWait;
				controller.LoadModelForMotion(motion);
				yield return new WaitUntil(() => controller.GetModelData(motion) != null);

				GameObject model = controller.GetModelData(motion).gameObject;
				model.SetActive(true);

				controller.PlayMotion(motion);

				// sx scales with the ratio of virtual to base screen height; with a ratio of 1.5,
				// sx is 18.
				float sx = 12f * (Engine.ScreenManager.VirtualGameHeight / Engine.ScreenManager.BaseGameHeight);
				float sy = 4f;
				float sz = -10f;
				UIShadowCharacter shadowCharacter =	model.AddComponent<UIShadowCharacter>();
				shadowCharacter.SetOffset(-sx, sy, -sz);
				// Slots 0 to 3 are the leader and sub pairs and get offset (-sx, 4, 10); enemy
				// slots 4 and up get the mirrored (sx, 4, -10).
				if (k < 4)
				{
					shadowCharacter.SetOffset(-sx, sy, -sz);
				}
				else if (k >= 4)
				{
					shadowCharacter.SetOffset(sx, sy, sz);
				}
				shadowCharacter.SetColor(0, 0, 0, 0.2f);

				// The slot is recorded before playback is confirmed, so a rebuild during the wait
				// can still destroy it.
				modelObj[k] = obj;

				yield return new WaitUntil(() => controller.IsPlayingSuccessfully);

				// Odd slots hold stand models; their visibility follows the BattleWait motion's
				// ShowsStand flag.
				if ((k & 1) != 0)
				{
					controller.SetVisible(controller.GetMotionData(motion).ShowsStand);
				}

				_pos.z += 10000f;
				obj.transform.localPosition = _pos;
			}

			if (boss >= 0)
			{
				// The aura goes under a child named Auraroot if present, else directly under the
				// parent.
				Transform AuraParent = parent.Find("Auraroot");
				if (AuraParent == null)
				{
					AuraParent = parent;
				}

				obj = Instantiate(auraPrefab, AuraParent, false);
				standAura[boss] = obj.GetComponent<StandAttack>();
				// Size is the inverse of the instance's world x scale times 1.2, so a lossy scale
				// of 0.5 gives 2.4.
				standAura[boss].SetSize(1f / obj.transform.lossyScale.x * 1.2f);

				Vector3 auraPos = obj.transform.localPosition;
				auraPos.y += 0.5f;
				obj.transform.localPosition = auraPos;

				auraColor = panelColor;
				standAura[boss].ShowAuraOnly(auraColor, "StandAttackLoop");
			}

			// Releasing the counter lets the next waiting load proceed.
			modelLoadCount--;
		}

		/// <summary>
		/// Shows the player's attack power and the mansion buff percent formatted into the
		/// BattleBonus text.
		/// </summary>
		private void setPowerText()
		{
			textAtkPower.text = ResourceManager.PlayerData.CalculateCharaAtkPower(false, false).ToString();
			mansionBuff.text = string.Format(ResourceManager.TextDatabase.GetCommonText("BattleBonus"), ResourceManager.PlayerData.GetMansionBuffPercent());
		}

		/// <summary>
		/// Marks the leader and sub bonus tags when their ids appear in the current card's bonus
		/// unit list, and outlines the power text yellow if either does, white otherwise. Without
		/// bonus info nothing changes.
		/// </summary>
		private void setBonusTag()
		{
			StoryCardInfo card_info = ResourceManager.StoryCardDatabase.GetCurrentCard();
			BonusUnitInfo bonus_info = ResourceManager.StoryCardDatabase.GetBonusUnit(card_info.Id);
			if (bonus_info != null)
			{
				// FindIndex gives -1 when the id is absent.
				int l = System.Array.FindIndex(bonus_info.UnitId, c => c == cur_id[0]);
				int s = System.Array.FindIndex(bonus_info.UnitId, c => c == cur_id[1]);

				if (bonusText != null)
				{
					bonusText.text = bonus_info.Desc;
				}
				if (bonusTag != null && bonusTag.Length >= 2)
				{
					bonusTag[0].SetActive(l >= 0);
					bonusTag[1].SetActive(s >= 0);
				}
				if (textAtkPower != null)
				{
					textAtkPower.fontMaterial.SetColor("_OutlineColor", (l >= 0 || s >= 0) ? Color.yellow : Color.white);
				}
			}
		}

		/// <summary>
		/// Loads the header banner and progress text only when the current card differs from
		/// cardId, so repeat visits for the same card skip it along with the bonus icons.
		/// </summary>
		private IEnumerator setStoryCardBanner()
		{
			StoryCardInfo card_info = ResourceManager.StoryCardDatabase.GetCurrentCard();
			if (cardId != card_info.Id)
			{
				var res = card_info.LoadBannerSprite();
				yield return new WaitUntil(() => res.IsDone);

				HomeScene.Instance.uiHeader.storyCardBanner.sprite = res.GetAsset<Sprite>();
				cardId = card_info.Id;

				StoryCardInfo[] groupList = ResourceManager.StoryCardDatabase.GetCardAllByGroupId(card_info.GroupId);
				// Progress shows position and group size: the third of five cards gives 3 and 5. A
				// card missing from its group gives -1, shown as 0.
				int num = System.Array.FindIndex(groupList, c => c.Id == card_info.Id);
				HomeScene.Instance.uiHeader.storyCardProgress.text =
					string.Format(ResourceManager.TextDatabase.GetCommonText("StoryCardProgress"), num + 1, groupList.Length);

				loadBonusIcon();
			}
		}

		/// <summary>
		/// Places one icon per positive bonus unit id, stopping at whichever of UnitId or
		/// bonusIcons is shorter.
		/// </summary>
		private void loadBonusIcon()
		{
			if (bonusIconRoot != null && bonusIcons != null && bonusIcons.Length > 0)
			{
				StoryCardInfo card_info = ResourceManager.StoryCardDatabase.GetCurrentCard();
				BonusUnitInfo bonus_info = ResourceManager.StoryCardDatabase.GetBonusUnit(card_info.Id);
				if (bonus_info != null)
				{
					GameObject CharacterIconObj = HomeScene.Instance.GetCharacterIconObj("CharacterBonusIcon");
					for (int l=0; l<bonus_info.UnitId.Length && l<bonusIcons.Length; l++)
					{
						if (bonus_info.UnitId[l] > 0)
						{
							var parent = bonusIcons[l];
							var obj = Instantiate(CharacterIconObj, parent, false);
							CharacterIcon iconBonus = obj.GetComponent<CharacterIcon>();
							StartCoroutine(iconBonus.Setup(this, bonus_info.UnitId[l])); // 画像ロードは待たない
						}
					}

					if (bonusText != null)
					{
						bonusText.text = bonus_info.Desc;
					}
				}
			}
		}

		/// <summary>
		/// Called when a boost item is toggled; once a battle start is under way it returns false
		/// without sound or text change. id must be 0 to 3 to find its description.
		/// </summary>
		public bool OnClickedItem(int id, bool is_on)
		{
			if (IsBattleStarted)
			{ return false; }

			HomeScene.PlaySound(SoundId.SE_0070_Toggle);

			if (is_on)
			{
				itemDesc.text = ResourceManager.TextDatabase.GetCommonText(itemDescKey[id]);
			}
			else
			{
				itemDesc.text = ResourceManager.TextDatabase.GetCommonText(itemDescKey[4]);
			}
			return true;
		}

		/// <summary>
		/// Only id 0 resends the four items' consumption state and refreshes the power text; other
		/// ids do nothing here.
		/// </summary>
		public void UpdateBoost(int id)
		{
			if (id == 0)
			{
				ResourceManager.PlayerData.SetBoost(new int[]{
					boostItem[0].ConsumeStat,
					boostItem[1].ConsumeStat,
					boostItem[2].ConsumeStat,
					boostItem[3].ConsumeStat});

				setPowerText();
			}
		}

		/// <summary>
		/// Ignores all buttons once a battle start is under way.
		/// </summary>
		public override void OnClicked(HomeScene.ButtonId id)
		{
			if (IsBattleStarted)
			{ return; }

			switch (id)
			{
				case HomeScene.ButtonId.Back:
					Selected = PageId.Mansion;
					// Back discards this page and stops any held start coroutine.
					DiscardCache = true;
					if (coStartBattle != null)
					{
						StopCoroutine(coStartBattle);
						coStartBattle = null;
					}
					break;
				case HomeScene.ButtonId.BattleStart:
					// Battle starts only when both the leader and sub ids resolve to unit data.
					if (ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.LeaderCharaID) != null
						&& ResourceManager.CharacterDatabase.GetUnitData(ResourceManager.PlayerData.SubCharaID) != null)
					{
						tryStartBattle();
					}
					break;
				case HomeScene.ButtonId.Character:
					Selected = PageId.CharacterSelect;
					// Character selection keeps this page instead of discarding it.
					DiscardCache = false;
					break;
			}
		}

		/// <summary>
		/// Destroys every model slot and aura this page created; prefabs in modelCache are left in
		/// place.
		/// </summary>
		void OnDestroy()
		{
			for (int i = 0; i < modelObj.Length; i++)
			{
				if (modelObj[i] != null)
					Destroy(modelObj[i], 0f);
			}
			if (standAura != null)
			{
				for (int i = 0; i < standAura.Length; i++)
				{
					if (standAura[i] != null)
					{
						Destroy(standAura[i].gameObject);
					}
				}
			}
			Instance = null;
		}

		/// <summary>
		/// Builds the start coroutine first, which makes IsBattleStarted true, then writes enemy,
		/// level and boost choices into player data. With stamina at zero or below it hands off to
		/// lessStamina; otherwise it calls Use on each of the first four items that is on and runs
		/// the coroutine.
		/// </summary>
		private void tryStartBattle()
		{
			coStartBattle = startBattle();

			PlayerData player_data = ResourceManager.PlayerData;

			if (tutorial != null)
			{
				// During the tutorial the default leader and sub replace the player's choice.
				player_data.SetLeaderCharaID(AppSettings.DefaultUnit.Leader);
				player_data.SetSubCharaID(AppSettings.DefaultUnit.Sub);
			}

			player_data.SetEnemyID(enemyId);
			player_data.SetEnemyLevel(enemyLevel);
            player_data.SetBoost(new int[] {
				boostItem[0].ConsumeStat,
            	boostItem[1].ConsumeStat,
            	boostItem[2].ConsumeStat,
            	boostItem[3].ConsumeStat
            });
            ExpPrev = player_data.Exp;

			if (player_data.Stamina <= 0)
			{
				StartCoroutine(lessStamina(player_data));
			}
			else
			{
                for (int i = 0; i < 4; ++i)
                {
                    if (boostItem[i].IsOn)
                    { if (boostItem[i].Use()) {} }
                }

				StartCoroutine(coStartBattle);
			}
		}

		/// <summary>
		/// Offers a stamina refill. With enough diamonds a confirm window opens, and when its
		/// static Result is 1, tryStartBattle runs again and this coroutine ends with the start
		/// button still disabled; otherwise the purchase window opens. Any path that gets past
		/// these re-enables the button and clears coStartBattle so clicks work again.
		/// </summary>
		private IEnumerator lessStamina(PlayerData playerData)
		{
			HomeScene.Instance.uiFooter.EnableBattleStartButton(false);
			TextDatabase textDb = ResourceManager.TextDatabase;

			int diac = ResourceManager.GlobalDatabase.GetGlobalSettings().StaminaRecoveryPrice;
			int heartc = ResourceManager.GlobalDatabase.GetGlobalSettings().StaminaRecoveryAmount;

			if (playerData.TotalDiamonds >= diac)
			{
				var res = ResourceManager.LoadAssetAsync<GameObject>("DiaConsumptionWindow");
				yield return new WaitUntil(() => res.IsDone);

				GameObject obj = Instantiate(res.GetAsset<GameObject>(), transform.parent, false);

				DiaConfirmWindow diaConfirmWindow = obj.GetComponent<DiaConfirmWindow>();

				string str = string.Format(textDb.GetCommonText("WindowMessageRefillStaminaCheck"), diac, heartc);

				yield return diaConfirmWindow.Open(str, diac, heartc);
				// The wait ends once the window object is destroyed, as Unity's null check then
				// reports null.
				yield return new WaitUntil(() => diaConfirmWindow == null);

				if (DiaConfirmWindow.Result == 1)
				{
					tryStartBattle();
					yield break;
				}
			}
			else
			{
				yield return HomeScene.Instance.OpenPurchaseWindow(diac);

				yield return new WaitUntil(() => !HomeScene.Instance.IsOpenPurchaseWindow);
			}

			HomeScene.Instance.uiFooter.EnableBattleStartButton(true);
			coStartBattle = null;
		}

        /// <summary>
        /// Static, so it outlives this page; tryStartBattle fills it with the player's experience
        /// before the battle.
        /// </summary>
        public static ulong ExpPrev = 0;

		/// <summary>
		/// Set by the type-specific start coroutines on any non-OK response; startBattle reads it
		/// after they finish.
		/// </summary>
		private bool apiError = false;

		/// <summary>
		/// Runs the type-specific server request, then on success switches to the battle page,
		/// takes one stamina locally, saves settings, clears the remembered story card enemies so
		/// the next prepare picks again, empties the model cache and plays the start animation. On
		/// failure it only clears coStartBattle.
		/// </summary>
		private IEnumerator startBattle()
		{
			apiError = false;
			PlayerData playerData = ResourceManager.PlayerData;

			playerData.PopulateOtherCharas();

			StoryCardInfo card_info = ResourceManager.StoryCardDatabase.GetCurrentCard();
			// Score attack cards use their own request, both bingo types share one, and every
			// other type uses the standard request.
			switch (card_info.CardType)
			{
				case StoryCardType.ScoreAttack:
					yield return StartCoroutine(startScoreAttackBattle());
					break;
				case StoryCardType.Bingo:
				case StoryCardType.EventBingo:
					yield return StartCoroutine(startBingoBattle());
					break;
				default:
					yield return StartCoroutine(startStandardBattle());
					break;
			}

			if (apiError)
			{
				coStartBattle = null;
				yield break;
			}

			Selected = PageId.Battle;
			coStartBattle = null;

			playerData.SetStamina(playerData.Stamina - 1);

			AppClient.SaveSettings();

			AppClient.ResetStoryCardEnemy();
			AppClient.SaveStoryCardEnemy();

			ResetModelCache();

			startAnim.Play("BattleStart");

			yield return null;
		}

		private IEnumerator startStandardBattle()
		{
			PlayerData playerData = ResourceManager.PlayerData;

			WebApiManager.ApiPuzzleStart webApi = WebApiManager.CreateApiPuzzleStart();
			webApi.enemy_id = playerData.EnemyID;
			webApi.boost_type_1 = playerData.BoostStat1;
			webApi.boost_type_2 = playerData.BoostStat2;
			webApi.boost_type_3 = playerData.BoostStat3;
			webApi.boost_type_4 = playerData.BoostStat4;
			webApi.story_card_id = cardId;
			webApi.mission_id = ResourceManager.StoryCardDatabase.GetCurrentMission().Id;

			// unit_id_list takes UseCharaIDs' length but indexes 0 to 5 are written, so
			// UseCharaIDs must hold at least six entries; slots 0 and 1 come from the leader and
			// sub ids, not from UseCharaIDs.
			int unum = playerData.UseCharaIDs.Length;
			webApi.unit_id_list = new ulong[unum];
			webApi.unit_id_list[0] = playerData.LeaderCharaID;
			webApi.unit_id_list[1] = playerData.SubCharaID;
			webApi.unit_id_list[2] = playerData.UseCharaIDs[2];
			webApi.unit_id_list[3] = playerData.UseCharaIDs[3];
			webApi.unit_id_list[4] = playerData.UseCharaIDs[4];
			webApi.unit_id_list[5] = playerData.UseCharaIDs[5];

			webApi.Post();
			yield return new WaitUntil(() => webApi.IsDone);

			// Error code 6 starts the stamina refill flow; the other listed codes take no extra
			// step. Every non-OK status sets apiError and ends the coroutine here.
			switch (webApi.StatusCode)
			{
				case WebApiStatus.OK:
					break;
				case WebApiStatus.PlayerException:
					switch (webApi.ErrorCode)
					{
						case 6:
							StartCoroutine(lessStamina(playerData));
							break;
						case 26:
						case 28:
						case 30:
						case 32:
						case 8:
						case 7:
							break;
					}
					apiError = true;
					yield break;
				default:
					apiError = true;
					yield break;
			}
		
			WebApiManager.ApiPuzzleStart.Response webResponse = webApi.ResponseData;

			yield return null;
		}

		/// <summary>
		/// Same request fields and error handling as the standard start, sent through the score
		/// attack request type.
		/// </summary>
		private IEnumerator startScoreAttackBattle()
		{
			PlayerData playerData = ResourceManager.PlayerData;

			WebApiManager.ApiPuzzleStartScoreAttack webApi = WebApiManager.CreateApiPuzzleStartScoreAttack();
			webApi.enemy_id = playerData.EnemyID;
			webApi.boost_type_1 = playerData.BoostStat1;
			webApi.boost_type_2 = playerData.BoostStat2;
			webApi.boost_type_3 = playerData.BoostStat3;
			webApi.boost_type_4 = playerData.BoostStat4;
			webApi.story_card_id = cardId;
			webApi.mission_id = ResourceManager.StoryCardDatabase.GetCurrentMission().Id;

			int unum = playerData.UseCharaIDs.Length;
			webApi.unit_id_list = new ulong[unum];
			webApi.unit_id_list[0] = playerData.LeaderCharaID;
			webApi.unit_id_list[1] = playerData.SubCharaID;
			webApi.unit_id_list[2] = playerData.UseCharaIDs[2];
			webApi.unit_id_list[3] = playerData.UseCharaIDs[3];
			webApi.unit_id_list[4] = playerData.UseCharaIDs[4];
			webApi.unit_id_list[5] = playerData.UseCharaIDs[5];

			webApi.Post();
			yield return new WaitUntil(() => webApi.IsDone);

			switch (webApi.StatusCode)
			{
				case WebApiStatus.OK:
					break;
				case WebApiStatus.PlayerException:
					switch (webApi.ErrorCode)
					{
						case 6:
							StartCoroutine(lessStamina(playerData));
							break;
						case 26:
						case 28:
						case 30:
						case 32:
						case 8:
						case 7:
							break;
					}
					apiError = true;
					yield break;
				default:
					apiError = true;
					yield break;
			}

			WebApiManager.ApiPuzzleStartScoreAttack.Response webResponse = webApi.ResponseData;

			yield return null;
		}

		/// <summary>
		/// Like the standard start, but sends the card id as bingcard_id and no mission id.
		/// </summary>
		private IEnumerator startBingoBattle()
		{
			PlayerData playerData = ResourceManager.PlayerData;

			WebApiManager.ApiPuzzleStartBingo webApi = WebApiManager.CreateApiPuzzleStartBingo();
			webApi.enemy_id = playerData.EnemyID;
			webApi.boost_type_1 = playerData.BoostStat1;
			webApi.boost_type_2 = playerData.BoostStat2;
			webApi.boost_type_3 = playerData.BoostStat3;
			webApi.boost_type_4 = playerData.BoostStat4;
			webApi.bingcard_id = cardId;

			int unum = playerData.UseCharaIDs.Length;
			webApi.unit_id_list = new ulong[unum];
			webApi.unit_id_list[0] = playerData.LeaderCharaID;
			webApi.unit_id_list[1] = playerData.SubCharaID;
			webApi.unit_id_list[2] = playerData.UseCharaIDs[2];
			webApi.unit_id_list[3] = playerData.UseCharaIDs[3];
			webApi.unit_id_list[4] = playerData.UseCharaIDs[4];
			webApi.unit_id_list[5] = playerData.UseCharaIDs[5];

			webApi.Post();

			yield return new WaitUntil(() => webApi.IsDone);

			switch (webApi.StatusCode)
			{
				case WebApiStatus.OK:
					break;
				case WebApiStatus.PlayerException:
					switch (webApi.ErrorCode)
					{
						case 6:
							StartCoroutine(lessStamina(playerData));
							break;
						case 26:
						case 28:
						case 30:
						case 32:
						case 8:
						case 7:
							break;
					}
					apiError = true;
					yield break;
				default:
					apiError = true;
					yield break;
			}

			WebApiManager.ApiPuzzleStartBingo.Response webResponse = webApi.ResponseData;

			yield return null;
		}

		/// <summary>
		/// Flips between coin and diamond pricing for every item without tickets; items with
		/// tickets keep their ticket display. The label switches to name the other currency.
		/// </summary>
		public void onClickedCoinDia()
		{
			HomeScene.PlaySound(SoundId.SE_0070_Toggle);

			coindia = !coindia;
			coindiaText.text = ResourceManager.TextDatabase.GetCommonText("BoostItemSwitch" + (coindia ? "Coin" : "Dia"));
			for (int i = 0; i < boostItem.Length; i++)
			{
				if (boostItem[i].HasTicket) { continue; }

				if (!coindia)
				{
					boostItem[i].Set(ResourceManager.GlobalDatabase.GetGlobalSettings().Price[i], iconCoin);
				}
				else
				{
					boostItem[i].Set(ResourceManager.GlobalDatabase.GetGlobalSettings().Price[4 + i], iconDia);
				}
			}
		}

		/// <summary>
		/// Blocked once a battle start is under way; disables the start button while the help is
		/// open, and waitHelp enables it again when the help closes.
		/// </summary>
		public void onClickedHelp(bool sfx)
		{
			if (IsBattleStarted)
			{ return; }

			if (sfx) HomeScene.PlaySound(SoundId.SE_0010_OK);

			HomeScene.Instance.uiFooter.EnableBattleStartButton(false);

			AppClient.SpotTutorial.OpenBattlePreparation(transform);

			StartCoroutine(waitHelp());
		}

		private IEnumerator waitHelp()
		{
			yield return new WaitUntil(() => !HomeScene.Instance.IsActiveHelp);

			HomeScene.Instance.uiFooter.EnableBattleStartButton(true);
		}
	}
}
