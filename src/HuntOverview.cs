/*
 * Shows one hunt level card and its cooldown. SetRecordTime turns the last play time into an end
 * time on the server clock, and Update then counts down each frame, showing the time left. Once
 * that time passes, Update swaps the reset button for the challenge button. The two buttons pass
 * the stored level data to callbacks set by the owner.
 */
using UnityEngine;
using System;
using DataStructure;

public class HuntOverview : MonoBehaviour
{
	public delegate void VoidDelegate(DataStructure.LevelsData levelsData);

	// Unity defines
	public UIButtonRumble ButtonChallenge;
	public UIButtonRumble ButtonResetTime;
	public UILabel ResetIngot;
	public UISprite Background;
	public UILabel Text;
	public UILabel LeftTime;
	public Transform Icons;
	public RumbleRotation Rumbler;

	private DataStructure.LevelsData mLevelsData;
	/// <summary>
	/// Server time in seconds at which the cooldown ends; 0 means the level is ready.
	/// </summary>
	private long mCooldownTime;

	public VoidDelegate mCallbackChallenge;
	public VoidDelegate mCallbackResetTime;

	void Update()
	{
		if (mCooldownTime > 0)
		{
			long currentServerTime = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward).GetServerRealTime();
			// Once the end time falls behind the server clock, the card returns to ready and the
			// buttons swap.
			if (mCooldownTime < currentServerTime)
			{
				mCooldownTime = 0;
				LeftTime.text = "已冷却";

				ButtonChallenge.gameObject.SetActive(mCooldownTime == 0);
				ButtonResetTime.gameObject.SetActive(mCooldownTime != 0);
			}
			else
			{
				// Both times are offset from the same epoch, so the difference is the seconds
				// left: an end of 1600 at a current time of 1300 gives 300 seconds.
				TimeSpan interval = new DateTime(1970, 1, 1).AddSeconds(mCooldownTime) - new DateTime(1970, 1, 1).AddSeconds(currentServerTime);
				LeftTime.text = "冷却剩余: " + GameUtility.GetTimeSpanString(interval);
			}
		}
	}

	public void SetData(DataStructure.LevelsData data)
	{
		mLevelsData = data;
	}

	public DataStructure.LevelsData GetData()
	{
		return mLevelsData;
	}

	public void OnButtonChallenge()
	{
		if (mCallbackChallenge != null)
		{
			mCallbackChallenge(mLevelsData);
		}
	}

	public void OnButtonResetTime()
	{
		if (mCallbackResetTime != null)
		{
			mCallbackResetTime(mLevelsData);
		}
	}
	
	public void SetRecordTime(long lastTime)
	{
		long currentServerTime = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward).GetServerRealTime();
		// A lastTime of 0 means no record. Example: last 1000 and cooldown 600 at a current time
		// of 1300 give an end time of 1600; at 1700 the level is already ready.
		if (lastTime != 0 && lastTime + mLevelsData.mCooldownTime > currentServerTime)
		{
			mCooldownTime = lastTime + mLevelsData.mCooldownTime;
		}
		else
		{
			mCooldownTime = 0;
			LeftTime.text = "已冷却";
		}
		
		ButtonChallenge.gameObject.SetActive(mCooldownTime == 0);
		ButtonResetTime.gameObject.SetActive(mCooldownTime != 0);
	}

	public bool CooldownReady()
	{
		return mCooldownTime == 0;
	}

	public void SetIcons(UInt16[] iconKinds)
	{
		// Stops at whichever is smaller, the child count or the array length.
		for (int i = 0; i < Icons.childCount && i < iconKinds.Length; ++i)
		{
			DataStructure.MonsterData monsterData = MonsterDataManager.GetData(iconKinds[i]);
			Icons.GetChild(i).GetComponent<UISprite>().spriteName = "Icon_Pet_" + monsterData.mResourceName;
		}
	}
}
