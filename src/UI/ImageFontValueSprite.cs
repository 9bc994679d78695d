/*
 * Each digit slot is one image that swaps sprites from a shared sprite group: indices 0 to
 * MaxValue are digits, MaxValue + 1 is a plus and MaxValue + 2 a minus. Setup runs lazily from
 * Awake or any public call, caches components and picks the group holding the image's current
 * sprite. Color comes from the shared materials, alpha is set on a per-digit copy of the material,
 * and BatchUpdate drives a sine-shaped scale pulse.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public enum EMoneyDigit
	{
		FontValue3,
		FontValue2,
		FontValue1,
	}

	public class ImageFontValueDigit : EngineBehaviour
	{
		[SerializeField]

		private EMoneyDigit digit;
		public EMoneyDigit Digit
		{
			get
			{
				return digit;
			}
		}

		private ResourceWrapper resource;
		private Sprite[] spriteList;
		
		private int moneyValue;
		private bool isMinus;
		private bool isPlus;

		public int MaxValue = 9;

		private Image image;
		bool hasSetup;

		private RectTransform rectTransform;
		private Vector3 defaultScale;
		private float scaleAnimScale;
		private float scaleAnimTime;
		private float scaleAnimRemainedTime;

		private Material tempMaterial;

		private ImageFontValueMaterials Materials;

		#region Monobehaviour functions
		private void Awake()
		{
			this.Setup();
		}

		private void OnDestroy()
		{
			tempMaterial = null;
			if (image != null)
			{
				image.material = null;
			}
		}

		#endregion

		private void Setup()
		{
			// Every public method calls Setup in case Awake has not run yet, so repeat calls
			// return here.
			if (hasSetup)
			{
				return;
			}
			hasSetup = true;
			Materials = EngineSingleton<ImageFontValueMaterials>.Instance;
			rectTransform = GetComponentInChildren<RectTransform>(true);
			image = GetComponentInChildren<Image>(true);
			if (image != null)
			{
				// The group is chosen from the sprite currently shown, so the image must start
				// with a sprite from one of the lists.
				SetBaseSpriteList(image.overrideSprite.name);
			}
		}

		//グループ含めスプライトリストを持っているので
		//指定された名前のスプライトリストを呼び出す
		public void SetBaseSpriteList(string spriteName)
		{
			ImageFontValueTextures textures = EngineSingleton<ImageFontValueTextures>.Instance;
			spriteList = null;
			if (textures == null || textures.SpriteLists == null)
			{
				return;
			}
			for (int i = 0; i < textures.SpriteLists.Length; i++)
			{
				for (int j = 0; j < textures.SpriteLists[i].Sprites.Length; j++)
				{
					// The first group containing a sprite with this name wins; if none does,
					// spriteList stays null.
					if(textures.SpriteLists[i].Sprites[j].name == spriteName)
					{
						spriteList = textures.SpriteLists[i].Sprites;
						break;
					}
				}
				if(spriteList != null)
				{
					break;
				}
			}
		}

		public override void BatchUpdate()
		{
			this.updateScaleAnim();

		}

		public void SetValue(int val)
		{
			this.Setup();
			moneyValue = val;
			isMinus = false;
			isPlus = false;
			// Out-of-range values show the nearest end, so 12 shows sprite MaxValue.
			val = Mathf.Clamp(val, 0, MaxValue);
			image.sprite = spriteList[val];
		}

		public void SetMinus()
		{
			this.Setup();
			isMinus = true;
			isPlus = false;
			// A list without the extra sign sprites leaves the image unchanged.
			if (spriteList.Length <= MaxValue + 2)
			{
				return;
			}
			this.image.sprite = this.spriteList[MaxValue + 2];
		}

		public void SetPlus()
		{
			this.Setup();
			isMinus = false;
			isPlus = true;
			if (spriteList.Length <= MaxValue + 1)
			{
				return;
			}
			this.image.sprite = this.spriteList[MaxValue + 1];
		}

		public void SetColor(EFontValueColor color)
		{
			this.Setup();
			image.material = Materials.Materials[(int)color];
			// Dropping the copy makes the next SetAlpha clone the new color material.
			tempMaterial = null;
		}

		public void SetAlpha(float alpha)
		{
			this.Setup();
			if (tempMaterial == null)
			{
				// The copy is made once and reused, so alpha changes don't touch the shared
				// material.
				tempMaterial = new Material(image.material);
			}

			var color = tempMaterial.GetColor("_ColorWhite");
			color.a = alpha;
			tempMaterial.SetColor("_ColorWhite", color);

			image.material = tempMaterial;
		}

		public void PlayScaleAnim(float scale, float time, float delay)
		{
			this.Setup();
			bool isAlreadyPlaying = scaleAnimRemainedTime > 0;
			//再Start対策
			if (isAlreadyPlaying == false)
			{
				// Keeping the saved scale while a pulse runs stops a restart from taking a
				// mid-pulse scale as the base.
				defaultScale = rectTransform.localScale;
			}
			scaleAnimScale = scale;
			scaleAnimTime = time;
			scaleAnimRemainedTime = time + delay;
		}

		//scaleのアニメーション
		private void updateScaleAnim()
		{
			this.Setup();
			if (scaleAnimRemainedTime > 0)
			{
				scaleAnimRemainedTime -= Engine.GameDeltaTime;
				if (scaleAnimRemainedTime > 0)
				{
					// During the delay progress stays at 0; with time 0.5 and delay 0.2 the pulse
					// starts once 0.5 remains and peaks at scaleAnimScale when 0.25 remains.
					float progress = Mathf.Max(1 - scaleAnimRemainedTime / scaleAnimTime, 0);
					//Sinカーブで加算、0→sinの最高値(1)→0と遷移する
					float targetScale = 1 + Mathf.Sin(Mathf.PI * progress) * (scaleAnimScale - 1);
					rectTransform.localScale = defaultScale * targetScale;
				}
				else
				{
					rectTransform.localScale = defaultScale;
					scaleAnimRemainedTime = 0;
				}
			}
		}
	}
}
