/*
 * Prepares a cloned character model for cut-in display and places its face. Start finds the
 * CharaModel and loads one material that all instances share. It gives every skinned renderer that
 * material's shader, sets the UiFx sorting layer and turns shadows off, then sets IsReady a frame
 * later. Stencil settings wait for IsReady. Motion data and playback go through the cached
 * CharaModel, and GetFaceCenterOffset measures the face point from bones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using RubyTextTMPro;

namespace UI {
	public class UICutInCharacter : MonoBehaviour {
		CharaModel controller;
		SkinnedMeshRenderer[] meshRenderer;

		static Material cutInCharacterMaterial;

		public bool IsReady { get; set; }

		IEnumerator Start() {
			findController();

			meshRenderer = this.GetComponentsInChildren<SkinnedMeshRenderer>();

			if ( cutInCharacterMaterial == null ) {
				var res = ResourceManager.LoadAssetAsync<Material>( "CutInCharacter" );
				yield return new WaitUntil( () => { return res.IsDone; } );
				cutInCharacterMaterial = res.GetAsset<Material>();
			}

			if ( cutInCharacterMaterial != null ) {
				for ( int i = 0; i < meshRenderer.Length; i++ ) {
					// Reading .material gives each renderer its own material instance, so the
					// shader and stencil values are set per renderer.
					meshRenderer[i].material.shader = cutInCharacterMaterial.shader;
				}
			}

			SortingLayerSetter sortingLayerSetter = this.gameObject.GetComponent<SortingLayerSetter>();
			if ( sortingLayerSetter == null ) {
				sortingLayerSetter = this.gameObject.AddComponent<SortingLayerSetter>();
			}

			sortingLayerSetter.SetSortingLayer( SortingLayerSetter.ESortingLayer.UiFx );

			for ( int i = 0; i < meshRenderer.Length; i++ ) {
				meshRenderer[i].receiveShadows = false;
				meshRenderer[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}

			yield return null;

			IsReady = true;
		}

		public void SetStencilParam( float cmp, float id ) {
			StartCoroutine( setStencilParam( cmp, id ) );
		}

		IEnumerator setStencilParam( float cmp, float id ) {
			// Stencil values are written only after Start has swapped the shaders, and only when
			// the shared material has loaded.
			yield return new WaitUntil( () => IsReady );

			if ( cutInCharacterMaterial != null ) {
				for ( int i = 0; i < meshRenderer.Length; i++ ) {
					meshRenderer[i].material.SetFloat( "_StencilCmp", cmp );
					meshRenderer[i].material.SetFloat( "_Stencil", id );
				}
			}
		}

		public void UpdateCharaModelMotionData( List<CharaController.MotionData> data ) {
			findController();
			if ( controller != null ) {
				for ( int i = 0; i < data.Count; i++ ) {
					controller.AddMotionData( data[i] );
				}
			}
		}

		public void PlayAnim( ECharaMotion type, float start ) {
			findController();
			if ( controller != null ) {
				controller.PlayMotion( type, start );
			}
		}

		void findController() {
			// The controller is cached after the first hit and is looked up on this object first,
			// then in its children.
			if ( controller != null ) return;

			controller = this.GetComponent<CharaModel>();
			if ( controller == null ) controller = this.GetComponentInChildren<CharaModel>();
		}

		public Vector3 GetFaceCenterOffset( ECharaMotion motion ) {
			const string ROOT_PATH_Root = "bone_root/Root";

			var root = transform.Find( ROOT_PATH_Root );

			var ofs = Vector3.zero;

			if ( root != null ) {
				// A Face_Center bone gives the offset directly. Otherwise the code uses a point
				// three quarters of the way from the eyes point to the mouth bone. With neither,
				// the offset stays zero.
				var cnt = root.Find( "Face_Center" );
				if ( cnt != null ) {
					ofs = cnt.position - transform.position;
				}
				else {
					var h = root.Find( "Hips/Spine/Head" );
					if ( h != null ) {
						var lt = h.Find( "LeftEye" );
						var rt = h.Find( "RightEye" );
						if ( rt == null ) {
							rt = h.Find( "RilghtEye" );
						}
						var m = h.Find( "Mouth2" );
						if ( m == null ) {
							m = h.Find( "Mouth1" );
						}
						if ( lt != null && rt != null && m != null ) {
							var eyes = lt.position + (rt.position - lt.position);
							ofs = (eyes + (m.position - eyes) * 0.75f) - transform.position;
						}
					}
				}
			}
			// Depth is dropped so only x and y move the model.
			ofs.z = 0;

			findController();
			if ( controller != null ) {
				var md = controller.GetMotionData( motion );
				if ( md != null ) {
					// Rotated models subtract CutinOffset as stored, while unrotated ones mirror x
					// first. For example, an offset of (1,2,0) subtracts (-1,2,0).
					if ( transform.rotation.eulerAngles.y != 0 ) { ofs -= md.CutinOffset; }
					else {
						Vector3 vMDCtnOfS = new Vector3( -(md.CutinOffset.x), md.CutinOffset.y, md.CutinOffset.z );
						ofs -= vMDCtnOfS;
					}
				}
			}

			return ofs;
		}
	}
}
