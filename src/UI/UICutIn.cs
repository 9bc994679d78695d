/*
 * Plays a talking-character cut-in made of a 3D model inside an image, a text window with ruby
 * text, sounds, and an IN, NORMAL, OUT animation sequence. Each Activate overload records either a
 * model prefix or a CharaController source. It then calls activate, which stores the talk
 * settings, pushes the object back in z and starts coActivate. That coroutine prepares the model
 * and runs IN. It waits for the ready callback and then for the hide delay or the tutorial
 * ForceSkip, plays OUT and calls Deactivate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using RubyTextTMPro;
using TMPro;
using UI.Home;

namespace UI {
	public class UICutIn : EngineBehaviour {
		public Animator anim;
		public Animator anim2;
		public Image image;
		public TextMeshProUGUI textMesh;
		RubyTextMeshProUGUI rubyText;

		public TextMeshProUGUI nameText;


		CharaController charaCtrl;
		GameObject charaSrc;
		GameObject charaObj;
		GameObject cutInSourceObj;

		public string AnimationIndex;

		string charaPrefix;

		UICutInCharacter cutInCharacter;

		/// <summary>
		/// Shared by every instance and flipped for each cut-in, so consecutive cut-ins get
		/// alternating stencil references.
		/// </summary>
		static int charaModelMask;

		public bool IsInCompleted { get; private set; }
		public bool IsPlaying { get { return coCutIn != null; } }
		public bool IsIn { get; private set; }
		private bool allowSkip = true;

		public void SetAllowSkip( bool set ) { allowSkip = set; }

		//--------------------------------------------------
		float showDelay;
		float hideDelay;
		string talkText;
		ECharaMotion talkAnim;
		string talkWindow;
		public bool ForceSkip { get; set; }
		/// <summary>
		/// Starts true so that a cut-in which has never played reports its IN phase as complete.
		/// </summary>
		void Awake() {
			IsInCompleted = true;
		}
		Canvas selfCanvas;
		public void SetCanvasOverride( bool set ) {
			if ( selfCanvas == null ) {
				selfCanvas = this.GetComponent<Canvas>();
			}
			selfCanvas.overrideSorting = set;
		}
		//--------------------------------------------------
		public void SetName( string name ) {
			if ( nameText != null ) {
				nameText.text = name;
			}
		}
		//--------------------------------------------------
		public void Activate( string prefix, string text, float showDelay, float hideDelay, System.Func<bool> ready, ECharaMotion animName, string windowName ) {
			charaPrefix = prefix;

			charaSrc = null;
			charaCtrl = null;

			activate( text, animName, windowName, showDelay, hideDelay, ready );
		}
		//--------------------------------------------------
		public void Activate( CharaController obj, CharacterTalk talk, float showDelay, float hideDelay, System.Func<bool> ready ) {
			// A null talk plays the Wait motion with no text and no window.
			if ( talk == null )
				Activate( obj, null, ECharaMotion.Wait, null, showDelay, hideDelay, ready );
			else
				Activate( obj, talk.Text, talk.Anim, talk.Window, showDelay, hideDelay, ready );
		}
		//--------------------------------------------------
		public void Activate( CharaController obj, string text, ECharaMotion animName, string typeName, float showDelay, float hideDelay, System.Func<bool> ready ) {
			charaPrefix = string.Empty;

			// If the model for this motion is already loaded, it is cloned directly. Otherwise the
			// load is requested here and coActivate waits for it through charaCtrl.
			if ( obj.GetModelData( animName ) != null ) {
				charaSrc = obj.GetModelData( animName ).gameObject;
				charaCtrl = null;
			}
			else {
				charaSrc = null;
				charaCtrl = obj;

				charaCtrl.LoadModelForMotion( animName );
			}

			activate( text, animName, typeName, showDelay, hideDelay, ready );
		}

		Vector3 org;
		Coroutine coCutIn;

		void activate( string text, ECharaMotion animName, string windowName, float showDelay, float hideDelay, System.Func<bool> ready ) {
			this.showDelay = showDelay;
			this.hideDelay = hideDelay;
			talkText = text;
			talkAnim = animName;
			talkWindow = windowName;

			IsIn = false;

			// The resting position is saved and z moved back by 10000 while the model is prepared.
			// The position is restored just before IN starts.
			org = transform.localPosition;

			var localPosition = transform.localPosition;
			localPosition.z -= 10000f;
			transform.localPosition = localPosition;

			gameObject.SetActive( true );
			coCutIn = StartCoroutine( coActivate( ready ) );
		}


		IEnumerator coActivate( System.Func<bool> ready ) {
			IsInCompleted = false;

			// The mask cycles 0, 1, 0, and so on. The first call gives mask 1 and ref 2, and the
			// next gives mask 0 and ref 1.
			charaModelMask = (charaModelMask + 1) % 2;
			var stencilRef = charaModelMask + 1;

			yield return new WaitUntil( () => { return anim != null; } );

			//--------------------------------------------------
			anim.enabled = false;
			if ( image != null ) {
				image.transform.localScale = Vector3.one;
				image.enabled = false;

				if ( charaCtrl != null ) {
					yield return new WaitUntil( () => { return charaCtrl.GetModelData( talkAnim ) != null; } );
					charaSrc = charaCtrl.GetModelData( talkAnim ).gameObject;
				}

				GameObject sourceObj = null;
				bool hideSrc = false;
				// Prefix path: the model asset is loaded and instantiated under the image, and its
				// own CharaController loads the motion. The instance is kept in cutInSourceObj so
				// Deactivate destroys it, and hideSrc hides the source once the clone exists.
				if ( charaSrc == null ) {
					var modelName = ResourceManager.CharacterDatabase.GetCharaModelName( charaPrefix );
					var res = ResourceManager.LoadAssetAsync<GameObject>( modelName );
					yield return new WaitUntil( () => { return res.IsDone; } );
					var src = res.GetAsset<GameObject>();
					sourceObj = GameObject.Instantiate( src, image.transform, false ) as GameObject;
					cutInSourceObj = sourceObj;
					charaCtrl = sourceObj.GetComponent<CharaController>();
					charaCtrl.LoadModelForMotion( talkAnim );
					yield return new WaitUntil( () => { return charaCtrl.GetModelData( talkAnim ) != null; } );
					charaSrc = charaCtrl.GetModelData( talkAnim ).gameObject;

					hideSrc = true;

					res = null;
				}

				if ( charaSrc != null ) {
					// The show delay counts up with frame time and can be cut short by a skip tap.
					yield return wait( ( wait ) => { return wait >= showDelay; } );

					charaObj = GameObject.Instantiate( charaSrc, image.transform, false ) as GameObject;
					charaObj.SetActive( true );

					// On the clone, the Mansion3d.Character component is disabled and any child
					// particle system is stopped and cleared.
					var chr = charaObj.GetComponent<Mansion3d.Character>();
					if ( chr != null ) {
						var ps = charaObj.GetComponentInChildren<ParticleSystem>();
						if ( ps ) {
							ps.Stop( true, ParticleSystemStopBehavior.StopEmittingAndClear );
						}
						chr.enabled = false;
					}

					yield return null;
				}
				else {
					var modelName = ResourceManager.CharacterDatabase.GetCharaModelName( charaPrefix );
					var res = ResourceManager.LoadAssetAsync<GameObject>( modelName );

					yield return wait( ( wait ) => { return wait >= showDelay; } );

					yield return new WaitUntil( () => { return res.IsDone; } );
					var src = res.GetAsset<GameObject>();
					charaObj = GameObject.Instantiate( src, image.transform, false ) as GameObject;
				}
				IsIn = true;

				const float SCALE = 300f;
				charaObj.transform.localScale = new Vector3( SCALE, SCALE, 100f );

				float y;
				// A model on the right (x >= 0) keeps rotation 0, and one on the left turns 180
				// degrees about Y. GetFaceCenterOffset mirrors its offset according to this
				// rotation.
				if ( image.transform.localPosition.x >= 0 ) {
					y = 0;
				}
				else {
					y = 180;
				}
				charaObj.transform.localRotation = Quaternion.AngleAxis( y, Vector3.up );

				cutInCharacter = charaObj.AddComponent<UICutInCharacter>();

				if ( charaSrc != null ) {
					var chr = charaSrc.GetComponent<CharaModel>();
					if ( chr != null ) {
						cutInCharacter.UpdateCharaModelMotionData( chr.GetMotionDataList() );
					}

					if ( hideSrc ) {
						charaSrc.SetActive( false );
					}
				}

				// Placing the model at the image position minus the face offset puts the face on
				// the image's position.
				var ofs = cutInCharacter.GetFaceCenterOffset( talkAnim );
				charaObj.transform.position = image.transform.position - ofs;

				// Waits for UICutInCharacter to finish its shader and sorting setup before the
				// loaded source is hidden.
				yield return new WaitUntil( () => { return cutInCharacter.IsReady; } );

				if ( sourceObj != null ) {
					sourceObj.SetActive( false );
				}

				cutInCharacter.SetStencilParam( 3f, stencilRef );
				cutInCharacter.PlayAnim( talkAnim, 0f );
			}

			HomeScene.PlaySound( SoundId.SE_1200_CharaMotion );

			// windows
			if ( talkWindow != null ) {
				anim2.Play( talkWindow );
				anim2.speed = 0;
				yield return null;
			}

			if ( rubyText == null ) {
				// Added on first use and destroyed in Deactivate, so each cut-in gets a new
				// component.
				rubyText = textMesh.gameObject.AddComponent<RubyTextMeshProUGUI>();
			}

			rubyText.SetText( talkText );

			//--------------------------------------------------
			int sid = -1;

			if ( talkWindow != null ) {
				// Neutral uses TalkCutIn1, Positive and Ally use TalkCutIn2, and Enemy and
				// Negative use TalkCutIn3. Any other name leaves sid at -1, so no window sound
				// plays.
				switch ( talkWindow ) {
				case "Neutral": sid = (int)SoundId.SE_1210_TalkCutIn1; break;
				case "Positive": sid = (int)SoundId.SE_1220_TalkCutIn2; break;
				case "Ally": sid = (int)SoundId.SE_1220_TalkCutIn2; break;
				case "Enemy": sid = (int)SoundId.SE_1230_TalkCutIn3; break;
				case "Negative": sid = (int)SoundId.SE_1230_TalkCutIn3; break;
				}
				anim2.speed = 1;
				//--------------------------------------------------
			}
			if ( sid >= 0 ) {
				HomeScene.PlaySound( (SoundId)sid );
			}

			// The int overload of Random.Range excludes the upper bound, so one of the five voices
			// is picked.
			int m = UnityEngine.Random.Range( 0, voiceTable.Length );
			int voice = (int)voiceTable[m];
			if ( voice >= 0 )
				HomeScene.PlaySound( (SoundId)voice );

			anim.enabled = true;
			var index = 2;
			// With index 2, the IN state is named AnimationIndex followed by 002_IN.
			var name = AnimationIndex + string.Format( "{0:000}", index );
			anim.Play( name + "_IN", 0, 0 );
			anim.speed = 0;
			yield return null;

			if ( image != null ) {
				// Ref 2 needs a second SpriteMask, which is made by cloning the first or by
				// enabling an existing second one. Ref 1 switches the second one off.
				if ( stencilRef == 2 ) {
					var sms = transform.GetComponentsInChildren<SpriteMask>();
					if ( sms != null ) {
						if ( sms.Length < 2 ) {
							var sm = GameObject.Instantiate( sms[0].gameObject, sms[0].transform.parent ) as GameObject;
						}
						else if ( sms.Length == 2 ) {
							sms[1].gameObject.SetActive( true );
						}
					}
				}
				else if ( stencilRef == 1 ) {
					var sms = transform.GetComponentsInChildren<SpriteMask>();
					if ( sms != null && sms.Length == 2 ) {
						sms[1].gameObject.SetActive( false );
					}
				}
			}
			yield return null;


			transform.localPosition = org;
			anim.speed = 1;
			{
				float wait = 0f;
				// Leaves once IN reaches normalizedTime 1 or when a skip tap arrives.
				while ( true ) {
					var state = anim.GetCurrentAnimatorStateInfo( 0 );

					wait += Time.deltaTime;
					if ( state.normalizedTime >= 1f ) {
						break;
					}
					if ( isSkip() ) {
						break;
					}
					yield return null;
				}
			}
			anim.Play( name + "_NORMAL" );

			// Turns true before the ready wait, while the cut-in stays in NORMAL.
			IsInCompleted = true;
			if ( ready != null ) {
				yield return new WaitUntil( () => { return ready(); } );
			}

			// In the tutorial only ForceSkip ends the hold, and it is then reset. Otherwise a
			// hideDelay of 0 or less never passes the check, so only a skip tap ends the hold.
			if ( HomeScene.Instance != null && HomeScene.Instance.Tutorial != null ) {
				yield return new WaitUntil( () => { return ForceSkip; } );
				ForceSkip = false;
			}
			else {
				yield return wait( ( wait ) => { return hideDelay > 0f && wait >= hideDelay; } );
			}

			anim.Play( name + "_OUT" );
			// One frame passes so that the animator reports the OUT state before its
			// normalizedTime is read.
			yield return null;
			yield return new WaitUntil( () => { return anim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime >= 1f; } );

			Deactivate();
		}

		/// <summary>
		/// Adds each frame's delta time and stops once func accepts the total or a skip tap
		/// arrives. For example, wait &gt;= 0.5 at 60 fps ends after about 30 frames.
		/// </summary>
		IEnumerator wait( System.Func<float, bool> func ) {
			float wait = 0f;
			while ( true ) {
				wait += Time.deltaTime;
				if ( func( wait ) ) {
					break;
				}
				if ( isSkip() ) {
					break;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Destroys the model clone, any source loaded by prefix and the ruby text. It then hides
		/// the object and clears coCutIn, so IsPlaying turns false.
		/// </summary>
		public void Deactivate() {
			if ( charaObj != null ) {
				GameObject.Destroy( charaObj, 0 );
				charaObj = null;
			}
			if ( cutInSourceObj != null ) {
				GameObject.Destroy( cutInSourceObj );
				cutInSourceObj = null;
			}
			if ( rubyText != null ) {
				GameObject.Destroy( rubyText );
				rubyText = null;
			}
			gameObject.SetActive( false );

			coCutIn = null;
		}

		bool isSkip() {
			if ( !allowSkip ) return false;

			if ( isClickedAny() ) {
				return true;
			}

			return false;

		}

		private bool isClickedAny() {
			// Only a touch that ended this frame counts, and the first one found decides the
			// result through isClickable.
			for ( int i = 0; i < Input.touchCount; i++ ) {
				if ( Input.touches[i].phase == TouchPhase.Ended ) {
					return isClickable();
				}
			}
			return false;
		}

		private bool isClickable() {
			// Taps on the screenshot or bene buttons, or taps while a dialog is open, are not
			// treated as skips.
			if ( HomeScene.Instance != null ) {
				if ( HomeScene.Instance.IsTouchedScreeshotButton ||
					HomeScene.Instance.IsTouchedBeneButton ) return false;
			}
			if ( AppClient.Instance.IsDialogActive ) return false;

			return true;
		}

		private static SoundId[] voiceTable = {
			SoundId.SE_1500_Voice001,
			SoundId.SE_1510_Voice002,
			SoundId.SE_1520_Voice003,
			SoundId.SE_1530_Voice004,
			SoundId.SE_1540_Voice005
		};

		/// <summary>
		/// キャラクモデルを固定するか
		/// </summary>
		public bool pinned { get; set; }

		void Update() {
			// When pinned, the face offset is applied again each frame so the model follows the
			// image.
			if ( pinned ) {
				if ( charaObj != null ) {
					var ofs = cutInCharacter.GetFaceCenterOffset( talkAnim );
					charaObj.transform.position = image.transform.position - ofs;
				}
			}
		}
	}
}
