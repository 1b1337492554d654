/*
 * Singleton that holds the local player's account, inventory, PVE deadlines and boss tickets. It
 * also wires server messages to itself and to its sibling components. Start finds the District,
 * ContactManager and GameRoom on the same object, publishes them as static fields, and registers
 * handlers on the forward server. Handlers decode payloads, change the account or inventory state,
 * and push the results to UI classes such as ResourcePanel, Store and StreakDisplay. VerifyStamina
 * and OnMsgUpdateStamina form a request and reply pair that shares a one-shot callback.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class LocalUser : SingletonMonoBehavior<LocalUser>
{
    /// <summary>
    /// Set in Start from components on this object, so they stay null until Start has run.
    /// </summary>
    public static ContactManager ContactMgr;
    public static District District = null;
    public static GameRoom GameRoom;

    //These variables should always be persisted according to NetSerialize-able design.
    protected uint    mAccountID;
    protected uint    mSessionID;
    protected ushort  mCharacterKind;
    protected ushort  mMountKind;
    protected ushort  mWeaponKind;
    protected ushort  mCharacterLevel = 1;
    protected ushort  mMountLevel = 1;
    protected ushort  mWeaponLevel = 1;

    //The following members should NEVER persist to any storage.
    private   DataStructure.Account                mAccount = new DataStructure.Account();
    protected Inventory                            mInventory = new Inventory();
    protected Dictionary<ushort, long>             mPVERecords = new Dictionary<ushort, long>();
    protected Dictionary<ushort, ushort>           mBossTickets = new Dictionary<ushort, ushort>();

    public delegate void StaminaDelegate(ushort stamina);
    /// <summary>
    /// Pending reply callback for VerifyStamina. It is run and cleared by the next stamina update.
    /// </summary>
    private StaminaDelegate mStaminaVerificationCallback; 

    private float mTimer = 0f;
    /// <summary>
    /// Null when no Forward proxy exists, and VerifyStamina checks for that.
    /// </summary>
    private ServerProxyManager mForwardServer;



    void Start()
    {
        // These must be assigned before the subscriptions below, because the district handlers are
        // bound to the District instance taken here.
        District   = GetComponent<District>();
        ContactMgr = GetComponent<ContactManager>();
        GameRoom  = GetComponent<GameRoom>();

        mForwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (mForwardServer != null)
        {
            // Every message is unsubscribed before it is subscribed, so each one starts without an
            // earlier handler when this instance registers its own.
            mForwardServer.Unsubscribe(UserMessage.AccountLoad);
            mForwardServer.Unsubscribe(UserMessage.ModifyCoin);
            mForwardServer.Unsubscribe(UserMessage.ModifyIngot);
            mForwardServer.Unsubscribe(UserMessage.ModifyHuntPoint);
            mForwardServer.Unsubscribe(UserMessage.ModifyBossStamina);
            mForwardServer.Unsubscribe(UserMessage.ModifyBossTicket);
            mForwardServer.Unsubscribe(UserMessage.UpdateStreak);
            mForwardServer.Unsubscribe(UserMessage.UpdateStamina);
            mForwardServer.Unsubscribe(UserMessage.CharacterModify);
            mForwardServer.Unsubscribe(UserMessage.MountModify);
            mForwardServer.Unsubscribe(UserMessage.WeaponModify);
            mForwardServer.Unsubscribe(UserMessage.CostumeModify);
            mForwardServer.Unsubscribe(UserMessage.PetModify);
            mForwardServer.Unsubscribe(UserMessage.ResetPVERecord);
            mForwardServer.Unsubscribe(UserMessage.DistrictLoad);
            mForwardServer.Unsubscribe(UserMessage.DistrictAccountUpdatePoints);
            mForwardServer.Unsubscribe(UserMessage.DistrictRewardReceive);
            mForwardServer.Unsubscribe(UserMessage.DistrictRewardDistribute);
            mForwardServer.Unsubscribe(UserMessage.ContactChallengeReply);
            mForwardServer.Unsubscribe(UserMessage.ContactChallenge);

            mForwardServer.Subscribe(UserMessage.AccountLoad, OnMsgAccountLoad);
            mForwardServer.Subscribe(UserMessage.ModifyCoin, OnMsgModifyCoin);
            mForwardServer.Subscribe(UserMessage.ModifyIngot, OnMsgModifyIngot);
            mForwardServer.Subscribe(UserMessage.ModifyHuntPoint, OnMsgModifyHuntPoint);
            mForwardServer.Subscribe(UserMessage.ModifyBossStamina, OnMsgModifyBossStamina);
            mForwardServer.Subscribe(UserMessage.ModifyBossTicket, OnMsgModifyBossTicket);
            mForwardServer.Subscribe(UserMessage.UpdateStreak, OnMsgUpdateStreak);
            mForwardServer.Subscribe(UserMessage.UpdateStamina, OnMsgUpdateStamina);
            mForwardServer.Subscribe(UserMessage.CharacterModify, OnMsgCharacterModify);
            mForwardServer.Subscribe(UserMessage.MountModify, OnMsgMountModify);
            mForwardServer.Subscribe(UserMessage.WeaponModify, OnMsgWeaponModify);
            mForwardServer.Subscribe(UserMessage.CostumeModify, OnMsgCostumeModify);
            mForwardServer.Subscribe(UserMessage.PetModify, OnMsgPetModify);
            mForwardServer.Subscribe(UserMessage.ResetPVERecord, OnMsgResetPVERecord);
            // District messages go straight to the District component rather than through this
            // class.
            mForwardServer.Subscribe(UserMessage.DistrictLoad, District.OnMsgDistrictLoad);
            mForwardServer.Subscribe(UserMessage.DistrictAccountUpdatePoints, District.OnMsgDistrictAccountUpdatePoints);
            mForwardServer.Subscribe(UserMessage.DistrictRewardReceive, District.OnMsgDistrictRewardReceive);
            mForwardServer.Subscribe(UserMessage.DistrictRewardDistribute, District.OnMsgDistrictRewardDistribute);
            mForwardServer.Subscribe(UserMessage.ContactChallengeReply, OnMsgContactChallengeReply);
            mForwardServer.Subscribe(UserMessage.ContactChallenge, OnMsgContactChallenge);
        }
    }

    /// <summary>
    /// Clears contacts, district accounts and inventory items. The account data, PVE records and
    /// boss tickets are left as they are.
    /// </summary>
    public void Clear()
    {
        ContactMgr.Clear();
        District.Clear();
        mInventory.ClearItems();
    }

    #region Account
    public void SetAccountID(uint accountID)
    {
        this.mAccountID = accountID;
    }

    public uint GetAccountID()
    {
        return mAccountID;
    }

    public DataStructure.Account GetAccount()
    {
        return mAccount;
    }

    /// <summary>
    /// Reads the account record and then pushes each core stat into ResourcePanel, so the panel
    /// matches the loaded values.
    /// </summary>
    public void LoadAccount(BinaryReader br)
    {
        mAccount.Read(br);

        ResourcePanel.SetCoin(mAccount.mPlayerInfo.mCoin);
        ResourcePanel.SetIngot(mAccount.mPlayerInfo.mIngot);
        ResourcePanel.SetStamina(mAccount.mPlayerInfo.mStamina);
        ResourcePanel.SetExp(mAccount.mPlayerInfo.mExp, mAccount.mPlayerInfo.mLevel);
        ResourcePanel.SetHuntPoint(mAccount.mPlayerInfo.mHuntPoint);
        ResourcePanel.SetBossStamina(mAccount.mPlayerInfo.mBossStamina);
    }

    public void SetSession(uint sessionID)
    {
        this.mSessionID = sessionID;
    }

    public uint GetSession()
    {
        return mSessionID;
    }
    #endregion

    #region Inventory and PVERecord
    public Inventory GetInventory()
    {
        return mInventory;
    }

    public Dictionary<ushort, long> GetPVERecords()
    {
        return mPVERecords;
    }

    public Dictionary<ushort, ushort> GetBossTicket()
    {
        return mBossTickets;
    }
    #endregion

    /// <summary>
    /// Caps the account-wide character level at the kind's maximum. For example, max 30 and account
    /// level 45 gives 30.
    /// </summary>
    public ushort GetCharacterLevel(ushort characterKind)
    {
        DataStructure.CharacterData data = CharacterDataManager.GetData(characterKind);
        return Math.Min(data.mMaxLevel, mAccount.mPlayerInfo.mCharacterLevel);
    }

    /// <summary>
    /// Scans inventory items for the first mount of the given kind and returns its level, or 0 when
    /// the player owns none.
    /// </summary>
    public ushort GetMountLevel(ushort mountKind)
    {
        foreach (Item item in mInventory.GetItems().Values)
        {
            if(item.GetItemType() == Item.ItemType.IT_MOUNT)
            {
                Mount mount = item as Mount;
                if(mount.GetKind() == mountKind)
                {
                    return mount.GetLevel();
                }
            }
        }
        return 0;
    }


    /// <summary>
    /// Fills a general-info record for the local player from the account data.
    /// </summary>
    public void ToAccountGeneralInfo(DataStructure.AccountGeneralInfo details)
    {
        details.mAccountID = mAccount.mAccountID;
        details.mName = mAccount.mPlayerInfo.mName;
        details.mLevel = mAccount.mPlayerInfo.mLevel;
        details.mCharacter = mAccount.mPlayerInfo.mCharacter;
        details.mCharacterLevel = GetCharacterLevel(mAccount.mPlayerInfo.mCharacter);
        details.mMount = mAccount.mPlayerInfo.mMount;
        details.mWeapon = mAccount.mPlayerInfo.mWeapon;
        details.mPet = mAccount.mPlayerInfo.mPet;
        // A non-zero hidden flag sends 0 instead of the costume, so a hidden costume is reported
        // as none.
        details.mCostumeCharacter = (mAccount.mPlayerInfo.mCostumeCharacterHidden > 0) ? (ushort)0 : mAccount.mPlayerInfo.mCostumeCharacter;
        details.mCostumeMount = (mAccount.mPlayerInfo.mCostumeMountHidden > 0) ? (ushort)0 : mAccount.mPlayerInfo.mCostumeMount;
        details.mCostumeWeapon = (mAccount.mPlayerInfo.mCostumeWeaponHidden > 0) ? (ushort)0 : mAccount.mPlayerInfo.mCostumeWeapon;

        // The district list from OnMsgDistrictLoad must contain the local account, because the
        // result is read without a null check.
        DataStructure.AccountGeneralInfo accountInfo = District.GetAccount(mAccount.mAccountID);
        details.mPoints = accountInfo.mPoints;
    }

    #region Core stats
    /// <summary>
    /// Applies a signed difference to the unsigned total through long. For example, 100 coins with
    /// a diff of -30 gives 70. The panel is then updated.
    /// </summary>
    public void ModifyCoin(long diff)
    {
        mAccount.mPlayerInfo.mCoin = (ulong)((long)mAccount.mPlayerInfo.mCoin + diff);
        ResourcePanel.SetCoin(mAccount.mPlayerInfo.mCoin);
    }

    public void ModifyIngot(long diff)
    {
        mAccount.mPlayerInfo.mIngot = (ulong)((long)mAccount.mPlayerInfo.mIngot + diff);
        ResourcePanel.SetIngot(mAccount.mPlayerInfo.mIngot);
    }

    /// <summary>
    /// Handles at most one level-up per call.
    /// </summary>
    public bool ModifyExp(int diff)
    {
        bool leveledUp = false;
        uint newExp = mAccount.mPlayerInfo.mExp + (uint)diff;
        uint required = AccountLevelUpDataManager.GetExperience(mAccount.mPlayerInfo.mLevel);
        // For example, exp 80, diff 50 and required 100 give 130, which is at least 100, so exp
        // becomes 30 and the level goes up by one.
        if (required <= newExp)
        {
            newExp -= required;
            ++mAccount.mPlayerInfo.mLevel;
            leveledUp = true;
        }

        mAccount.mPlayerInfo.mExp = newExp;
        ResourcePanel.SetExp(mAccount.mPlayerInfo.mExp, mAccount.mPlayerInfo.mLevel);

        return leveledUp;
    }
    
    /// <summary>
    /// The sum is computed as int and cast back to ushort before the panel is updated.
    /// </summary>
    public void ModifyBossStamina(short diff)
    {
        mAccount.mPlayerInfo.mBossStamina = (ushort)(mAccount.mPlayerInfo.mBossStamina + diff);
        ResourcePanel.SetBossStamina(mAccount.mPlayerInfo.mBossStamina);
    }

    /// <summary>
    /// Same as boss stamina, except the current value is first cast to short.
    /// </summary>
    public void ModifyHuntPoint(short diff)
    {
        mAccount.mPlayerInfo.mHuntPoint = (ushort)((short)mAccount.mPlayerInfo.mHuntPoint + diff);
        ResourcePanel.SetHuntPoint(mAccount.mPlayerInfo.mHuntPoint);
    }

    /// <summary>
    /// Keys are level values. An existing count is changed by the signed diff.
    /// </summary>
    public void ModifyBossTicket(ushort levels, short diff)
    {
        if (mBossTickets.ContainsKey(levels))
        {
            mBossTickets[levels] = (ushort)((short)mBossTickets[levels] + diff);
        }
        else
        {
            // A level not yet present starts at the diff itself.
            mBossTickets[levels] = (ushort)diff;
        }
    }

    /// <summary>
    /// The sum is computed as int and then narrowed to ushort.
    /// </summary>
    public void ModifyStamina(short diff)
    {
        int stamina = mAccount.mPlayerInfo.mStamina + diff;
        mAccount.mPlayerInfo.mStamina = (ushort)stamina;
        ResourcePanel.SetStamina(mAccount.mPlayerInfo.mStamina);
    }

    /// <summary>
    /// A null callback keeps any callback that is already pending. The request packet carries only
    /// the message ID.
    /// </summary>
    public void VerifyStamina(StaminaDelegate callback)
    {
        if (callback != null)
        {
            mStaminaVerificationCallback = callback;
        } 
        if (mForwardServer != null)
        {
            NetPacket outPkt = new NetPacket();
            outPkt.Push((ushort)UserMessage.StaminaVerify);
            outPkt.UpdateHeader();
            mForwardServer.Send(outPkt);
        }
    }

    /// <summary>
    /// Payload is a ushort stamina and an int64 consume time.
    /// </summary>
    private void OnMsgUpdateStamina(BinaryReader br)
    {
        mAccount.mPlayerInfo.mStamina = br.ReadUInt16();
        mAccount.mPlayerInfo.mStaminaConsumeTime = br.ReadInt64();
        ResourcePanel.SetStamina(mAccount.mPlayerInfo.mStamina);
        if (mStaminaVerificationCallback != null)
        {
            mStaminaVerificationCallback(mAccount.mPlayerInfo.mStamina);
        }
        // Cleared after each update, so a callback runs once, for the first update after it was
        // registered.
        mStaminaVerificationCallback = null;
    }
    #endregion

    #region Inventory related messages
    /// <summary>
    /// Each modify handler reads one item, stores it in the inventory, and then refreshes the
    /// store's ownership display for that kind.
    /// </summary>
    private void OnMsgCharacterModify(BinaryReader br)
    {
        Character character = new Character();
        character.GetInstance().Read(br);
        SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(character);

        Store.RefreshItemOwnership(character.GetKind());
        Store.RefreshDetailPanelOwnershipOwnedCharacter(character.GetKind());
    }

    private void OnMsgMountModify(BinaryReader br)
    {
        Mount mount = new Mount();
        mount.GetInstance().Read(br);
        SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(mount);

        Store.RefreshItemOwnership(mount.GetKind());
        Store.RefreshDetailPanelOwnershipOwnedMount(mount.GetKind());
    }

    private void OnMsgWeaponModify(BinaryReader br)
    {
        Weapon weapon = new Weapon();
        weapon.GetInstance().Read(br);
        SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(weapon);

        Store.RefreshItemOwnership(weapon.GetKind());
        Store.RefreshDetailPanelOwnershipOwnedWeapon(weapon.GetKind());
    }

    private void OnMsgCostumeModify(BinaryReader br)
    {
        Costume costume = new Costume();
        costume.GetInstance().Read(br);
        SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(costume);

        Store.RefreshItemOwnership(costume.GetKind());
        Store.RefreshDetailPanelOwnershipOwnedCostume(costume.GetKind());
    }

    private void OnMsgPetModify(BinaryReader br)
    {
        Pet pet = new Pet();
        pet.GetInstance().Read(br);
        SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(pet);

        Store.RefreshItemOwnership(pet.GetKind());
        Store.RefreshDetailPanelOwnershipOwnedPet(pet.GetKind());
    }

    /// <summary>
    /// Replaces the deadline for one record kind and sets HuntFight's refresh flag so the hunt view
    /// reloads.
    /// </summary>
    private void OnMsgResetPVERecord(BinaryReader br)
    {
        ushort deadlineKind = br.ReadUInt16();
        long deadline = br.ReadInt64();

        mPVERecords[deadlineKind] = deadline;
        HuntFight.mNeedRefresh = true;
    }

    /// <summary>
    /// The read order must match the payload exactly: characters, mounts, weapons, pets, costumes,
    /// a uint, the last-district block, the streak, the PVE records and then the boss tickets. The
    /// inventory is cleared first so the load replaces it.
    /// </summary>
    private void OnMsgAccountLoad(BinaryReader br)
    {
        mInventory.ClearItems();

        uint characterSize = br.ReadUInt32();
        for (uint i = 0; i < characterSize; ++i)
        {
            Character character = new Character();
            character.GetInstance().Read(br);
            mInventory.StoreItem(character);
        }
        uint mountSize = br.ReadUInt32();
        for (uint i = 0; i < mountSize; ++i)
        {
            Mount mount = new Mount();
            mount.GetInstance().Read(br);
            mInventory.StoreItem(mount);
        }
        uint weaponSize = br.ReadUInt32();
        for (uint i = 0; i < weaponSize; ++i)
        {
            Weapon weapon = new Weapon();
            weapon.GetInstance().Read(br);
            mInventory.StoreItem(weapon);
        }

        uint petSize = br.ReadUInt32();
        for(int i=0;i<petSize;++i)
        {
            Pet pet = new Pet();
            pet.GetInstance().Read(br);
            mInventory.StoreItem(pet);
        }

        uint costumeSize = br.ReadUInt32();
        for (int i = 0; i < costumeSize; ++i)
        {
            Costume costume = new Costume();
            costume.GetInstance().Read(br);

            mInventory.StoreItem(costume);
        }

        // Read so that the following fields start at the right offset.
        uint pveTutorialVisited = br.ReadUInt32();
        
        // District parses its own last-district block from the middle of this payload.
        District.ReadLastDistrict(br);

        short streak = br.ReadInt16();
        long nextIncrement = br.ReadInt64();
        StreakDisplay.SetStreak(streak, nextIncrement);

        // PVE records and tickets are replaced wholesale, with each entry stored by key.
        mPVERecords.Clear();
        uint recordSize = br.ReadUInt32();
        for (int i = 0; i < recordSize; ++i)
        {
            ushort kind = br.ReadUInt16();
            long deadline = br.ReadInt64();
            mPVERecords[kind] = deadline;
        }

        mBossTickets.Clear();
        uint ticketSize = br.ReadUInt32();
        for (int i = 0; i < ticketSize; ++i)
        {
            ushort level = br.ReadUInt16();
            ushort tickets = br.ReadUInt16();
            mBossTickets[level] = tickets;
        }
    }

    private void OnMsgModifyCoin(BinaryReader br)
    {
        long diff = br.ReadInt64();
        ModifyCoin(diff);
    }

    private void OnMsgModifyIngot(BinaryReader br)
    {
        long diff = br.ReadInt64();
        ModifyIngot(diff);
    }

    private void OnMsgModifyHuntPoint(BinaryReader br)
    {
        short diff = br.ReadInt16();
        ModifyHuntPoint(diff);
    }

    private void OnMsgModifyBossStamina(BinaryReader br)
    {
        short amount = br.ReadInt16();
        ModifyBossStamina(amount);
    }

    private void OnMsgModifyBossTicket(BinaryReader br)
    {
        ushort levels = br.ReadUInt16();
        short diff = br.ReadInt16();
        ModifyBossTicket(levels, diff);
    }

    /// <summary>
    /// The streak display is updated, and the longest streak is raised when it is beaten.
    /// </summary>
    private void OnMsgUpdateStreak(BinaryReader br)
    {
        short streak = br.ReadInt16();
        long nextIncrement = 0;
        // The next-increment time is present only when the streak is 1. For other values 0 is
        // passed on.
        if (streak == 1)
        {
            nextIncrement = br.ReadInt64();
        }
        StreakDisplay.SetStreak(streak, nextIncrement);
        
        if (streak > mAccount.mPlayerInfo.mLongestStreak)
        {
            mAccount.mPlayerInfo.mLongestStreak = streak;
        }
    }
    #endregion

    #region Remote
    /// <summary>
    /// When no Lobby is present, the client answers the challenge on its own with message 76,
    /// sending ContactChallengeBusy ("not in the lobby") and the challenger's id.
    /// </summary>
    private void OnMsgContactChallengeReply(BinaryReader br)
    {
        // The ID of the account that sent the challenge.
        uint accountID = br.ReadUInt32();
        if (Lobby.Instance != null)
        {
            Lobby.Instance.HandleContactChallengeReply(accountID);
        }
        else
        {
            // The packet carries the message ID, the error code and the challenger ID in that
            // order, and UpdateHeader is called after all three are pushed.
            NetPacket outPkt = new NetPacket();
            outPkt.Push((ushort)UserMessage.ContactChallengeReply);
            outPkt.Push((ushort)ErrorCode.ContactChallengeBusy);
            outPkt.Push(accountID);

            outPkt.UpdateHeader();
            mForwardServer.Send(outPkt);
        }        
    }

    /// <summary>
    /// The first ushort is an ErrorCode. Success loads the Room level and returns.
    /// </summary>
    private void OnMsgContactChallenge(BinaryReader br)
    {
        ErrorCode ret = (ErrorCode)br.ReadUInt16();
        if (ret == ErrorCode.Succeeded)
        {
            SingletonMonoBehavior<Flow>.Instance.LoadLevel("Room");
            return;
        }
        // Each of the four challenge failure codes shows its own message box. Any other code shows
        // nothing.
        switch (ret)
        {
        case ErrorCode.ContactChallengeBusy:
            MessageBox.ShowLayout1("对方不在大厅中..");
            break;
        case ErrorCode.ContactChallengeOffline:
            MessageBox.ShowLayout1("对方已经下线..");
            break;
        case ErrorCode.ContactChallengeReject:
            MessageBox.ShowLayout1("对方拒绝了你的邀请..");
            break;
        case ErrorCode.ContactChallengeRetrieved:
            MessageBox.ShowLayout1("对方已撤回对战邀请..");
            break;
        }
    }
    #endregion
};
