/*
 * Abstract base for inventory entries: a type tag, set at construction, that Inventory uses to
 * choose a cast, and an abstract numeric ID.
 */
using UnityEngine;

public abstract class Item
{
	protected ItemType mType;
	public abstract uint GetID();
	public abstract void SetID(uint id);

	public Item(ItemType type)
	{
		mType = type;
	}

	public ItemType GetItemType()
	{
		return mType;
	}

	public void SetItemType(ItemType type)
	{
		mType = type;
	}

	public enum ItemType
	{
		IT_NONE = 0,
		IT_CHARACTER = 1,
		IT_MOUNT = 2,
		IT_WEAPON = 3,
		IT_COSTUME = 4,
		IT_PET = 5,
	}
}
