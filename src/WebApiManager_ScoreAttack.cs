/*
 * Serializable holder of an estimated coin amount together with its np_type value.
 */
using System;

public partial class WebApiManager
{
	[Serializable]
	public class U_ScoreAttackEstimateCoin
	{
		public int np_type;
		public int estimate_coin;
	}
}
