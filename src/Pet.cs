/*
 * Pet item backed by a pet record, whose slot serves as the item's ID.
 */
using UnityEngine;

public class Pet : Item
{
	public Pet()
	: base(Item.ItemType.IT_PET)
	{
	}

	public override uint GetID()
	{
		return mInstance.mSlot;
	}

	public override void SetID(uint id)
	{
		mInstance.mSlot = id;
	}
		
	public DataStructure.PetInstance GetInstance()
	{
		return mInstance;
	}

	public void SetInstance(DataStructure.PetInstance instance)
	{
		mInstance = instance;
	}
	
	/// <summary>
	/// Inventory.GetItem matches pets by this value, which never matches kind 0.
	/// </summary>
	public ushort GetKind()
	{
		return mInstance.mKind;
	}
	
	private DataStructure.PetInstance	mInstance = new DataStructure.PetInstance();
}
