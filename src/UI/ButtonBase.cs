/*
 * Turns pointer input on a Selectable into pressed, entered, exit, released, canceled and held
 * events. For select-type buttons it also keeps a selected or double-selected state, which it
 * mirrors into an Animator and coordinates through the nearest parent SelectButtonGroup. A press
 * reserves a click: releasing while it is reserved selects the button and fires onReleased, while
 * leaving first fires onCanceled. Hold timing, Escape-key back handling and Animator re-selection
 * all run in BatchUpdate, which is not a Unity message and only takes effect when other code calls
 * it each frame.
 */
namespace UI
{
	public class ButtonBase : UnityEngine.UI.Selectable
	{
		/// <summary>
		/// Seconds of continuous hold, summed from Engine.GameDeltaTime, before onHeld fires once
		/// for that press.
		/// </summary>
		public static readonly float HOLD_THREASHOLD = 1f;
		private static readonly int AnimationStateNameHash_Selected = UnityEngine.Animator.StringToHash("Selected");
		private static readonly int AnimationStateNameHash_Normal = UnityEngine.Animator.StringToHash("Normal");
		public EButtonID ButtonID;
		public EButtonType ButtonType;
		[System.Serializable]
		public class ButtonPressedEvent : UnityEngine.Events.UnityEvent
		{
		}
		[System.Serializable]
		public class ButtonEnteredEvent : UnityEngine.Events.UnityEvent
		{
		}
		[System.Serializable]
		public class ButtonExitEvent : UnityEngine.Events.UnityEvent
		{
		}
		[System.Serializable]
		public class ButtonReleasedEvent : UnityEngine.Events.UnityEvent
		{
		}
		[System.Serializable]
		public class ButtonCanceledEvent : UnityEngine.Events.UnityEvent
		{
		}
		[System.Serializable]
		public class ButtonHoldEvent : UnityEngine.Events.UnityEvent
		{
		}
		public ButtonBase.ButtonPressedEvent onPressed = new ButtonBase.ButtonPressedEvent();
		public ButtonBase.ButtonEnteredEvent onEntered = new ButtonBase.ButtonEnteredEvent();
		public ButtonBase.ButtonExitEvent onExit = new ButtonBase.ButtonExitEvent();
		public ButtonBase.ButtonReleasedEvent onReleased = new ButtonBase.ButtonReleasedEvent();
		public ButtonBase.ButtonCanceledEvent onCanceled = new ButtonBase.ButtonCanceledEvent();
		public ButtonBase.ButtonHoldEvent onHeld = new ButtonBase.ButtonHoldEvent();
		/// <summary>
		/// Taken from this object in Awake and Start. SetSelected and CheckBack fall back to
		/// searching children, inactive ones included.
		/// </summary>
		protected UnityEngine.Animator animatorController;
		private SelectButtonGroup btnGroup;
		private bool selected;
		private bool doubleSelected;
		/// <summary>
		/// When true, the next BatchUpdate reapplies the current selection with isRefresh, so the
		/// Animator is restored without toggling.
		/// </summary>
		private bool reSelect;
		public bool IsSpecialltyEnableOnBack;
		public bool IsSelected
		{
			get
			{
				return this.selected;
			}
		}
		public bool IsDoubleSelected
		{
			get
			{
				return this.doubleSelected;
			}
		}
		/// <summary>
		/// Set by pointer down and cleared on up or exit. It decides whether a release counts as a
		/// click and whether an exit counts as a cancel. ClearClickReserve drops it so a later
		/// release neither selects nor fires onReleased.
		/// </summary>
		private bool clickReserve;
		public void ClearClickReserve()
		{
			this.clickReserve = false;
		}
		/// <summary>
		/// When true, moving the pointer onto the button starts the hold timer just as a press
		/// does.
		/// </summary>
		public bool AllowMoveOverHold
		{
			get;
			set;
		}
		protected override void Awake()
		{
			base.Awake();
			this.animatorController = base.GetComponent<UnityEngine.Animator>();
			if (this.animatorController != null)
			{
				this.animatorController.enabled = true;
			}
		}
		protected override void Start()
		{
			base.Start();
			this.animatorController = base.GetComponent<UnityEngine.Animator>();
		}
		private bool fingerOn;
		private float holdTimer;
		private bool isHolding;
		public void BatchUpdate()
		{
			// Animator リセット対策
			if (this.reSelect)
			{
				this.reSelect = false;
				this.SetSelected(this.selected, false, true);
			}
			if (this.isHolding)
			{
				// At 60 frames per second with a threshold of 1, onHeld fires about 60 batches
				// after the press. Clearing isHolding makes it fire only once per press.
				this.holdTimer += Engine.GameDeltaTime;
				// 一定時間、長押ししていたら、OnHoldイベントを呼ぶ
				if (this.holdTimer >= HOLD_THREASHOLD)
				{
					this.isHolding = false;
					this.onHeld.Invoke();
				}
			}
			this.CheckBack();
		}
		public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			// The base handler runs before the interactable check, so locked buttons still get the
			// Selectable's own handling.
			if (!this.IsInteractable())
			{
				//触れない(ロックボタンなど)
				return;
			}
			this.fingerOn = true;
			//長押しを調べ始める
			this.isHolding = true;
			this.holdTimer = 0f;
			this.onPressed.Invoke();
			this.clickReserve = true;
		}
		public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			if (!this.IsInteractable())
			{
				//触れない(ロックボタンなど)
				return;
			}
			if (this.AllowMoveOverHold)
			{
				//長押しを調べ始める
				this.isHolding = true;
				this.holdTimer = 0f;
			}
			this.fingerOn = true;
			this.onEntered.Invoke();
		}
		public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
		{
			//長押し停止
			this.isHolding = false;
			// Hold timing stops before the interactable check, so leaving always ends it, even on
			// a locked button.
			base.OnPointerExit(eventData);
			if (!this.IsInteractable())
			{
				//触れない(ロックボタンなど)
				return;
			}
			this.onExit.Invoke();
			// Leaving with a pending click reports a cancel. The reservation is then dropped, so a
			// later release does not fire onReleased.
			if (this.clickReserve)
			{
				this.onCanceled.Invoke();
			}
			this.DoStateTransition(UnityEngine.UI.Selectable.SelectionState.Normal, false);
			this.fingerOn = false;
			this.clickReserve = false;
		}
		public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
		{
			//長押し停止
			this.isHolding = false;
			base.OnPointerUp(eventData);
			if (!this.IsInteractable())
			{
				//触れない(ロックボタンなど)
				return;
			}
			// Only a release that follows a press on this button selects it. Entering sets
			// fingerOn but never clickReserve.
			if (this.clickReserve)
			{
				this.SetSelected(true, false);
				this.onReleased.Invoke();
			}
			this.DoStateTransition(UnityEngine.UI.Selectable.SelectionState.Normal, true);
			this.fingerOn = false;
			this.clickReserve = false;
		}
		/// <summary>
		/// Does nothing unless the button is toggle or keep type and has both a parent group and an
		/// Animator. A toggle that is already selected and set again without isRefresh becomes
		/// double-selected and unselected, and clears the group. A keep button that is already
		/// selected stays selected with no group call. An unselected button that is set calls the
		/// group with itself and soundOn.
		/// </summary>
		public virtual void SetSelected(bool set, bool soundOn = false, bool isRefresh = false)
		{
			if (!this.IsSelectButton())
			{
				//GroupIDがセットされていなければ処理を実行しない.
				return;
			}
			if (this.btnGroup == null)
			{
				//SelectButtonGroupが未セットなら、取得する
				SelectButtonGroup[] btnGroups = base.GetComponentsInParent<SelectButtonGroup>(true);
				if (btnGroups != null && btnGroups.Length > 0)
				{
					this.btnGroup = btnGroups[0];
				}
				else
				{
					//対応したグループが見つからなかったので処理を終了
					return;
				}
			}
			if (this.animatorController == null)
			{
				this.animatorController = base.GetComponentInChildren<UnityEngine.Animator>(true);
				if (this.animatorController == null)
				{
					//アニメーションコントローラーが見つからなかったので処理を終了
					return;
				}
			}
			bool selectedOld = this.selected;
			this.selected = set;
			// Reset on every call, so it only reflects the latest call.
			this.doubleSelected = false;
			if (set)
			{
				if (selectedOld)
				{
					if (!isRefresh && ButtonType == EButtonType.Button_Type_Select_Toggle)
					{
						//1度、選択された状態で再度クリックされたら、「2度選択」
						this.doubleSelected = true;
						this.selected = false;
						//選択させるボタンを「なし」(null)にして、選択状態を更新する
						btnGroup.UpdateSelected(null);
					}
				}
				else
				{
					//選択処理
					btnGroup.UpdateSelected(this, soundOn);
				}
			}
			else
			{
				//選択を解除した
				this.animatorController.SetBool(AnimationStateNameHash_Normal, true);
			}
			this.animatorController.SetBool(AnimationStateNameHash_Selected, this.selected);
			// Layer 1 is fully weighted while selected and zero otherwise.
			this.animatorController.SetLayerWeight(1, this.selected ? 1f : 0f);
		}
		public SelectButtonGroup GetSelectButtonGroup()
		{
			// Same lookup as SetSelected, but returns null when the button is not select type or
			// no group exists.
			if (!this.IsSelectButton())
			{
				//GroupIDがセットされていなければ処理を実行しない.
				return null;
			}
			if (this.btnGroup == null)
			{
				//SelectButtonGroupが未セットなら、取得する
				SelectButtonGroup[] btnGroups = base.GetComponentsInParent<SelectButtonGroup>(true);
				if (btnGroups != null && btnGroups.Length > 0)
				{
					this.btnGroup = btnGroups[0];
				}
			}
			return this.btnGroup;
		}
		public void UnselectButton()
		{
			if (!this.IsSelectButton())
			{
				//GroupIDがセットされていなければ処理を実行しない.
				return;
			}
			if (this.btnGroup == null)
			{
				//SelectButtonGroupが未セットなら、取得する
				SelectButtonGroup[] btnGroups = base.GetComponentsInParent<SelectButtonGroup>(true);
				if (btnGroups != null && btnGroups.Length > 0)
				{
					this.btnGroup = btnGroups[0];
				}
			}
			if (this.btnGroup != null)
			{
				// Passing null tells the group that no button is selected.
				this.btnGroup.UpdateSelected(null);
			}
		}
		private void CheckBack()
		{
			// Only back, window-no and window-cancel IDs, or buttons flagged
			// IsSpecialltyEnableOnBack, react to back input. For them an Escape key-up fires
			// onReleased like a click, without checking interactability.
			if (this.ButtonID != EButtonID.Common_Back
				&& this.ButtonID != EButtonID.Common_Window_No
				&& this.ButtonID != EButtonID.Common_Window_Cancel
				&& !this.IsSpecialltyEnableOnBack)
			{
				return;
			}
			if (this.animatorController == null)
			{
				this.animatorController = base.GetComponentInChildren<UnityEngine.Animator>(true);
			}
			if (this.IsBack())
			{
				this.onReleased.Invoke();
			}
		}
		public bool IsBack()
		{
			bool isBack = InputManager.GetKeyUp(UnityEngine.KeyCode.Escape);
			return isBack;
		}
		public bool IsSelectButton()
		{
			//選択ボタン判定.トグルボタンまたはキープボタン
			return this.ButtonType == EButtonType.Button_Type_Select_Toggle || this.ButtonType == EButtonType.Button_Type_Select_Keep;
		}
	}
}
