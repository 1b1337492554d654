/*
 * Costume item backed by a costume record, using the record's slot as its ID and exposing its
 * kind.
 */
using UnityEngine;

public class Costume : Item
{
	public Costume()
	: base(Item.ItemType.IT_COSTUME)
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
		
	public DataStructure.CostumeInstance GetInstance()
	{
		return mInstance;
	}

	/// <summary>
	/// Replacing the record also replaces the ID and kind this item reports.
	/// </summary>
	public void SetInstance(DataStructure.CostumeInstance instance)
	{
		mInstance = instance;
	}
	
	public ushort GetKind()
	{
		return mInstance.mKind;
	}
	
	private DataStructure.CostumeInstance	mInstance = new DataStructure.CostumeInstance();
}
