/*
 * Mount item backed by a mount record; ID, kind and level are all read from or written to that
 * record.
 */
using UnityEngine;


public class Mount : Item
{
	public Mount()
	: base(Item.ItemType.IT_MOUNT)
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
		
	public DataStructure.MountInstance GetInstance()
	{
		return mInstance;
	}

	public void SetInstance(DataStructure.MountInstance instance)
	{
		mInstance = instance;
	}
	
	public ushort GetKind()
	{
		return mInstance.mKind;
	}

	public void LevelUp()
	{
		// Raises the stored level by one; this method applies no limit.
		++mInstance.mLevel;
	}

	public void SetLevel(ushort level)
	{
		mInstance.mLevel = level;
	}

	public ushort GetLevel()
	{
		return mInstance.mLevel;
	}
	
	private DataStructure.MountInstance	mInstance = new DataStructure.MountInstance();
}
