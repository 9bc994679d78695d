/*
 * Singleton holding the materials for digit images, indexed by EFontValueColor.
 */
using UnityEngine;

namespace UI
{
	public enum EFontValueColor
	{
		White,
		Red,
		Blue,
	}

	//Image背景に丸とか、乗算グループでは特殊アニメーションできないので、
	//Valueにくっつくスクリプトを作成
	public class ImageFontValueMaterials : EngineSingleton<ImageFontValueMaterials>
	{
		public Material[] Materials;
	}
}
