/*
 * Shows one account's profile window: its name, level, an avatar built from its equipment, match
 * stats fetched from the forward server, and friend and challenge buttons that follow the contact
 * status. The static Show path stores the account, its contact status and its online flag in
 * static fields. It loads the window's scene additively the first time, then calls Initialize on
 * the live instance if one exists; otherwise the new instance initializes itself from Update after
 * Start. Button handlers send contact packets to the forward server, and static setters push
 * status or online changes into an open window.
 */
using UnityEngine;
using System.IO;

public class AccountDetails : MonoBehaviour
{
  public GameObject           Disposable;
  public Transform            AvatarRoot;
  public UIButtonRumble       ButtonFriend;
  public UIButtonRumble       ButtonUnfriend;
  public UIButtonRumble       ButtonRetrieve;
  public UIButtonRumble       ButtonChallenge;
  public UILabel              LabelFriend;
  public UIWidget             RequesteeControl;
  public UILabel              Level;
  public UILabel              Name;
  public UILabel              LongestStreak;
  public UILabel              OngoingPoints;
  public UILabel              BestPoints;
  public UILabel              WeeklyGames;
  public UILabel              WeeklyWon;
  public UILabel              HistoryGames;
  public UILabel              HistoryWon;
  public UILabel              HitPoint;
  public UILabel              AttackPower;

  /// <summary>
  /// Set when the scene load starts, so repeated Show calls load it only once; OnDestroy clears it
  /// so the next Show loads the scene again.
  /// </summary>
  static bool                 mInstanced;
  static AccountDetails       mInstance;
  /// <summary>
  /// These are static because Show fills them before the scene's instance exists; Initialize and
  /// RefreshFriendOption read them later.
  /// </summary>
  static DataStructure.AccountGeneralInfo mAccountInfo = null;
  static bool                 mOnline = false;
  static Defines.ContactStatus mContactStatus = Defines.ContactStatus.Undefined;

  /// <summary>
  /// Guards only the first Update; it is never cleared, so later Show calls reach Initialize
  /// directly instead.
  /// </summary>
  bool                        mInitialized;

  ServerProxyManager          mForwardServer;


  private void Start()
  {
    // The window is moved under the first UI root so it draws with the existing UI. With no root,
    // mInstance stays null, so Show and the static setters cannot reach the window.
    if(UIRoot.list.Count > 0){
      var root = UIRoot.list[0];
      GameUtility.SetParent(transform, root.transform);
      mInstance = this;
    }

    DestroyImmediate(Disposable);

    mForwardServer = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    // Unsubscribed again in OnDestroy; replies are matched to the shown account in OnMsgStatsGet.
    mForwardServer.Subscribe(UserMessage.StatsGet, OnMsgStatsGet);
  }

  private void Update()
  {
    if(!mInitialized) Initialize();
  }

  private void OnDestroy()
  {
    mInstanced = false;
    mInstance = null;

    mForwardServer.Unsubscribe(UserMessage.StatsGet);
  }


  /// <summary>
  /// Fills the window from mAccountInfo. It can run again for another account while the window is
  /// open, so it clears the old avatar and asks for fresh stats each time.
  /// </summary>
  private void Initialize()
  {
    gameObject.SetActive(true);

    GetComponent<WindowDropIn>().DropIn(OnDroppingIn);

    mInitialized = true;

    ResourcePanel.SetDirty();

    Name.text = mAccountInfo.mName;
    Level.text = "lv " + mAccountInfo.mLevel;

    RefreshFriendOption();

    // Hit points and attack power are computed from the local player's own equipment, so they are
    // shown only when the window shows the local account and hidden for anyone else.
    if(LocalUser.Instance.GetAccountID() == mAccountInfo.mAccountID){
      int atkMin, atkMax, hit;

      var account = LocalUser.Instance.GetAccount();
      GameUtility.CalcBasicsAttributes(
        account.mPlayerInfo.mCharacter,
        account.mPlayerInfo.mMount,
        account.mPlayerInfo.mWeapon,

        account.mPlayerInfo.mCostumeCharacter,
        account.mPlayerInfo.mCostumeMount,
        account.mPlayerInfo.mCostumeWeapon,

        account.mPlayerInfo.mPet,

        out atkMin,
        out atkMax,
        out hit
      );

      HitPoint.text = hit.ToString();
      AttackPower.text = atkMin + "~" + atkMax;

      HitPoint.gameObject.SetActive(true);
      AttackPower.gameObject.SetActive(true);
    } else {
      HitPoint.gameObject.SetActive(false);
      AttackPower.gameObject.SetActive(false);
    }

    // Removes the previous avatar parts first; otherwise a second Show would stack two avatars
    // under AvatarRoot.
    foreach(Transform tr in AvatarRoot) Destroy(tr.gameObject);

    // These loads are followed by AssetLoader.Prepare, whose callback OnDisplayAvatar instantiates
    // the same four parts with the same arguments.
    GameUtility.CharacterAssetLoad(
      mAccountInfo.mCharacter, 
      mAccountInfo.mCharacterLevel, 
      mAccountInfo.mCostumeCharacter, 
      Defines.AvatarAnim.Idle
    );
    GameUtility.MountAssetLoad(
      mAccountInfo.mMount, 
      mAccountInfo.mCostumeMount, 
      Defines.AvatarAnim.Idle
    );
    GameUtility.WeaponAssetLoad(
      mAccountInfo.mWeapon, 
      mAccountInfo.mCostumeWeapon, 
      Defines.AvatarAnim.Idle
    );
    GameUtility.PetAssetLoad(mAccountInfo.mPet);

    AssetLoader.Prepare(false, OnDisplayAvatar);

    RequestStats();
  }

  /// <summary>
  /// Picks the friend buttons from mContactStatus. Undefined offers Friend unless the account is
  /// the local one, and Friended offers Unfriend. Requestee shows the approve and reject control,
  /// Requester shows Retrieve, and any other status shows none of them.
  /// </summary>
  private void RefreshFriendOption()
  {
    switch(mContactStatus){
      case Defines.ContactStatus.Undefined:
        ButtonUnfriend.gameObject.SetActive(false);
        RequesteeControl.gameObject.SetActive(false);
        ButtonRetrieve.gameObject.SetActive(false);

        if(LocalUser.Instance.GetAccount().mAccountID == mAccountInfo.mAccountID){
          ButtonFriend.gameObject.SetActive(false);
        } else {
          ButtonFriend.gameObject.SetActive(true);
        }

        break;
      case Defines.ContactStatus.Friended:
        ButtonFriend.gameObject.SetActive(false);
        ButtonUnfriend.gameObject.SetActive(true);
        RequesteeControl.gameObject.SetActive(false);
        ButtonRetrieve.gameObject.SetActive(false);

        break;
      default:
        ButtonFriend.gameObject.SetActive(false);
        ButtonUnfriend.gameObject.SetActive(false);
        RequesteeControl.gameObject.SetActive(mContactStatus == Defines.ContactStatus.Requestee);
        ButtonRetrieve.gameObject.SetActive(mContactStatus == Defines.ContactStatus.Requester);

        break;
    }

    // Challenge is enabled only for an online account that is not the local one; otherwise it is
    // disabled and tinted grey.
    if(mOnline && ((mAccountInfo.mAccountID) != LocalUser.Instance.GetAccountID())){
      ButtonChallenge.isEnabled = true;
      ButtonChallenge.GetComponent<UISprite>().color = Color.white;
    } else {
      ButtonChallenge.isEnabled = false;
      ButtonChallenge.GetComponent<UISprite>().color = new Color(0.7f, 0.7f, 0.7f, 0.7f);
    }
  }

  private void Deinitialize()
  {
    GetComponent<WindowDropIn>().DropOut(null);
  }

  /// <summary>
  /// Runs when AssetLoader finishes. A part that comes back null is skipped, so a partial avatar
  /// still shows.
  /// </summary>
  private void OnDisplayAvatar(object data)
  {
    var character = GameUtility.CharacterAssetInstantiate(
      mAccountInfo.mCharacter, 
      mAccountInfo.mCharacterLevel, 
      mAccountInfo.mCostumeCharacter, 
      Defines.AvatarAnim.Idle, 
      Defines.AvatarPart.Idle
    );

    var mount = GameUtility.MountAssetInstantiate(
      mAccountInfo.mMount, 
      mAccountInfo.mCostumeMount, 
      Defines.AvatarAnim.Idle
    );

    var weapon = GameUtility.WeaponAssetInstantiate(
      mAccountInfo.mWeapon, 
      mAccountInfo.mCostumeWeapon, 
      Defines.AvatarAnim.Idle
    );
    var pet = GameUtility.PetAssetInstantiate(mAccountInfo.mPet);
 
    if(character != null) GameUtility.SetParent(character.transform, AvatarRoot);
    if(mount != null) GameUtility.SetParent(mount.transform, AvatarRoot);
    if(weapon != null) GameUtility.SetParent(weapon.transform, AvatarRoot);
    if(pet != null) GameUtility.SetParent(pet.transform, AvatarRoot);
  }

  /// <summary>
  /// Paired with Hide, which clears the lobby overlap again.
  /// </summary>
  private void OnDroppingIn()
  {
    Lobby.SetOverlapped(true);
  }

  /// <summary>
  /// Asks for the shown account's stats. Nothing is sent while disconnected, and the labels then
  /// keep their old text.
  /// </summary>
  public void RequestStats()
  {
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.StatsGet);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }

  }

  /// <summary>
  /// Replies that name a different account, such as a late reply for an account shown earlier, are
  /// dropped.
  /// </summary>
  private void OnMsgStatsGet(BinaryReader br)
  {
    var stats = new DataStructure.AccountStats();
    stats.Read(br);

    if(stats.mAccountID == mAccountInfo.mAccountID){
      LongestStreak.text = stats.mLongestStreak + "连胜";
      OngoingPoints.text = stats.mOngoingPoints.ToString();
      BestPoints.text = stats.mBestPoints.ToString();
      WeeklyGames.text = stats.mWeeklyGames + "战";
      WeeklyWon.text = stats.mWeeklyWon + "胜";
      HistoryGames.text = stats.mHistoryGames + "战";
      HistoryWon.text = stats.mHistoryWon + "胜";
    }
  }

  public void OnButtonLobby()
  {
    Hide();
  }

  public void OnButtonChallenge()
  {
    // The challenge is sent only after the stamina check calls back with a value above zero.
    LocalUser.Instance.VerifyStamina(OnStaminaVerified);
  }

  private void OnStaminaVerified(ushort stamina)
  {
    if(stamina > 0){
      if(mForwardServer.Connected){
        NetPacket np = new NetPacket();
        np.Push((ushort)UserMessage.ContactChallenge);
        np.Push(mAccountInfo.mAccountID);

        np.UpdateHeader();
        mForwardServer.Send(np);
      }
    } else {
      MessageBox.ShowLayout1("体力不足。");
    }
  }

  public void OnButtonFriend()
  {
    // The contact limit is checked before the confirmation box, so a full list never reaches the
    // request step.
    if(LocalUser.ContactMgr.GetContacts().Count >= Defines.MaxNumContacts){
      MessageBox.ShowLayout1("好友人数达到上限。");
      return;
    }

    MessageBox.ShowLayout2("向" + mAccountInfo.mName + "发出好友请求？", 
      OnConfirmRequest);
  }

  public void OnButtonApprove()
  {
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactApprove);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }
  }

  public void OnButtonReject()
  {
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactReject);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }
  }

  /// <summary>
  /// The window closes whether or not the packet went out.
  /// </summary>
  public void OnButtonRetrieve()
  {
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactRetrieve);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }
    
    Hide();
  }

  public void OnButtonRemove()
  {
    MessageBox.ShowLayout2("移除好友？", OnConfirmRemove);
  }


  /// <summary>
  /// Both public entry points call Show and give the same result.
  /// </summary>
  static public void ShowAsDistrictMember(DataStructure.AccountGeneralInfo account)
  {
    Show(account);
  }

  static public void ShowAsFriend(DataStructure.AccountGeneralInfo account)
  {
    Show(account);
  }

  /// <summary>
  /// Acts only when the status belongs to the shown account. The static field is updated even with
  /// no instance open, so a later Initialize picks it up.
  /// </summary>
  static public void SetContactStatus(uint accountID, Defines.ContactStatus status)
  {
    if(mAccountInfo != null && mAccountInfo.mAccountID == accountID){
      mContactStatus = status;
      if(mInstance != null){
        mInstance.RefreshFriendOption();
      }
    }
  }

  /// <summary>
  /// Changes only the challenge button, using the same enabled and grey looks as
  /// RefreshFriendOption. Nothing happens unless an instance is open and showing this contact.
  /// </summary>
  static public void SetContactOnline(uint contactID, bool online)
  {
    if(mInstance && mAccountInfo.mAccountID == contactID){
      mOnline = online;
      if(online){
        mInstance.ButtonChallenge.isEnabled = true;
        mInstance.ButtonChallenge.GetComponent<UISprite>().color = Color.white;
      } else {
        mInstance.ButtonChallenge.isEnabled = false;
        mInstance.ButtonChallenge.GetComponent<UISprite>().color = new Color(0.7f, 0.7f, 0.7f, 0.7f);
      }
    }
  }

  /// <summary>
  /// Status and online state come from the local contact list; an account not in that list counts
  /// as Undefined and offline.
  /// </summary>
  static private void Show(DataStructure.AccountGeneralInfo account)
  {
    if(!mInstanced){
      Application.LoadLevelAdditiveAsync("AccountDetails");
      mInstanced = true;
    }

    mAccountInfo = account;

    var contact = LocalUser.ContactMgr.GetContact(account.mAccountID);
    if(contact != null) {
      mContactStatus = contact.mStatus;
      mOnline = contact.mOnline;
    } else {
      mContactStatus = Defines.ContactStatus.Undefined;
      mOnline = false;
    }

    // While the scene is still loading, mInstance is null and the new instance's Update calls
    // Initialize instead.
    if(mInstance != null)
      mInstance.Initialize();
  }

  /// <summary>
  /// The lobby overlap is cleared even when no instance exists.
  /// </summary>
  static public void Hide()
  {
    if(mInstance != null)
      mInstance.Deinitialize();

    Lobby.SetOverlapped(false);
  }


  private void OnRetrieveChallenge(object data)
  {
    MessageBox.Hide();

    // Cancel challenge
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactChallenge);
      // Account ID 0 in a challenge is the cancel form.
      np.Push((uint)0);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }
  }

  /// <summary>
  /// The buttons switch to the requester layout right away, without waiting for any server reply.
  /// </summary>
  private void OnConfirmRequest(object data)
  {
    // Add friend request
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactAddByID);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }

    ButtonFriend.gameObject.SetActive(false);
    ButtonRetrieve.gameObject.SetActive(true);

    MessageBox.Hide();
  }

  /// <summary>
  /// Sends the removal, then closes both the confirmation box and the window.
  /// </summary>
  private void OnConfirmRemove(object data)
  {
    if(mForwardServer.Connected){
      NetPacket np = new NetPacket();
      np.Push((ushort)UserMessage.ContactRemove);
      np.Push(mAccountInfo.mAccountID);

      np.UpdateHeader();
      mForwardServer.Send(np);
    }

    MessageBox.Hide();
    Hide();
  }
}
