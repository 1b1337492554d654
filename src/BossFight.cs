/*
 * Drives the boss-fight screen. It subscribes to squad and game-assignment messages on the forward
 * server, wires BossList's create and join callbacks and Squad's leave and assign callbacks to
 * methods that send packets, and swaps which panel is visible as replies arrive. Squad.SquadID is
 * the shared state: it is nonzero while the player is in a squad and is reset by leaving or when a
 * game is assigned. A create or join request goes from a BossOverview button through BossList to
 * OnCreateSquad or OnJoinSquad, and the server reply arrives in OnMsgSquadCreate or
 * OnMsgSquadJoin, which fill Squad and hide the list.
 */
using UnityEngine;
using System;
using System.IO;

public class BossFight : MonoBehaviour
{
	public BossList BossList;
	public Squad Squad;
	public ResourcePanel ResourcePanel;

	public delegate void HandleLevelsData(DataStructure.LevelsData levelsData);
	public delegate void HandleSquad();

	ServerProxyManager mForwardServer;

	void Start()
	{
		// Set ResourcePanel display
		ResourcePanel.SetDirty();

		// Setup the protocol
		mForwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		// OnDestroy removes each handler registered here, so the two lists must stay matched:
		// adding a message here means adding its Unsubscribe there.
		mForwardServer.Subscribe(UserMessage.SquadCreate,		OnMsgSquadCreate);
		mForwardServer.Subscribe(UserMessage.SquadJoin,			OnMsgSquadJoin);
		mForwardServer.Subscribe(UserMessage.SquadLeave,		OnMsgSquadLeave);
		mForwardServer.Subscribe(UserMessage.SquadNewMember,	OnMsgSquadNewMember);
		mForwardServer.Subscribe(UserMessage.GameAssigned,		OnMsgGameLoad);

		// Initialize children object
		BossList.Initialize(OnCreateSquad, OnJoinSquad);
		// Squad must get its callbacks before any squad message arrives, because leaving and game
		// assignment are routed back through them.
		Squad.Initialize(OnSquadLeave, OnSquadAssignGame);
		BossList.Reposition();
	}

	void OnDestroy()
	{
		mForwardServer.Unsubscribe(UserMessage.SquadCreate);
		mForwardServer.Unsubscribe(UserMessage.SquadJoin);
		mForwardServer.Unsubscribe(UserMessage.SquadLeave);
		mForwardServer.Unsubscribe(UserMessage.SquadNewMember);
		mForwardServer.Unsubscribe(UserMessage.GameAssigned);
	}

	public void ComfirmLeaveSquardToLobby(object data)
	{
		OnSquadLeave();
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
	}

	public void OnButtonLobby()
	{
		// A nonzero id means the player is in a squad, so leaving the scene first asks for
		// confirmation and then sends the leave packet.
		if (Squad.SquadID != 0)
		{
			MessageBox.ShowLayout2("在队伍中, 确认要退出队伍吗?", ComfirmLeaveSquard);
		}
		else
		{
			SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
		}
	}

	public void ComfirmLeaveSquard(object data)
	{
		MessageBox.Hide();
		OnSquadLeave();
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby");
	}

	public void OnSquadLeave()
	{
		// The id is cleared before sending, so OnButtonLobby treats the player as free of any
		// squad even before the server answers.
		Squad.SquadID = 0;

		// The packet holds only the message id; UpdateHeader is called after the last Push so the
		// header reflects the full body.
		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.SquadLeave));
		packet.UpdateHeader();
		mForwardServer.Send(packet);

		// Set UI active
		BossList.gameObject.SetActive(true);
		BossList.ViewRoot.gameObject.SetActive(true);
		BossList.Reposition();
		Squad.gameObject.SetActive(false);
	}

	public void OnSquadAssignGame()
	{
		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.SquadAssignToGame));
		packet.UpdateHeader();
		mForwardServer.Send(packet);
	}

	private void OnCreateSquad(DataStructure.LevelsData levelsData)
	{
		// Check the stamina
		if (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mBossStamina < levelsData.mBossStamina)
		{
			MessageBox.ShowLayout1("挑战令牌不足。对战胜利可获得挑战令牌。");
			return;
		}

		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.SquadCreate));
		// The level kind tells the server which boss the squad is for; OnJoinSquad sends the same
		// layout under the join id.
		packet.Push(levelsData.mKind);
		packet.UpdateHeader();
		mForwardServer.Send(packet);
	}

	private void OnJoinSquad(DataStructure.LevelsData levelsData)
	{
		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.SquadJoin));
		packet.Push(levelsData.mKind);
		packet.UpdateHeader();
		mForwardServer.Send(packet);
	}

	void OnMsgSquadCreate(BinaryReader br)
	{
		// Save data
		UInt16 levelsKind = br.ReadUInt16();
		UInt32 squadID = br.ReadUInt32();
		Squad.LevelsKind = levelsKind;
		Squad.SquadID = squadID;
		Squad.ReadMembers(br);

		// Set UI active
		BossList.gameObject.SetActive(false);
		BossList.ViewRoot.gameObject.SetActive(false);
		Squad.gameObject.SetActive(true);
	}

	void OnMsgSquadJoin(BinaryReader br)
	{
		// Save data
		ErrorCode code = (ErrorCode)br.ReadUInt16();
		if (code == ErrorCode.Succeeded)
		{
			UInt16 levelsKind = br.ReadUInt16();
			UInt32 squadID = br.ReadUInt32();
			Squad.LevelsKind = levelsKind;
			Squad.SquadID = squadID;
			Squad.SetBossAvatar(levelsKind);

			// Set UI active
			BossList.gameObject.SetActive(false);
			BossList.ViewRoot.gameObject.SetActive(false);
			Squad.gameObject.SetActive(true);
		}
		else if (code == ErrorCode.SquadJoinNoneAvailable)
		{
			MessageBox.ShowLayout1("目前没有可加入的队伍。");
		}
	}
	
	void OnMsgSquadLeave(BinaryReader br)
	{
		// Removes the member with this account id; LeaveMember ignores ids it does not hold.
		UInt32 accountID = br.ReadUInt32();
		Squad.LeaveMember(accountID);
	}

	void OnMsgSquadNewMember(BinaryReader br)
	{
		// The field order matches one member entry in Squad.ReadMembers.
		UInt32 accountID = br.ReadUInt32();
		string name = NetUtility.ReadString(br);
		UInt16 level = br.ReadUInt16();
		UInt16 arrow = br.ReadUInt16();
		UInt16 combatItem = br.ReadUInt16();

		Squad.AddMember(accountID, name, level, arrow, combatItem);
	}

	void OnMsgGameLoad(BinaryReader br)
	{
        // The game room is read before replying GameReady, and the squad id is then cleared
        // because the player leaves the squad for the game.
        LocalUser.GameRoom.Read(br);

		// Tell server I'm ready for load and in-playing
		NetPacket packet = new NetPacket();
		packet.Push((UInt16)(UserMessage.GameReady));
		packet.UpdateHeader();
		mForwardServer.Send(packet);
		
        Squad.SquadID = 0;
		GameSwitch.SwitchTo(GameSwitch.Type.Game);
	}
}
