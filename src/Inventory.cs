/*
 * Stores items in a dictionary keyed by item ID and tracks the highest ID stored, so GetFreeSlot
 * can return the lowest unused ID from 1 up. Lookup is by slot, or by type and kind through a cast
 * picked from the type tag.
 */
using UnityEngine;
using System.Collections.Generic;

public class Inventory
{
	/// <summary>
	/// Only raised by StoreItem and zeroed by ClearItems; RemoveItem leaves it, so it can exceed
	/// every stored ID.
	/// </summary>
	protected uint	mMaxSlot;
	protected Dictionary<uint, Item> mItems = new Dictionary<uint, Item>();

	public Inventory()
	{
	}
	
	public void ClearItems()
	{
		mItems.Clear();
		
		mMaxSlot = 0;
	}
	
	public void RemoveItem(uint slot)
	{
		if(mItems.ContainsKey(slot) == true)
			mItems.Remove(slot);
	}
	
	public void RemoveItems(List<uint> slots)
	{
		foreach(uint slot in slots)
			RemoveItem(slot);
	}
	
	public void StoreItem(Item item)
	{
		mItems[item.GetID()] = item;
		
		if(item.GetID() > mMaxSlot)
			mMaxSlot = item.GetID();
	}
	
	public Item GetItem(uint slot)
	{
		Item item = null;		
		mItems.TryGetValue(slot, out item);	
		return item;
	}

	public Item GetItem(Item.ItemType type, ushort kind)
	{
		// Kind 0 never matches; otherwise the first match found while enumerating is returned.
		if(kind == 0)
			return null;
		
		foreach(KeyValuePair<uint, Item> pair in mItems)
		{
			if(pair.Value.GetItemType() == type)
			{
				if(type == Item.ItemType.IT_CHARACTER)
				{
					if(((Character)pair.Value).GetKind() == kind)
						return pair.Value;
				}
				else if (type == Item.ItemType.IT_MOUNT)
				{
					if(((Mount)pair.Value).GetKind() == kind)
						return pair.Value;
				}
				else if (type == Item.ItemType.IT_WEAPON)
				{
					if(((Weapon)pair.Value).GetKind() == kind)
						return pair.Value;
				}
				else if (type == Item.ItemType.IT_COSTUME)
				{
					if(((Costume)pair.Value).GetKind() == kind)
						return pair.Value;
				}
				else if (type == Item.ItemType.IT_PET)
				{
					if(((Pet)pair.Value).GetKind() == kind)
						return pair.Value;
				}
			}
		}

		return null;
	}

	public Dictionary<uint, Item> GetItems()
	{
		return mItems;
	}

	public uint GetFreeSlot()
	{
		// Stored slots {1,2,4} give 3, {1,2,3} give 4, and an empty inventory gives 1; slot 0 is
		// never returned.
		uint	max = mMaxSlot + 1;
		for(uint i=1; i<max; ++i)
		{
			if(mItems.ContainsKey(i) == false)
				return i;
		}
		return max;
	}
}
