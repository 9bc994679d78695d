/*
 * A base for home-screen pages that exposes the virtual screen size, a lookup from button name to
 * index, and the selection state with the previous page. It also has virtual hooks that subclasses
 * override for clicks, leaving and tutorials.
 */
#pragma warning disable 219
#pragma warning disable 414
using UnityEngine;

namespace UI.Home
{
	public class PageBase : EngineBehaviour
	{
		public static float PAGE_WIDTH { get { return EngineConfig.VirtualGameMaxWidth; } }
		public static float PAGE_HEIGHT { get { return EngineConfig.VirtualGameMaxHeight; } }

		protected int GetButtonId( string[] names, string name )
		{
			for( int i = 0, j = names.Length; i < j; ++i )
				if( names[i] == name )
					return i;
			// With no match it returns -1, which callers such as Other reject by checking that the
			// cast id is at least the first enum value.
			return -1;
		}

		/// <summary>
		/// 画面準備のインターフェース
		/// </summary>
		public bool IsReady { get; protected set; } = false;

		public PageId Selected { get; set; } = PageId.None;

		public bool IsSelected { get { return Selected != PageId.None; } }

		public PageId Previous { get; set; } = PageId.None;

		public bool DiscardCache { get; protected set; } = false;

		public virtual void SetActive(bool active)
		{
			gameObject.SetActive(active);
			// Activating a page clears any pending selection, so the page starts unselected.
			if (active && Selected != PageId.None)
				Selected = PageId.None;
		}

		public virtual void Leave()
		{
			Resources.UnloadUnusedAssets();
		}

		protected virtual void OnEnable()
		{
		}

		void Awake()
		{
			Selected = PageId.None;
		}

		public virtual void OnClicked(HomeScene.ButtonId id)
		{
		}

		public virtual void OpenSpotTutorial()
		{
		}
	};
}
