/*
 * Shows one unit's detail page: name, level, attack, skill and profile text, rarity icon, and its
 * 3D model plus an optional stand model. One of three Setup overloads records which screen opened
 * it and passes that screen's transform to setup. setup waits for Start to set IsReady, loads the
 * unit data, fills the text through setCharaInfo and setSkillInfo, then loads the models one after
 * the other. The level and skill plus buttons start coroutines that open an unlock window or a
 * ticket window and refresh the texts once it closes. A coroutine field that is still set blocks a
 * second start until that run clears it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Home
{
	public class CharacterDetail : PageBase
	{
		/// <summary>
		/// Only the Setup overload that was called sets its field here; openLevel checks them in
		/// this order and uses the first non-null one as the unlock window's parent.
		/// </summary>
		private CharacterSelect chrSelect;
		private CharacterCatalog chrCatalog;
		private CharacterGachaResult chrGachaResult;

		// 親オブジェクト
		private Transform parent;

		public GameObject bg;
		/// <summary>
		/// charaText[0] gets a ruby text component with the ruby name and [1] the plain name;
		/// charaTextMesh holds level, max level and attack power, in that order.
		/// </summary>
		public TMPro.TextMeshProUGUI[] charaText;
		public TMPro.TextMeshProUGUI[] charaTextMesh;
		/// <summary>
		/// skillText holds skill name (with ruby), skill description and leader skill description.
		/// In skillParamText, [0] and [1] are the first parameter's name and value, and [3] and [4]
		/// the second's; [2] is hidden along with them when there is no second parameter.
		/// </summary>
		public TMPro.TextMeshProUGUI[] skillText;
		public TMPro.TextMeshProUGUI[] skillParamText;
		public TMPro.TextMeshProUGUI[] skillTextMesh;
		/// <summary>
		/// profileText[0] gets a ruby text component with the full name, [1] the description.
		/// </summary>
		public TMPro.TextMeshProUGUI[] profileText;
		public Transform modelRoot;
		public Transform standRoot;
		public CharacterSkillIcon skillIcon;
		public CommonGauge barExp;
		public CommonGauge barSkillExp;
		public GameObject maxupRoot;
		public TMPro.TextMeshProUGUI maxupText;
		public GameObject voiceTag;
		public Button btnLevelUnlock;
		// ユニットレベル上げボタン
		public Button btnLevelPlus;
		// スキルレベル上げボタン
		public Button btnSkillPlus;
		public Button btnHelp;
		public Image rarityIcon;
		/// <summary>
		/// Indexed by the unit's Rarity cast to int.
		/// </summary>
		public Sprite[] raritySprite;
		/// <summary>
		/// tabButton[0] opens the skill tab and [1] the profile tab; see setTab for how tabImage,
		/// tabSprite and tabContents are indexed.
		/// </summary>
		public Button[] tabButton;
		public Image[] tabImage;
		public Sprite[] tabSprite;
		public GameObject[] tabContents;
		public TMPro.TextMeshProUGUI skillStyleText;
		public Image skillStyleImage;
		/// <summary>
		/// Indexed by SkillStyleId in parallel with skillStyleNames.
		/// </summary>
		public Sprite[] skillStyleSprite;

		public GameObject levelTicketWindowPrefab;
		/// <summary>
		/// Set when a ticket window opens. Unity's overloaded == makes a destroyed component
		/// compare equal to null, so IsTicketWindow turns false once the window object is
		/// destroyed.
		/// </summary>
		private LevelTicketWindow levelTicketWindow;
		public GameObject skillTicketWindowPrefab;
		private SkillTicketWindow skillTicketWindow;

		private UnitInfo unitInfo;

		/// <summary>
		/// Each handle is non-null while its coroutine runs; onClickedPlus starts a new one only
		/// when it is null, and each coroutine sets its own field back to null before it ends.
		/// </summary>
		private Coroutine coOpenLevel;
		private Coroutine coUseLevelTicket;
		private Coroutine coUseSkillTicket;

		private UnlockWindow unlockWindow;

		public const float DIALOG_OZ = -20.0f;

		/// <summary>
		/// Slot 0 holds the model's shadow component, slot 1 the stand's, or null when the unit has
		/// no stand.
		/// </summary>
		private UIShadowCharacter[] shadowCharacter;

		/// 現在選択されているユニットID
		public ulong Id { get; private set; }

		/// <summary>
		/// Text keys passed to GetCommonText, indexed by SkillStyleId.
		/// </summary>
		private static string[] skillStyleNames = new string[]
		{
			"Normalskill",
			"Boostskill"
		};

		public bool IsTicketWindow
		{
			get
			{
				return levelTicketWindow != null || skillTicketWindow != null;
			}
		}

		public bool IsUnlockWindow
		{
			get
			{
				return unlockWindow != null;
			}
		}

		/// <summary>
		/// Everything setup fills in starts hidden or at zero here, so a unit id that is not found
		/// leaves the page without buttons, rarity icon or gauge progress.
		/// </summary>
		private void Start()
		{
			bg.SetActive(false);

			btnLevelUnlock.gameObject.SetActive(false);
			btnLevelPlus.gameObject.SetActive(false);
			btnSkillPlus.gameObject.SetActive(false);
			barExp.SetGaugeRate(0.0f);
			barSkillExp.SetGaugeRate(0.0f);
			rarityIcon.gameObject.SetActive(false);

			tabButton[0].onClick.AddListener(() =>
			{
				onClickedSkill();
			});
			tabButton[1].onClick.AddListener(() =>
			{
				onClickedProfile();
			});

			var planeDistance = GetComponent<Canvas>();
			planeDistance.overrideSorting = false;		// Hackだが一応下にならないように

			// setup waits on this flag, so Setup may be called before Start has run.
			IsReady = true;
		}

		public IEnumerator Setup(CharacterSelect characterSelect, ulong unit_id)
		{
			chrSelect = characterSelect;
			yield return setup(chrSelect.transform, unit_id);
		}

		public IEnumerator Setup(CharacterCatalog characterCatalog, ulong unit_id)
		{
			chrCatalog = characterCatalog;
			yield return setup(chrCatalog.transform, unit_id);
		}

		public IEnumerator Setup(CharacterGachaResult characterGachaResult, ulong unit_id)
		{
			chrGachaResult = characterGachaResult;
			yield return setup(chrGachaResult.transform, unit_id);
		}

		/// <summary>
		/// Called through the public overloads; the parent and Id are stored before waiting so
		/// openLevel and the ticket windows can use them.
		/// </summary>
		public IEnumerator setup(Transform parent, ulong unit_id)
		{
			this.parent = parent;
			Id = unit_id;

			yield return new WaitUntil(() => IsReady);

			unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);
			// Unknown unit id: stop before any text, button or model is set up.
			if (unitInfo == null)
			{
				yield break;
			}

			// Passing true makes a click play the OK sound before the spot tutorial opens.
			btnHelp.onClick.AddListener(() =>
			{
				onClickedHelp(true);
			});
			setCharaInfo();
			setSkillInfo();

			rarityIcon.gameObject.SetActive(true);
			rarityIcon.sprite = raritySprite[(int)unitInfo.Rarity];

			((RubyTextMeshProUGUI)profileText[0].gameObject.AddComponent(typeof(RubyTextMeshProUGUI))).SetText(unitInfo.CharacterFullName);
			profileText[1].text = unitInfo.CharacterDesc;

			// The horizontal shadow offset scales 20 by the virtual-to-base height ratio; if the
			// virtual height is twice the base height, offsetX is 40.
			var offsetX = 20.0f * (Engine.ScreenManager.VirtualGameHeight / Engine.ScreenManager.BaseGameHeight);
			var offsetY = -5.0f;
			var offsetZ = -10.0f;

			shadowCharacter = new UIShadowCharacter[2];
			{
				string modelName = ResourceManager.CharacterDatabase.GetCharaModelName(unit_id);
				var res = ResourceManager.LoadAssetAsync<GameObject>(modelName);
				yield return new WaitUntil(() =>
				{
					return res.IsDone;
				});
				GameObject asset = res.GetAsset<GameObject>();

				GameObject obj = Instantiate<GameObject>(asset, modelRoot, false);
				Vector3 _pos = obj.transform.localPosition;
				// The instance sits 10000 units further back in z from creation until its wait
				// motion reports playing, then returns to its prefab position.
				_pos.z -= 10000.0f;
				obj.transform.localPosition = _pos;
				var chr = obj.GetComponent<CharaController>();

				ECharaMotion motion = ECharaMotion.Wait;
				chr.LoadModelForMotion(motion);
				// LoadModelForMotion only starts the load; the model data is polled until it
				// exists before it is activated and played.
				yield return new WaitUntil(() =>
					chr.GetModelData(motion) != null
				);
				var charaObj = chr.GetModelData(motion).gameObject;
				charaObj.SetActive(true);
				chr.PlayMotion(motion);

				shadowCharacter[0] = chr.GetModelData(ECharaMotion.Wait).gameObject.AddComponent<UIShadowCharacter>();
				// The shadow is placed at (-offsetX, -5, 10) relative to the model.
				shadowCharacter[0].SetOffset((-offsetX), offsetY, (-offsetZ));

				yield return new WaitUntil(() =>
				{
					return chr.IsPlayingSuccessfully;
				});

				_pos.z += 10000.0f;
				obj.transform.localPosition = _pos;
			}

			// Same load, hide, play and restore sequence as the model above, under standRoot.
			if(unitInfo.HasStand)
			{
				string modelName = ResourceManager.CharacterDatabase.GetStandModelName(unit_id);
				var res = ResourceManager.LoadAssetAsync<GameObject>(modelName);
				yield return new WaitUntil(() =>
				{
					return res.IsDone;
				});
				GameObject asset = res.GetAsset<GameObject>();

				GameObject obj = Instantiate<GameObject>(asset, standRoot, false);
				Vector3 _pos = obj.transform.localPosition;
				_pos.z -= 10000.0f;
				obj.transform.localPosition = _pos;
				var chr = obj.GetComponent<CharaController>();

				ECharaMotion motion = ECharaMotion.Wait;
				chr.LoadModelForMotion(motion);
				yield return new WaitUntil(() =>
					chr.GetModelData(motion) != null
				);
				var charaObj = chr.GetModelData(motion).gameObject;
				charaObj.SetActive(true);
				chr.PlayMotion(motion);

				shadowCharacter[1] = chr.GetModelData(ECharaMotion.Wait).gameObject.AddComponent<UIShadowCharacter>();
				shadowCharacter[1].SetOffset((-offsetX), offsetY, (-offsetZ));

				yield return new WaitUntil(() =>
				{
					return chr.IsPlayingSuccessfully;
				});
				// Whether the stand stays visible comes from the wait motion's ShowsStand flag.
				chr.SetVisible(chr.GetMotionData(motion).ShowsStand);

				_pos.z += 10000.0f;
				obj.transform.localPosition = _pos;
			}
			else
			{
				// A null slot is skipped by OnDestroy.
				shadowCharacter[1] = null;
			}
		}

		private void setCharaInfo()
		{
			((RubyTextMeshProUGUI)charaText[0].gameObject.AddComponent(typeof(RubyTextMeshProUGUI))).SetText(unitInfo.CharacterRubyName);
			charaText[1].text = unitInfo.Name;
			charaTextMesh[0].text = unitInfo.variant.Level.ToString();
			charaTextMesh[1].text = unitInfo.variant.MaxLevel.ToString();
			charaTextMesh[2].text = unitInfo.AttackPower.ToString("N0");
			// Example: level 50 of max 50 with a final max of 80 shows the "ExpUseCoin" text; once
			// max is 80 the "ExpLevelMac" text shows instead. Below max level the marker is
			// hidden.
			if (unitInfo.variant.Level >= unitInfo.variant.MaxLevel)
			{
				// 上限を超えない、もしくは上限到達時
				maxupRoot.SetActive(true);
				if (unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
				{
					// まだ上限突破できる
					maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpUseCoin");
				}
				else
				{
					maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpLevelMac");
				}
			}
			else
			{
				// 上限を超えるレベルアップの時には非表示
				maxupRoot.SetActive(false);
			}
			float expRate = ResourceManager.CharacterDatabase.GetCharacterExpRate(unitInfo.variant.Exp);
			barExp.SetGaugeRate(expRate);

			if (unitInfo != null)
			{
				// setCharaInfo runs again after each ticket use, so old listeners are removed to
				// keep a single handler per button.
				btnLevelUnlock.onClick.RemoveAllListeners();
				// Both buttons send 0; onClickedPlus decides between unlocking and a ticket from
				// the current levels, not from which button was pressed.
				btnLevelUnlock.onClick.AddListener(() =>
				{
					onClickedPlus(0);
				});
				btnLevelPlus.onClick.RemoveAllListeners();
				btnLevelPlus.onClick.AddListener(() =>
				{
					onClickedPlus(0);
				});
				resetLevelButtons();
			}

			// voiceTag is optional in the prefab.
			if (voiceTag != null)
			{
				voiceTag.SetActive(unitInfo.HasVoice);
			}
		}

		/// <summary>
		/// Exactly one of the two level buttons is shown. Level 50 of max 50 with final max 80
		/// shows the unlock button; at max 80, or below max level, the plus button shows.
		/// </summary>
		private void resetLevelButtons()
		{
			if (unitInfo.variant.Level >= unitInfo.variant.MaxLevel && unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
			{
				btnLevelUnlock.gameObject.SetActive(true);
				btnLevelPlus.gameObject.SetActive(false);
			}
			else
			{
				btnLevelUnlock.gameObject.SetActive(false);
				btnLevelPlus.gameObject.SetActive(true);
			}
		}

		private void setSkillInfo()
		{
			// スキル名
			((RubyTextMeshProUGUI)skillText[0].gameObject.AddComponent(typeof(RubyTextMeshProUGUI))).SetText(unitInfo.SkillRubyName);
			// スキル説明
			skillText[1].text = unitInfo.SkillDesc;
			// リーダースキル説明
			skillText[2].text = unitInfo.LeaderSkillDesc;
			// スキルパラメータ項目名（1つ目）
			skillParamText[0].text = unitInfo.SkillParamText1;
			// スキルパラメータ値（1つ目）
			skillParamText[1].text = unitInfo.GetSkillDisplayParam1(0).ToString();
			if (unitInfo.SkillParamType2 != ESkillParamType.None)
			{
				// スキルパラメータ項目名（2つ目）
				skillParamText[3].text = unitInfo.SkillParamText2;
				// スキルパラメータ値（2つ目）
				skillParamText[4].text = unitInfo.GetSkillDisplayParam2(0).ToString();
			}
			else
			{
				// 2つ目以降のスキルパラメータがないならUIオブジェクトを消す
				skillParamText[2].gameObject.SetActive(false);
				skillParamText[3].gameObject.SetActive(false);
				skillParamText[4].gameObject.SetActive(false);
			}

			skillTextMesh[0].text = unitInfo.variant.SkillLevel.ToString();
			skillTextMesh[1].text = unitInfo.variant.SkillMaxLevel.ToString();
			float skillExpRate = ResourceManager.CharacterDatabase.GetCharacterSkillExpRate(unitInfo.SkillLevelId, unitInfo.variant.SkillExp);
			barSkillExp.SetGaugeRate(skillExpRate);

			if (skillStyleText != null)
			{
				// The style id indexes both two-entry arrays, so it must be 0 or 1.
				int is_boost = (int)unitInfo.SkillSet.SkillStyleId;
				skillStyleText.text = ResourceManager.TextDatabase.GetCommonText(skillStyleNames[is_boost]);
				skillStyleImage.sprite = skillStyleSprite[is_boost];
			}

			resetSkillPlusButton();
			// Starts a new icon setup coroutine on every call, including after skill ticket use.
			StartCoroutine(skillIcon.Setup(Id));
		}

		private void resetSkillPlusButton()
		{
			if (unitInfo != null)
			{
				btnSkillPlus.gameObject.SetActive(true);
				btnSkillPlus.onClick.RemoveAllListeners();
				btnSkillPlus.onClick.AddListener(() =>
				{
					onClickedPlus(1);
				});
			}
			else
			{
				btnSkillPlus.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// id 0 is the level action and 1 the skill ticket. The OK sound plays even when the
		/// matching coroutine is already running and nothing new starts.
		/// </summary>
		private void onClickedPlus(int id)
		{
			if (unitInfo == null)
			{
				return;
			}
			HomeScene.PlaySound(SoundId.SE_0010_OK);
			switch (id)
			{
				case 0:
					// Same condition resetLevelButtons uses to show the unlock button.
					if (unitInfo.variant.Level >= unitInfo.variant.MaxLevel && unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
					{
						// レベル到達報酬（上限解放）
						if (coOpenLevel == null)
						{
							coOpenLevel = StartCoroutine(openLevel());
						}
					}
					else
					{
						if (coUseLevelTicket == null)
						{
							coUseLevelTicket = StartCoroutine(useLevelTicket());
						}
					}
					break;
				case 1:
					if (coUseSkillTicket == null)
					{
						coUseSkillTicket = StartCoroutine(useSkillTicket());
					}
					break;
			}
		}

		private void onClickedSkill()
		{
			setTab(0);
		}

		private void onClickedProfile()
		{
			setTab(1);
		}

		/// <summary>
		/// For n = 1, tabImage[0] gets tabSprite[1], tabImage[2] and tabContents[1] are shown, and
		/// tabImage[1] and tabContents[0] are hidden.
		/// </summary>
		private void setTab(int n)
		{
			HomeScene.PlaySound(SoundId.SE_0010_OK);

			tabImage[0].sprite = tabSprite[n];
			for (int i = 0; i < 2; i++)
			{
				tabImage[1 + i].gameObject.SetActive(i == n);
				tabContents[i].SetActive(i == n);
			}
		}

		/// <summary>
		/// Forwards back to each sub-window that is currently open.
		/// </summary>
		public void OnClickedBack()
		{
			if (unlockWindow != null)
			{
				unlockWindow.OnClickedBack();
			}
			if (levelTicketWindow != null)
			{
				levelTicketWindow.OnClickedBack();
			}
			if (skillTicketWindow != null)
			{
				skillTicketWindow.OnClickedBack();
			}
		}

		public void onClickedHelp(bool sfx)
		{
			if (sfx)
			{
				HomeScene.PlaySound(SoundId.SE_0010_OK);
			}
			AppClient.SpotTutorial.OpenCharacterDetail(this.transform);
		}

		/// <summary>
		/// With no parent screen recorded nothing opens and the handle is just cleared. The catalog
		/// is pushed before the window opens and popped after it is destroyed.
		/// </summary>
		private IEnumerator openLevel()
		{
			Transform parent;
			if (chrSelect != null)
			{
				parent = chrSelect.transform;
			}
			else if (chrCatalog != null)
			{
				parent = chrCatalog.transform;
			}
			else if (chrGachaResult != null)
			{
				parent = chrGachaResult.transform;
			}
			else
			{
				parent = null;
			}
			if (parent != null)
			{
				if (chrCatalog != null)
				{
					chrCatalog.Push();
				}

				var res = ResourceManager.LoadAssetAsync<GameObject>("UnitUnLockWindow");
				yield return new WaitUntil(() =>
				{
					return res.IsDone;
				});
				GameObject asset = res.GetAsset<GameObject>();

				var obj = Instantiate<GameObject>(asset, parent, false);
				unlockWindow = obj.GetComponent<UnlockWindow>();
				unlockWindow.Setup(Id, parent);
				yield return new WaitUntil(() =>
				{
					// Result stays 0 while the window is open; any other value ends the wait.
					return unlockWindow.Result != 0;
				});
				Destroy(obj);
				// Only the max-level text, the limit marker and the level buttons are refreshed,
				// using unitInfo.variant read again here.
				charaTextMesh[1].text = unitInfo.variant.MaxLevel.ToString();
				if (unitInfo.variant.Level >= unitInfo.variant.MaxLevel)
				{
					maxupRoot.SetActive(true);
					if (unitInfo.variant.MaxLevel < ResourceManager.CharacterDatabase.GetCharacterFinalMaxLevel())
					{
						// まだ上限突破できる
						maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpUseCoin");
					}
					else
					{
						maxupText.text = ResourceManager.TextDatabase.GetCommonText("ExpLevelMac");
					}
				}
				else
				{
					maxupRoot.SetActive(false);
				}
				resetLevelButtons();
				if (chrCatalog != null)
				{
					chrCatalog.Pop();
				}
			}
			coOpenLevel = null;
		}

		private IEnumerator useLevelTicket()
		{
			ulong expGain = (ulong)ResourceManager.GlobalDatabase.GetGlobalSettings().LevelTicketExp;
			// Stays -1 if the window closes without calling back, so the check below treats that
			// as a cancel.
			int useNum = -1;
			yield return useLevelTicketConfirm(delegate (int ret)
			{
				useNum = ret;
			});
			// Zero or negative means nothing was used, so the texts are left as they are.
			if (useNum <= 0)
			{
				coUseLevelTicket = null;
				yield break;
			}

			setCharaInfo();
			resetLevelButtons();
			coUseLevelTicket = null;
		}

		private IEnumerator useLevelTicketConfirm(System.Action<int> callback)
		{
			// The window is parented to this page. The wait ends only when the window's object has
			// been destroyed; Unity's == reports a destroyed object as null.
			var obj = Instantiate<GameObject>(levelTicketWindowPrefab, transform, false);
			levelTicketWindow = obj.GetComponent<LevelTicketWindow>();
			levelTicketWindow.Open(unitInfo, callback);
			yield return new WaitUntil(() =>
			{
				return obj == null;
			});
		}

		private IEnumerator useSkillTicket()
		{
			int skillExpGain = (int)ResourceManager.GlobalDatabase.GetGlobalSettings().SkillTicketExp;
			// Same cancel handling as useLevelTicket.
			int useNum = -1;
			yield return useSkillTicketConfirm(delegate (int ret)
			{
				useNum = ret;
			});
			if (useNum <= 0)
			{
				coUseSkillTicket = null;
				yield break;
			}

			// Refreshes the skill texts, gauge and icon.
			setSkillInfo();
			resetSkillPlusButton();
			coUseSkillTicket = null;
		}

		private IEnumerator useSkillTicketConfirm(System.Action<int> callback)
		{
			var obj = Instantiate<GameObject>(skillTicketWindowPrefab, transform, false);
			skillTicketWindow = obj.GetComponent<SkillTicketWindow>();
			skillTicketWindow.Open(unitInfo, callback);
			yield return new WaitUntil(() =>
			{
				return obj == null;
			});
		}

		/// <summary>
		/// Destroys the model and stand objects the shadow components were attached to.
		/// </summary>
		void OnDestroy()
		{
			if(shadowCharacter != null)
			{
				for (int i = 0; i < shadowCharacter.Length; i++)
				{
					if (shadowCharacter[i] != null)
					{
						Destroy(shadowCharacter[i].gameObject);
					}
				}
			}
		}

		public void OnPointerDown(BaseEventData eventData)
		{
			// 何もしない
		}

		public void OnPointerUp(BaseEventData eventData)
		{
			// 何もしない
		}

		public void OnEndDrag()
		{
			// 何もしない
		}

		public void SetSelected(ulong unit_id)
		{
			if (EngineSingleton<AppClient>.Instance.IsDialogActive)
			{
				return;
			}
		}
	}
}
