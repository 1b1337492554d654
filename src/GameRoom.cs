/*
 * Stores the state of one game room read from a server payload: the game type, the scene, the
 * players keyed by short ID, the monsters keyed by ID to their kind, and the kinds that may spawn.
 * Read clears the earlier room and then fills every collection through AddMember, AddMonster and
 * AddPotentialSpawn. AddMember also records which ID belongs to the local account.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class GameRoom : MonoBehaviour
{
    protected short                             mGameType;
    protected ushort                            mGameScene;
    protected short                             mLocalPlayerID;
    /// <summary>
    /// Players and monsters share one ID space in the payload but are kept in separate
    /// dictionaries.
    /// </summary>
    protected Dictionary<short, DataStructure.GamePlayer>   mMembers = new Dictionary<short, DataStructure.GamePlayer>();
    protected Dictionary<short, ushort>                     mMonsters = new Dictionary<short, ushort>();
    protected List<ushort>                      mPotentialSpawns = new List<ushort>();

    public short GetGameType()
    {
        return mGameType;
    }

    public ushort GetGameScene()
    {
        return mGameScene;
    }

    /// <summary>
    /// Leaves mLocalPlayerID unchanged.
    /// </summary>
    public void ClearRoom()
    {
        mMembers.Clear();
        mMonsters.Clear();
        mPotentialSpawns.Clear();
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate ID. The local player ID is set only when the account
    /// matches LocalUser's account.
    /// </summary>
    public void AddMember(short id, DataStructure.GamePlayer player)
    {
        mMembers.Add(id, player);
        if (player.mAccountID == LocalUser.Instance.GetAccount().mAccountID)
        {
            mLocalPlayerID = id;
        }
    }

    public void AddMonster(short id, ushort monster)
    {
        mMonsters.Add(id, monster);
    }

    public void AddPotentialSpawn(ushort kind)
    {
        mPotentialSpawns.Add(kind);
    }

    public Dictionary<short, DataStructure.GamePlayer> GetMembers()
    {
        return mMembers;
    }

    public Dictionary<short, ushort> GetMonsters()
    {
        return mMonsters;
    }

    public List<ushort> GetPotentialSpawns()
    {
        return mPotentialSpawns;
    }
    
    /// <summary>
    /// Returns null when the ID is not in the room.
    /// </summary>
    public DataStructure.GamePlayer GetMember(short playerID)
    {
        DataStructure.GamePlayer player = null;
        mMembers.TryGetValue(playerID, out player);
        return player;
    }

    /// <summary>
    /// Returns 0 for an unknown ID, so 0 also stands for no monster.
    /// </summary>
    public ushort GetMonster(short playerID)
    {
        ushort monster = 0;
        mMonsters.TryGetValue(playerID, out monster);
        return monster;
    }

    public short GetLocalPlayerID()
    {
        return mLocalPlayerID;
    }

    public DataStructure.GamePlayer GetLocalGamePlayer()
    {
        return GetMember(mLocalPlayerID);
    }

    /// <summary>
    /// Members, monsters and potential spawns are cleared on each read, so each read holds only its
    /// own room.
    /// </summary>
    public void Read(BinaryReader br)
    {
        // Type and scene come first, before the member count.
        mGameType = br.ReadInt16();
        mGameScene = br.ReadUInt16();

        ClearRoom();
        ushort memberSize = br.ReadUInt16();
        for (int i = 0; i < memberSize; ++i)
        {
            short playerID = br.ReadInt16();
            // Each entry is a short ID and a ushort flag. A non-zero flag is followed by a ushort
            // monster kind, and zero by a GamePlayer record.
            bool isMonster = (br.ReadUInt16() > 0);
            if (isMonster)
            {
                ushort kind = br.ReadUInt16();
                AddMonster(playerID, kind);
            }
            else
            {
                DataStructure.GamePlayer player = new DataStructure.GamePlayer();
                player.Read(br);
                AddMember(playerID, player);
            }
        }

        // The spawn list follows the members as a ushort count of ushort kinds.
        ushort potentialKindSize = br.ReadUInt16();
        for (int i = 0; i < potentialKindSize; ++i)
        {
            ushort kind = br.ReadUInt16();
            AddPotentialSpawn(kind);
        }
    }
};
