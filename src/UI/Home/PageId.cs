namespace UI.Home
{
	/// <summary>Pages of the home scene (PageBase.Selected / HomeScene.RegisterNextPage).</summary>
	public enum PageId
	{
		None,
		Mansion,
		CharacterSelect,
		CharacterCatalog,
		CharacterGacha,
		BattlePrepare,
		Battle,
		BattleResult,
		BattleResultUnit,
		FriendList,
		PremiumRoom,
		PremiumShop,
		Other,
	}
}
