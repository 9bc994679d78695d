/*
 * Shows a horizontally paged list of character icons, ten per page, for picking the owner or guest
 * of a mansion room, or for toggling the reservation slots of a premium room. Start loads the
 * list-area prefab and creates listPages, and setup waits for that before it builds or reuses the
 * pages and hands each one its slice of ids. After setup, FlickCtl drag input, the arrow buttons
 * and Update keep page, the visible pages and the arrows in step. SetSelected applies a tapped
 * unit at once to the room or to the local reserved copy. ChangeOwner, ChangeGuest or
 * ChangeReservation then commit it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Home
{
	///////////////////////////////////////////////////////////////////////////
	// CharacterChange

	public class CharacterChange : PageBase
	{
		public Transform	listRoot;
		public GameObject	listAreaPrefab;
		public ButtonEx[]	arrowButton;

		public Image[]		premiunFurnitureImage;
		public Transform[]	charaRoot;
		public TextMeshProUGUI	enterReservationText;

		////////////////////////////////
		
		public bool IsGuestChange
		{
			// Set by the mansion Setup overload; when true, taps pick the guest rather than the
			// owner.
			get { return is_guest_change; }
		}

		public bool IsLoading
		{
			// Counts loadCharacterOne coroutines still running, so this stays true until every
			// model load started has finished.
			get { return loading > 0; }
		}

		////////////////////////////////

		private IEnumerator Start()
		{
			// This assigns the private TextMeshProUGUI field declared at the bottom, which hides
			// the object name, to the header label owned by HomeScene.
			name = HomeScene.Instance.headerCharaName;
			this.name.text = string.Empty;

			// Arrow 0 steps back a page and arrow 1 steps forward, both on long press.
			arrowButton[0].onLongPress.AddListener(()=>{ onClickedArrow(0); });
			arrowButton[1].onLongPress.AddListener(()=>{ onClickedArrow(1); });

			// The prefab is loaded from resources only when none was assigned on the component.
			if(listAreaPrefab == null)
			{
				var res = ResourceManager.LoadAssetAsync<GameObject>("CharacterListArea", false);
				yield return new WaitUntil(() => res.IsDone);
				listAreaPrefab = res.GetAsset<GameObject>();
			}

			// Assigned last on purpose: setup waits for listPages to be non-null, so a Setup call
			// made before this load finishes simply waits.
			listPages = new List<CharacterListPanel>();
		}
		
		public IEnumerator Setup(Mansion3d.MansionRoom room, ulong[] unitIds, bool is_guest_change = false)
		{
			this.room = room;
			this.is_guest_change = is_guest_change;

			yield return setup(unitIds);
		}

		/// <summary>
		/// This overload leaves room untouched; the rest of the class takes the premium branch
		/// wherever room is null.
		/// </summary>
		public IEnumerator Setup(PremiumRoom prm_room, ulong[] unitIds)
		{
			this.prm_room = prm_room;
			prm_room_info = prm_room.prm_room_info;
			enterReservationText.text = ResourceManager.TextDatabase.GetCommonText("EnterReservationInfo");

			yield return setup(unitIds);
		}

		private IEnumerator setup(ulong[] unitIds)
		{
			yield return new WaitUntil(() => listPages != null);

			if(room != null && room.OwnerId > 0UL)
			{
				name.text = ResourceManager.CharacterDatabase.GetCharacterName(room.OwnerId);
			}

			// Cleared so Update does not drive listRoot while the pages are being rebuilt.
			flickCtl = null;
			listRoot.localPosition = Vector3.zero;

			this.unitIds = unitIds;
			int len = unitIds.Length;
			// Each unit id is wrapped in its own one-element array, the shape the list panels
			// take.
			unitIdTable = new ulong[len][];
			for(int i = 0;i < len;i++)
			{
				unitIdTable[i] = new ulong[] { unitIds[i] };
			}

			// The first existing page is kept and reused; every extra page is destroyed so the
			// count can be rebuilt for the new id list.
			len = listPages.Count;
			if(len > 0)
			{
				for(int i = 1;i < len;i++)
				{
					GameObject.Destroy(listPages[i].gameObject);
				}
				listPages.RemoveRange(1, len - 1);
				listPages[0].SetActive(true);
			}
			// Rounds up to whole pages, e.g. 23 ids give 2 + 1 = 3 pages and 20 ids give exactly
			// 2.
			int pages = unitIds.Length / 10 + (unitIds.Length % 10 > 0 ? 1 : 0);
			for(int i = listPages.Count;i < pages;i++)
			{
				GameObject obj = GameObject.Instantiate(listAreaPrefab, listRoot, false);
				// Page i sits i page widths to the right, and the flick offset slides listRoot
				// across them.
				obj.transform.localPosition = new Vector3(i * PageBase.PAGE_WIDTH, 0.0f, 0.0f);
				CharacterListPanel panel = obj.GetComponent<CharacterListPanel>();
				listPages.Add(panel);
			}

			chrRooms = AppClient.GetCharacterRooms();
			maxpages = listPages.Count;
			for(int i = 0;i < maxpages;i++)
			{
				int start = i * 10;
				int num = 10;
				// The last page takes only the remainder, e.g. with 23 ids page 2 starts at 20 and
				// gets 3 entries.
				if(start + num > unitIdTable.Length)
				{
					num = unitIdTable.Length - start;
				}
				ulong[][] array = new ulong[num][];
				Array.Copy(unitIdTable, start, array, 0, num);

				if(room != null)
				{
					listPages[i].Setup(this, array, "CharacterListIcon", room, chrRooms);
				}
				else
				{
					listPages[i].Setup(this, array, "EnterReservationListIcon", prm_room, prm_room_info);
				}
			}

			flickCtl = new FlickCtl(Engine.UiCamera, pages, listPages, 0.0f);
			if(is_guest_change)
			{
				// Preselects the unit currently in the role being changed; the premium path has no
				// preselection.
				selected = (room != null) ? Array.FindIndex(unitIds, c => (c == room.GuestId)) : -1;
			}
			else
			{
				selected = (room != null) ? Array.FindIndex(unitIds, c => (c == room.OwnerId)) : -1;
			}
			// Integer division gives the page, e.g. index 14 gives page 1, and a not-found -1
			// truncates to page 0.
			page = selected / 10;
			flickCtl.ChangeCurrentPage(page, true);
			listRoot.localPosition = flickCtl.Offset;

			// Only the current page stays active; Update later also shows a neighbour while a drag
			// reveals it.
			if(page >= 0)
			{
				len = listPages.Count;
				for(int i = 0;i < maxpages;i++)
				{
					listPages[i].SetActive(false);
				}
				listPages[page].SetActive(true);
			}

			setArrowButton();

			if(prm_room != null)
			{
				for(int i = 0;i < premiunFurnitureImage.Length;i++)
				{
					premiunFurnitureImage[i].sprite = prm_room.GetFurnitureSprite(i);
				}

				// reserved is a separate working copy, so taps change only this copy until
				// ChangeReservation writes it back.
				len = prm_room_info.reserved.Length;
				reserved = new ulong[len];
				for(int i = 0;i < len;i++)
				{
					reserved[i] = prm_room_info.reserved[i];
				}
				HomeScene.Instance.UpdateEnterReservationCount(reserved);

				List<Coroutine> coLoad = new List<Coroutine>();
				// Every load is started first and then each is awaited in turn, so the loads run
				// together and setup resumes only after all of them finish.
				for(int i = 0;i < len;i++)
				{
					if(reserved[i] > 0UL)
					{
						UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(reserved[i]);
						coLoad.Add(StartCoroutine(loadCharacterOne(i, u)));
					}
				}

				len = coLoad.Count;
				for(int i = 0;i < len;i++)
				{
					yield return coLoad[i];
				}
			}
				
			// The tutorial opens only after the current page reports it is ready.
			if(!AppClient.SpotTutorial.CheckRoomCharaSellect())
			{
				yield return new WaitUntil(() => listPages[page].IsReady);
				AppClient.SpotTutorial.OpenRoomCharaSellect(transform);
			}
		}

		///////////////////////////////
			
		private void setArrowButton()
		{
			// The back arrow hides on the first page and the forward arrow hides on the last.
			this.arrowButton[0].transform.gameObject.SetActive((page > 0));
			this.arrowButton[1].transform.gameObject.SetActive((page < maxpages - 1));
		}

		///////////////////////////////

		private void Update()
		{
			// Flicks are frozen while a dialog is open.
			if(AppClient.Instance.IsDialogActive)
			{
				return;
			}

			if(flickCtl != null)
			{
				if(flickCtl.Update())
				{
					listRoot.localPosition = flickCtl.Offset;

					// When the flick settles on another page, that page is activated and the slide
					// sound plays once per change.
					if(page != flickCtl.CurrentPage)
					{
						page = flickCtl.CurrentPage;
						listPages[page].SetActive(true);
						setArrowButton();

						HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
					}
					else
					{
						int len = listPages.Count;
						for(int i = 0;i < len;i++)
						{
							bool on;
							if(i == page)
							{
								on = true;
							}
							else if(i == page - 1 && flickCtl.CurrentXOdd > 0.0f)
							{
								on = true;
							}
							else if(i == page + 1 && flickCtl.CurrentXOdd < 0.0f)
							{
								on = true;
							}
							else
							{
								on = false;
							}

							if(on)
							{
								listPages[i].SetActive(true);
							}
							else
							{
								listPages[i].SetActive(false);
							}
						}
					}
				}
			}
		}

		private void OnDestroy()
		{
			// Pushes the saved reservations back to the header count, so uncommitted taps no
			// longer affect the displayed count.
			if(prm_room != null && prm_room_info != null)
			{
				HomeScene.Instance.UpdateEnterReservationCount(prm_room_info.reserved);
			}
		}

		///////////////////////////////

		private void onClickedArrow(int n)
		{
			switch(n)
			{
			case 0:
				if(page > 0)
				{
					page--;
					flickCtl.ChangeCurrentPage(page, false);
					setArrowButton();

					HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
				}
				break;

			case 1:
				if(page < maxpages - 1)
				{
					page++;
					flickCtl.ChangeCurrentPage(page, false);
					setArrowButton();

					HomeScene.PlaySound(SoundId.SE_0090_SlideUI);
				}
				break;
			}
		}

		/// <summary>
		/// Forwards drag start to FlickCtl; there is no handling on release.
		/// </summary>
		public void OnPointerDown(BaseEventData eventData)
		{
			flickCtl.OnPointerDown(eventData);
		}

		public void OnPointerUp(BaseEventData eventData)
		{
		}
		
		///////////////////////////////

		public int SetSelected(ulong unit_id)
		{
			// Returns -1 when the tap is ignored (flick in progress, dialog open, model loading,
			// or unit not listed), 0 when nothing changes and 1 when a change was started.
			int ret = -1;

			if(flickCtl.IsMoved || AppClient.Instance.IsDialogActive || (room != null && room.IsModelLoading))
			{
				return ret;
			}

			selected = Array.FindIndex(unitIds, c => (c == unit_id));
			if(selected >= 0 && selected < unitIds.Length)
			{
				if(room != null)
				{
					if(is_guest_change)
					{
						// The room owner cannot also be chosen as guest; that case returns 0.
						if(unitIds[selected] != room.OwnerId)
						{
							StartCoroutine(changeGuest(unitIds[selected], true));

							CharacterRoom chrRoom = Array.Find(chrRooms, c => (c.Room == room.Id));
							if(chrRoom != null)
							{
								chrRoom.SetGuest(room.GuestId, room.IsFixedGuest);
							}

							ret = 1;
						}
						else
						{
							ret = 0;
						}
					}
					else
					{
						// Finds a record in a different room where this unit has a fixed guest, so
						// that guest can follow the unit when it becomes owner here.
						CharacterRoom chrRoom2 = Array.Find(chrRooms, c => (c.Id == unit_id && c.Guest > 0UL && c.IsFixed && c.Room != room.Id));

						ulong guest_id;
						bool is_fixed;
						// Choosing the room's original owner restores its original fixed guest;
						// otherwise a fixed guest from the unit's other room is carried over;
						// otherwise the guest is cleared.
						if(unit_id == room.OrgOwnerId)
						{
							if(room.OrgFixed && room.OrgGuestId > 0UL)
							{
								guest_id = room.OrgGuestId;
								is_fixed = room.OrgFixed;
							}
							else
							{
								guest_id = 0UL;
								is_fixed = false;
							}
						}
						else if(chrRoom2 != null)
						{
							guest_id = chrRoom2.Guest;
							is_fixed = chrRoom2.IsFixed;
						}
						else
						{
							guest_id = 0UL;
							is_fixed = false;
						}

						StartCoroutine(changeOwner(unit_id, guest_id));
						room.IsFixedGuest = is_fixed;

						ret = 1;
					}

					if(ret > 0)
					{
						HomeScene.Instance.DisableRoomInfo();
					}
				}
				else
				{
					// Premium mode returns 0 only when every reservation slot is already full.
					if(changePremiumCharacter(unitIds[selected]))
					{
						ret = 1;
					}
					else
					{
						ret = 0;
					}
				}
			}

			return ret;
		}

		public void SetCurrentFixedGuestFrame(ulong guest_id)
		{
			listPages[page].SetFixedGuestFrame(guest_id);
		}

		private IEnumerator changeOwner(ulong owner_id, ulong guest_id)
		{
			// Tapping the current owner again deselects it and clears the guest as well.
			if(room.OwnerId != owner_id)
			{
				listPages[page].SetSelected(owner_id);
			}
			else
			{
				listPages[page].SetSelected(0UL);
				guest_id = 0UL;
			}

			yield return room.ChangeOwner(owner_id, guest_id);
			
			HomeScene.PlaySound(SoundId.SE_0080_Swap);
			
			// After the room change finishes, the header name shows the new owner, or is blanked
			// when no owner remains.
			if(name != null)
			{
				if(room.OwnerId > 0UL)
				{
					name.text = ResourceManager.CharacterDatabase.GetCharacterName(room.OwnerId);
				}
				else
				{
					name.text = string.Empty;
				}
			}
		}

		private IEnumerator changeGuest(ulong id, bool is_fixed)
		{
			yield return room.ChangeGuest(id, is_fixed);
			HomeScene.PlaySound(SoundId.SE_0080_Swap);
		}

		private bool changePremiumCharacter(ulong unit_id)
		{
			bool ret = true;

			// A unit already reserved is toggled off: its model is destroyed from the matching
			// charaRoot slot and the slot is set to zero.
			int al_index = Array.FindIndex(reserved, c => (c == unit_id));

			if(al_index >= 0)
			{
				for(int i = 0;i < charaRoot[al_index].childCount;i++)
				{
					GameObject.Destroy(charaRoot[al_index].GetChild(i).gameObject);
				}
				reserved[al_index] = 0UL;
			}
			else
			{
				UnitInfo u = ResourceManager.CharacterDatabase.GetUnitData(unit_id);
				if(u != null)
				{
					int index = -1;
					// A new unit goes into the first zero slot; slot index and charaRoot index
					// always match.
					for(int i = 0; i < reserved.Length; i++)
					{
						if(reserved[i] == 0UL)
						{
							index = i;
							break;
						}
					}

					if(index >= 0)
					{
						StartCoroutine(loadCharacterOne(index, u));
						reserved[index] = unit_id;
					}
					else
					{
						ret = false;
					}
				}
			}

			HomeScene.Instance.UpdateEnterReservationCount(reserved);
			// Cancels the flick so the tap that toggled a slot does not also move the page.
			flickCtl.Cancel();

			return ret;
		}

		private IEnumerator loadCharacterOne(int id, UnitInfo unit)
		{
			// Paired with the guarded decrement at the end so IsLoading covers the model and the
			// optional stand load.
			++loading;

			string modelName = ResourceManager.CharacterDatabase.GetCharaModelName(unit.Id);
			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>(modelName);
			yield return new WaitUntil(() => (res.IsDone));

			// The model is parented under the slot root and given a PremiumCharacter set up for
			// that slot.
			GameObject obj = GameObject.Instantiate(res.GetAsset<GameObject>(), charaRoot[id], false);
			PremiumCharacter chr = obj.AddComponent<PremiumCharacter>();
			chr.Setup(prm_room, id, unit.Id, charaRoot[id]);

			if(unit.HasStand)
			{
				string standName = ResourceManager.CharacterDatabase.GetStandModelName(unit.Id);
				res = ResourceManager.LoadAssetAsync<GameObject>(standName);
				yield return new WaitUntil(() => (res.IsDone));

				chr.SetStand(res.GetAsset<GameObject>());
			}

			if(loading > 0)
			{
				--loading;
			}
		}

		/// <summary>
		/// Mansion mode only, since it reads room.OwnerId without a null check.
		/// </summary>
		public void ResetSelected(ulong id = 0UL)
		{
			listPages[page].SetSelected(id);
			listPages[page].ResetTags();

			if(room.OwnerId > 0UL)
			{
				name.text = ResourceManager.CharacterDatabase.GetCharacterName(room.OwnerId);
			}
			else
			{
				name.text = string.Empty;
			}
		}

		public void ResetTags()
		{
			listPages[page].ResetTags();
		}

		/// <summary>
		/// Commits the owner only when a listed unit has been selected.
		/// </summary>
		public bool ChangeOwner()
		{
			if(selected >= 0 && selected < unitIds.Length)
			{
				room.SaveOwner();
				return true;
			}
			
			return false;
		}

		public bool ChangeGuest()
		{
			if(selected >= 0 && selected < unitIds.Length)
			{
				room.SaveGuest(room.IsFixedGuest);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares sorted copies, so reordering alone is not a change: {5,0,3} against {3,5,0}
		/// both sort to {0,3,5} and return false.
		/// </summary>
		public bool IsReservationChanged
		{
			get
			{
				List<ulong> before = new List<ulong>(reserved);
				List<ulong> after = new List<ulong>(prm_room_info.reserved);
				before.Sort();
				after.Sort();

				int len = reserved.Length;
				for(int i = 0;i < len;i++)
				{
					if(before[i] != after[i])
					{
						return true;
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// First packs nonzero entries to the front in order, e.g. {0,7,0,4} becomes {7,4,0,0},
		/// then writes any differing slot into the saved room info.
		/// </summary>
		public bool ChangeReservation()
		{
			bool ret = false;

			int len = reserved.Length;
			int j = 0;
			for(int i = 0;i < len;i++)
			{
				if(reserved[i] > 0UL)
				{
					reserved[j] = reserved[i];
					j++;
				}
			}
			for(int i = j;i < len;i++)
			{
				reserved[i] = 0UL;
			}

			PremiumRoomInfo[] prmRooms = AppClient.GetPremiumRooms();

			for(int i = 0;i < len;i++)
			{
				if(prm_room_info.reserved[i] != reserved[i])
				{
					prm_room_info.reserved[i] = reserved[i];
					ret = true;
				}

				// ret stays true once any slot differs, so from that slot on every reserved unit
				// is looked for in the other premium rooms.
				if(ret && prm_room_info.reserved[i] > 0UL) // 同一ユニットを他の部屋にいたら除外
				{
					ulong unit_id = prm_room_info.reserved[i];
					for(int j2 = 0;j2 < prmRooms.Length;j2++)
					{
						if(prmRooms[j2].prm_room_no != prm_room_info.prm_room_no)
						{
							int b = Array.FindIndex(prmRooms[j2].reserved, c => c == unit_id);
							if(b >= 0)
							{
								int len2 = prmRooms[j2].reserved.Length;
								// The unit is removed by shifting later entries left and zeroing
								// the last slot, which keeps that room's list packed; its talk
								// pattern and unit table are then refreshed.
								for(int k = b;k < len2 - 1;k++)
								{
									prmRooms[j2].reserved[k] = prmRooms[j2].reserved[k + 1];
								}

								prmRooms[j2].reserved[len2 - 1] = 0UL;

								PremiumRoom.ResetTalkPattern(prmRooms[j2].prm_room_no);
								PremiumRoom.SetUnitDic(prmRooms[j2].prm_room_no, prmRooms[j2].reserved);
							}
						}
					}
				}
			}

			return ret;
		}

		public bool CheckPairingNg(ulong id)
		{
			if(room != null)
			{
				if(this.IsGuestChange)
				{
					// Guest mode only: the pairing is refused when both ids give the same quotient
					// by 10000, e.g. 120034 and 120051 both give 12.
					return (id / 10000UL) == (room.OwnerId / 10000UL);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Stays null until Start finishes; setup polls it as its ready signal.
		/// </summary>
		private List<CharacterListPanel>	listPages = null;

		public FlickCtl		flickCtl = null;
		private int			page = 0;
		private int			maxpages = 1;

		/// <summary>
		/// Hides the inherited object name; it holds the header label, not this object's name.
		/// </summary>
		private TMPro.TextMeshProUGUI	name = null;

		private Mansion3d.MansionRoom	room = null;
		private CharacterRoom[]			chrRooms = null;

		private PremiumRoom				prm_room = null;
		private PremiumRoomInfo			prm_room_info = null;

		private int			selected = -1;
		private bool		is_guest_change = false;
		private ulong[]		unitIds = null;
		/// <summary>
		/// One single-id array per unit, sliced ten at a time into the pages.
		/// </summary>
		private ulong[][]	unitIdTable = null;
		/// <summary>
		/// Slot-indexed working copy of the premium reservations; zero marks a free slot.
		/// </summary>
		public ulong[]		reserved = null;

		private int		loading = 0;
	}
}
