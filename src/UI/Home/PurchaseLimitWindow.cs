#pragma warning disable 219
#pragma warning disable 414
using UnityEngine;

namespace UI.Home
{
	public class PurchaseLimitWindow : CopyrightWindow
	{
	}
}
