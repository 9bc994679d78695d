/*
 * Drives one character icon in the home-screen UIs: a unit list page, a folder, a party slot, a
 * detail view, a room-assignment screen, a gacha result and others. One of the Setup overloads
 * stores whichever screen owns the icon, then the shared Setup loads the unit's data and sprite
 * and calls ResetTags to show status badges. Start must run first: Setup waits for Start's
 * level-prefix text and isStarted flag before it assigns the sprite. Pointer and drag events are
 * passed on to the first non-null owner. Drags lift the icon under a shared static root and return
 * it when the drag ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace UI.Home {
	/*
	 * キャラ一覧アイコン
	 */
	public class CharacterIcon : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
		//------------------------------------------------------------
		static GameObject dragRoot = null;
		/// <summary>
		/// Parent, world position and scale captured in Start; drags and swaps put the icon back
		/// here.
		/// </summary>
		Transform orgRoot = null;
		private CharacterSelect chrSelect = null;
		private CharacterTable chrTable = null;
		private CharacterFolder chrFolder = null;
		private CharacterSimple chrSimple = null;
		private CharacterDetail chrDetail = null;
		private CharacterChange chrChange = null;
		private CharacterGachaResult chrGachaResult = null;
		private StoryCardCard cardCard = null;
		BattlePrepare battlePrepare = null;
		UnitInfo unitInfo = null;
		UnitSortId sortType;
		public ulong Id = 0;
		public Image image = null;
		public Image imageBg = null;
		public GameObject xmark = null;
		public TextMeshProUGUI levelText = null;
		public TextMeshProUGUI numText = null;
		public CommonGauge bondsGauge = null;
		public Image rarityIcon = null;
		public Sprite[] raritySprite = null;
		private bool isFolder {
			get;
			set;
		}
		public bool RaycastTarget {
			get { return image.raycastTarget; }
			set { image.raycastTarget = value; }
		}
		Vector3 orgPos = Vector3.zero;
		Vector3 dstPos = Vector3.zero;
		Vector3 orgSca = Vector3.zero;
		/// <summary>
		/// Pointer-down position in viewport coordinates. OnDrag measures the drag angle from it.
		/// </summary>
		Vector3 org = Vector2.zero;
		public const float DIALOG_OZ = -20;
		static string levelPrefix = null;
		public GameObject[] tag = null;
		public GameObject[] tag2 = null;
		public GameObject[] tag3 = null;
		public TextMeshProUGUI[] tagText = null;
		public TextMeshProUGUI[] tagText3 = null;
		public GameObject noSelectTag = null;
		public GameObject mask = null;
		public GameObject newTag = null;
		public GameObject grxTag = null;
		/// <summary>
		/// Time left on the squash-and-stretch bounce. SetIcon sets it to 1–1.5 and Update runs it
		/// down to 0.
		/// </summary>
		float intr = 0;
		int dragStat = 0;    //ドラッグ状況、０：なし、１：ドラッグ中、－１：スクロール中
		Shadow dragShadow = null;
		Coroutine coRot = null;
		bool isStarted = false;
		public bool IsDragging {
			get { return (dragStat > 0); }
		}
		public bool IsSelected {
			get { return (chrSimple != null); }
		}
		public bool IsLeader {
			get { return ((chrSimple != null) && chrSimple.IsLeader); }
		}
		public bool IsSub {
			get { return ((chrSimple != null) && chrSimple.IsSub); }
		}

		/// <summary>
		/// Captures the resting transform before any drag can move it, hides every badge, and
		/// registers click, down, up and begin-drag callbacks on an EventTrigger. The icon spins
		/// until setId receives a sprite.
		/// </summary>
		void Start() {
			orgRoot = transform.parent;
			orgPos = transform.position;
			orgSca = transform.localScale;

			// The prefix is static and fetched only by the first icon to start. Setup waits on it,
			// so no icon can format its level before some Start has run.
			if (levelPrefix == null) {
				levelPrefix = ResourceManager.TextDatabase.GetCommonText("LevelPrefix");
			}

			if (tag.Length > 0) {
				if (tag[0] != null) { tag[0].SetActive(false); }
				if (tag[1] != null) { tag[1].SetActive(false); }
				if (tag[2] != null) {
					tag[2].SetActive(false);
					var btn = tag[2].GetComponent<Button>();
					btn.enabled = false;
				}
				if (tag[3] != null) { tag[3].SetActive(false); }
				if (tag.Length >= 5 && tag[4] != null) { tag[4].SetActive(false); }
				if (tag.Length >= 6 && tag[5] != null) { tag[5].SetActive(false); }
			}
			if (tag2 != null) {
				for (int i = 0; i < tag2.Length; ++i) {
					tag2[i].SetActive(false);
				}
			}
			if (tag3 != null) {
				for (int i = 0; i < tag3.Length; ++i) {
					tag3[i].SetActive(false);
				}
			}
			if (rarityIcon != null) {
				rarityIcon.gameObject.SetActive(false);
			}

			var ev = GetComponent<EventTrigger>();
			if (ev == null) { ev = gameObject.AddComponent<EventTrigger>(); }
			var ent = new EventTrigger.Entry();
			ent.eventID = EventTriggerType.PointerClick;
			ent.callback.AddListener(OnPointerClick);
			ev.triggers.Add(ent);
			ent = new EventTrigger.Entry();
			ent.eventID = EventTriggerType.PointerDown;
			ent.callback.AddListener(OnPointerDown);
			ev.triggers.Add(ent);
			ent = new EventTrigger.Entry();
			ent.eventID = EventTriggerType.PointerUp;
			ent.callback.AddListener(OnPointerUp);
			ev.triggers.Add(ent);
			ent = new EventTrigger.Entry();
			ent.eventID = EventTriggerType.BeginDrag;
			ent.callback.AddListener(OnBeginDrag);
			ev.triggers.Add(ent);

			// isStarted must be set only after the spinner starts, because setId (reached after
			// Setup waits on this flag) stops that coroutine.
			coRot = StartCoroutine(rot());
			isStarted = true;
		}
		/// <summary>
		/// Placeholder spin: starts at a random angle and turns 300 degrees per second until setId
		/// stops it.
		/// </summary>
		IEnumerator rot() {
			if (image == null) { yield break; }
			float rz = Random.Range(0, 360);
			for (;;) {
				rz += 300 * Time.deltaTime;
				image.transform.localRotation = Quaternion.Euler(0, 0, rz);
				yield return null;
			}
		}
		/// <summary>
		/// Each owner overload keeps only the first owner passed in; a later call with a different
		/// owner keeps the old one.
		/// </summary>
		public IEnumerator Setup(CharacterSelect _chrSelect, CharacterSimple _chrSimple, ulong unit_id) {
			if (chrSelect == null) {
				chrSelect = _chrSelect;
			}
			if (chrSimple == null) {
				chrSimple = _chrSimple;
			}
			yield return Setup(unit_id);
		}

		public IEnumerator Setup(CharacterSelect _chrSelect, CharacterTable _chrTable, ulong unit_id, bool isFolder) {
			if (chrSelect == null) {
				chrSelect = _chrSelect;
			}
			if (chrTable == null) {
				chrTable = _chrTable;
				if (dragRoot == null) {
					dragRoot = new GameObject("DragRoot");
					dragRoot.transform.SetParent(chrTable.transform.parent);
				}
			}
			yield return Setup(unit_id, isFolder);
		}
		/// <summary>
		/// Passes the icon's current isFolder value through, so this overload does not change
		/// folder mode.
		/// </summary>
		public IEnumerator Setup(CharacterSelect _chrSelect, CharacterFolder _chrFolder, ulong unit_id)
		{
			if (chrSelect == null)
			{
				chrSelect = _chrSelect;
			}
			if (chrFolder == null)
			{
				chrFolder = _chrFolder;
			}
			yield return Setup(unit_id, isFolder);

		}
		public IEnumerator Setup(CharacterSelect _chrSelect, CharacterDetail _chrDetail, ulong unit_id) {
			if (chrSelect == null) {
				chrSelect = _chrSelect;
			}
			if (chrDetail == null) {
				chrDetail = _chrDetail;
			}
			yield return Setup(unit_id);
		}
		public IEnumerator Setup(CharacterChange _chrChange, ulong unit_id, bool isFolder, ulong ownerId, CharacterRoom[] chrRooms, Mansion3d.MansionRoom room) {
			if (chrChange == null) {
				chrChange = _chrChange;
			}
			yield return Setup(unit_id, isFolder, ownerId, chrRooms, room);
		}
		public IEnumerator Setup(CharacterChange _chrChange, ulong unit_id, bool isFolder, PremiumRoom prm_room, PremiumRoomInfo prm_room_info) {
			if (chrChange == null) {
				chrChange = _chrChange;
			}
			yield return Setup(unit_id, isFolder, 0, null, null, prm_room, prm_room_info);
		}
		public IEnumerator Setup(CharacterGachaResult _chrGachaResult, ulong unit_id, bool isNew) {
			if (chrGachaResult == null) {
				chrGachaResult = _chrGachaResult;
			}
			if (newTag != null) {
				newTag.SetActive(isNew);
			}
			yield return Setup(unit_id);
		}
		public IEnumerator Setup(StoryCardCard _cardCard, ulong unit_id) {
			if (cardCard == null) {
				cardCard = _cardCard;
			}
			yield return Setup(unit_id);
		}
		public IEnumerator Setup(BattlePrepare _battlePrepare, ulong unit_id) {
			if (battlePrepare == null) {
				battlePrepare = _battlePrepare;
			}
			yield return Setup(unit_id);
		}

		/// <summary>
		/// Waits until Start has run and an image exists, looks up the unit, fills level,
		/// background, rarity and gold badges, then loads the icon sprite asynchronously. If the
		/// unit id is unknown, no sprite is set, but folder mode and tags are still refreshed.
		/// </summary>
		public IEnumerator Setup(ulong unit_id, bool isFolder = false, ulong ownerId = 0, CharacterRoom[] chrRooms = null, Mansion3d.MansionRoom room = null, PremiumRoom prm_room = null, PremiumRoomInfo prm_room_info = null) {
			yield return new WaitUntil(() => (image != null) && (levelPrefix != null));
			unitInfo = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
			if (unitInfo != null) {
				SetLevelText(string.Format(levelPrefix, unitInfo.variant.Level));
				if (imageBg != null) {
					imageBg.sprite = HomeScene.Instance.GetUnitPanelSprite(unitInfo);
				}

				string name = unitInfo.CharaIconNameC;
				// The rarity enum's integer value indexes raritySprite, so the array must cover
				// every rarity the database returns.
				if (rarityIcon != null && raritySprite[(int)unitInfo.Rarity] != null) {
					rarityIcon.gameObject.SetActive(true);
					rarityIcon.sprite = raritySprite[(int)unitInfo.Rarity];
				}
				if (grxTag != null && unitInfo.Rarity == UnitRarityId.Gold) {
					grxTag.gameObject.SetActive(true);
				}

				var res = ResourceManager.LoadAssetAsync<Sprite>(name, false);
				yield return new WaitUntil(() => (res.IsDone));
				Sprite spr = res.GetAsset<Sprite>();

				// The sprite can finish loading before Start; waiting here makes sure setId stops
				// the spinner coroutine instead of missing it.
				yield return new WaitUntil(() => isStarted);
				setId(unit_id, spr);
			}
			this.isFolder = isFolder;
			ResetTags(unit_id, ownerId, room, chrRooms, prm_room, prm_room_info);
		}
		/// <summary>
		/// Always stops the spinner and squares the image. The sprite, level text and party-slot
		/// text are replaced only when the id actually changes, and that case returns true.
		/// </summary>
		bool setId(ulong unit_id, Sprite spr) {
			if (coRot != null) {
				StopCoroutine(coRot);
				coRot = null;
			}
			image.transform.localRotation = Quaternion.identity;
			if (Id != unit_id) {
				Id = unit_id;
				image.sprite = spr;
				unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);
				if (unitInfo != null) {
					SetLevelText(string.Format(levelPrefix, unitInfo.variant.Level));

					if (chrSimple != null) {
						chrSimple.SetText(unitInfo);
					}
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Copies another icon's unit and sprite. Only a real change starts the bounce, with intr
		/// between 1 and 1.5.
		/// </summary>
		public void SetIcon(CharacterIcon icon) {
			if (setId(icon.Id, icon.image.sprite)) {
				intr = 1 + Random.Range(0.0f, 0.5f);
			}
		}
		/// <summary>
		/// Recomputes every badge from current selections and room data. Unit ids divided by 10000
		/// give a character id, so different variants of one character share that quotient.
		/// </summary>
		public void ResetTags(ulong unit_id, ulong ownerId, Mansion3d.MansionRoom room, CharacterRoom[] chrRooms, PremiumRoom prm_room, PremiumRoomInfo prm_room_info) {
			if (tag.Length > 0) {
				if (chrSelect != null) {
					if (tag[0] != null) {
						// In folder mode the icon stands for a whole character, so only the
						// character part is compared. Ids 1230005 and 1230001 both give 123, so
						// the leader badge shows. Outside folder mode, oz is 1 and ids must match
						// exactly.
						ulong oz = (ulong)(isFolder ? 10000 : 1);
						tag[0].SetActive(((Id / oz) == (chrSelect.Leader.Id / oz)));
					}
					if (tag[1] != null) {
						ulong oz = (ulong)(isFolder ? 10000 : 1);
						tag[1].SetActive(((Id / oz) == (chrSelect.Sub.Id / oz)));
					}
				}
				if (tag[2] != null) {
					tag[2].SetActive(isFolder);
				}
				if (tag[3] != null) {
					// Finds the assignment entry for the room being edited. If this unit sits
					// there, the icon shows "placed here"; a fixed-guest room shows a tag3 badge
					// instead.
					var idx = System.Array.Find(chrRooms, (c) => (c.Room == room.Id));
					if (idx != null && Id == idx.Id) {
						if (room.IsFixedGuest && room.GuestId > 0 && tag3 != null && tag3.Length >= 2) {
							tag3[0].SetActive(true);
							tagText3[0].text = ResourceManager.TextDatabase.GetCommonText("CharacterTagInCurrentRoom2"); //配置中（固定客）
							tag[3].SetActive(false);
						} else {
							tag[3].SetActive(true);
							tagText[3].text = ResourceManager.TextDatabase.GetCommonText("CharacterTagInCurrentRoom"); //配置中
							tag3[0].SetActive(false);
						}
					} else {
						// Otherwise the icon checks whether the unit is assigned to any other
						// room, using the same fixed-guest split.
						int otherIdx = System.Array.FindIndex(chrRooms, (c) => (c.Id == Id));
						if (otherIdx >= 0) {
							if (chrRooms[otherIdx].IsFixed && chrRooms[otherIdx].Guest > 0 && tag3 != null && tag3.Length >= 2) {
								tag3[0].SetActive(true);
								tagText3[0].text = ResourceManager.TextDatabase.GetCommonText("CharacterTagInOtherRoom2");   //他の部屋に配置中（固定客）
								tag[3].SetActive(false);
							} else {
								tag[3].SetActive(true);
								tagText[3].text = ResourceManager.TextDatabase.GetCommonText("CharacterTagInOtherRoom");  //他の部屋に配置中
								tag3[0].SetActive(false);
							}
						} else {
							tag[3].SetActive(false);
							tag3[0].SetActive(false);
						}
					}
				}
				// Greys the icon out when another variant of the same character is in a room and
				// this exact unit is not. If no variant is placed anywhere, the icon stays
				// selectable.
				if (chrChange != null && noSelectTag != null && room != null) {
					ulong chara_id = unit_id / 10000;
					var charas = System.Array.FindAll(chrRooms, (c) => (c.Id != 0 && c.Id / 10000 == chara_id));
					if (charas != null && charas.Length > 0) {
						bool found = false;
						for (int i = 0; i < charas.Length; ++i) {
							if (charas[i].Id == unit_id) { found = true; }
						}
						ActivateNoSelect(!found);
					} else {
						ActivateNoSelect(false);
					}
				}
			}

			unitInfo = ResourceManager.CharacterDatabase.GetUnitData(Id);
			if (unitInfo != null) {
				SetLevelText(string.Format(levelPrefix, unitInfo.variant.Level));
			}
			// In table and folder lists, the X mark follows the selection's pairing check. tag[5]
			// shows once the level reaches MaxLevel.
			if (chrSelect != null) {
				if ((chrFolder != null) || (chrTable != null)) {
					ActivateXMark(chrSelect.CheckPairingNg(Id));
				}
				if (tag.Length >= 6 && tag[5] != null && unitInfo != null) {
					tag[5].SetActive(unitInfo.variant.Level >= unitInfo.variant.MaxLevel);
				}
			}

			// Premium-room badges: tag2[0] is reserved in this room; tag2[1] is reserved in
			// another premium room, checked only when tag2[0] is off; tag2[2] is another variant
			// of this character reserved here; tag2[3] is skill level below 4. OnPointerClick
			// rejects taps when tag2[2] or tag2[3] is shown.
			if (prm_room != null && tag2 != null && tag2.Length >= 4) {
				tag2[0].SetActive((System.Array.FindIndex(chrChange.reserved, (c) => (c == unit_id)) >= 0));
				if (tag2[0].activeSelf) {
					tag2[1].SetActive(false);
				} else {
					var prm_rooms = AppClient.GetPremiumRooms();
					for (int i = 0; i < prm_rooms.Length; ++i) {
						if (prm_rooms[i].prm_room_no != prm_room_info.prm_room_no && (System.Array.FindIndex(prm_rooms[i].reserved, (c) => (c == unit_id)) >= 0)) {
							tag2[1].SetActive(true);
							break;
						}
					}
				}

				ulong chara_id = unit_id / 10000;
				tag2[2].SetActive((System.Array.FindIndex(chrChange.reserved, (c) => (c != unit_id && c / 10000 == chara_id)) >= 0));
				
				if (unitInfo.variant.SkillLevel < 4) {
					tag2[3].SetActive(true);
				}
			}

			if (room != null && tag3 != null && tag3.Length >= 2) {
				// Only a fixed guest's id is passed on; otherwise 0.
				ulong roomGuest = room.IsFixedGuest ? room.GuestId : 0;
				chrChange.SetCurrentFixedGuestFrame(roomGuest);
				// Fixed-guest badge: this unit is a fixed guest in some room, unless it is shown
				// as placed here and is also the owner.
				tag3[1].SetActive((System.Array.FindIndex(chrRooms, (c) => (c.Guest == Id && c.IsFixed))) >= 0 && (!tag[3].activeSelf || Id != ownerId));
			}
		}
		public void ActivateLevelText(bool active) {
			if (levelText != null) {
				levelText.gameObject.SetActive(active);
			}
			if (bondsGauge != null) {
				bondsGauge.transform.parent.parent.gameObject.SetActive(active);
			}
		}
		/// <summary>
		/// Detail views own their own level display, so calls are ignored while a CharacterDetail
		/// is set.
		/// </summary>
		public void SetLevelText(string text) {
			if (chrDetail != null) {
				return;
			}
			if (levelText != null) {
				levelText.text = text;
			}
		}
		public void ActivateGuestTag(bool active) {
			if (tag.Length >= 5 && tag[4] != null) {
				tag[4].SetActive(active);
			}
		}
		public void ActivateLevelUnlockTag(bool active) {
			if (tag.Length >= 6 && tag[5] != null) {
				tag[5].SetActive(active);
			}
		}
		/// <summary>
		/// A count replaces the level label, which is hidden whenever a count is shown.
		/// </summary>
		public void SetNumText(string text) {
			if (numText != null) {
				numText.text = text;
				numText.gameObject.SetActive(true);
				if(levelText != null) {
					levelText.gameObject.SetActive(false);
				}
			}
		}
		public void ActivateXMark(bool active) {
			if (xmark != null) {
				xmark.SetActive(active);
			}
		}
		/// <summary>
		/// Calls SetActive only when the state actually changes.
		/// </summary>
		public void ActivateNoSelect(bool active) {
			if (noSelectTag != null) {
				if (active) {
					if (!noSelectTag.activeSelf) {
						noSelectTag.SetActive(true);
					}
				} else {
					if (noSelectTag.activeSelf) {
						noSelectTag.SetActive(false);
					}
				}
			}
		}
		/// <summary>
		/// While dragging, the icon moves half the remaining distance to dstPos each frame, an
		/// easing tied to frame rate. The bounce pauses while the icon is parented under dragRoot.
		/// </summary>
		void Update() {
			if (IsDragging) {
				Vector3 pos = transform.position;
				Vector3 mov = (dstPos - pos) * 0.5f;
				transform.position += mov;
			}
			if (intr > 0) {
				if (dragRoot == null || transform.parent != dragRoot.transform) {
					intr -= 2.5f * Time.deltaTime;
					if (intr < 0) {
						intr = 0;
					}
					float ang = intr * Mathf.PI * 2;
					// The two axes use sines half a turn apart, so one shrinks while the other
					// grows. At intr 1.25, ang is 2.5π: x becomes orgSca.x−0.1 and y becomes
					// orgSca.y+0.1. At 0 the scale is back to orgSca.
					Vector3 sca = new Vector3(orgSca.x - Mathf.Sin(ang) * 0.1f, orgSca.y - Mathf.Sin(ang + Mathf.PI) * 0.1f, orgSca.z);
					transform.localScale = sca;
				}
			}
		}
		/// <summary>
		/// Interface begin-drag: resets the drag decision and remembers where to return. It skips
		/// this while the icon is already in flight.
		/// </summary>
		public void OnBeginDrag(PointerEventData pointerEventData) {
			if (chrSimple != null || chrTable != null || chrFolder != null) {
				if (dragRoot == null || transform.parent != dragRoot.transform) {
					dragStat = 0;
					chrSelect.dragIcon = null;
					orgPos = transform.position;
				}
			}
		}
		public void OnDrag(PointerEventData pointerEventData) {
			if (AppClient.Instance.IsDialogActive) {
				//ダイアログを開いているとドラッグしない
			} else if (chrSelect != null && chrSelect.IsOpenDetailWindow) {
				//キャラ詳細を表示しているときは何もしない
			} else if (dragRoot != null && transform.parent == dragRoot.transform) {
				//既にドラッグ中
			} else {
				// The scroll-or-drag choice is made once per gesture. Party slots drag at once.
				// Table and folder icons decide by angle, and a table that is still changing pages
				// leaves dragStat at 0 so the next event tries again.
				if (dragStat == 0) {

					if (chrSimple != null) {
						dragStat = 1;
					} else if ((chrTable != null && !chrTable.PageMoving) || (chrFolder != null))
					{
						//スクロールするかドラッグするか判断
						Vector2 tmp = Engine.UiCamera.ScreenToViewportPoint(pointerEventData.position) - org;
						float dx = Mathf.Abs(tmp.x);
						float dy = tmp.y;
						// The horizontal distance is absolute but the vertical one keeps its sign.
						// Only a move more than 10° (π/18) above horizontal becomes a drag. For
						// example, dx 0.1 and dy 0.05 give about 26.6°, so it drags. Any downward
						// or flat move gives −1 and scrolls.
						float rad = Mathf.Atan2(dy, dx);
						if (rad > (float)System.Math.PI / 18) {
							dragStat = 1;
						} else {
							dragStat = -1;
						}
					}
					if (dragStat > 0) {
						chrSelect.dragIcon = this;
						Vector3 wpos = Engine.UiCamera.ScreenToWorldPoint(pointerEventData.position);
						wpos.z = transform.position.z;
						// Detached from its list parent so it can follow the pointer freely;
						// OnEndDrag puts it back.
						transform.SetParent(dragRoot.transform);

						var shObj = (imageBg != null) ? imageBg.gameObject : image.gameObject;
						dragShadow = shObj.GetComponent<Shadow>();
						if (dragShadow == null) {
							dragShadow = shObj.AddComponent<Shadow>();
						}
						var tmpPos = dragShadow.effectDistance;
						tmpPos.x = 10;
						tmpPos.y = -10;
						dragShadow.effectDistance = tmpPos;

						if (chrSelect != null) {
							if ((chrFolder != null) || (chrTable != null)) {
								ActivateXMark(false);
								// Warns about pairing: if the leader is another variant of the
								// dragged character, the sub slot gets an X, and the reverse also
								// applies. OnEndDrag clears both marks.
								ulong cc = Id / 10000;
								if ((chrSelect.Leader.Id != Id) && (chrSelect.Leader.Id / 10000 == cc)) {
									chrSelect.Sub.ActivateXMark(true);
								}
								if ((chrSelect.Sub.Id != Id) && (chrSelect.Sub.Id / 10000 == cc)) {
									chrSelect.Leader.ActivateXMark(true);
								}
							}
						}
					}
				}
			}
			// Each drag event sets the target 40 units above the pointer, at the icon's own depth;
			// Update eases toward it.
			if (dragStat > 0) {
				Vector3 wpos = Engine.UiCamera.ScreenToWorldPoint(pointerEventData.position);
				wpos.y += 40;
				wpos.z = transform.position.z;
				dstPos = wpos;
			}
		}
		/// <summary>
		/// Puts a dragged icon back at its remembered parent and position and removes the shadow.
		/// It then tells the owner the drag ended and recomputes the X marks.
		/// </summary>
		public void OnEndDrag(PointerEventData pointerEventData) {
			if (chrSimple != null || chrTable != null || chrFolder != null) {
				if (dragStat > 0) {
					transform.SetParent(orgRoot);
					transform.position = orgPos;

					if (dragShadow != null) {
						Destroy(dragShadow);
						dragShadow = null;
					}
				}
				dragStat = 0;
				chrSelect.dragIcon = null;
				if (chrTable != null)
				{
					chrTable.OnEndDrag();
				}else if (chrFolder != null)
				{
					chrFolder.OnEndDrag();
				}  else if (chrDetail != null) {
					chrDetail.OnEndDrag();
				}

				//×印を付ける
				if (chrSelect != null) {
					if ((chrFolder != null) || (chrTable != null)) {
						ActivateXMark(chrSelect.CheckPairingNg(Id));
						chrSelect.Leader.ActivateXMark(false);
						chrSelect.Sub.ActivateXMark(false);
					}
				}
			}
		}
		/// <summary>
		/// Records the origin for OnDrag's angle test, then forwards to the first owner found in
		/// the order table, folder, detail, change.
		/// </summary>
		public void OnPointerDown(BaseEventData eventData) {
			var ev = eventData as PointerEventData;
			org = Engine.UiCamera.ScreenToViewportPoint(ev.position);

			//スクロールを開始
			if (chrTable != null) {
				chrTable.OnPointerDown(eventData, Id, isFolder);
			} else if (chrFolder != null) {
				chrFolder.OnPointerDown(eventData, Id);
			} else if (chrDetail != null) {
				chrDetail.OnPointerDown(eventData);
			} else if (chrChange != null) {
				chrChange.OnPointerDown(eventData);
			}
		}
		public void OnPointerUp(BaseEventData eventData) {
			if (chrTable != null) {
				chrTable.OnPointerUp(eventData);
			} else if (chrFolder != null) {
				chrFolder.OnPointerUp(eventData);
			} else if (chrDetail != null) {
				chrDetail.OnPointerUp(eventData);
			} else if (chrChange != null) {
				chrChange.OnPointerUp(eventData);
			}
		}
		/// <summary>
		/// EventTrigger begin-drag, registered in Start alongside the interface method above; only
		/// folders use it.
		/// </summary>
		public void OnBeginDrag(BaseEventData ev) {
			if (chrFolder != null) {
				chrFolder.OnPointerMove();
			}
		}
		/// <summary>
		/// Handles the tap for the active owner. List and folder taps are ignored while any icon is
		/// being dragged.
		/// </summary>
		public void OnPointerClick(BaseEventData eventData) {
			if (chrSimple != null) {
				//編成
				chrSimple.OnPointerClick(eventData);
			} else if (chrTable != null && chrSelect.dragIcon == null) {        //一覧
				if (isFolder) {
					chrTable.OpenFolder(Id);
				} else {
					chrTable.SetSelected(Id);
				}
			} else if (chrFolder != null && chrSelect.dragIcon == null)
			{
				chrFolder.SetSelected(Id);
			}else if (chrDetail != null) {
				chrDetail.SetSelected(Id);
			} else if (chrChange != null) {
				if (noSelectTag != null && noSelectTag.activeSelf) {
					HomeScene.PlaySound(SoundId.SE_0040_Buzzer);

				} else {
					if (tag2 != null && tag2.Length >= 4) {
						if (tag2[2].activeSelf || tag2[3].activeSelf) {
							// The buzzer sounds only if the flick control did not move, so a swipe
							// over a blocked icon stays silent.
							if (!chrChange.flickCtl.IsMoved) {
								HomeScene.PlaySound(SoundId.SE_0040_Buzzer);
							}
							//配置できない
							return;
						}
					}
					// A positive result toggles the reservation badge, refreshes tags and plays
					// OK. Zero means the reservation limit is reached and opens a warning.
					// Negative results do nothing here.
					int num = chrChange.SetSelected(Id);
					if (tag2 != null && tag2.Length >= 4) {
						if (num > 0) {
							tag2[0].SetActive(!tag2[0].activeSelf);
							chrChange.ResetTags();
							HomeScene.PlaySound(SoundId.SE_0010_OK);
						} else if (num == 0) {
							StartCoroutine(maxReserved());
						}
					}
					if (tag3 != null && tag3.Length >= 2) {
						if (num > 0) {
							chrChange.ResetTags();
						}
					}
				}
			} else if (chrGachaResult != null) {
				if (chrGachaResult.IsReady && UIManager.FadeController.CurrentState == FadeController.EState.None) {
					HomeScene.PlaySound(SoundId.SE_0010_OK);
					chrGachaResult.OpenDetailWindow(Id);
				}
			}
		}
		public void OnPointerMove() {
		}
		/// <summary>
		/// Shows the limit warning at DIALOG_OZ depth and finishes when the dialog closes.
		/// </summary>
		IEnumerator maxReserved() {
			string text = ResourceManager.TextDatabase.GetCommonText("EnterReservationMax");
			DialogInfo warning = new DialogInfo(text);
			AppClient.Instance.OpenDialog(warning, DIALOG_OZ);
			yield return new WaitUntil(() => !AppClient.Instance.IsDialogActive);
		}
		/// <summary>
		/// Animates a swap from a to b in about 0.2 s (t grows 5 per second) with a sine ease-out,
		/// lifted under dragRoot for the trip. An icon already in flight is left where it is.
		/// </summary>
		public IEnumerator swapmove(Vector3 a, Vector3 b) {
			if (dragRoot == null || transform.parent != dragRoot.transform) {
				transform.SetParent(dragRoot.transform);
				float t = 0;
				while (t < 1) {
					t += 5 * Time.deltaTime;
					if (t > 1) {
						t = 1;
					}
					transform.position = Vector3.Lerp(a, b, Mathf.Sin(t * Mathf.PI / 2));
					yield return null;
				}
				transform.SetParent(orgRoot);
			}
		}
	}
}
