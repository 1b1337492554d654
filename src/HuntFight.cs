/*
 * Builds the hunt-level screen: one HuntOverview per non-boss level, centred in a row and slid in
 * from the right, with each card's challenge and reset callbacks pointing back here. Challenge
 * queues the player for a PvE game. Reset asks for confirmation and checks ingots before sending a
 * reset request. Update applies PvE record times to every card whenever the static mNeedRefresh
 * flag is set, and the GameAssigned handler reads the game room, replies GameReady and switches to
 * the game.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class HuntFight : MonoBehaviour
{
	[SerializeField] private GameObject LevelsOverviewTemplate;
	[SerializeField] private Transform LevelsRoot;
	[SerializeField] private ResourcePanel ResourcePanel;
	[SerializeField] private float HorizontalSpace = 534.0f;

	private float TransitionDistance = 1830.0f;
	private float TransitionTime = 0.5f;	
	private float TransitionAngle = 30.0f;
	private float TransitionLastSecondSpeed = 360.0f;

	private List<HuntOverview> mItems = new List<HuntOverview>();
	private List<UInt16[]> mMonsterIcons = new List<UInt16[]>();
	ServerProxyManager mForwardServer;

	/// <summary>
	/// The flag is static, so any code can set it to make the next Update apply records again;
	/// Start sets it so the first frame fills the cards.
	/// </summary>
	public static bool mNeedRefresh = true;

	void Start()
	{
		// Save all insects
		mNeedRefresh = true;
		// Icon kind arrays, one per card position; cards past the third get no icons.
		mMonsterIcons.Add(new UInt16[] { 108, 101, 102, 103, 107 });
		mMonsterIcons.Add(new UInt16[] { 109, 103, 104, 107, 108 });
		mMonsterIcons.Add(new UInt16[] { 110, 106, 107, 108, 109 });

		// Set ResourcePanel display
		ResourcePanel.SetDirty();

		// Setup the protocol
		mForwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		mForwardServer.Subscribe(UserMessage.GameAssigned,	OnMsgGameAssigned);

		// Non-boss levels are counted first so the row can be centred before any card is placed.
		int count = 0;
		foreach (var data in LevelsDataManager.GetDataList().Values)
		{
			if (!data.mIsBoss)
			{
				++count;
			}
		}

		// Example: 3 levels with spacing 534 give posX -534, which places the cards at -534, 0 and
		// 534.
		float posX = -(count - 1) * HorizontalSpace / 2.0f;
		int itemIndex = 0;
		foreach (var data in LevelsDataManager.GetDataList().Values)
		{
			if(!data.mIsBoss)
			{
				GameObject levelObj = Instantiate(LevelsOverviewTemplate) as GameObject;
				GameUtility.SetParent(levelObj.transform, this.LevelsRoot);
				levelObj.transform.localPosition = new Vector3(
					posX + this.HorizontalSpace * itemIndex, 
					levelObj.transform.localPosition.y, 
					0.0f);
				HuntOverview overview = levelObj.GetComponent<HuntOverview>();
				overview.Text.text = "关卡 " + (itemIndex + 1).ToString();
				overview.SetData(data);
				overview.ResetIngot.text = data.mResetIngot.ToString();
				if (itemIndex < mMonsterIcons.Count)
				{
					overview.SetIcons(mMonsterIcons[itemIndex]);
				}
				overview.mCallbackChallenge = this.OnChallenge;
				overview.mCallbackResetTime = this.OnResetTime;
				mItems.Add(overview);

				++itemIndex;
			}
		}

		// Do the slide menu transition
		foreach (var overview in mItems)
		{
			Vector3 targetPos = overview.transform.localPosition;
			// Each card starts TransitionDistance to the right and tweens back to its laid-out
			// position over TransitionTime.
			overview.transform.localPosition = new Vector3(
				overview.transform.localPosition.x + TransitionDistance,
				overview.transform.localPosition.y, 
				overview.transform.localPosition.z);
			TweenPosition.Begin(overview.gameObject, TransitionTime, targetPos).method = UITweener.Method.BounceIn;
			overview.Rumbler.SetRumbling(Vector3.zero, new Vector3(0.0f, 0.0f, TransitionLastSecondSpeed));
		}
	}

	void OnDestroy()
	{
		mForwardServer.Unsubscribe(UserMessage.GameAssigned);
	}

	void Update()
	{
		if (mNeedRefresh)
		{
			mNeedRefresh = false;
			foreach (var item in mItems)
			{
				UInt16 levelsKind = item.GetData().mKind;
				// A level with no record is shown as cooled down (0); otherwise the stored time
				// drives the cooldown.
				if (!SingletonMonoBehavior<LocalUser>.Instance.GetPVERecords().ContainsKey(levelsKind))
				{
					item.SetRecordTime(0);
					continue;
				}
				item.SetRecordTime(SingletonMonoBehavior<LocalUser>.Instance.GetPVERecords()[levelsKind]);
			}
		}	
	}

	void OnMsgGameAssigned(BinaryReader br)
	{
        LocalUser.GameRoom.Read(br);

		// Tell server I'm ready for load and in-playing
		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.GameReady));
		packet.UpdateHeader();
		mForwardServer.Send(packet);
			
		GameSwitch.SwitchTo(GameSwitch.Type.Game);
	}

	private void OnChallenge(DataStructure.LevelsData levelsData)
	{
		foreach (var overview in mItems)
		{
			// Every challenge button is disabled so that only one queue request goes out.
			overview.ButtonChallenge.isEnabled = false;
		}

		NetPacket sendPacket = new NetPacket();
		sendPacket.Push((UInt16)(UserMessage.QueueUpPvE));
		sendPacket.Push(levelsData.mKind);
		sendPacket.UpdateHeader();
        mForwardServer.Send(sendPacket);
	}

	private void OnResetTime(DataStructure.LevelsData levelsData)
	{
		MessageBox.ShowLayout2("确认花费元宝消除重置时间吗。", OnConfirmResetTime, levelsData);
	}

	private void OnConfirmResetTime(object data)
	{
		MessageBox.Hide();
		// data is the LevelsData that OnResetTime passed to ShowLayout2. The ingot check runs on
		// the client: if the player has fewer ingots than the reset price, nothing is sent.
		DataStructure.LevelsData levelsData = data as DataStructure.LevelsData;
		if (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mIngot < levelsData.mResetIngot)
		{
			MessageBox.ShowLayout1("元宝不足。");
		}
		else
		{
			NetPacket sendPacket = new NetPacket();
			sendPacket.Push((UInt16)(UserMessage.ResetPVERecord));
			sendPacket.Push(levelsData.mKind);
			sendPacket.UpdateHeader();
			mForwardServer.Send(sendPacket);
		}
	}

	public void OnButtonLobby()
	{
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
	}
}
