/*
 * Drives the matchmaking waiting room. Start looks up the UI children, wires the buttons,
 * subscribes handlers on the Forward server proxy, sends QueueUp and then loads the local avatar.
 * Server messages move the room between states: GameAssigned adds the remote players and starts a
 * 30-second countdown, GameReady marks ready places, GameEnd resets the room and queues again, and
 * GameStart switches scenes. The item bar and item list open and close together from the two bar
 * buttons, and picking an entry sends SkillSelect, whose echo updates the account and the bar
 * icon. Avatars load asynchronously through AssetLoader.Prepare, and mLoadObjects lets GameEnd
 * drop remote loads that are still in flight.
 */
using UnityEngine;
using DataStructure;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Waiting-room scene. Builds its own UI references in Start, queues up with the server, and
/// swaps to the game scene when the server sends GameStart.
/// </summary>
public class Room : MonoBehaviour
{
    /// <summary>
    /// Ready places reported by GameReady, each stored as both key and value. A place reported
    /// twice before GameEnd clears the set makes Dictionary.Add throw.
    /// </summary>
    private Dictionary<short, short> mPlayerReadys = new Dictionary<short, short>();
    private RoomItemList mRoomItemList = new RoomItemList();
    private RoomItemBar mRoomItemBar = new RoomItemBar();

    /// <summary>
    /// Set when GameAssigned arrives. OnClickReady ignores presses until then.
    /// </summary>
    private bool mAssigned = false;
    /// <summary>
    /// Time.time at assignment. Update counts the 30-second window down from this value.
    /// </summary>
    private float mAssignedTime = 0;
    private Transform mLocalRoot = null;
    private Transform mRemoteRoot = null;
    private Transform mLocalReady = null;
    private Transform mRemoteReady = null;
    private UIButtonRumble mButtonStart = null;
    private UILabel mWaitting = null;
    private UILabel mTimeLeft = null;
    private UILabel mLocalName = null;
    private UILabel mRemoteName = null;

    /// <summary>
    /// Remote avatars by load id. A null value means the load is still pending. OnPlayerLoad
    /// discards any result whose id is no longer here, which is how GameEnd cancels loads in
    /// flight.
    /// </summary>
    private Dictionary<ushort, GameObject> mLoadObjects = new Dictionary<ushort, GameObject>();
    /// <summary>
    /// Next remote load id. Being a ushort, it wraps back to 0 after 65535.
    /// </summary>
    private ushort mUnique = 0;

	void Start()
    {
        // Initialize must run before AddSelf, because OnPlayerLoad uses the player roots and name
        // labels that Initialize finds.
        Initialize();
        AddSelf();
    }

    /// <summary>
    /// Unsubscribing all five messages keeps server callbacks from reaching a destroyed room. Sweep
    /// then releases the avatar assets.
    /// </summary>
    void OnDestroy()
    {
        ServerProxyManager proxyManager = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxyManager != null)
        {
            proxyManager.Unsubscribe(UserMessage.SkillSelect);
            proxyManager.Unsubscribe(UserMessage.GameAssigned);
            proxyManager.Unsubscribe(UserMessage.GameReady);
            proxyManager.Unsubscribe(UserMessage.GameStart);
            proxyManager.Unsubscribe(UserMessage.GameEnd);
        }
        AssetLoader.Sweep();
    }

    public void Update()
    {
        if (mWaitting.gameObject.activeSelf)
        {
            mWaitting.text = "Waiting";
            // For example, Time.time 12.6 gives 0.6 × 4 = 2.4, so 2 dots are shown. The label
            // cycles through zero to three dots once per second.
            int count = (int)((Time.time % 1f) * 4);
            for (int i = 0; i < count; ++i)
                mWaitting.text += ".";
        }

        if (mTimeLeft.gameObject.activeSelf)
        {
            float elapse = Time.time - mAssignedTime;
            // For example, 7.4 seconds elapsed gives 30 - 7 = 23. After 30 seconds the label stays
            // at 00, and D2 pads single digits, so 5 becomes 05.
            int time = (elapse > 30f) ? 0 : 30 - (int)elapse;
            mTimeLeft.text = time.ToString("D2");
        }
    }

    public void Initialize()
    {
        // These paths must exist in the prefab. Transform.Find returns null otherwise, and the
        // following calls throw.
        mLocalRoot = transform.Find("LocalPlayer");
        mRemoteRoot = transform.Find("RemotePlayer");

        mLocalReady = mLocalRoot.Find("Ready");
        mRemoteReady = mRemoteRoot.Find("Ready");
        // Both player slots start hidden. OnPlayerLoad shows each slot once its avatar is built.
        mLocalRoot.gameObject.SetActive(false);
        mRemoteRoot.gameObject.SetActive(false);

        mButtonStart = transform.Find("PanelRoom/Ready").GetComponent<UIButtonRumble>();
        mButtonStart.gameObject.SetActive(false);

        mWaitting = transform.Find("PanelRoom/Waitting").GetComponent<UILabel>();
        mWaitting.gameObject.SetActive(true);

        mTimeLeft = transform.Find("PanelRoom/TimeLeft").GetComponent<UILabel>();
        mTimeLeft.gameObject.SetActive(false);

        mLocalName = transform.Find("PanelRoom/LocalName").GetComponent<UILabel>();
        mRemoteName = transform.Find("PanelRoom/RemoteName").GetComponent<UILabel>();
        mLocalName.text = string.Empty;
        mRemoteName.text = string.Empty;

        // The click handler is attached to the template row, which RoomItemList then hides and
        // clones for each list entry.
        Transform templete = transform.Find("ItemListPanel/ItemList/Item");
        UIEventTrigger template_trigger = templete.GetComponent<UIEventTrigger>();
        template_trigger.onClick.Add(new EventDelegate(OnPressItem));

        mRoomItemList.Initialize(transform);
        mRoomItemBar.Initialize(transform, new EventDelegate(OnClickCombatItem), new EventDelegate(OnClickArrow));

        // The network setup comes last, so handlers only fire once every UI reference above is
        // set.
        InitializeEvent();
        InitializeMessage();

        GameUtility.PlaySound(Resources.Load("Sounds/mp3/m_title") as AudioClip, false, gameObject);
	}

    private void InitializeEvent()
    {
        // Start
        mButtonStart.GetComponent<UIButtonRumble>().onClick.Add(new EventDelegate(OnClickReady));
    }

    private void InitializeMessage()
    {
        ServerProxyManager proxyManager = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        // With no Forward proxy, nothing is queued or subscribed, and the room stays on Waiting.
        if (proxyManager != null)
        {
            // 대기열 등록 요청 (QueueUp)
            NetPacket packet = new NetPacket();
            packet.Push((UInt16)UserMessage.QueueUp);
            // UpdateHeader follows the last Push and comes before Send.
            packet.UpdateHeader();
            proxyManager.Send(packet);

            proxyManager.Subscribe(UserMessage.SkillSelect, OnMsgSkillSelect);
            proxyManager.Subscribe(UserMessage.GameAssigned, OnMsgGameAssigned);
            proxyManager.Subscribe(UserMessage.GameReady, OnMsgGameReady);
            proxyManager.Subscribe(UserMessage.GameStart, OnMsgGameStart);
            proxyManager.Subscribe(UserMessage.GameEnd, OnMsgGameEnd);
        }
    }

    private void AddReadyPlayer(Int16 player)
    {
        mPlayerReadys.Add(player, player);
    }

    #region Packet
    /// <summary>
    /// Members whose account id is 0 are skipped, so those slots never block readiness. The method
    /// returns true when every other member's place has reported ready, and also when the room has
    /// no members.
    /// </summary>
    private Boolean IsAllReady()
    {
        Boolean isAllReady = true;
        foreach (KeyValuePair<short, DataStructure.GamePlayer> member in LocalUser.GameRoom.GetMembers())
        {            
            if (member.Value.mAccountID == 0)
            {
                continue;
            }

            if (!mPlayerReadys.ContainsKey(member.Key))
            {
                isAllReady = false;
            }
        }

        return isAllReady;
    }
    #endregion

    private void AddSelf()
    {
        Item item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_CHARACTER, LocalUser.Instance.GetAccount().mPlayerInfo.mCharacter);
        Character character = item as Character;
        
        // 내 플레이어 정보
        DataStructure.GamePlayer self = new DataStructure.GamePlayer();

        self.mAccountID = LocalUser.Instance.GetAccount().mAccountID;
        self.mName = LocalUser.Instance.GetAccount().mPlayerInfo.mName;
        self.mLevel = LocalUser.Instance.GetAccount().mPlayerInfo.mLevel;
        self.mCharacter = LocalUser.Instance.GetAccount().mPlayerInfo.mCharacter;
        self.mCharacterLevel = LocalUser.Instance.GetAccount().mPlayerInfo.mCharacterLevel;
        self.mMount = LocalUser.Instance.GetAccount().mPlayerInfo.mMount;
        self.mWeapon = LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon;
        self.mPet = LocalUser.Instance.GetAccount().mPlayerInfo.mPet;
        self.mCostumeCharacter = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter;
        self.mCostumeMount = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount;
        self.mCostumeWeapon = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon;

        AddPlayer(self);
    }

    private void ClearRoomMembers()
    {
    }

    private void AddPlayer(DataStructure.GamePlayer player)
    {
        // Each of these calls requests assets for one part of the loadout. Prepare then calls
        // OnPlayerLoad with the load id and the player once loading completes.
        GameUtility.CharacterAssetLoad(player.mCharacter, player.mCharacterLevel, player.mCostumeCharacter, Defines.AvatarAnim.Idle);
        GameUtility.MountAssetLoad(player.mMount, player.mCostumeMount, Defines.AvatarAnim.Idle);
        GameUtility.WeaponAssetLoad(player.mWeapon, player.mCostumeWeapon, Defines.AvatarAnim.Idle);
        GameUtility.PetAssetLoad(player.mPet);

        CharacterData characterData = CharacterDataManager.GetData(player.mCharacter);
        CharacterAvatarData avatarData = CharacterDataManager.GetAvatarData(player.mCharacter, player.mCharacterLevel);

        // Local and remote players are told apart only by account id.
        bool bLocal = (player.mAccountID == LocalUser.Instance.GetAccount().mAccountID);

        object[] param = new object[2];
        param[0] = mUnique;
        param[1] = player;
        // Only remote loads register an id. The local avatar is therefore never tracked in
        // mLoadObjects and survives GameEnd. For example, the first remote player gets id 0 and
        // the counter moves to 1, while the local load passes the current id without advancing it.
        if (!bLocal)
        {
            mLoadObjects.Add(mUnique, null);
            ++mUnique;
        }

        AssetLoader.Prepare(false, OnPlayerLoad, param);
    }

    public void OnPlayerLoad(object o)
    {
        object[] param = o as object[];
        ushort uniq = (ushort)param[0];
        DataStructure.GamePlayer player = (DataStructure.GamePlayer)param[1];
        bool bLocal = (player.mAccountID == LocalUser.Instance.GetAccount().mAccountID);

        // A missing id means GameEnd cleared mLoadObjects after this load was requested, so the
        // stale result is dropped before anything is built.
        if (!bLocal)
        {
            if (!mLoadObjects.ContainsKey(uniq))
                return;
        }

        // Builds an empty Avatar object under the player's side and parents every part that
        // instantiated. Parts that came back null are skipped.
        Transform root = (bLocal) ? mLocalRoot : mRemoteRoot;
        Transform avatar = new GameObject().GetComponent<Transform>();
        avatar.name = "Avatar";
        GameUtility.SetParent(avatar, root);

        GameObject character = GameUtility.CharacterAssetInstantiate(player.mCharacter, player.mCharacterLevel, player.mCostumeCharacter, Defines.AvatarAnim.Idle, Defines.AvatarPart.Idle);
        GameObject mount = GameUtility.MountAssetInstantiate(player.mMount, player.mCostumeMount, Defines.AvatarAnim.Idle);
        GameObject weapon = GameUtility.WeaponAssetInstantiate(player.mWeapon, player.mCostumeWeapon, Defines.AvatarAnim.Idle);
        GameObject pet = GameUtility.PetAssetInstantiate(player.mPet);

        if (character != null)
            GameUtility.SetParent(character.transform, avatar.transform);

        if (mount != null)
            GameUtility.SetParent(mount.transform, avatar.transform);

        if (weapon != null)
            GameUtility.SetParent(weapon.transform, avatar.transform);

        if (pet != null)
            GameUtility.SetParent(pet.transform, avatar.transform);

        if (bLocal)
        {
            mLocalRoot.gameObject.SetActive(true);
            // The local root starts 1110 units to the left and bounces to -560 over 0.3 seconds.
            // The remote branch mirrors this with positive x.
            mLocalRoot.localPosition = new Vector3(-1110f, 40f, 0f);

            TweenPosition.Begin(mLocalRoot.gameObject, 0.3f, new Vector3(-560f, 40f, 0f));
            mLocalRoot.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
            mLocalName.text = player.mName;
        }
        else
        {
            mRemoteRoot.gameObject.SetActive(true);
            mRemoteRoot.localPosition = new Vector3(1110f, 40f, 0f);

            TweenPosition.Begin(mRemoteRoot.gameObject, 0.3f, new Vector3(560f, 40f, 0f));
            mRemoteRoot.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
            mRemoteName.text = player.mName;
        }

        // A remote member with account id 0 is shown as ready at once, matching IsAllReady, which
        // also skips such members.
        if (player.mAccountID == 0 && !bLocal)
            mRemoteReady.gameObject.SetActive(true);

        if (!bLocal)
            mLoadObjects[uniq] = avatar.gameObject;
    }

    public void OnClickReady()
    {
        // Presses before a match is assigned are ignored. The button is then disabled so GameReady
        // is sent only once, and OnMsgGameReady hides it when the local place is confirmed.
        if (!mAssigned)
            return;

        UIButtonRumble.current.isEnabled = false;

        ServerProxyManager proxyManager = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxyManager != null)
        {
            NetPacket packet = new NetPacket();
            packet.Push((UInt16)UserMessage.GameReady);
            packet.UpdateHeader();
            proxyManager.Send(packet);
        }
    }

    public void OnClickCombatItem()
    {
        // If the list is hidden or showing arrows, this opens the combat item list, sliding the
        // bar and timer in only when the list was hidden. If the combat list is already open, it
        // closes everything. For example, with the arrow list open, pressing combat item swaps the
        // list contents without moving the bar.
        if (!mRoomItemList.IsVisible() || mRoomItemList.GetItemType() != SkillDataManager.Type.CombatItem)
        {
            if (!mRoomItemList.IsVisible())
            {
                mRoomItemBar.MoveIn();
                TimeMoveForward();
            }
            mRoomItemList.OpenCombatItemList();
            mRoomItemBar.SelectItem(UIButtonRumble.current.gameObject);   
        }
        else
        {
            mRoomItemList.Close();
            mRoomItemBar.MoveOut();
            mRoomItemBar.SelectItem(null);
            TimeMoveReverse();
        }
    }

    public void OnClickArrow()
    {
        // Mirrors OnClickCombatItem for the arrow list.
        if (!mRoomItemList.IsVisible() || mRoomItemList.GetItemType() != SkillDataManager.Type.Arrow)
        {
            if (!mRoomItemList.IsVisible())
            {
                mRoomItemBar.MoveIn();
                TimeMoveForward();
            }
            mRoomItemList.OpenArrowList();
            mRoomItemBar.SelectItem(UIButtonRumble.current.gameObject);
        }
        else
        {
            mRoomItemList.Close();
            mRoomItemBar.MoveOut();
            mRoomItemBar.SelectItem(null);
            TimeMoveReverse();
        }
    }

    public void OnPressItem()
    {
        // The pressed row's kind is sent, and kind 0 comes from the empty row. The account is not
        // changed here: OnMsgSkillSelect applies the choice when the server echoes it. The list
        // then closes whether or not a proxy existed.
        UInt16 kind = mRoomItemList.GetSelected(UIEventTrigger.current.gameObject).GetKind();

        ServerProxyManager proxyManager = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxyManager != null)
        {
            NetPacket packet = new NetPacket();
            // Payload order is message id, then type, then kind. OnMsgSkillSelect reads type and
            // kind in that same order.
            packet.Push((UInt16)UserMessage.SkillSelect);
            if (mRoomItemList.GetItemType() == SkillDataManager.Type.CombatItem)
            {
                packet.Push((UInt16)SkillDataManager.Type.CombatItem);
            }
            else
            {
                packet.Push((UInt16)SkillDataManager.Type.Arrow);
            }
            packet.Push(kind);
            packet.UpdateHeader();
            proxyManager.Send(packet);
        }

        mRoomItemList.Close();
        mRoomItemBar.MoveOut();
        mRoomItemBar.SelectItem(null);
        TimeMoveReverse();
    }

    private void TimeMoveReverse()
    {
        mTimeLeft.GetComponent<TweenPosition>().PlayReverse();
        // The easing is set after starting playback: bounce-out when sliding away, bounce-in when
        // sliding back.
        mTimeLeft.GetComponent<TweenPosition>().method = UITweener.Method.BounceOut;
    }

    private void TimeMoveForward()
    {
        mTimeLeft.GetComponent<TweenPosition>().PlayForward();
        mTimeLeft.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
    }

    #region Packet Handler
    void OnMsgSkillSelect(BinaryReader br)
    {
        UInt16 type = br.ReadUInt16();
        UInt16 kind = br.ReadUInt16();

        // A type other than CombatItem or Arrow is read and then ignored.
        if (type == (int)SkillDataManager.Type.CombatItem)
        {
            LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem = kind;
            mRoomItemBar.SetCombatItemKind(kind);
        }
        else if (type == (int)SkillDataManager.Type.Arrow)
        {
            LocalUser.Instance.GetAccount().mPlayerInfo.mArrow = kind;
            mRoomItemBar.SetArrowKind(kind);
        }
    }

    void OnMsgGameAssigned(BinaryReader br)
    {
        // GameRoom.Read consumes the packet body. Every member except the local account then gets
        // an avatar, and the ready button, countdown and assignment time are switched on.
        LocalUser.GameRoom.Read(br);
        foreach (DataStructure.GamePlayer gp in LocalUser.GameRoom.GetMembers().Values)
        {
            if (gp.mAccountID != LocalUser.Instance.GetAccount().mAccountID)
                AddPlayer(gp);
        }

        // 매칭 완료
        mButtonStart.gameObject.SetActive(true);
        mWaitting.gameObject.SetActive(false);
        mTimeLeft.gameObject.SetActive(true);

        mAssigned = true;
        mAssignedTime = Time.time;
    }

    void OnMsgGameReady(BinaryReader br)
    {
        Int16 place = br.ReadInt16();
        AddReadyPlayer(place);

        // The reported place is compared with the local player id to choose which ready marker to
        // show.
        if (place == LocalUser.GameRoom.GetLocalPlayerID())
        {
            mLocalReady.gameObject.SetActive(true);
            mButtonStart.gameObject.SetActive(false);
        }
        else
        {
            mRemoteReady.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the room to the waiting state and queues up again. The local avatar is
    /// kept, and remote avatars, including loads still pending, are discarded.
    /// </summary>
    void OnMsgGameEnd(BinaryReader br)
    {
        // Only remote avatars that finished loading are destroyed here, because pending entries
        // are still null. Clearing the dictionary makes those pending callbacks return early.
        foreach (KeyValuePair<ushort, GameObject> avatar in mLoadObjects)
        {
            if (avatar.Value != null)
                DestroyImmediate(avatar.Value);
        }
        mLoadObjects.Clear();
        LocalUser.GameRoom.ClearRoom();
        mPlayerReadys.Clear();

        mRemoteRoot.gameObject.SetActive(false);
        mWaitting.gameObject.SetActive(true);
        mButtonStart.gameObject.SetActive(false);
        // Re-enables the button that OnClickReady disabled, so the next match can send ready
        // again.
        mButtonStart.isEnabled = true;
        mLocalReady.gameObject.SetActive(false);
        mRemoteReady.gameObject.SetActive(false);
        mTimeLeft.gameObject.SetActive(false);

        ServerProxyManager proxyManager = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxyManager != null)
        {
            // 대기열 등록 요청 (QueueUp)
            NetPacket packet = new NetPacket();
            packet.Push((UInt16)UserMessage.QueueUp);
            packet.UpdateHeader();
            proxyManager.Send(packet);
        }
    }

    void OnMsgGameStart(BinaryReader br)
    {
        // The scene switch is the only action taken on GameStart.
        GameSwitch.SwitchTo(GameSwitch.Type.Game);
    }
    #endregion
}
