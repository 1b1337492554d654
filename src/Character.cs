/*
 * Character item whose ID and kind are read from its held record's slot and kind.
 */
using UnityEngine;

public class Character : Item
{
	public Character()
	: base(Item.ItemType.IT_CHARACTER)
	{
	}

	public override uint GetID()
	{
		return mInstance.mSlot;
	}

	public override void SetID(uint id)
	{
		// Inventory keys items by ID only at StoreItem, so set the slot before storing.
		mInstance.mSlot = id;
	}
		
	public DataStructure.CharacterInstance GetInstance()
	{
		return mInstance;
	}

	public void SetInstance(DataStructure.CharacterInstance instance)
	{
		mInstance = instance;
	}
	
	public ushort GetKind()
	{
		return mInstance.mKind;
	}
	
	private DataStructure.CharacterInstance	mInstance = new DataStructure.CharacterInstance();
}
