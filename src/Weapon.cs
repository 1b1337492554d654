/*
 * Weapon item backed by a weapon record, whose slot is its ID and whose kind Inventory.GetItem
 * matches.
 */
using UnityEngine;

public class Weapon : Item
{
	public Weapon()
	: base(Item.ItemType.IT_WEAPON)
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
		
	public DataStructure.WeaponInstance GetInstance()
	{
		return mInstance;
	}

	public void SetInstance(DataStructure.WeaponInstance instance)
	{
		mInstance = instance;
	}

	public ushort GetKind()
	{
		return mInstance.mKind;
	}

	/// <summary>
	/// Each weapon starts with its own fresh record until SetInstance replaces it.
	/// </summary>
	private DataStructure.WeaponInstance	mInstance = new DataStructure.WeaponInstance();
}
