/*
 * Drives a Unity camera that orbits a point at the heading dir. Update reads single-finger touches
 * each frame, and updateCamera writes the transform, the field of view and the light. Vertical
 * swipes slide the camera height between floor levels. Horizontal swipes turn it, with inertia
 * after release and a snap to a 45-degree heading. Zoom toggles a close-up on a room, which
 * updateCamera animates over several frames between the zoomA and zoomB settings. Awake and Start
 * prepare the shared floor, zoom and heading fields before the first Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Home;

namespace Mansion3d
{
	public class MansionCamera : MonoBehaviour
	{
		private const float DEFAULT_NEARCLIP = 5f;
		private const float DEFAULT_FARCLIP = 55f;
		private const float MAX_FOV = 100f;
		private const float MIN_FOV = 10f;
		private const int MIN_FLOOR = -1;
		private const float swipe_y_threshold = 0.1f;

		[Header("距離")]
		public float DISTANCE = 20f;
		public float DISTANCE_2 = 23f;
		[Header("画角")]
		public float FOV = 40f;
		public float FOV_2 = 20f;
		[Header("オフセットＹ座標")]
		public float OFFSET_Y = 3.25f;
		public float ZOOM_Y = 1.5f;
		public float DELTA_Y = 3f;
		public float CAMPAIGN_Y = 1.0f;
		[Header("初期ディレクション")]
		public float DEFAULT_DIR = 180f;
		public float FRIEND_WINDOW_OFY;
		private int MAX_FLOOR = 2; // 地上フロア数。
		[Header("リスト表示時のオフセット")]
		public float LIST_WINDOW_OFY = 0.8f;
		public float SHOP_WINDOW_OFY = 1.0f;

		[Header("ライトのディレクションオフセット")]
		public Vector3 LIGHT_ROTAION_OFS = new Vector3(40f, 0f, 0f);

		private Camera cam;
		private GameObject lightObj;

		/// <summary>
		/// phase is 1 only while a touch that began outside UI elements is in progress; swipes and
		/// IsMoved depend on it.
		/// </summary>
		private int phase = 0;

		private bool flick = false;
		private bool pinch = false;
		private Vector2 touchPos, swipePos;
		private Vector3 ofs;
		private Vector3 pos;
		private Vector3 rot;
		private float ddd;
		private float dir;
		/// <summary>
		/// dfrx holds the horizontal flick distance after release and acts as turning inertia that
		/// decays towards zero by one unit per second.
		/// </summary>
		private float dfrx;
		private float dfry;
		private float zoot;
		private float zoom;
		private float rotx;
		private bool dfrc;

		private bool zoomUp;
		private int zoomFloor;
		private Vector3 zoomA, zoomB;
		private float dirA, dirB;
		/// <summary>
		/// camIntr is zoom progress from 0 (overview) to 1 (room close-up); touch input is ignored
		/// while it is above zero.
		/// </summary>
		private float camIntr;
		/// <summary>
		/// camCurrent packs orbit distance in x, base field of view in y and camera height in z;
		/// zoomA and zoomB use the same layout.
		/// </summary>
		private Vector3 camCurrent;

		private bool adjust;
		private float dirC, dirD, adjIntr;

		private int cFloor = MIN_FLOOR;
		private bool floorUD = false;
		private bool floorMV = false;
		private float floorMs;
		private float flyA, flyB, flyIntr;

		private float winofs, winofy;

		/// <summary>
		/// Returns the zoomed room's id, or -1 when not zoomed in.
		/// </summary>
		public int CurrentZoomId { get { return zoomUp ? zoomId : -1; } }

		/// <summary>
		/// True during an active touch while the camera moved since the previous frame, a zoom is
		/// part-way, or a finger is down.
		/// </summary>
		public bool IsMoved {
			get { return phase == 1 && (currCamPos != prevCamPos || camIntr > 0f && camIntr < 1f || Input.touchCount > 0); }
		}

		public bool IsZoom { get { return camIntr > 0f; } }

		public bool IsZoomed { get { return camIntr == 1f; } }

		private Vector3 currCamPos;
		private Vector3 prevCamPos;

		private int zoomId;
		private bool isHomeScene;

		public Camera camera { get { return cam; } }

		private float fovr;

		private UITutorial tutorial;

		void Awake()
		{
			//FOVを16:9に合わせる
			fovr = ((float)9 / (float)16) / ((float)Screen.width / (float)Screen.height);
			// Example: a 1080x2340 screen gives 0.5625 / 0.4615 ≈ 1.22, widening the field of
			// view; wider screens give under 1 and are clamped to 1.
			if(fovr < 1)
			{
				fovr = 1;
			}

			// With the campaign UI shown, the base height is lowered by an amount chosen by the
			// asset bundle version check.
			if(HomeScene.Instance.IsCampaignUI == true)
			{
				if(WebApiManager.CheckAssetBundleVersion(20190308))
				{
					OFFSET_Y -= HomeScene.Instance.CampaignUIOffsetY;
				}
				else
				{
					OFFSET_Y -= CAMPAIGN_Y;
				}
			}
			this.cFloor = MIN_FLOOR;
			// At floor -1 with the default offsets, flyA = 3.25 + (-1 × 3) = 0.25.
			this.flyA = OFFSET_Y + (cFloor * DELTA_Y);
			this.flyB = this.flyA;
			this.zoomA = new Vector3(DISTANCE, FOV, flyA);
			this.zoomB = new Vector3(DISTANCE_2, FOV_2, ZOOM_Y + (cFloor * DELTA_Y));
			this.camCurrent = this.zoomA;
		}

		// Use this for initialization
		void Start()
		{
			isHomeScene = GameObject.Find("HomeSceneRoot") != null;
			// The floor logic below uses floors from MIN_FLOOR (-1) to MAX_FLOOR - 1.
			MAX_FLOOR = AppClient.AppOptions.FloorCount [0] - 1;
			GameObject cameraTarget = null;
			// ofs is the orbit centre; with no target object it is the origin.
			ofs = cameraTarget != null ? cameraTarget.transform.position : Vector3.zero;

			this.pos = Vector3.zero;
			this.rot = Vector3.zero;
			this.transform.SetPositionAndRotation(pos, Quaternion.Euler(rot));
			this.dir = this.ddd = DEFAULT_DIR;
			this.dfrx = 0f;
			this.zoot = FOV;
			this.zoom = 0f;

			this.cam = this.gameObject.GetComponent<Camera>();
			this.cam.nearClipPlane = DEFAULT_NEARCLIP;
			this.cam.farClipPlane = DEFAULT_FARCLIP;
			this.cam.fieldOfView = zoot * fovr;
			// Places the camera once so the transform and field of view are set before any input.
			this.updateCamera();

			this.lightObj = MansionScene.Instance.light.gameObject as GameObject;

            this.tutorial = HomeScene.Instance.Tutorial;
		}

		void OnDisable()
		{
			flick = false;
		}

		// Update is called once per frame
		void Update()
		{
			// Touch handling needs exactly one finger, no zoom in progress or held, no dialog and
			// no tutorial.
			bool isTouch = Input.touchCount == 1 && !zoomUp && camIntr == 0f && !EngineSingleton<AppClient>.Instance.IsDialogActive && tutorial == null;
			bool isPinch = false;
			Vector3 vpp;

			if(isTouch){
				if (getViewportPoint(Input.mousePosition, out vpp)) {
					// A touch that begins over a UI element never starts a swipe.
					bool isBegan = Input.GetTouch(0).phase == TouchPhase.Began && !EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
					bool isEnded = Input.GetTouch(0).phase == TouchPhase.Ended;

					if (phase == 0) {
						if (isBegan) {
							phase = 1;
						}
						else if (isEnded) {
							phase = 0;
						}
					}
				}else{
					isTouch = false;
					flick = false;
					phase = 0;
				}
			} else {
				if (phase != 0) {
					phase = 0;
				}
                // A second finger during a swipe cancels it and flies the camera back to the
                // current floor's height.
                if (flick && Input.touchCount > 1)
                {
                    flick = false;
                    flyA = camCurrent.z;
                    flyB = OFFSET_Y + (cFloor * DELTA_Y);
                    flyIntr = 0f;
                    camCurrent.z = Mathf.Lerp(flyA, flyB, flyIntr);
                    floorUD = true;
                }
			}

			// Example with OFFSET_Y 3.25, DELTA_Y 3 and MAX_FLOOR 2: MAX_CAM 9.25, MIN_CAM 6.25,
			// MIN_CAM2 -1.25, MAX_CAM2 0.25. Height is later clamped to MIN_CAM2..MAX_CAM.
			float MAX_CAM = OFFSET_Y + ((MAX_FLOOR - 1) * DELTA_Y + DELTA_Y);
			float MIN_CAM = OFFSET_Y + ((MAX_FLOOR - 1) * DELTA_Y);
			float MAX_DIS = MAX_CAM - MIN_CAM;

			float MIN_CAM2 = OFFSET_Y + (-1f * DELTA_Y - DELTA_Y / 2f); //地下フロア(floor_B1)の下端
			float MAX_CAM2 = OFFSET_Y + (-1f * DELTA_Y); //地下フロア(floor_B1)の上端
			float MIN_DIS = MIN_CAM2 - MAX_CAM2;

			float rot_z = 0f;


			// rot_z scales swipe sensitivity, falling from 1 to 0 as the height goes above MIN_CAM
			// towards MAX_CAM or below MAX_CAM2 towards MIN_CAM2, so dragging stiffens near the
			// ends. Above MIN_CAM, rotx rises to 1; at height 7.75 both are 0.5.
			if(this.camIntr > 0f){
					rot_z = 1.0f;
					this.rotx = 0f;
			}else if(this.camCurrent.z > MIN_CAM){
					rot_z = 1.0f - ((this.camCurrent.z - MIN_CAM) / MAX_DIS);
					this.rotx = 1.0f - rot_z;
			}else if(this.camCurrent.z < MAX_CAM2){
					rot_z = 1.0f - ((this.camCurrent.z - MAX_CAM2) / MIN_DIS);
					this.rotx = 0f;
			}else{
					rot_z = 1.0f;
					this.rotx = 0f;
			}

			if(isTouch && phase == 1){
				if(getViewportPoint(Input.mousePosition, out vpp)){
					if(!flick){
						flick = true;
						touchPos = swipePos = vpp;
					}else{
						float ox = (vpp.x - swipePos.x);
						float oy = (vpp.y - swipePos.y);
						float oxx = Mathf.Abs(ox);
						float oyy = Mathf.Abs(oy);
						// Once vertical movement is seen in a swipe, the whole swipe keeps
						// changing height even if later movement is mostly horizontal.
						if(floorMV || oyy > oxx){
							float mm = MIN_FOV * rot_z;
							camCurrent.z -= oy * mm;//レイヤーのスイッチング

							// Picks the first floor whose midpoint line lies above the height.
							// Height 5 with defaults fails -1 (1.75) and 0 (4.75) and gives floor
							// 1. If none matches, cFloor is kept.
							for(int i = MIN_FLOOR; i < MAX_FLOOR; ++i){
								if(camCurrent.z < OFFSET_Y + (i * DELTA_Y) + (DELTA_Y / 2f)){
									cFloor = i;
									break;
								}
							}
							if(!floorMV){
								floorMV = true;
								floorMs = 0f;
							}else{
								// floorMs counts how long a vertical swipe has run, capped at 0.1
								// s; turning is allowed only after that.
								if(floorMs < swipe_y_threshold){
									floorMs += Time.deltaTime;
									if(floorMs > swipe_y_threshold){
										floorMs = swipe_y_threshold;
									}
								}
							}
						}
						if(oxx >= 0.001f && (!floorMV || floorMs >= swipe_y_threshold)){
							float ar = (float)Screen.width / (float)Screen.height;
							// With aspect 1.78 and a 40-degree field of view, a full-width drag
							// turns about 289 degrees.
							dir += ox * ((140f * ar ) + cam.fieldOfView);
							// touchPos is the flick start measured on release; moving it while the
							// finger moves slowly makes the flick reflect only the last fast part
							// of the swipe.
							if(oxx < 0.01f){
								touchPos = vpp;
							}
						}else{
							if(floorMV){
								if(oyy < 0.01f){
									touchPos = vpp;
								}
							}else{
								touchPos = vpp;
							}
						}
						swipePos = vpp;
					}
				}
				// dfrc records that inertia was cut off by a new touch.
				if(dfrx != 0f){
					dfrc = true;
				}
				dfrx = 0f;
			}else{
				if(flick){
					flick = false;
					if(getViewportPoint(Input.mousePosition, out vpp)){
						dfrx = vpp.x - touchPos.x;
						dfry = vpp.y - touchPos.y;
						float dfryy = Mathf.Abs(dfry);
						float dfrxx = Mathf.Abs(dfrx);
						// A mostly vertical release moves one floor, kept within
						// MIN_FLOOR..MAX_FLOOR - 1. Upward finger movement lowers cFloor and
						// downward movement raises it. Both branches then fly to a floor height,
						// so the camera never rests between floors.
						if(dfryy > 0.001f && dfryy > dfrxx){
							dfrx = 0f;
							if(dfry > 0f){
								if(cFloor > MIN_FLOOR){
									cFloor--;
								}
							}else if(dfry < 0f){
								if(cFloor < MAX_FLOOR - 1){
									cFloor++;
								}
							}
							flyA = camCurrent.z;
							flyB = OFFSET_Y + (cFloor * DELTA_Y);
							flyIntr = 0f;
							camCurrent.z = Mathf.Lerp(flyA, flyB, flyIntr);
							floorUD = true;
						}else{
							// Horizontal flicks shorter than 0.05 of the viewport give no inertia.
							if(dfrxx < 0.05f){
								dfrx = 0f;
							}
							flyA = camCurrent.z;
							flyB = OFFSET_Y + (cFloor * DELTA_Y);
							flyIntr = 0f;
							camCurrent.z = Mathf.Lerp(flyA, flyB, flyIntr);
							floorUD = true;
						}
					}
				}
				if(floorMV){
					floorMV = false;
					floorMs = 0f;
				}
			}
			if(camCurrent.z > MAX_CAM){
				camCurrent.z = MAX_CAM;
			}else if(camCurrent.z < MIN_CAM2){
				camCurrent.z = MIN_CAM2;
			}

			if(isPinch){
				if(!pinch){
					pinch = true;
					zoom = 0f;
				}
			}else if(pinch){
				pinch = false;
				zoot -= zoom;
				zoom = 0f;
				if(flick){
					flick = false;
				}
			}
			float iiid = 0;
			if(dfrx != 0){
				iiid = dfrx;
				// Example: dfrx 0.2 with a 40-degree field of view turns 0.2 × 1080 = 216 degrees
				// per second, and the decay ends it after 0.2 s.
				dir += dfrx * ((1000f) + (cam.fieldOfView * 2f)) * Time.deltaTime;
				if(dfrx > 0){
					dfrx -= 1f * Time.deltaTime;
					if(dfrx < 0){
						dfrx = 0;
					}
				}else if(dfrx < 0){
					dfrx += 1f * Time.deltaTime;
					if(dfrx > 0){
						dfrx = 0;
					}
				}
			}
			if(dfrx == 0){
				if(isTouch){
					if(adjust){
						adjust = false;
					}
				}else{
					// When not touching, not turning and not zoomed, the heading is wrapped to
					// 0..360. An eased snap to getTargetDir's heading then starts unless the
					// heading is already there. iiid passes this frame's inertia sign.
					if(!zoomUp){
						if(!adjust){
							if(dir >= 360f){
								dir -= 360f;
							}else if(dir < 0f){
								dir += 360f;
							}
							dirC = dir;
							dirD = getTargetDir(dir, iiid);
							adjust = (dirC == dirD) ? false : true;
							if(adjust){
								adjIntr = 0f;
							}
						}
					}
				}
			}
			updateCamera();
		}

        private bool getViewportPoint(Vector3 screenPos, out Vector3 viewportPos)
        {
            // Returns false for points outside the camera viewport, which blocks or ends a swipe.
            viewportPos = cam.ScreenToViewportPoint(screenPos);
            return !(viewportPos.x < 0f || viewportPos.x > 1f || viewportPos.y < 0f || viewportPos.y > 1f);
        }

		/// <summary>
		/// Snaps a heading to a multiple of 45. Without inertia it rounds to the nearer edge of its
		/// sector. With inertia, the outer quarters still round to the nearer edge, and the middle
		/// half follows the sign of prvDfrx. 110 gives 90 without inertia but 135 with positive
		/// inertia. Exact multiples of 45 are returned unchanged.
		/// </summary>
		private float getTargetDir(float dir, float prvDfrx)
		{
			float r = 45f;
			for(int i = 0; i < 8; i++){
				if(dir > (i * r) && dir < (i + 1) * r){
					bool b = false;
					if(prvDfrx != 0){
						if(dir > (i + 0.75f) * r){
							b = true;
						}else if(dir < (i + 0.25f) * r){
							b = false;
						}else{
							b = prvDfrx > 0;
						}
					}else{
						b = (dir > (i + 0.5f) * r);
					}
					if(b){
						dir = (i + 1) * r;
					}else{
						dir = i * r;
					}
					break;
				}
			}
			return dir;
		}

		private void updateCamera()
		{
			prevCamPos = currCamPos;
			// A changed DEFAULT_DIR takes effect at once by resetting the heading.
			if(ddd != this.DEFAULT_DIR){
				dir = ddd = this.DEFAULT_DIR;
			}
			if(zoomUp){
				// Zooming in advances camIntr by 6 per second (about 1/6 s) with a sine ease;
				// zoomB.z is refreshed from zoomFloor each frame.
				if(camIntr < 1f){
					camIntr += 6f * Time.deltaTime;
					if(camIntr > 1f){
						camIntr = 1f;
					}
					float css = Mathf.Sin(camIntr * Mathf.PI / 2f);
					zoomB.z = this.ZOOM_Y + (zoomFloor * DELTA_Y);
					camCurrent = Vector3.Lerp(zoomA, zoomB, css);
					dir = Mathf.Lerp(dirA, dirB, css);
				}else{
					camCurrent = zoomB;
				}
			}else if(camIntr > 0f){
				// Zooming out runs camIntr back to 0 at the same rate with a squared ease, along
				// the same zoomA–zoomB path.
				camIntr -= 6f * Time.deltaTime;
				if(camIntr < 0f){
					camIntr = 0f;
				}
				float cssCm = camIntr * camIntr;
				zoomB.z = ZOOM_Y + (zoomFloor * DELTA_Y);
				camCurrent = Vector3.Lerp(zoomA, zoomB, cssCm);
				dir = Mathf.Lerp(dirA, dirB, cssCm);
			}
			// winofy lowers the camera while windows are open. Shop and friend rooms scale their
			// offset with the zoom ease. A sub-window slides its offset in or out at 10 units per
			// second through winofs.
			if(MansionScene.Instance != null && HomeScene.Instance.IsShop) {
				if(zoomUp){
					winofy = (camIntr > 0f ? (Mathf.Sin(camIntr * Mathf.PI / 2f) * this.SHOP_WINDOW_OFY) : 0f);
				}else{
					winofy = (camIntr > 0f ? ((camIntr * camIntr) * this.SHOP_WINDOW_OFY) : 0f);
				}
			}else if(MansionScene.Instance != null && HomeScene.Instance.IsFriendRoom)
			{
				if(zoomUp){
					winofy = (camIntr > 0f ? (Mathf.Sin(camIntr * Mathf.PI / 2f) * this.FRIEND_WINDOW_OFY) : 0f);
				}else{
					winofy = (camIntr > 0f ? ((camIntr * camIntr) * this.FRIEND_WINDOW_OFY) : 0f);
				}
			}else if(MansionScene.Instance != null && HomeScene.Instance.IsSubWindow) {
				if(winofs < 1f){
					winofs += MIN_FOV * Time.deltaTime;
					if(winofs > 1f){
						winofs = 1f;
					}
					winofy = (Mathf.Sin(winofs * Mathf.PI / 2f) * this.LIST_WINDOW_OFY);
				}
			}else{
				if(winofs > 0f){
					winofs -= MIN_FOV * Time.deltaTime;
					if(winofs < 0f){
						winofs = 0f;
					}
					winofy = (Mathf.Sin(winofs * Mathf.PI / 2f) * this.LIST_WINDOW_OFY);
				}
			}

			if(floorUD){
				if(flyIntr < 1f){
					flyIntr += 6f * Time.deltaTime;
					if(flyIntr >= 1f){
						floorUD = false;
						// On arrival, zoomA.z takes the floor height so a later zoom out returns
						// there.
						zoomA.z = flyB;
					}
					float cs = Mathf.Sin(flyIntr * Mathf.PI / 2f);
					camCurrent.z = Mathf.Lerp(flyA, flyB, cs);
				}
			}

			if(adjust){
				adjIntr += 6f * Time.deltaTime;
				if(adjIntr > 1f){
					adjIntr = 1f;
				}
				// The heading snap uses the same 6-per-second rate with a squared ease, and adjust
				// clears once adjIntr reaches 1.
				float css = adjIntr * adjIntr;
				dir = Mathf.Lerp(dirC, dirD, css);
				adjust = (adjIntr < 1f);
			}
			if(dir >= 360f){
				dir -= 360f;
			}else if(dir < 0f){
				dir += 360f;
			}
		
			// At dir 180 the camera sits camCurrent.x along +z from ofs, and its yaw of 180 faces
			// back towards ofs.
			float r = dir * Mathf.Deg2Rad;
			this.pos.x = this.ofs.x + (-Mathf.Sin(r) * camCurrent.x);
			this.pos.z = this.ofs.z + (-Mathf.Cos(r) * camCurrent.x);
			this.pos.y = this.ofs.y + camCurrent.z - winofy;
			// At the top of the range, rotx raises the camera by up to 10 units and pitches it by
			// up to 15 degrees.
			if(rotx != 0){
				this.pos.y += rotx * MIN_FOV;
			}
			this.rot.y = this.dir;

			this.rot.x = rotx * 15f;
			this.transform.SetPositionAndRotation(pos, Quaternion.Euler(rot));
			// A new base field of view from camCurrent.y is applied with the fovr aspect
			// correction.
			if(zoot != camCurrent.y){
				zoot = camCurrent.y;
				zoom = 0f;
				cam.fieldOfView = zoot * fovr;
			}else{
				if(zoom != 0){
					float ff = zoot - zoom;
					if(ff > MAX_FOV){
						zoot = MAX_FOV;
						zoom = 0f;
					}else if(ff < MIN_FOV){
						zoot = MIN_FOV;
						zoom = 0f;
					}
					FOV = zoot - zoom;
					cam.fieldOfView = FOV * fovr;
				}
			}

			// The light follows the camera position and yaw, offset by LIGHT_ROTAION_OFS.
			if (lightObj != null) {
				lightObj.transform.localRotation = Quaternion.Euler (this.LIGHT_ROTAION_OFS.x, this.dir + this.LIGHT_ROTAION_OFS.y, this.LIGHT_ROTAION_OFS.z);
				lightObj.transform.localPosition = pos;
			}
			currCamPos = pos;
		}

		/// <summary>
		/// Toggles the room close-up and returns whether it is now on. The hundreds of the room id
		/// give the floor: id 203 gives zoomFloor 1. The target heading is the room's yaw, with
		/// values over 180 wrapped negative, plus 180. dirB is then shifted so the turn stays
		/// within 180 degrees: from 350 to 10 it becomes 370, which updateCamera wraps later.
		/// </summary>
		public bool Zoom(MansionRoom room)
		{
			dfrc = false;
			dfrx = 0f;
			zoomUp = !zoomUp;
			if(zoomUp){
				zoomId = room.Id;
				zoomFloor = (zoomId / 100) - 1;
				float angle = 0f;
				Vector3 axis = Vector3.zero;
				room.transform.rotation.ToAngleAxis(out angle, out axis);
				float d = angle * axis.y;
				if(d > 180f){
					d = d - 360f;
				}
				d += 180f;
				if(d >= 360f){
					d = d - 360f;
				}
				dirA = dir;
				dirB = d;
				float df = dirB - dirA;
				if(df < -180f){
					dirB = dirA + (360f + df);
				}else if(df > 180f){
					dirB = dirA - (360f - df);
				}
			}else{
				// Zooming out sets the overview height from zoomFloor - 1; either way, pending
				// swipes and floor flights are cancelled.
				dirA = dirB;
				cFloor = zoomFloor - 1;
				flyA = OFFSET_Y + (cFloor * DELTA_Y);
				zoomA.z = flyA;
			}
			flick = false;
			floorUD = false;
			return zoomUp;
		}

		/// <summary>
		/// Sets camIntr one frame from its end so the next updateCamera step finishes the zoom: 1 -
		/// dt plus 6·dt clamps to 1, and dt minus 6·dt clamps to 0.
		/// </summary>
		public void ConvergeZoom()
		{
			if(zoomUp){
				this.camIntr = 1f - Time.deltaTime;
			}else{
				this.camIntr = Time.deltaTime;
			}
		}

		public int GetCurrentTargetRoomNo()
		{
			int[] no = {0,7,6,5,4,3,2,1};

			// カメラの方向からフロアナビの表示位置を計算する
			float targetDir = getTargetDir(this.dir,0);
			// The int cast applies before the division. Heading 90 gives 270 / 45 = 6 and no[6] =
			// 2, so the room digit is 3. With cFloor 0, floor_p1 is 1 and the result is 203.
			int targetIdx = (int)(targetDir+180f)/45%8;
			// floor_p1 is capped at MAX_FLOOR.
			int floor_p1 =  (cFloor+1) > MAX_FLOOR ? MAX_FLOOR : cFloor+1;

			return (floor_p1+1)*100+(no[targetIdx]+1);
		}
    }
}
