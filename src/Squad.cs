/*
 * Shows the current squad: the boss avatar and a vertical list of SquadMember rows keyed by
 * account id. The static SquadID and LevelsKind hold the squad state, which BossFight sets from
 * server replies and reads when leaving. Members arrive all at once through ReadMembers or one at
 * a time through AddMember, and leave through LeaveMember, each followed by Align. The close and
 * assign-game buttons call back into the owner set by Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Squad : MonoBehaviour
{
	public GameObject SquadMemberTemplate;
	public Transform AvatarRoot;
	public Transform MemberRoot;
	public float MemberSpace = 230.0f;
	public UILabel mBossName;

	/// <summary>
	/// Static, so BossFight and any other code share one value; 0 means not in a squad.
	/// </summary>
	public static UInt32 SquadID = 0;
	public static UInt16 LevelsKind = 0;

	private Dictionary<UInt32, SquadMember> mMembers = new Dictionary<uint, SquadMember>();
	private BossFight.HandleSquad mCallbackSquadLeave;
	private BossFight.HandleSquad mCallbackAssignGame;

	public void Initialize(BossFight.HandleSquad onSquadLeave, BossFight.HandleSquad onAssignGame)
	{
		mCallbackSquadLeave = onSquadLeave;
		mCallbackAssignGame = onAssignGame;
	}

	public void ReadMembers(BinaryReader br)
	{
		// Reads a UInt16 count followed by that many entries of account id, name, level, arrow and
		// combat item.
		SetBossAvatar(LevelsKind);
		UInt16 memberCount = br.ReadUInt16();
		for (int i = 0; i < memberCount; ++i)
		{
			UInt32 accountID = br.ReadUInt32();
			string name = NetUtility.ReadString(br);
			UInt16 level = br.ReadUInt16();
			UInt16 arrow = br.ReadUInt16();
			UInt16 combatItem = br.ReadUInt16();
			AddMember(accountID, name, level, arrow, combatItem);
		}
		Align();
	}

	public void SetBossAvatar(UInt16 levelsKind)
	{
		// Reads the static LevelsKind, so that value must be set before this call.
		DataStructure.LevelsData levelsData = LevelsDataManager.GetData(LevelsKind);

		// Begin to load monster
		GameUtility.MonsterAssetLoad(levelsData.mMainMonsterKind);
		AssetLoader.Prepare(false, OnAvatarPrepared);

		mBossName.text = levelsData.mName;
	}

	void OnAvatarPrepared(object data)
	{
		// Load data
		DataStructure.LevelsData levelsData = LevelsDataManager.GetData(LevelsKind);

		// Instantiate
		GameObject[] monsters = GameUtility.MonsterAssetInstantiate(levelsData.mMainMonsterKind);

		// Parent to avatar root
		foreach (GameObject monster in monsters)
		{
			GameUtility.SetParent(monster.transform, AvatarRoot);
		}
	}

	public void AddMember(UInt32 accountID, string name, UInt16 level, UInt16 arrow, UInt16 combatItem)
	{
		GameObject memberObj = Instantiate(SquadMemberTemplate) as GameObject;
		GameUtility.SetParent(memberObj.transform, MemberRoot);
		SquadMember member = memberObj.GetComponent<SquadMember>();
		member.Initialize(accountID, name, level, arrow, combatItem);
		// Dictionary.Add throws if the account id is already present, so each id can be added only
		// once.
		mMembers.Add(accountID, member);
		Align();
	}

	public void LeaveMember(UInt32 accountID)
	{
		SquadMember member = null;
		// Ids that are not present are ignored.
		mMembers.TryGetValue(accountID, out member);
		if (member != null)
		{
			Destroy(member.gameObject);
			mMembers.Remove(accountID);
			Align();
		}
	}

	private void Align()
	{
		int index = 0;
		foreach (SquadMember member in mMembers.Values)
		{
			Vector3 pos = member.transform.localPosition;
			// Rows stack downward by MemberSpace in dictionary order; the third row gets y -460
			// and the label 3.
			pos.y = -index * MemberSpace;
			member.transform.localPosition = pos;
			member.Index.text = (index + 1).ToString();
			++index;
		}
	}

	public void OnButtonClose()
	{
		MessageBox.ShowLayout2("确认要退出队伍吗?", ComfirmLeaveSquard);
	}

	private void ComfirmLeaveSquard(object data)
	{
		MessageBox.Hide();
		
		// Clear all member
		foreach (SquadMember member in mMembers.Values)
		{
			Destroy(member.gameObject);
		}
		mMembers.Clear();

		// Clear avatar
		for (int i = 0; i != AvatarRoot.childCount; ++i)
		{
			Destroy(AvatarRoot.GetChild(i).gameObject);
		}

		// Callback
		if (mCallbackSquadLeave != null)
		{
			mCallbackSquadLeave();
		}
	}

	public void OnButtonAssignGame()
	{
		// The pressed button is disabled so the assign request goes out only once.
		UIButtonRumble.current.isEnabled = false;
		if (mCallbackAssignGame != null)
		{
			mCallbackAssignGame();
		}
	}
}
