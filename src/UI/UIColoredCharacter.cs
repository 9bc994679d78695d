/*
 * Tints every child renderer through _FlashColor in a MaterialPropertyBlock, so shared materials
 * stay untouched. A colour set before Start is stored and applied once Start gathers the
 * renderers.
 */
using System.Collections;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Tints a character model's meshes with a flash colour
	/// </summary>
	public class UIColoredCharacter : MonoBehaviour
	{
		public bool IsReady { get; private set; }

		private Renderer[] meshRenderer;
		private Color color;

		IEnumerator Start()
		{
			meshRenderer = GetComponentsInChildren<Renderer>(true);
			IsReady = true;
			SetColor(color);
			yield break;
		}

		public void SetColor(Color color)
		{
			this.color = color;
			if (!IsReady)
				return;

			var mpb = new MaterialPropertyBlock();
			for (int i = 0; i < meshRenderer.Length; ++i)
			{
				// Reading the existing block first keeps the renderer's other per-renderer
				// properties.
				meshRenderer[i].GetPropertyBlock(mpb);
				mpb.SetColor("_FlashColor", color);
				meshRenderer[i].SetPropertyBlock(mpb);
			}
		}
	}
}
