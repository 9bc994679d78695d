/*
 * Runs the mansion home page. Zoom, called with a room, asks the 3D camera to zoom and then shows
 * one of three things: lock text for a locked room, an unlock button for a room that can be
 * opened, or two cut-in panels for an owner and guest, with talk lines cached per room and
 * character in a static dictionary. Zooming in then runs playAnimIn, which sets IsBusy, may call
 * the bonds-event web API and animates any experience and coin reward through setMansionExp;
 * zooming out resets the room and runs playAnimOut. SetupCutIn must have finished and
 * ResetTalkPattern must have run before Zoom, because Zoom indexes the cut-in array and the
 * dictionary directly. The unlock button sends the room-release request through releaseRoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Mansion3d;

using TMPro;

namespace UI.Home
{
	/// <summary>豪邸画面</summary>
	public class Mansion : PageBase
	{
		/// <summary>現在選択している部屋</summary>
		public MansionRoom Current { get; private set; }

		/// <summary>ビジー中</summary>
		public bool IsBusy { get; private set; }

		/// <summary>アニメータ</summary>
		public Animator anim;

		/// <summary>カットイン演出のルート配置</summary>
		public GameObject[] CutinRoots = null;

		/// <summary>部屋のUI情報</summary>
		public UIRoomInfo uiRoomInfo;

		/// <summary>部屋ロック時のテキスト</summary>
		public TextMeshProUGUI lockText;

		/// <summary>部屋ロック解除ボタン</summary>
		public Button unlockButton;

		/// <summary>スクリーンショット用の画面</summary>
		public GameObject uiScreenshotObj;

		/// <summary>スクリーンショット用のコンポーネント</summary>
		private UIScreenshot uiScreenshot;

		/// <summary>部屋解放時の開放音</summary>
		public GameObject roomUnlockPrefab;

		/// <summary>カットイン演出</summary>
		private UICutIn[] uiCutIn;

		/// <summary>カットイン演出の再生中</summary>
		public bool IsPlayingCutIn
		{
			// Requires SetupCutIn to have filled the array; it also reads true while a sub window
			// is open, even when no cut-in runs.
			get { return uiCutIn[0].IsPlaying || uiCutIn[1].IsPlaying || HomeScene.Instance.IsSubWindow; }
		}

		/// <summary>経験値ローカルタグのルート</summary>
		public Transform expTagRoot;

		/// <summary>経験値テキスト</summary>
		public TextMeshProUGUI expText;

		/// <summary>コインテキスト</summary>
		public TextMeshProUGUI coinText;

		/// <summary>経験値アニメータ</summary>
		public Animator expAnim;

		/// <summary>コインアニメータ</summary>
		public Animator coinAnim;

		/// <summary>経験値パーティクルプレハブ</summary>
		public GameObject expParticlePrefab;

		/// <summary>3Dカメラの制御コンポーネント</summary>
		private MansionCamera cam3d;

		private UITutorial tutorial;

		/// <summary>
		/// Static, so cached talk lines outlive this page instance; keys are built in Zoom as room
		/// id times 100000000 plus unit id. Stays null until ResetTalkPattern runs.
		/// </summary>
		private static Dictionary<ulong, CharacterTalk> talkDic = null;

		/// <summary>カットイン時の口上テキスト重複防止用のキャッシュクリアメソッド</summary>
		public static void ResetTalkPattern () {
			// Creates the dictionary on the first call and empties it on later calls, so every
			// room picks new talk lines on its next cut-in.
			if (talkDic == null) talkDic = new Dictionary<ulong, CharacterTalk>();
			else talkDic.Clear();
		}

		public void AbortCutIn () {
			uiCutIn[0].Deactivate();
			uiCutIn[1].Deactivate();
		}

		public void ActivateScreenshotButton (bool active) {
			uiScreenshot.Activate(active, this);
		}

		/// <summary>開始時コールバック</summary>
		private void Start () {
			// カメラ
			cam3d = MansionScene.Instance != null ? MansionScene.Instance.cam3d : null;

			unlockButton.onClick.AddListener(() => { onClickUnlock(); });

			// スクリーンショット
			uiScreenshot = uiScreenshotObj.AddComponent<UIScreenshot>();
			uiScreenshot.Setup(cam3d);

			// Speed 0 freezes the experience and coin animators until setExpIn and setCoinIn set
			// speed back to 1.
			expAnim.speed = 0f;
			coinAnim.speed = 0f;

			tutorial = HomeScene.Instance.Tutorial;
		}

		/// <summary>カットイン演出の準備</summary>
		public IEnumerator SetupCutIn () {
			// The two loads are awaited in order; index 0 (left) later shows the owner and index 1
			// (right) the guest, and each instance starts inactive.
			uiCutIn = new UICutIn[2];

			// 左
			ResourceWrapper res = ResourceManager.LoadAssetAsync<GameObject>("CutIn_Left", false);
			yield return new WaitUntil(() => { return res.IsDone; });
			GameObject obj = EngineBehaviour.InstantiatePrefab(res.GetAsset<GameObject>(), CutinRoots[0], false);
			uiCutIn[0] = obj.GetComponent<UICutIn>();
			uiCutIn[0].gameObject.SetActive(false);

			// 右
			res = ResourceManager.LoadAssetAsync<GameObject>("CutIn_Right", false);
			yield return new WaitUntil(() => { return res.IsDone; });
			obj = EngineBehaviour.InstantiatePrefab(res.GetAsset<GameObject>(), CutinRoots[1], false);
			uiCutIn[1] = obj.GetComponent<UICutIn>();
			uiCutIn[1].gameObject.SetActive(false);
		}

		/// <summary>部屋にズームする</summary>
		public void Zoom (MansionRoom room, bool forceZoom = false) {
			if (cam3d != null) {
				// Rejects the request while a cut-in plays, playAnimIn is busy, or a sub window,
				// closing frame animation or story card window is up, unless forceZoom is set;
				// forceZoom does not bypass the last test, so while a room is selected only that
				// same room is accepted.
				if (((uiCutIn[0].IsPlaying || uiCutIn[1].IsPlaying || IsBusy ||
					HomeScene.Instance.IsSubWindow || HomeScene.Instance.IsFrameAnimClosing || HomeScene.Instance.IsOpenStoryCardWindow) && !forceZoom) ||
					(Current != null && Current.Id != room.Id)) {
					return;
				}

				// A true result is handled as entering room; false is handled as leaving it.
				if (cam3d.Zoom(room)) {
					// ズーム
					Current = room;

					// 説明: プレイヤー用の部屋不可なら処理抜け
					if (HomeScene.Instance.IsShop || HomeScene.Instance.IsFriendRoom) {
					}
					// 説明: ロックされている部屋
					else if (room.IsLock) {
						HomeScene.PlaySound(SoundId.SE_0010_OK);
						// setLockText and setUnlockButton wait for cam3d.IsZoomed, so the text or
						// button appears only after the camera arrives.
						StartCoroutine(setLockText(room));
						StartCoroutine(playAnimIn(room));
						HomeScene.Instance.uiFooter.EnableCharaChangeButton(false);
						HomeScene.Instance.uiFooter.EnableFavoriteButton(false);
					}
					// 説明: 開放できる部屋
					else if (room.IsUnlock) {
						HomeScene.PlaySound(SoundId.SE_0010_OK);
						StartCoroutine(setUnlockButton(room));
						StartCoroutine(playAnimIn(room));
						HomeScene.Instance.uiFooter.EnableCharaChangeButton(false);
						HomeScene.Instance.uiFooter.EnableFavoriteButton(false);
					}
					// キャラクタが配置されている場合
					else {
						HomeScene.PlaySound(SoundId.SE_0010_OK);
						// Cut-ins need a guest and events not disabled; otherwise only playAnimIn
						// runs.
						if (room.Guest != null && !room.IsDisableEvent) {
							// キャラクタのデータ
							CharacterDatabase chrDb = ResourceManager.CharacterDatabase;
							UnitInfo oUnit = chrDb.GetUnitData(room.Owner.Id);
							UnitInfo gUnit = chrDb.GetUnitData(room.Guest.Id);

							// 過去に参照したキャラクタのカットインを取得する
							ulong oKey = (ulong)room.Id * 100000000UL + oUnit.Id;
							ulong gKey = (ulong)room.Id * 100000000UL + gUnit.Id;
							CharacterTalk oTalk = null;
							CharacterTalk gTalk = null;
							// 部屋ごとに口上表示状態を記憶する
							const bool isRetainAmountTalk = true;
							if (isRetainAmountTalk) {
								talkDic.TryGetValue(oKey, out oTalk);
								talkDic.TryGetValue(gKey, out gTalk);
								// A new pair is chosen only when either line is missing, so cached
								// lines repeat until ResetTalkPattern clears them.
								if (oTalk == null || gTalk == null) {
									int index = 0;
									CharacterTalkPattern[] oTalkPattern = chrDb.GetTalkPattern(index);

									// カットイン演出の口上を選択する
									if (oTalkPattern != null && oTalkPattern.Length > 0) {
										// カットイン演出の口上を取得する
										int length = oTalkPattern.Length;
										// Starts at a random pattern and wraps around, trying each
										// pattern once: with length 4 and select 2 the order is 2,
										// 3, 0, 1.
										int select = Random.Range(0, length);
										for (int i = 0; i < length; i++) {
											int k = (select + i) % length;
											CharacterTalkPattern pattern = oTalkPattern[k];

											CharacterBondsTalk talk = chrDb.GetCharacterBondsTalkById(oUnit.Id);
											if (talk != null) {
												CharacterTalk[] cTalk = null;
												// Category value 1 accepts any line of the
												// character; any other value keeps only lines of
												// that category, and an empty result leaves that
												// side null.
												if (pattern.Category1 == 1) {
													cTalk = talk.Talk;
												} else {
													cTalk = System.Array.FindAll(talk.Talk, (c) => c.Category == pattern.Category1);
												}
												if (cTalk.Length > 0) {
													int ii = Random.Range(0, cTalk.Length);
													oTalk = cTalk[ii];
												}
											}

											talk = chrDb.GetCharacterBondsTalkById(gUnit.Id);
											if (talk != null) {
												CharacterTalk[] cTalk = null;
												if (pattern.Category2 == 1) {
													cTalk = talk.Talk;
												} else {
													cTalk = System.Array.FindAll(talk.Talk, (c) => c.Category == pattern.Category2);
												}
												if (cTalk.Length > 0) {
													int ii = Random.Range(0, cTalk.Length);
													gTalk = cTalk[ii];
												}
											}

											// Both sides must find a line under the same pattern;
											// otherwise both are reset and the next pattern is
											// tried. If no pattern works, both stay null and
											// nothing is cached.
											if (oTalk != null && gTalk != null) {
												talkDic[oKey] = oTalk;
												talkDic[gKey] = gTalk;
												break;
											} else {
												oTalk = null;
												gTalk = null;
											}
										}
									}
								}

								// カットイン
								if (oTalk != null) {
									// Without a line the panel still shows the character with
									// empty text and the Wait motion; each panel is given a
									// condition reading the other panel's IsInCompleted.
									uiCutIn[0].Activate(room.Owner.MainController, oTalk, 0.2f, 0f, () => uiCutIn[1].IsInCompleted);
								} else {
									uiCutIn[0].Activate(room.Owner.MainController, string.Empty, ECharaMotion.Wait, null, 0.2f, 0f, () => uiCutIn[1].IsInCompleted);
								}
								if (gTalk != null) {
									uiCutIn[1].Activate(room.Guest.MainController, gTalk, 0.6f, 0f, () => uiCutIn[0].IsInCompleted);
								} else {
									uiCutIn[1].Activate(room.Guest.MainController, string.Empty, ECharaMotion.Wait, null, 0.6f, 0f, () => uiCutIn[0].IsInCompleted);
								}
							}
							// カットインの口上固定にして負荷軽減を行う
							else {
								talkDic.TryGetValue(oKey, out oTalk);
								talkDic.TryGetValue(gKey, out gTalk);
								if (oTalk == null || gTalk == null) {
									oTalk = chrDb.GetCharacterBondsTalk(oUnit.Id);
									gTalk = chrDb.GetCharacterBondsTalk(gUnit.Id);
									talkDic[oKey] = oTalk;
									talkDic[gKey] = gTalk;
								}

								// カットイン
								uiCutIn[0].Activate(room.Owner.MainController, oTalk, 0.2f, 0f, () => uiCutIn[1].IsInCompleted);
								uiCutIn[1].Activate(room.Guest.MainController, gTalk, 0.6f, 0f, () => uiCutIn[0].IsInCompleted);
							}

							// オーナーのアニメーション再生
							if (oTalk != null) {
								// Motions start only after each panel reports IsIn, through the
								// two coroutines below.
								StartCoroutine(playOwnerAnimIn(room.Owner, oTalk.Anim));
							}
							// ゲストのアニメーション再生
							if (gTalk != null) {
								StartCoroutine(playGuestAnimIn(room.Guest, gTalk.Anim));
							}

							// カットイン状態
							room.CutIn(true);
						}

						// 部屋を移動
						StartCoroutine(playAnimIn(room));
					}

					// The screenshot button is offered only outside the tutorial, for a room with
					// an owner and not in the shop.
					if (tutorial == null) {
						if (room.Owner != null && !HomeScene.Instance.IsShop) {
							ActivateScreenshotButton(true);
						}
					}
				}
				else {
					// キャラクタの再生をアニメさせる
					if (Current != null && Current.IsCutIn) {
						if (Current.Owner != null) {
							Current.Owner.PlayAnim(ECharaMotion.Wait);
						}
						if (Current.Guest != null) {
							Current.Guest.PlayAnim(ECharaMotion.Wait);
						}
						Current.CutIn(false);
					}
					// ロック状態を非表示化する
					else if (room.IsLock) {
						lockText.gameObject.SetActive(false);
					}
					// 開放状態を非表示化する
					else if (room.IsUnlock) {
						unlockButton.gameObject.SetActive(false);
					}

					Current = null;

					// 説明: プレイヤー用の部屋不可なら処理抜け
					if (HomeScene.Instance.IsFriendRoom) {
					}
					else if (HomeScene.Instance.shopMenuToFurnitureShop || HomeScene.Instance.prmRoomListToFurnitureShop) {
						// NOP
					} else {
						// 部屋から戻った時の音再生
						HomeScene.PlaySound(SoundId.SE_0030_Cancel);

						// 部屋を戻す
						StartCoroutine(playAnimOut(room));
					}

					if (tutorial == null) {
						if (room.Owner != null) {
							ActivateScreenshotButton(false);
						}
					}
				}
			}
		}

		/// <summary>オーナーのアニメーション再生リクエスト</summary>
		private IEnumerator playOwnerAnimIn (Character chara, ECharaMotion motion) {
			yield return new WaitUntil(() => uiCutIn[0].IsIn);
			chara.PlayAnim(motion);
		}

		/// <summary>ゲストのアニメーション再生リクエスト</summary>
		private IEnumerator playGuestAnimIn (Character chara, ECharaMotion motion) {
			yield return new WaitUntil(() => uiCutIn[1].IsIn);
			chara.PlayAnim(motion);
		}

		/// <summary>部屋ににズームインする演出</summary>
		private IEnumerator playAnimIn (MansionRoom room) {
			// While true, Zoom rejects new requests; it is cleared after the reward display and
			// before the spot tutorial wait.
			IsBusy = true;

			int exp = 0;
			int coin = 0;
			bool success = true;

			// 訪室経験値の計算
			if (room.Guest != null) {
				// IsEvent is saved before SetState(None) resets the room, and this saved value
				// decides whether the event API is called.
				bool roomIsEvent = room.IsEvent;
				room.SetState(MansionRoom.RoomState.None);

				HomeScene.Instance.PlayAnimOut();

				// 演出終わるまで待つ
				yield return new WaitUntil(() => !(uiCutIn[0].IsPlaying || uiCutIn[1].IsPlaying));

				// ゲストを部屋から除外して次回入室時に経験値が得られないようにする
				CharacterRoom chrRoom = GetCharacterRoom(room);
				// The API is called only when the stored room still has a guest and the room had
				// an event; on a failed status exp and coin stay 0, nothing is saved and no reward
				// is shown.
				if (chrRoom != null && chrRoom.Guest > 0 && roomIsEvent) {
					var webApi = WebApiManager.StartApiBondsEvent(room.Id);
					yield return new WaitUntil(() => webApi.IsDone);
					if (webApi.StatusCode != WebApiStatus.OK) {
						success = false;
					} else {
						var response = webApi.ResponseData;
						exp = response.mansion_exp;
						coin = response.coin;
					}

					if (success) {
						// A fixed guest is kept and any other guest is cleared so the next visit
						// gives no reward; the event is cleared in both cases before saving.
						if (!chrRoom.IsFixed) { chrRoom.Guest = 0UL; }
						chrRoom.Event = 0;

						AppClient.SaveCharacterRooms();
					}
				}
			}

			// 説明: チュートリアルの場合は、部屋に遷移させるのは後に行う
			if (tutorial == null) {
				HomeScene.Instance.PlayAnimIn("MansionDetail");
			}

			room.UpdateLivingTogetherButton();

			// In the tutorial the detail frame was not opened above, so it is opened only for the
			// reward and then closed before HomeOUT plays.
			if (exp > 0 || coin > 0) {
				// 説明: チュートリアルの場合は、部屋に遷移させるのは後に行う
				if (tutorial == null) {
					HomeScene.Instance.uiFooter.EnableFavoriteButton(false);
					yield return setMansionExp(exp, coin);
				} else {
					HomeScene.Instance.PlayAnimIn("MansionDetail");
					yield return setMansionExp(exp, coin);
					HomeScene.Instance.PlayAnimOut();
					// Waiting one frame lets the animator enter the new state, so normalizedTime
					// is read from it and not from the state that already finished.
					yield return null;
					yield return new WaitUntil(() => HomeScene.Instance.frameAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
					HomeScene.Instance.PlayAnim("HomeOUT");
				}
			}

			// The favorite button returns only when the room has a nonzero owner id.
			HomeScene.Instance.uiFooter.EnableFavoriteButton(room.OwnerId != 0);
			IsBusy = false;

			// 訪室チュートリアルを終了する
			if (tutorial == null) {
				// The room tutorial opens once the camera reports IsZoomed, and only while
				// CheckMansionRoom is false.
				if (!AppClient.SpotTutorial.CheckMansionRoom()) {
					yield return new WaitUntil(() => cam3d.IsZoomed);
					AppClient.SpotTutorial.OpenMansionRoom(transform);
				}
			}
		}

		/// <summary>部屋からズームアウトする演出</summary>
		private IEnumerator playAnimOut (MansionRoom room) {
			HomeScene.Instance.PlayAnimIn(HomeScene.HomeAnim);

			// 説明: プレイヤー用の部屋不可なら処理抜け
			if (HomeScene.Instance.IsShop || HomeScene.Instance.IsFriendRoom) {
			}
			else if (room == null || room.Guest != null) {
				// Room info is disabled when there is no room or the room has a guest, except in
				// the shop or a friend room; footer buttons come back after the frame stops
				// closing.
				DisableRoomInfo();
			}

			yield return new WaitUntil(() => !HomeScene.Instance.IsFrameAnimClosing);

			HomeScene.Instance.uiFooter.EnableCharaChangeButton(true);
			HomeScene.Instance.uiFooter.EnableFavoriteButton(true);
		}

		/// <summary>訪室経験値の設定</summary>
		public IEnumerator SetMansionExp (int exp, int coin) {
			yield return setMansionExp(exp, coin);
		}

		/// <summary>訪室経験値の設定</summary>
		private IEnumerator setMansionExp (int exp, int coin) {
			expTagRoot.gameObject.SetActive(true);
			// Format example: 5 shows "+5", -3 shows "-3" and 0 shows "0"; coins use plain digits.
			expText.text = exp.ToString("+#;-#;0");
			coinText.text = coin.ToString();

			expAnim.speed = 0f;
			coinAnim.speed = 0f;
			yield return setExpIn(exp);

			// 経験値の加算
			if (exp > 0) {
				int sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
				int level = AppClient.GetMansionLevel();
				ulong cur = AppClient.GetMansionExp();
				ulong max = cur + (ulong)exp;
				// The step comes from the first frame's deltaTime: exp 120 at 1/60 s gives 4 per
				// frame, about 30 frames or half a second at a steady frame rate. val stays a
				// float so fractional steps add up.
				float inc = exp * (2f * Time.deltaTime);
				float val = cur;
				while (AppClient.GetMansionExp() < max) {
					val += inc;
					// Clamping makes the last step land on max, ending the loop.
					if (val > max) {
						val = max;
					}
					AppClient.SetMansionExp((ulong)val);
					// When a step crosses a level, the loop sound stops, the level-up sound plays,
					// a dialog with the new level opens once no other dialog is active, and the
					// loop sound restarts after it closes. Several levels crossed in one step give
					// a single dialog with the latest level.
					if (AppClient.GetMansionLevel() > level) {
						HomeScene.StopLoopSound(sid);
						HomeScene.PlaySound(SoundId.SE_0180_MansionLvUp);

						// 説明: ダイアログ排他が解除されるまで待つ
						yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);

						level = AppClient.GetMansionLevel();
						string text = string.Format(ResourceManager.TextDatabase.GetCommonText("MansionLevelUp"), level);

						DialogInfo dialog = new DialogInfo(text, 1);
						EngineSingleton<AppClient>.Instance.OpenDialog(dialog);

						// 説明: ダイアログ排他が解除されるまで待つ
						yield return new WaitUntil(() => !EngineSingleton<AppClient>.Instance.IsDialogActive);

						sid = HomeScene.PlaySound(SoundId.SE_0130_GainExp, true);
					}
					yield return null;
				}
				HomeScene.StopLoopSound(sid);
				// Writes max once more and saves once the count ends; the header rank zooms back
				// out to match the ZoomIn in setExpIn.
				AppClient.SetMansionExp(max);
				AppClient.SaveMansionStatus();

				yield return new WaitForSeconds(0.5f);

				HomeScene.Instance.uiHeader.rank.ZoomOut(0.2f);
			}

			// コインの加算
			if (coin > 0) {
				// Coins are added to the settings and then reloaded into the player data before
				// the coin animation.
				AppClient.AppSettings.player.Coins += coin;
				AppClient.LoadPlayerData(ResourceManager.PlayerData);
				yield return setCoinIn();
			}

			yield return new WaitForSeconds(0.5f);

			// 演出終了
			StartCoroutine(setExpOut());
			if (coin > 0) {
				StartCoroutine(setCoinOut());
			}

			yield return new WaitForSeconds(0.5f);

			expTagRoot.gameObject.SetActive(false);
		}

		private IEnumerator setExpIn (int exp) {
			expAnim.speed = 1f;
			expAnim.Play("IN");

			if (exp > 0) {
				HomeScene.Instance.uiHeader.rank.ZoomIn(0.2f);

				yield return new WaitForSeconds(0.25f);

				// プレハブの生成
				particleObj = Instantiate(expParticlePrefab, transform, false);
				ParticleSystem particle = particleObj.GetComponentInChildren<ParticleSystem>();

				// 線形補完
				Vector3 src = expText.transform.position;
				Vector3 dst = HomeScene.Instance.uiHeader.rank.Center.position;
				float t = 0f;
				while (t < 1f) {
					// t grows 1.5 per second, so the flight lasts about 0.67 s; r = 1 - cos(t·π/2)
					// gives about 0.29 at t 0.5, so the particle moves slowly at first and fastest
					// at the end. z stays at the source depth.
					t += (1.5f * Time.deltaTime);
					if (t > 1f) { t = 1f; }
					// NOTE: ease_out_sine
					float r = 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
					Vector3 pos;
					pos.x = src.x + (dst.x - src.x) * r;
					pos.y = src.y + (dst.y - src.y) * r;
					pos.z = src.z;
					particleObj.transform.position = pos;
					yield return null;
				}
				// Removal of the particle is started but not awaited.
				yield return new WaitUntil(() => expAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);

				// パーティクルの削除
				coKillParticle = StartCoroutine(killParticle(particle, () => {
					Destroy(particleObj);
				}));
			}
			else {
				yield return null;
				yield return new WaitUntil(() => expAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
			}
		}

		private IEnumerator setExpOut () {
			expAnim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => expAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}

		private IEnumerator setCoinIn () {
			coinAnim.speed = 1f;
			coinAnim.Play("IN");
			yield return null;
			yield return new WaitUntil(() => coinAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}

		private IEnumerator setCoinOut () {
			coinAnim.Play("OUT");
			yield return null;
			yield return new WaitUntil(() => coinAnim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
		}

		private Coroutine coKillParticle = null;
		private GameObject particleObj = null;
		private IEnumerator killParticle (ParticleSystem particle, System.Action callback) {
			particle.Stop();
			// IsAlive(true) includes nested systems, so the object is destroyed only after the
			// last particle fades.
			yield return new WaitUntil(() => !particle.IsAlive(true));
			callback();
			coKillParticle = null;
		}

		/// <summary>シーン切り替え時の強制削除</summary>
		public void KillParticleImmediate () {
			// Stopping the pending removal first keeps its callback from running later, then the
			// object is destroyed at once even if particles remain.
			if (coKillParticle != null) {
				StopCoroutine(coKillParticle);
			}
			if (particleObj != null) {
				Destroy(particleObj);
			}
		}

		private IEnumerator setLockText (MansionRoom room) {
			yield return new WaitUntil(() => cam3d.IsZoomed);

			// Lock text appears only if the room has experience data, with its level inserted into
			// the "MansionLocked" common text.
			MansionExp exp = ResourceManager.MansionDatabase.GetMansionExpDataByRoomId(room.Id);
			if (exp != null) {
				lockText.gameObject.SetActive(true);
				lockText.text = string.Format(ResourceManager.TextDatabase.GetCommonText("MansionLocked"), exp.Level);
			}
		}

		private IEnumerator setUnlockButton (MansionRoom room) {
			yield return new WaitUntil(() => cam3d.IsZoomed);
			unlockButton.gameObject.SetActive(true);
		}

		private CharacterRoom GetCharacterRoom (MansionRoom room) {
			return AppClient.GetCharacterRoom(room.Id);
		}

		public void DisableRoomInfo () {
		}

		public void EnableRoomInfo () {
		}

		/// <summary>スキップ</summary>
		public void SkipCutIn () {
			for (int i = 0; i < uiCutIn.Length; i++) {
				if (uiCutIn[i].IsPlaying) {
					uiCutIn[i].ForceSkip = true;
				}
			}
		}

		#region インターフェイス

		/// <summary>クリック時の処理</summary>
		public override void OnClicked (HomeScene.ButtonId id) {
			// Clicks are ignored while a dialog or screenshot is busy; Battle, CharaChange and
			// Makeover do nothing here.
			if (EngineSingleton<AppClient>.Instance.IsDialogActive || UIScreenshot.IsBusy) return;

			switch (id) {
				// ガチャ
				case HomeScene.ButtonId.Gacha:
					Selected = PageId.CharacterGacha;
					break;

				// バトル
				case HomeScene.ButtonId.Battle:
					break;

				// キャラ選択
				case HomeScene.ButtonId.Character:
					Selected = PageId.CharacterSelect;
					break;

				case HomeScene.ButtonId.CharaChange:
					break;
				case HomeScene.ButtonId.Makeover:
					break;

				// もどす: 豪邸のズームアウト
				case HomeScene.ButtonId.Back:
					// Passing Current satisfies Zoom's same-room test, which sends the camera back
					// out.
					if (!HomeScene.Instance.IsSubWindow && cam3d.IsZoom) {
						Zoom(Current);
					}
					break;
			}
		}

		private bool isReleaseRoom = false;

		private void onClickUnlock () {
			// 部屋解放ボタンを押下
			if (Current != null) {
				StartCoroutine(releaseRoom(Current));
			}
		}

		private IEnumerator releaseRoom (MansionRoom room) {
			// Repeated taps during a request return at once; the flag is cleared after either
			// outcome.
			if (isReleaseRoom) { yield break; }
			isReleaseRoom = true;

			HomeScene.PlaySound(SoundId.SE_0010_OK);

			var webApi = WebApiManager.StartApiRoomRelease(room.Id);
			yield return new WaitUntil(() => webApi.IsDone);
			if (webApi.StatusCode != WebApiStatus.OK) {
			} else {
				// 部屋の開放
				room.SetState(MansionRoom.RoomState.None);
				AppClient.OpenMansionRoom(room.Id);
				AppClient.SaveMansionStatus();

				unlockButton.gameObject.SetActive(false);

				// プレハブの生成
				GameObject obj = Instantiate(roomUnlockPrefab, transform, false);

				// A destroyed Unity object compares equal to null, so this waits until the unlock
				// prefab removes itself.
				yield return new WaitUntil(() => obj == null);

				// The Mansion page is registered again only when the two FloorCount entries
				// differ.
				if (AppClient.AppOptions.FloorCount[0] != AppClient.AppOptions.FloorCount[1]) {
					HomeScene.Instance.RegisterNextPage(PageId.Mansion, true);
				}

				HomeScene.Instance.uiFooter.EnableCharaChangeButton(true);
			}

			isReleaseRoom = false;
		}

		#endregion
	}
}
