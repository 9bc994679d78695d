/*
 * Holds the texts for a CommonDialog: an optional title, a description, and a label and highlight
 * flag for each button. The length of the label array fixes ButtonCount, and a null label leaves
 * that slot to the dialog's plain button.
 */
namespace UI
{
	public class DialogInfo
	{
		public enum DialogButtons
		{
			OK = 1,
		}
		public enum Buttons
		{
			OK = 1,
		}
		public enum EDialogIconType
		{
			Check,
		}
		private string titleText;
		private string descText;
		private string[] buttonText;
		private bool[] buttonHigh;
		public DialogInfo(string descText)
		{
			this.descText = descText;
			// The description-only form makes two buttons, so CommonDialog uses its two-button
			// layout.
			this.buttonText = new string[2];
			this.buttonHigh = new bool[2];
		}
		public DialogInfo(string descText, int buttonNum)
		{
			this.descText = descText;
			// buttonNum sizes both arrays. The index n passed to the setters and getters must stay
			// below it.
			this.buttonText = new string[buttonNum];
			this.buttonHigh = new bool[buttonNum];
		}
		public DialogInfo(string descText, DialogButtons buttons)
			: this(descText, (int)buttons)
		{
		}
		public DialogInfo(string descText, Buttons buttons)
			: this(descText, (int)buttons)
		{
		}
		/// <summary>
		/// The icon type is not stored, and this form always makes one button.
		/// </summary>
		public DialogInfo(string descText, EDialogIconType iconType)
			: this(descText, 1)
		{
		}
		public DialogInfo(string titleText, string descText)
			: this(descText)
		{
			this.titleText = titleText;
		}
		public DialogInfo(string titleText, string descText, int buttonNum)
			: this(descText, buttonNum)
		{
			this.titleText = titleText;
		}

		/// <summary>
		/// CommonDialog shows a character icon only when this is nonzero.
		/// </summary>
		public ulong UnitIconId { get; set; }

		public void SetButton(int n, string text)
		{
			this.SetButtonText(n, text);
		}

		public void SetButtonText(int n, string text)
		{
			this.buttonText[n] = text;
			this.buttonHigh[n] = false;
		}

		public void SetButtonText(int n, string text, bool high)
		{
			this.buttonText[n] = text;
			this.buttonHigh[n] = high;
		}

		public string GetTitleText()
		{
			return this.titleText;
		}
		public string GetDescText()
		{
			return this.descText;
		}
		public string GetButtonText(int n)
		{
			return this.buttonText[n];
		}
		public bool IsButtonHilight(int n)
		{
			return this.buttonHigh[n];
		}
		public string GetButtonAnim(int n)
		{
			// Highlighted buttons play the orange animation state and others play yellow.
			return this.buttonHigh[n] ? "orange" : "yellow";
		}

		public int ButtonCount
		{
			get
			{
				return this.buttonText.Length;
			}
		}
	}
}
