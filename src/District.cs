/*
 * Holds the local player's current district from server messages: its rank, its list of account
 * entries and the next generation time. It also holds the reward state of the previous district.
 * OnMsgDistrictLoad replaces the whole account list and notifies Leaderboard and AccountList.
 * ReadLastDistrict is called while LocalUser reads the account-load payload. The two reward
 * messages change only the last-district fields.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class District : MonoBehaviour
{
    private ushort                          mRank;                  // Current District Rank
    private List<DataStructure.AccountGeneralInfo>  mAccounts = new List<DataStructure.AccountGeneralInfo>();
    /// <summary>
    /// Raw int64 from the load message, returned unchanged by GetNextGenerationTime.
    /// </summary>
    private long                            mNextGenerationTime;

    // reward from last district.
    private ushort                          mLastIndex;
    private ushort                          mLastRank;
    /// <summary>
    /// Starts true, so no reward is pending until ReadLastDistrict or a distribute message says
    /// otherwise.
    /// </summary>
    private bool                            mRewardReceived = true;

    public void Clear()
    {
        mAccounts.Clear();
    }

    public List<DataStructure.AccountGeneralInfo> GetAccounts()
    {
        return mAccounts;
    }

    public DataStructure.AccountGeneralInfo GetAccount(uint accountID)
    {
        foreach (DataStructure.AccountGeneralInfo info in mAccounts)
        {
            if (info.mAccountID == accountID)
            {
                return info;
            }
        }
        return null;
    }

    public ushort GetRank()
    {
        return mRank;
    }

    public long GetNextGenerationTime()
    {
        return mNextGenerationTime;
    }

    public ushort GetLastIndex()
    {
        return mLastIndex;
    }

    public ushort GetLastRank()
    {
        return mLastRank;
    }

    public bool GetRewardReceived()
    {
        return mRewardReceived;
    }

    /// <summary>
    /// A last index of 0 means the stream carries no rank or flag, and the earlier rank and flag
    /// values are kept. For example, index 3, rank 5, received 0 sets a pending reward.
    /// </summary>
    public void ReadLastDistrict(BinaryReader br)
    {
        mLastIndex = br.ReadUInt16();
        if (mLastIndex != 0)
        {
            mLastRank = br.ReadUInt16();
            ushort received = br.ReadUInt16();
            mRewardReceived = (received == 0) ? false : true;
        }
    }

    /// <summary>
    /// Payload is a ushort rank, an int64 time, a ushort count and that many AccountGeneralInfo
    /// records. The list is cleared first, so it holds only this message's accounts.
    /// </summary>
    public void OnMsgDistrictLoad(BinaryReader br)
    {
        mRank = br.ReadUInt16();
        mNextGenerationTime = br.ReadInt64();
        mAccounts.Clear();
        ushort size = br.ReadUInt16();
        for (int i= 0; i < size; ++i)
        {
            DataStructure.AccountGeneralInfo entity = new DataStructure.AccountGeneralInfo();
            entity.Read(br);
            mAccounts.Add(entity);
        }

        Leaderboard.ShowDistrict();
        AccountList.SetDistrictChanged();
    }

    public void OnMsgDistrictAccountUpdatePoints(BinaryReader br)
    {
        
    }

    /// <summary>
    /// Reads no payload. It only marks the reward as taken and flags the last-district view as
    /// changed.
    /// </summary>
    public void OnMsgDistrictRewardReceive(BinaryReader br)
    {
        mRewardReceived = true;
        AccountList.SetLastDistructChanged();
    }

    /// <summary>
    /// Payload is a ushort index and a ushort rank, and the new reward always starts unclaimed.
    /// </summary>
    public void OnMsgDistrictRewardDistribute(BinaryReader br)
    {
        mLastIndex = br.ReadUInt16();
        mLastRank = br.ReadUInt16();
        mRewardReceived = false;
        AccountList.SetLastDistructChanged();
    }
};
