/*
 * Drives the horizontal card strip for either the district ranking or the friends list. The static
 * Show methods, AddNewContact and SetDirty rebuild a shared static player list and raise a dirty
 * flag. On its next Update, the live instance runs Refresh, which switches the lobby scene and
 * header, destroys the old cards and queues assets for every listed player. When
 * AssetLoader.Prepare calls back into OnPrepared, that method creates numbered cards and centres
 * the local player. Every frame it also syncs the friend request badge, hides cards scrolled out
 * of view and passes the scroll offset to the lobby parallax.
 */
using UnityEngine;
using System.Collections.Generic;

public class Leaderboard : MonoBehaviour
{
    public enum DisplayType
    {
        District = 0,
        Friends
    }

    public GameObject Disposable;
    public UIWidget RootWidget;
    public GameObject PlayerAtom;
    public UIScrollView Scroll;
    public UISprite Pointer;
    public UIButtonRumble ButtonAccountList;
    
    // district
    public UISprite DistrictIcon;
    public UILabel DistrictRank;

    // friends
    public UIButtonRumble ButtonAddFriends;
    public UILabel NewFriendRequest;

    /// <summary>
    /// Maps an account id to its card. It is cleared in Refresh and filled in OnPrepared, and
    /// UpdateOcclusion only reaches cards stored here.
    /// </summary>
    private Dictionary<uint, PlayerOnDisplay> mInstances = new Dictionary<uint, PlayerOnDisplay>();

    private UIGrid mRootGrid = null;

    void Start()
    {
        // Moves this object under the first UIRoot if one exists. DestroyImmediate removes
        // Disposable within this frame instead of at the end of it.
        mRootGrid = RootWidget.GetComponent<UIGrid>();

        if (UIRoot.list.Count > 0)
        {
            UIRoot root = UIRoot.list[0];
            GameUtility.SetParent(transform, root.transform);
        }

        Object.DestroyImmediate(Disposable);
    }

    void Update()
    {
        // Rebuilding is deferred to Update so that several static calls in one frame lead to a
        // single Refresh.
        if (mDirty) Refresh();

        // The badge is shown while the count is positive, and the button's rumble is switched on
        // only as the badge goes from hidden to shown. The badge hides at exactly zero. A negative
        // count leaves both the badge and the rumble as they were.
        if (mNumFriendRequests > 0)
        {
            if (!NewFriendRequest.gameObject.activeSelf)
            {
                NewFriendRequest.gameObject.SetActive(true);

                ContinuousRumbling rumbling = ButtonAddFriends.GetComponent<ContinuousRumbling>();
                rumbling.enabled = true;
            }

            NewFriendRequest.text = mNumFriendRequests.ToString();
        }
        else if (mNumFriendRequests == 0 && NewFriendRequest.gameObject.activeSelf)
        {
            NewFriendRequest.gameObject.SetActive(false);

            ContinuousRumbling rumbling = ButtonAddFriends.GetComponent<ContinuousRumbling>();
            rumbling.enabled = false;
        }

        UpdateOcclusion();

        LobbySceneVisual.SetOffset(Scroll.transform.localPosition.x);
    }

    /// <summary>
    /// A toggle reports both switching on and off. Acting only on value true means a view change
    /// runs a single Show.
    /// </summary>
    public void OnToggleDistrict()
    {
        if (UIToggle.current.value)
            ShowDistrict();
    }

    public void OnToggleFriends()
    {
        if (UIToggle.current.value)
            ShowFriends();
    }

    private void Refresh()
    {
        if (mOnDisplay == DisplayType.District)
        {
			Lobby.SetSceneDistrict();
            ButtonAccountList.gameObject.SetActive(true);
            ButtonAddFriends.gameObject.SetActive(false);

            ushort rank = LocalUser.District.GetRank();

            // The text id counts down from TEXT_DISTRICT_RANK_0. For example, rank 2 reads id
            // TEXT_DISTRICT_RANK_0 - 2 and uses the sprite "District_2".
            DistrictRank.text = TextDataManager.GetData((ushort)(Defines.TextKind.TEXT_DISTRICT_RANK_0 - rank)) + "战区";
            DistrictIcon.spriteName = "District_" + rank;
        }
        else
        {
			Lobby.SetSceneFriends();
            ButtonAccountList.gameObject.SetActive(false);            
            ButtonAddFriends.gameObject.SetActive(true);
        }

        // The flag is cleared before loading starts. A Show call made while assets load sets it
        // again and causes another Refresh on a later frame.
        mDirty = false;

        LoadingIndicator.Show();

        // Object.Destroy takes effect at the end of the frame, and the new cards are only created
        // later in OnPrepared.
        foreach (Transform child in RootWidget.transform)
            Object.Destroy(child.gameObject); 

        mInstances.Clear();

        foreach (DataStructure.AccountGeneralInfo info in mPlayers)
        {
            // The local player's entry is refilled from LocalUser, so that card shows local values
            // rather than the copy held in the list.
            if (info.mAccountID == LocalUser.Instance.GetAccount().mAccountID)
                LocalUser.Instance.ToAccountGeneralInfo(info);

            GameUtility.CharacterAssetLoad(info.mCharacter, info.mCharacterLevel, info.mCostumeCharacter, Defines.AvatarAnim.Idle);
            GameUtility.MountAssetLoad(info.mMount, info.mCostumeMount, Defines.AvatarAnim.Idle);
            GameUtility.WeaponAssetLoad(info.mWeapon, info.mCostumeWeapon, Defines.AvatarAnim.Idle);
            GameUtility.PetAssetLoad(info.mPet);
        }

        // The four loads above only queue work. The cards are built in OnPrepared, which is passed
        // here as the callback.
        AssetLoader.Prepare(false, OnPrepared, null);
    }

    /// <summary>
    /// Works out the visible range in the strip's coordinates and shows or hides each card by
    /// whether its cell overlaps that range. Example: panel width 800 and scroll x -1000 give a
    /// range of 600..1400. A card at x 500 with cellWidth 200 spans 400..600, and since 600 is not
    /// below 600 it counts as visible.
    /// </summary>
    private void UpdateOcclusion()
    {
        float width = Scroll.GetComponent<UIPanel>().width;

        float minX = -Scroll.transform.localPosition.x - width * 0.5f;
        float maxX = minX + width;

        foreach (PlayerOnDisplay instance in mInstances.Values)
        {
            float minXInst = instance.transform.localPosition.x - mRootGrid.cellWidth * 0.5f;
            float maxXInst = minXInst + mRootGrid.cellWidth;

            if (minXInst > maxX || maxXInst < minX)
                instance.Hide();
            else
                instance.Show();
        }
    }

    private void OnPrepared(object data)
    {
        // Ranks are 1-based, so the first card in sorted order shows 1.
        int order = 0;
        PlayerOnDisplay self = null;

        foreach (DataStructure.AccountGeneralInfo info in mPlayers)
        {
            GameObject card = Object.Instantiate(PlayerAtom) as GameObject;
            GameUtility.SetParent(card.transform, RootWidget.transform);

            PlayerOnDisplay instance = card.GetComponent<PlayerOnDisplay>();
            instance.Initialize(info, mOnDisplay);

            // A duplicate account id still gets a card and a rank. Only the first card is stored,
            // so later ones are never shown or hidden by UpdateOcclusion.
            if (!mInstances.ContainsKey(info.mAccountID))
                mInstances.Add(info.mAccountID, instance);
            
            if (info.mAccountID == LocalUser.Instance.GetAccountID())
                self = instance;

            instance.SetOrder(order + 1);
            ++order;
        }

        // The strip is as wide as all cells together. For example, 5 cards with cellWidth 200 make
        // it 1000 wide.
        RootWidget.width = order * (int)mRootGrid.cellWidth;
        mRootGrid.Reposition();
        Scroll.ResetPosition();

        if (self != null)
        {
            // Centering happens once on the local player's card. The centering component is then
            // disabled so it does not act again on later scrolling.
            RootWidget.GetComponent<UICenterOnChild>().CenterOn(self.transform);
            RootWidget.GetComponent<UICenterOnChild>().enabled = false;

            // put the pointer at an appropriate position
            float x = self.transform.localPosition.x - 25.0f;
            TweenPosition tween = Pointer.GetComponent<TweenPosition>();

            Vector3 vec = tween.from;
            vec.x = x;
            tween.from = vec;

            vec = tween.to;
            vec.x = x;
            tween.to = vec;
        }

		Scroll.UpdateScrollbars(true);

		LoadingIndicator.Hide();
    }

    public static void ShowDistrict()
    {
        mDirty = true;
        mOnDisplay = DisplayType.District;
        mPlayers.Clear();

        foreach (DataStructure.AccountGeneralInfo instance in LocalUser.District.GetAccounts())
        {
            mPlayers.Add(instance);
        }

        // The comparison subtracts a from b, so higher points sort first.
        mPlayers.Sort((a, b) => (int)(b.mPoints - a.mPoints));
    }

    /// <summary>
    /// Splits contacts three ways: friends go into the player list, while pending requests in
    /// either direction go into the request list. Contacts with any other status are skipped.
    /// </summary>
    public static void ShowFriends()
    {
        mDirty = true;
        mOnDisplay = DisplayType.Friends;
        mFriendRequests.Clear();
        mPlayers.Clear();

        foreach (ContactManager.ContactInfo contact in LocalUser.ContactMgr.GetContacts())
        {
            if (contact.mStatus == Defines.ContactStatus.Friended)
                mPlayers.Add(contact.mDetails);
            else if (contact.mStatus == Defines.ContactStatus.Requestee ||
				contact.mStatus == Defines.ContactStatus.Requester)
                mFriendRequests.Add(contact);
        }

        // The local player is always appended, so the friends strip includes them and OnPrepared
        // can find their card.
        DataStructure.AccountGeneralInfo ginfo = new DataStructure.AccountGeneralInfo();
        LocalUser.Instance.ToAccountGeneralInfo(ginfo);
        mPlayers.Add(ginfo);

        mPlayers.Sort((a, b) => (int)(b.mPoints - a.mPoints));
    }

    /// <summary>
    /// These counters are not clamped and only drive the badge. They do not touch mFriendRequests.
    /// </summary>
    public static void IncreaseFriendRequest()
    {
        ++mNumFriendRequests;
    }

    public static void DecreaseFriendRequest()
    {
        --mNumFriendRequests;
    }

    /// <summary>
    /// Rebuilds only if the given view is the one currently shown. A change to the other view waits
    /// until it is next selected.
    /// </summary>
    public static void SetDirty(DisplayType type)
    {
        if (mOnDisplay == type)
        {
            if (mOnDisplay == DisplayType.Friends)
                ShowFriends();
            else if (mOnDisplay == DisplayType.District)
                ShowDistrict();
        }
    }

	/// <summary>
	/// A new friend is added only while the friends view is shown. An incoming request (Requestee)
	/// raises the badge count, and an outgoing one (Requester) is passed to FriendPanel instead.
	/// Only the friend case marks the strip dirty.
	/// </summary>
	public static void AddNewContact(ContactManager.ContactInfo contact)
	{
		if (contact.mStatus == Defines.ContactStatus.Friended && 
			mOnDisplay == DisplayType.Friends)
		{
			mPlayers.Add(contact.mDetails);
            mPlayers.Sort((a, b) => (int)(b.mPoints - a.mPoints));
            mDirty = true;
		}
		else if (contact.mStatus == Defines.ContactStatus.Requestee)
		{
            mFriendRequests.Add(contact);
			IncreaseFriendRequest();
		}
		else if (contact.mStatus == Defines.ContactStatus.Requester)
		{
            mFriendRequests.Add(contact);
            FriendPanel.AddContact(contact);
		}
	}

    /// <summary>
    /// Both getters return the live lists, so callers see later changes. GetDistrictPlayers holds
    /// friends while the friends view is shown.
    /// </summary>
    public static List<ContactManager.ContactInfo> GetFriendRequests()
    {
        return mFriendRequests;
    }

    public static List<DataStructure.AccountGeneralInfo> GetDistrictPlayers()
    {
        return mPlayers;
    }
    
    /// <summary>
    /// These are static, so the lists and flags are shared and persist apart from any one
    /// Leaderboard instance.
    /// </summary>
    private static bool mDirty = false;
    private static DisplayType mOnDisplay = DisplayType.District;
    private static int mNumFriendRequests = 0;
    private static List<DataStructure.AccountGeneralInfo> mPlayers = new List<DataStructure.AccountGeneralInfo>();
    private static List<ContactManager.ContactInfo> mFriendRequests = new List<ContactManager.ContactInfo>();
}
