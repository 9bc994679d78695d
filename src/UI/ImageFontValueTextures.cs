/*
 * Singleton holding groups of sprites; a digit uses the group that contains its current sprite's
 * name.
 */
using UnityEngine;

namespace UI
{
	/// <summary>
	/// UI演出で使うテクスチャ群クラス
	/// </summary>
	public class ImageFontValueTextures : EngineSingleton<ImageFontValueTextures>
	{
		/// <summary>
		/// 　スプライトリストの名称
		/// </summary>
		[System.Serializable]
		public class SpriteList
		{
			public Sprite[] Sprites;
		}

		public SpriteList[] SpriteLists;
	}
}
