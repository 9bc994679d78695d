/*
 * A serializable item that holds only its numeric ItemId, also exposed as Id.
 */
using System;

[Serializable]
public class ItemBase
{
	public int ItemId;
	protected ItemBase(){}
	public ItemBase(int id)
	{
		this.ItemId = id;
	}

	public int Id { get { return ItemId; } }
}
