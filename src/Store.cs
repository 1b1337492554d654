/*
 * Runs a store screen that lists characters, mounts, weapons, costumes, pets, skills and buyable
 * goods, shows details for a chosen entry, and sends purchase, equip, hide and upgrade requests to
 * the forward server. The static Show call records a category and an optional item kind to jump
 * to. It then either loads the "Store" level, whose Start registers the instance, or re-runs
 * ShowCategory on the live instance. Each Refresh method clears StoreList and fills it with
 * StoreItem rows; their click callbacks fill ItemDetailPanel and the avatar preview. Server
 * replies arrive through the handlers subscribed in Start, which update the local player info and
 * the list's ownership marks.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// A MonoBehaviour whose public fields are serialized scene references. Static members let outside
/// code reach whichever Store is currently alive.
/// </summary>
public class Store : MonoBehaviour
{
    /// <summary>
    /// The first six values (Character through Skill) are cast to int and used as indices into
    /// MenuToggles, so that array must follow this order. Stamina, Coin and Ingot have no toggle
    /// and are drawn directly.
    /// </summary>
    public enum Category
    {
        Character = 0,
        Mount,
        Weapon,
        Costume,
        Pet,
        Skill,
        Stamina,
        Coin,
        Ingot
    }

    public StoreList StoreList;
    public AvatarPanel AvatarPanel;
    public ItemDetailPanel ItemDetailPanel;
    public UpgradePanel UpgradePanel;
    public UILabel Title;
    public GameObject UpgradeButton;
    /// <summary>
    /// Indexed by (int)Category for Character..Skill only, so it needs at least six entries in enum
    /// order.
    /// </summary>
    public UIToggle[] MenuToggles;

    /// <summary>
    /// The menu toggle whose highlight tweens were last played forward. It is null after a refill
    /// page or the upgrade view is opened, so the next switch has nothing to rewind.
    /// </summary>
    private UIToggle mCurrentToggle;
    /// <summary>
    /// Static so the value set by Show survives the scene load that Show may start. Before any Show
    /// call it is the zero value, Character.
    /// </summary>
    private static Category mDefaultCategory;
    /// <summary>
    /// Kind to open straight into the detail panel after the page is drawn. 0 means no jump. It is
    /// reset after use and in OnDestroy.
    /// </summary>
    private static ushort mJumpedKind;
    /// <summary>
    /// Set in Start and cleared in OnDestroy. Every static helper below does nothing while it is
    /// null.
    /// </summary>
    private static Store mInstance;
    
    void Start()
    {
        // Registering first lets a Show call made while this scene is alive re-run ShowCategory on
        // this instance instead of reloading the level.
        mInstance = this;
        ResourcePanel.SetDirty();

        // The forward proxy may be null. In that case no server replies are handled here, but the
        // page is still drawn.
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy != null)
        {
            proxy.Subscribe(UserMessage.CharacterSelect, OnMsgCharacterSelect);
            proxy.Subscribe(UserMessage.MountSelect, OnMsgMountSelect);
            proxy.Subscribe(UserMessage.WeaponSelect, OnMsgWeaponSelect);
            proxy.Subscribe(UserMessage.CostumeSelect, OnMsgCostumeSelect);
            proxy.Subscribe(UserMessage.CostumeHide, OnMsgCostumeHide);
            proxy.Subscribe(UserMessage.PetSelect, OnMsgPetSelect);
            proxy.Subscribe(UserMessage.SkillSelect, OnMsgSkillSelect);
            proxy.Subscribe(UserMessage.MountLevelup, OnMsgMountLevelUp);
        }

        // Runs after the subscriptions so that any request sent from the first page already has
        // its reply handler in place.
        ShowCategory();
    }

    void OnDestroy()
    {
        // Keeps a pending jump from carrying into the next store instance. mDefaultCategory is
        // kept, so a Store scene loaded without Show opens on the last category used.
        mJumpedKind = 0;
        mInstance = null;
        
        // Must mirror the eight Subscribe calls in Start so no handler is left pointing at a
        // destroyed component.
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy != null)
        {
            proxy.Unsubscribe(UserMessage.CharacterSelect);
            proxy.Unsubscribe(UserMessage.MountSelect);
            proxy.Unsubscribe(UserMessage.WeaponSelect);
            proxy.Unsubscribe(UserMessage.CostumeSelect);
            proxy.Unsubscribe(UserMessage.CostumeHide);
            proxy.Unsubscribe(UserMessage.PetSelect);
            proxy.Unsubscribe(UserMessage.SkillSelect);
            proxy.Unsubscribe(UserMessage.MountLevelup);
        }
    }

    /// <summary>
    /// Draws the page for mDefaultCategory. The three refill categories are built directly. The
    /// rest select their menu toggle, and the toggle's change handler builds the page. A pending
    /// costume jump then opens that costume's sub-list and detail.
    /// </summary>
    private void ShowCategory()
    {
        if (mDefaultCategory == Category.Stamina)
        {
            RefreshRecovery();
        }
        else if (mDefaultCategory == Category.Coin)
        {
            RefreshCoin();
        }
        else if (mDefaultCategory == Category.Ingot)
        {
            RefreshIngot();
        }
        else
        {
            // Relies on the enum order matching MenuToggles. Setting a toggle that is already on
            // may not fire its change handler again, so the page stays as drawn.
            MenuToggles[(int)mDefaultCategory].value = true;
            if (mJumpedKind != 0)
            {
                // Only costume jumps are acted on. A jump kind for any other category is cleared
                // below without effect.
                if (mDefaultCategory == Category.Costume)
                {
                    Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, mJumpedKind) as Costume;
                    // Ownership requires both an inventory entry and an expiry time that
                    // GameUtility.HasExpired does not report as passed, the same test the costume
                    // rows use.
                    bool owned = (item != null) && !GameUtility.HasExpired(item.GetInstance().mExpiredTime);
                    bool equipped = false;

                    // The costume's mType picks which sub-list to draw and which equipped slot to
                    // compare. If it matches none of the three types, no sub-list is drawn and the
                    // detail opens with equipped false.
                    DataStructure.CostumeData data = CostumeDataManager.GetData(mJumpedKind);
                    if (data.mType == (int)CostumeDataManager.Type.Character)
                    {
                        RefreshCostumeCharacter(false, false, 0);
                        equipped = mJumpedKind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter;
                    }
                    else if (data.mType == (int)CostumeDataManager.Type.Mount)
                    {
                        RefreshCostumeMount(false, false, 0);
                        equipped = mJumpedKind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount;
                    }
                    else if (data.mType == (int)CostumeDataManager.Type.Weapon)
                    {
                        RefreshCostumeWeapon(false, false, 0);
                        equipped = mJumpedKind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon;
                    }

                    // Opens the detail exactly as if the row had been clicked in the sub-list just
                    // drawn.
                    OnStoreItemCostumeClicked(owned, equipped, mJumpedKind);
                }

                // Cleared so that a later ShowCategory on the same instance does not reopen the
                // same detail.
                mJumpedKind = 0;
            }
        }
    }

    /// <summary>
    /// NGUI fires toggle change events both when a toggle turns on and when it turns off.
    /// UIToggle.current is the toggle that fired, and each handler acts only when it has turned on.
    /// </summary>
    public void OnToggleCharacter()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshCharacter();
        }
    }

    public void OnToggleMount()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshMount();
        }
    }

    public void OnToggleWeapon()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshWeapon();
        }
    }

    public void OnToggleCostume()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshCostume();
        }
    }

    public void OnTogglePet()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshPet();
        }
    }

    public void OnToggleSkill()
    {
        if (UIToggle.current.value == true)
        {
            OnTogglePlayTween(UIToggle.current);
            RefreshSkill();
        }
    }

    /// <summary>
    /// Refill pages have no menu toggle. Passing null with forward false only rewinds the current
    /// toggle and clears mCurrentToggle, so the null toggle is never dereferenced.
    /// </summary>
    public void OnRefillStamina()
    {
        OnTogglePlayTween(null, false);
        RefreshRecovery();
    }

    public void OnRefillCoin()
    {
        OnTogglePlayTween(null, false);
        RefreshCoin();
    }

    public void OnRefillIngot()
    {
        OnTogglePlayTween(null, false);
        RefreshIngot();
    }

    /// <summary>
    /// Also a toggle change handler. Turning on empties the list, shows the avatar and upgrade
    /// panels, hides the title and scales the upgrade button to zero over 0.2 seconds. Turning off
    /// hides the upgrade panel, restores the title and scales the button back to one.
    /// </summary>
    public void ShowUpgrade()
    {
        if (UIToggle.current.value == true)
        {
            StoreList.Clear();
            // Repositioning an empty list with the item-page layout argument keeps its layout
            // consistent with the other item pages.
            StoreList.Reposition(2);

            AvatarPanel.Show();
            UpgradePanel.Show();
            Title.gameObject.SetActive(false);

            // forward false rewinds the active menu toggle without tweening this one, and leaves
            // mCurrentToggle null.
            OnTogglePlayTween(UIToggle.current, false);
            TweenScale.Begin(UpgradeButton, 0.2f, Vector3.zero);
        }
        else
        {
            UpgradePanel.Hide();
            Title.gameObject.SetActive(true);

            TweenScale.Begin(UpgradeButton, 0.2f, Vector3.one);
        }
    }

    /// <summary>
    /// Plays the previous toggle's scale and position tweens in reverse, then plays the new one
    /// forward and remembers it. Every toggle passed here must carry both a TweenScale and a
    /// TweenPosition. When forward is true, toggle must not be null.
    /// </summary>
    private void OnTogglePlayTween(UIToggle toggle, bool forward = true)
    {
        if (mCurrentToggle != null)
        {
            mCurrentToggle.GetComponent<TweenScale>().PlayReverse();
            mCurrentToggle.GetComponent<TweenPosition>().PlayReverse();
        }

        if (forward == true)
        {
            toggle.GetComponent<TweenScale>().PlayForward();
            toggle.GetComponent<TweenPosition>().PlayForward();
            mCurrentToggle = toggle;
        }
        else
        {
            mCurrentToggle = null;
        }
    }

    /// <summary>
    /// Builds one row per character data entry, marking which ones are in the inventory and which
    /// one is the player's current character.
    /// </summary>
    public void RefreshCharacter()
    {
        AvatarPanel.Show();
        AvatarPanel.HighlightCharacter();
        StoreList.Clear();
        // Item pages pass false here and Reposition(2) below. The goods pages pass true and
        // Reposition(1).
        StoreList.Resize(false);

        Title.text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_STORE_CHARACTER);

        var characterDatas = CharacterDataManager.GetDataList();
        foreach (var iter in characterDatas)
        {
            ushort kind = iter.Key;
            StoreItem storeItem = StoreList.AddItem();

            Character item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_CHARACTER, kind) as Character;
            bool hasItems = item != null ? true : false;
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mCharacter;

            // The displayed level is the smaller of the character's max level and the player's
            // character level. For example, max 30 and player level 45 give 30.
            short displayedLevel = System.Math.Min((short)iter.Value.mMaxLevel, (short)LocalUser.Instance.GetAccount().mPlayerInfo.mCharacterLevel);
            short avatarLevel = 0;
            // Counts the avatar tiers whose mMaxLevel lies below the displayed level, to choose
            // the icon stage. With tier maxima 10, 20 and 30 and a displayed level of 25, two
            // tiers are passed, so avatarLevel is 2. A kind without avatar data stays at 0.
            var avatarData = CharacterDataManager.GetAvatarDataOfKind(kind);
            if (avatarData != null)
            {
                for (int i = 0; i < avatarData.Count; ++i)
                {
                    if (displayedLevel > avatarData[i].mMaxLevel)
                    {
                        avatarLevel += 1;
                    }
                }
            }
            // The icon suffix is 1-based, so the example above loads the "_3" icon.
            string icon = "Icon_Char_" + iter.Value.mResourceName + "_" + (avatarLevel + 1);
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Character, kind);
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, displayedLevel, kind, true, OnStoreItemCharacterClicked);
            // The last argument is whether the kind number is even. It is passed through to
            // StoreItem unchanged.
            storeItem.SetCharacterData(iter.Value.mMaxLevel, iter.Value.mRare, (kind % 2) == 0);
        }

        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Same pattern as RefreshCharacter, but a row's level is the owned mount's instance level and
    /// 0 for a mount not owned.
    /// </summary>
    public void RefreshMount()
    {
        AvatarPanel.Show();
        AvatarPanel.HighlightMount();
        StoreList.Clear();
        StoreList.Resize(false);

        Title.text = "坐骑";

        var mountDatas = MountDataManager.GetDataList();
        foreach (var iter in mountDatas)
        {
            ushort kind = iter.Key;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Mount_" + iter.Value.mResourceName;
            Mount item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_MOUNT, kind) as Mount;
            bool hasItems = item != null ? true : false;
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mMount;
            // Reading the instance level is guarded by hasItems, so item is never null here.
            short currentLevel = hasItems ? (short)item.GetInstance().mLevel : (short)0;
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Mount, kind);
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, currentLevel, iter.Key, true, OnStoreItemMountClicked);
        }

        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Weapon rows show the request level. Auto-obtained weapons use a separate initializer with no
    /// sale data, and the others use their single sale entry.
    /// </summary>
    public void RefreshWeapon()
    {
        AvatarPanel.Show();
        AvatarPanel.HighlightWeapon();
        StoreList.Clear();
        StoreList.Resize(false);

        Title.text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_STORE_WEAPON);

        var weaponDatas = WeaponDataManager.GetDataList();
        foreach (var iter in weaponDatas)
        {
            ushort kind = iter.Key;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Weapon_" + iter.Value.mResourceName + "_" + iter.Value.mKind.ToString();
            bool hasItems = (LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_WEAPON, kind) != null) ? true : false;
            bool hasEquipped = (kind == LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon) ? true : false;
            // The mastery offset is the player's mastery minus the weapon's request level, clamped
            // to 0..3. For example, mastery 5 and request 3 give 2, and mastery 1 gives 0.
            // OnStoreItemWeaponClicked uses the same bounds.
            int mastery = LocalUser.Instance.GetAccount().mPlayerInfo.mMastery - iter.Value.mRequestLevel;
            mastery = Mathf.Clamp(mastery, 0, 3);

            if (iter.Value.mAutoObtain)
            {
                storeItem.InitializeAutoObtainable(icon, hasItems, hasEquipped, (short)iter.Value.mRequestLevel, (short)mastery, iter.Key, OnStoreItemWeaponClicked);
            }
            else
            {
                DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Weapon, kind);
                storeItem.Initialize(icon, hasItems, hasEquipped, saleData, (short)iter.Value.mRequestLevel, iter.Key, true, OnStoreItemWeaponClicked);
            }
        }

        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Landing page with three title rows. Each title row's callback draws one costume sub-list,
    /// and those sub-lists offer a back button that returns here.
    /// </summary>
    public void RefreshCostume()
    {
        // No item type is highlighted on the landing page. Each sub-list highlights its own type.
        AvatarPanel.CancelHighlight();
        AvatarPanel.Show();
        StoreList.Clear();
        StoreList.Resize(false);

        StoreItem storeItem = StoreList.AddItem();
        storeItem.InitializeTitle("Icon_Store_Type_Character", "人物", RefreshCostumeCharacter);

        storeItem = StoreList.AddItem();
        storeItem.InitializeTitle("Icon_Store_Type_Mount", "坐骑", RefreshCostumeMount);

        storeItem = StoreList.AddItem();
        storeItem.InitializeTitle("Icon_Store_Type_Weapon", "武器", RefreshCostumeWeapon);

        Title.text = "时装";
        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// The three parameters match the StoreItem click callback shape so that InitializeTitle can
    /// hold this method. They are not read. Resize is not called, so the sizing from the landing
    /// page carries over.
    /// </summary>
    private void RefreshCostumeCharacter(bool a, bool b, ushort c)
    {
        AvatarPanel.HighlightCharacter();
        AvatarPanel.Show();
        StoreList.Clear();

        Title.text = "时装";

        var characterCostumeDatas = CostumeDataManager.GetCostumeCharacterDataList();
        foreach (DataStructure.CostumeData data in characterCostumeDatas.Values)
        {
            ushort kind = data.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Char_" + data.mResourceName;
            Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, kind) as Costume;
            // Costumes can expire, so an expired inventory entry shows as not owned and can be
            // bought again.
            bool hasItems = (item != null) && !GameUtility.HasExpired(item.GetInstance().mExpiredTime);
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter;
            // A row shows only the first sale option, or none if the costume has no sale data. The
            // detail panel lists every option.
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Costume, kind);
            DataStructure.SaleData saleData = (saleDatas.Count > 0) ? saleDatas[0] : null;
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, 0, kind, true, OnStoreItemCostumeClicked);
        }

        StoreList.Reposition(2);
        // The back button rebuilds the costume landing page.
        StoreList.ShowButtonBack(new EventDelegate(RefreshCostume));
    }

    /// <summary>
    /// Same as RefreshCostumeCharacter but for mount costumes, compared against the equipped mount
    /// costume slot.
    /// </summary>
    private void RefreshCostumeMount(bool a, bool b, ushort c)
    {
        AvatarPanel.HighlightMount();
        AvatarPanel.Show();
        StoreList.Clear();

        Title.text = "时装";

        var mountCostumeDatas = CostumeDataManager.GetCostumeMountDataList();
        foreach (DataStructure.CostumeData data in mountCostumeDatas.Values)
        {
            ushort kind = data.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Mount_" + data.mResourceName;
            Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, kind) as Costume;
            bool hasItems = (item != null) && !GameUtility.HasExpired(item.GetInstance().mExpiredTime);
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount;
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Costume, kind);
            DataStructure.SaleData saleData = (saleDatas.Count > 0) ? saleDatas[0] : null;
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, 0, kind, true, OnStoreItemCostumeClicked);
        }

        StoreList.Reposition(2);
        StoreList.ShowButtonBack(new EventDelegate(RefreshCostume));
    }

    /// <summary>
    /// Same as RefreshCostumeCharacter but for weapon costumes, compared against the equipped
    /// weapon costume slot.
    /// </summary>
    private void RefreshCostumeWeapon(bool a, bool b, ushort c)
    {
        AvatarPanel.HighlightWeapon();
        AvatarPanel.Show();
        StoreList.Clear();

        Title.text = "时装";

        var weaponCostumeDatas = CostumeDataManager.GetCostumeWeaponDataList();
        foreach (DataStructure.CostumeData data in weaponCostumeDatas.Values)
        {
            ushort kind = data.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Weapon_" + data.mResourceName;
            Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, kind) as Costume;
            bool hasItems = (item != null) && !GameUtility.HasExpired(item.GetInstance().mExpiredTime);
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon;
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Costume, kind);
            DataStructure.SaleData saleData = (saleDatas.Count > 0) ? saleDatas[0] : null;
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, 0, kind, true, OnStoreItemCostumeClicked);
        }

        StoreList.Reposition(2);
        StoreList.ShowButtonBack(new EventDelegate(RefreshCostume));
    }

    /// <summary>
    /// Pets can expire like costumes. An expired pet shows as not owned, and the row shows the
    /// first of its sale options.
    /// </summary>
    public void RefreshPet()
    {
        AvatarPanel.HighlightPet();
        AvatarPanel.Show();
        StoreList.Clear();
        StoreList.Resize(false);

        Title.text = "宠物";

        var petDatas = PetDataManager.GetDataList();
        foreach (var iter in petDatas)
        {
            ushort kind = iter.Key;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_Pet_" + iter.Value.mResourceName;
            Pet item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_PET, kind) as Pet;
            bool hasItems = (item != null) && !GameUtility.HasExpired(item.GetInstance().mExpiredTime);
            bool hasEquipped = kind == LocalUser.Instance.GetAccount().mPlayerInfo.mPet;
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Pet, kind);
            DataStructure.SaleData saleData = (saleDatas.Count > 0) ? saleDatas[0] : null;
            storeItem.Initialize(icon, hasItems, hasEquipped, saleData, 0, kind, true, OnStoreItemPetClicked);
        }

        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Landing page for the two skill sub-lists, arrows and combat items. Both return here through
    /// their back buttons.
    /// </summary>
    public void RefreshSkill()
    {
        AvatarPanel.CancelHighlight();
        AvatarPanel.Show();
        StoreList.Clear();
        StoreList.Resize(false);

        StoreItem storeItem = StoreList.AddItem();
        storeItem.InitializeTitle("Icon_Store_Type_Arrow", "弓箭", RefreshArrow);

        storeItem = StoreList.AddItem();
        storeItem.InitializeTitle("Icon_Store_Type_Item", "道具", RefreshCombatItem);

        Title.text = "技能";
        StoreList.Reposition(2);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Skills are unlocked by level rather than bought. A row counts as owned when its request
    /// level is at most the player's skill level. For example, request 5 with skill level 5 is
    /// unlocked, and request 6 is not.
    /// </summary>
    private void RefreshArrow(bool a, bool b, ushort c)
    {
        AvatarPanel.CancelHighlight();
        AvatarPanel.Show();
        StoreList.Clear();

        Title.text = "技能";

        var skillDatas = SkillDataManager.GetArrowDataList();
        foreach (var iter in skillDatas.Values)
        {
            bool hasItems = (iter.mRequestLevel <= LocalUser.Instance.GetAccount().mPlayerInfo.mSkillLevel) ? true : false;
            // Equipped is tested against the arrow slot. Combat items use their own slot in
            // RefreshCombatItem.
            bool hasEquipped = iter.mKind == LocalUser.Instance.GetAccount().mPlayerInfo.mArrow;
            ushort kind = iter.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_" + iter.mResourceName;
            storeItem.InitializeAutoObtainable(icon, hasItems, hasEquipped, (short)iter.mRequestLevel, 0, kind, OnStoreItemSkillClicked);
        }

        StoreList.Reposition(2);
        StoreList.ShowButtonBack(new EventDelegate(RefreshSkill));
    }

    /// <summary>
    /// Same as RefreshArrow, but lists combat goods and compares against the equipped combat item
    /// slot.
    /// </summary>
    private void RefreshCombatItem(bool a, bool b, ushort c)
    {
        AvatarPanel.CancelHighlight();
        AvatarPanel.Show();
        StoreList.Clear();

        Title.text = "技能";

        var skillDatas = SkillDataManager.GetCombatGoodsDataList();
        foreach (var iter in skillDatas.Values)
        {
            bool hasItems = (iter.mRequestLevel <= LocalUser.Instance.GetAccount().mPlayerInfo.mSkillLevel) ? true : false;
            bool hasEquipped = iter.mKind == LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem;
            ushort kind = iter.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_" + iter.mResourceName;
            storeItem.InitializeAutoObtainable(icon, hasItems, hasEquipped, (short)iter.mRequestLevel, 0, kind, OnStoreItemSkillClicked);
        }

        StoreList.Reposition(2);
        StoreList.ShowButtonBack(new EventDelegate(RefreshSkill));
    }

    /// <summary>
    /// Goods pages hide the avatar and upgrade panels and use the larger row layout with one per
    /// line. A row shows the amount from mCustomData[0].
    /// </summary>
    private void RefreshRecovery()
    {
        Title.text = "体力";

        StoreList.Clear();
        AvatarPanel.Hide();
        UpgradePanel.Hide();
        StoreList.Resize(true);

        var recoveryDatas = GoodsDataManager.GetRecoveryDataList();
        foreach (var iter in recoveryDatas.Values)
        {
            ushort kind = iter.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_" + iter.mResourceName;
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Goods, kind);
            // Each goods entry needs at least one custom data value, or indexing mCustomData
            // throws.
            storeItem.InitializeLarger(icon, saleData, (int)iter.mCustomData[0], kind, OnStoreItemGoodsClicked);
        }

        StoreList.Reposition(1);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Coin rows open a confirmation box before anything is sent. See OnStoreItemCoinClicked.
    /// </summary>
    public void RefreshCoin()
    {
        Title.text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_STORE_COIN);

        StoreList.Clear();
        AvatarPanel.Hide();
        UpgradePanel.Hide();
        StoreList.Resize(true);

        var coinDatas = GoodsDataManager.GetCoinDataList();
        foreach (var iter in coinDatas.Values)
        {
            ushort kind = iter.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_" + iter.mResourceName;
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Goods, kind);
            storeItem.InitializeLarger(icon, saleData, (int)iter.mCustomData[0], kind, OnStoreItemCoinClicked);
        }

        StoreList.Reposition(1);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Ingot rows are listed, but clicking one only shows a notice. See OnStoreItemIngotClicked.
    /// </summary>
    public void RefreshIngot()
    {
        Title.text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_STORE_INGOT);

        StoreList.Clear();
        AvatarPanel.Hide();
        UpgradePanel.Hide();
        StoreList.Resize(true);

        var ingotDatas = GoodsDataManager.GetIngotDataList();
        foreach (var iter in ingotDatas.Values)
        {
            ushort kind = iter.mKind;
            StoreItem storeItem = StoreList.AddItem();

            string icon = "Icon_" + iter.mResourceName;
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Goods, kind);
            storeItem.InitializeLarger(icon, saleData, (int)iter.mCustomData[0], kind, OnStoreItemIngotClicked);
        }

        StoreList.Reposition(1);
        StoreList.HideButtonBack();
    }

    /// <summary>
    /// Fills the detail panel for a character. Owned characters show an equip action and are
    /// measured at their own level; others show the purchase offer and are measured at level 1.
    /// </summary>
    void OnStoreItemCharacterClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.CharacterData characterData = CharacterDataManager.GetData(kind);
        int level = 1;

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, characterData.mName, characterData.mDesc, characterData.mMaxLevel);

        if (owned)
        {
            ItemDetailPanel.SetOwnerShipOwned(equipped, false, false, false, OnEquipCharacter, null, null, OnHideDetailPanel);
            // Read from LocalUser, not from the row, so it reflects the character's stored level.
            level = LocalUser.Instance.GetCharacterLevel(kind);
        }
        else
        {
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Character, kind);
            ItemDetailPanel.SetOwnerShipOnSale(saleData, OnPurchaseCharacter, OnHideDetailPanel);
        }

        // Attribute slots with kind 0 are empty and skipped. Attributes flagged mInfoHide are also
        // left out of the list.
        foreach (DataStructure.AttributeInfo attributeInfo in characterData.mAttributes)
        {
            if (attributeInfo.mKind == 0)
            {
                continue;
            }

            DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
            if (attributeData.mInfoHide)
            {
                continue; 
            }

            // value1 is the stat at the current level and value2 the stat at the top level. With
            // base 100, growth 10 and level 3, value1 is 120; with max 30 and initial 1, value2 is
            // 100 + 10 × 28 = 380. HP adds the character's base life to both.
            float value1 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(level - 1);
            float value2 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(characterData.mMaxLevel - characterData.mInitialLevel - 1);
            if (attributeInfo.mKind == (int)Defines.AttributeType.AT_HP)
            {
                value1 += characterData.mBaseLife;
                value2 += characterData.mBaseLife;
            }

            ItemDetailPanel.AddAttribute(attributeInfo.mKind, value1, value2);
        }

        int hitPoints = 0;
        int minAttack = 0;
        int maxAttack = 0;
        // CalcBasicsAttributes takes one kind per slot. Characters go in the first slot, mounts
        // the second, weapons the third, costumes the fourth and pets the seventh, with zeros
        // elsewhere, so only this item's contribution is computed.
        GameUtility.CalcBasicsAttributes(kind, 0, 0, 0, 0, 0, 0, out minAttack, out maxAttack, out hitPoints);
        ItemDetailPanel.SetHpAttack(hitPoints, minAttack, maxAttack);
        ItemDetailPanel.Show();
        // Previews the character at the level used for the stats above.
        AvatarPanel.SetCharacter(kind, (ushort)level);
    }

    /// <summary>
    /// Mount levels here are counted from the mount's initial level. The panel's max is mMaxLevel −
    /// mInitialLevel, so initial 1 and max 20 show 19. Owned mounts also get an upgrade section
    /// with per-level gains and the coin cost of the next level.
    /// </summary>
    void OnStoreItemMountClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.MountData mountData = MountDataManager.GetData(kind);
        int level = 1;

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, mountData.mName, mountData.mDesc, mountData.mMaxLevel - mountData.mInitialLevel);

        if (owned)
        {
            // Unlike characters, the upgrade callback is wired so the panel can send a level-up
            // request.
            ItemDetailPanel.SetOwnerShipOwned(equipped, false, false, false, OnEquipMount, null, OnUpgradeMount, OnHideDetailPanel);
            Mount item = (Mount)LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_MOUNT, kind);
            // The cast assumes an owned mount is in the inventory, which the row's hasItems test
            // established.
            level = item.GetLevel();
        }
        else
        {
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Mount, kind);
            ItemDetailPanel.SetOwnerShipOnSale(saleData, OnPurchaseMount, OnHideDetailPanel);
        }

        foreach (DataStructure.AttributeInfo attributeInfo in mountData.mAttributes)
        {
            if (attributeInfo.mKind == 0)
            {
                continue;
            }

            DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
            if (attributeData.mInfoHide)
            {
                continue;
            }

            float value1 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(level - 1);
            float value2 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(mountData.mMaxLevel - mountData.mInitialLevel - 1);
            // Dodge adds the mount's base dodge to both columns.
            if (attributeInfo.mKind == (int)Defines.AttributeType.AT_DODGE)
            {
                value1 += mountData.mDodge;
                value2 += mountData.mDodge;
            }

            ItemDetailPanel.AddAttribute(attributeInfo.mKind, value1, value2);
        }
        
        if (owned)
        {
            Mount item = (Mount)LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_MOUNT, kind);
            level = item.GetLevel();

            // Maxed when the relative level reaches mMaxLevel − mInitialLevel. With initial 1 and
            // max 20, level 19 is maxed. When maxed, -1 is passed in place of the next value.
            bool isMaxLevel = (level >= mountData.mMaxLevel - mountData.mInitialLevel);
            if (!isMaxLevel)
            {
                ItemDetailPanel.AddUpgradeAttribute("LV:", level, level + 1);
            }
            else
            {
                ItemDetailPanel.AddUpgradeAttribute("LV:", level, -1);
            }

            foreach (DataStructure.AttributeInfo attributeInfo in mountData.mAttributes)
            {
                if (attributeInfo.mKind == 0)
                {
                    continue;
                }

                DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
                if (attributeData.mLevelupHide)
                {
                    continue;
                }

                // Integer version of the per-level formula. The casts drop any fraction before
                // multiplying. With base 5, growth 2 and level 3, the values are 9 now and 11 at
                // the next level.
                int value1 = (int)((int)attributeInfo.mBase + (int)attributeInfo.mGrowth * (level - 1));
                int value2 = (int)((int)attributeInfo.mBase + (int)attributeInfo.mGrowth * level);
                if (attributeInfo.mKind == (int)Defines.AttributeType.AT_DODGE)
                {
                    value1 += (int)mountData.mDodge;
                    value2 += (int)mountData.mDodge;
                }

                // Only attributes that actually grow with a level are listed.
                if (value2 > value1)
                {
                    if (!isMaxLevel)
                    {
                        ItemDetailPanel.AddUpgradeAttribute(attributeData.mLevelupDesc, value1, value2);
                    }
                    else
                    {
                        ItemDetailPanel.AddUpgradeAttribute(attributeData.mLevelupDesc, value1, -1);
                    }
                }
            }

            // The level-up table is keyed by absolute level, the relative level plus the initial
            // level. When no row exists, the button is set as maxed with a cost of 0.
            DataStructure.LevelUpData levelUpData = MountLevelUpDataManager.GetData((ushort)(level + mountData.mInitialLevel));
            if (levelUpData != null)
            {
                ItemDetailPanel.SetUpgradeButton(isMaxLevel, (uint)levelUpData.mCoin);
            }
            else
            {
                ItemDetailPanel.SetUpgradeButton(true, 0);
            }
        }

        int hitPoints = 0;
        int minAttack = 0;
        int maxAttack = 0;
        // Mount kind in the second slot. See the slot order noted for characters.
        GameUtility.CalcBasicsAttributes((ushort)0, kind, 0, 0, 0, 0, 0, out minAttack, out maxAttack, out hitPoints);
        ItemDetailPanel.SetHpAttack(hitPoints, minAttack, maxAttack);
        ItemDetailPanel.Show();
        AvatarPanel.SetMount(kind);
    }

    /// <summary>
    /// Weapons do not level. Their stats depend on the player's mastery beyond the weapon's request
    /// level, clamped to 0..3 as in RefreshWeapon, and the second column shows the value at mastery
    /// 3.
    /// </summary>
    void OnStoreItemWeaponClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.WeaponData weaponData = WeaponDataManager.GetData(kind);
        int masteryLevel = 0;

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, weaponData.mName, weaponData.mDesc, 0);
        masteryLevel = LocalUser.Instance.GetAccount().mPlayerInfo.mMastery - weaponData.mRequestLevel;
        if (masteryLevel < 0)
        {
            masteryLevel = 0;
        }
        if (masteryLevel > 3)
        {
            masteryLevel = 3;
        }

        // Three ownership states: owned gets an equip action, auto-obtained weapons show their
        // request level, and the rest show their single sale offer.
        if (owned)
        {
            ItemDetailPanel.SetOwnerShipOwned(equipped, false, false, false, OnEquipWeapon, null, null, OnHideDetailPanel);
        }
        else if (weaponData.mAutoObtain)
        {
            ItemDetailPanel.SetOwnerShipAutoObtainable(weaponData.mRequestLevel, true, OnHideDetailPanel);
        }
        else
        {
            DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Weapon, kind);
            ItemDetailPanel.SetOwnerShipOnSale(saleData, OnPurchaseWeapon, OnHideDetailPanel);
        }

        foreach (DataStructure.AttributeInfo attributeInfo in weaponData.mAttributes)
        {
            if (attributeInfo.mKind == 0)
            {
                continue;
            }

            DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
            if (attributeData.mInfoHide)
            {
                continue;
            }

            // With base 10, growth 4 and masteryLevel 2, value1 is 18 and value2 is 22. Minimum
            // and maximum attack add the weapon's damage range to both columns.
            float value1 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * masteryLevel;
            float value2 = attributeInfo.mBase + attributeInfo.mGrowth * 3;
            if (attributeInfo.mKind == (int)Defines.AttributeType.AT_MIN_ATTACK)
            {
                value1 += weaponData.mDamageMin;
                value2 += weaponData.mDamageMin;
            }
            if (attributeInfo.mKind == (int)Defines.AttributeType.AT_MAX_ATTACK)
            {
                value1 += weaponData.mDamageMax;
                value2 += weaponData.mDamageMax;
            }

            ItemDetailPanel.AddAttribute(attributeInfo.mKind, value1, value2);
        }

        int hitPoints = 0;
        int minAttack = 0;
        int maxAttack = 0;
        GameUtility.CalcBasicsAttributes((ushort)0, (ushort)0, kind, 0, 0, 0, 0, out minAttack, out maxAttack, out hitPoints);
        ItemDetailPanel.SetHpAttack(hitPoints, minAttack, maxAttack);
        ItemDetailPanel.Show();
        AvatarPanel.SetWeapon(kind);
    }

    /// <summary>
    /// Fills the detail for a costume of any of the three types. The hidden flag is read from the
    /// slot matching the costume's type and stays 0 for an unknown type.
    /// </summary>
    void OnStoreItemCostumeClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.CostumeData costumeData = CostumeDataManager.GetData(kind);
        ushort hidden = 0;
        if (costumeData.mType == (int)CostumeDataManager.Type.Character)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacterHidden;
        }
        else if (costumeData.mType == (int)CostumeDataManager.Type.Mount)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMountHidden;
        }
        else if (costumeData.mType == (int)CostumeDataManager.Type.Weapon)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeaponHidden;
        }

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, costumeData.mName, string.Empty, 0);
        if (owned)
        {
            // Owned costumes get equip and hide actions. The hide action's state comes from the
            // slot's current hidden flag.
            ItemDetailPanel.SetOwnerShipOwned(equipped, true, true, hidden == 0 ? false : true, OnEquipCostume, OnHideCostume, null, OnHideDetailPanel);
        }
        else
        {
            // No single sale entry is given. Every sale option for the costume is added further
            // down.
            ItemDetailPanel.SetOwnerShipOnSale(null, OnPurchaseCostume, OnHideDetailPanel);
        }

        if (owned)
        {
            // Only reached when owned, so the inventory entry exists for reading the expiry time.
            Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, kind) as Costume;
            long expiredTime = item.GetInstance().mExpiredTime;
            ItemDetailPanel.SetExpiredTime(expiredTime);
        }

        // Costume attributes sit in fixed arrays of MaxCostumeAttributeNum slots, and kind 0 marks
        // an empty slot. Costumes do not level, so both columns show the same value.
        for (int i = 0; i < Defines.MaxCostumeAttributeNum; ++i)
        {
            if (costumeData.mAttributeKind[i] != 0)
            {
                DataStructure.AttributeData data = AttributeDataManager.GetData(costumeData.mAttributeKind[i]);
                if (data.mInfoHide == false)
                {
                    ItemDetailPanel.AddAttribute(costumeData.mAttributeKind[i], costumeData.mAttributeData[i], costumeData.mAttributeData[i]);
                }
            }
        }

        if (!owned)
        {
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Costume, kind);
            foreach (DataStructure.SaleData data in saleDatas)
            {
                ItemDetailPanel.AddSaleOption(data);
            }
        }

        int hitPoints = 0;
        int minAttack = 0;
        int maxAttack = 0;
        GameUtility.CalcBasicsAttributes((ushort)0, (ushort)0, (ushort)0, kind, 0, 0, 0, out minAttack, out maxAttack, out hitPoints);
        ItemDetailPanel.SetHpAttack(hitPoints, minAttack, maxAttack);
        ItemDetailPanel.Show();

        // The preview is changed only for a costume that is not equipped. An equipped costume
        // leaves the avatar as it is.
        if (!equipped)
        {
            if (costumeData.mType == (int)CostumeDataManager.Type.Character)
            {
                AvatarPanel.SetCostumeCharacter(kind, false);
            }
            else if (costumeData.mType == (int)CostumeDataManager.Type.Mount)
            {
                AvatarPanel.SetCostumeMount(kind, false);
            }
            else if (costumeData.mType == (int)CostumeDataManager.Type.Weapon)
            {
                AvatarPanel.SetCostumeWeapon(kind, false);
            }
        }
    }

    /// <summary>
    /// Same flow as costumes: owned pets show their expiry time and others list every sale option.
    /// The pet kind goes in the seventh CalcBasicsAttributes slot.
    /// </summary>
    void OnStoreItemPetClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.PetData petData = PetDataManager.GetData(kind);

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, petData.mName, string.Empty, 0);
        if (owned)
        {
            ItemDetailPanel.SetOwnerShipOwned(equipped, true, false, false, OnEquipPet, null, null, OnHideDetailPanel);
        }
        else
        {
            ItemDetailPanel.SetOwnerShipOnSale(null, OnPurchasePet, OnHideDetailPanel);
        }

        if (owned)
        {
            Pet item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_PET, kind) as Pet;
            long expiredTime = item.GetInstance().mExpiredTime;
            ItemDetailPanel.SetExpiredTime(expiredTime);
        }

        for (int i = 0; i < Defines.MaxPetAttributeNum; ++i)
        {
            if (petData.mAttributeKind[i] != 0)
            {
                DataStructure.AttributeData data = AttributeDataManager.GetData(petData.mAttributeKind[i]);
                if (data.mInfoHide == false)
                {
                    ItemDetailPanel.AddAttribute(petData.mAttributeKind[i], petData.mAttributeData[i], petData.mAttributeData[i]);
                }
            }
        }

        if (!owned)
        {
            var saleDatas = SaleDataManager.GetSaleData(SaleDataManager.Type.Pet, kind);
            foreach (DataStructure.SaleData data in saleDatas)
            {
                ItemDetailPanel.AddSaleOption(data);
            }
        }

        int hitPoints = 0;
        int minAttack = 0;
        int maxAttack = 0;
        GameUtility.CalcBasicsAttributes((ushort)0, (ushort)0, (ushort)0, (ushort)0, (ushort)0, (ushort)0, kind, out minAttack, out maxAttack, out hitPoints);
        ItemDetailPanel.SetHpAttack(hitPoints, minAttack, maxAttack);
        ItemDetailPanel.Show();
        AvatarPanel.SetPet(kind);
    }

    /// <summary>
    /// Skills show only name, description and an equip or unlock state. No stats are computed.
    /// </summary>
    void OnStoreItemSkillClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.SkillData skillData = SkillDataManager.GetData(kind);

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, skillData.mName, skillData.mDesc, 0);
        if (owned)
        {
            ItemDetailPanel.SetOwnerShipOwned(equipped, true, false, false, OnEquipSkill, null, null, OnHideDetailPanel);
        }
        else
        {
            // The false argument differs from the weapon case, where auto-obtainable passes true.
            ItemDetailPanel.SetOwnerShipAutoObtainable(skillData.mRequestLevel, false, OnHideDetailPanel);
        }

        ItemDetailPanel.Show();
    }

    /// <summary>
    /// Goods are always shown as on sale, and the owned and equipped flags are ignored.
    /// </summary>
    void OnStoreItemGoodsClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.GoodsData goodsData = GoodsDataManager.GetData(kind);

        ItemDetailPanel.Clear();
        ItemDetailPanel.SetContent(kind, goodsData.mName, goodsData.mDesc, 0);
        DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Goods, kind);
        ItemDetailPanel.SetOwnerShipOnSale(saleData, OnPurchaseGoods, OnHideDetailPanel);
        ItemDetailPanel.Show();
    }

    /// <summary>
    /// Asks for confirmation with the ingot price and the coin amount from mCustomData[0]. The sale
    /// kind travels as the box's data object and reaches OnConfirmPurchaseCoins.
    /// </summary>
    void OnStoreItemCoinClicked(bool owned, bool equipped, ushort kind)
    {
        DataStructure.GoodsData goodsData = GoodsDataManager.GetData(kind);
        DataStructure.SaleData saleData = SaleDataManager.GetOnlySaleData(SaleDataManager.Type.Goods, goodsData.mKind);

        MessageBox.ShowLayout2(
            "消耗" + saleData.mIngot + "元宝换取" + goodsData.mCustomData[0] + "钱币？",
            OnConfirmPurchaseCoins, saleData.mKind, null, null);
    }

    /// <summary>
    /// Ingot purchases are not offered. Clicking shows a notice box with no callbacks.
    /// </summary>
    void OnStoreItemIngotClicked(bool owned, bool equipped, ushort kind)
    {
        MessageBox.ShowLayout1("暂未开放，敬请期待。", null, null);
    }

    /// <summary>
    /// Unboxing with (ushort) succeeds only if the object is a boxed ushort, so SaleData.mKind must
    /// be stored as ushort.
    /// </summary>
    void OnConfirmPurchaseCoins(object data)
    {
        MessageBox.Hide();
        OnPurchaseGoods((ushort)data);
    }

    /// <summary>
    /// Every request below follows this pattern: push the message id, then the payload, then
    /// UpdateHeader, then Send. Nothing is sent while the proxy is disconnected, and the user gets
    /// no feedback. Store subscribes to no purchase reply; the static RefreshDetailPanelOwnership
    /// helpers are how the screen learns of a purchase.
    /// </summary>
    void OnPurchaseGoods(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.GoodsPurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    void OnPurchaseCharacter(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.CharacterPurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// The panel is hidden before sending, so it closes even when nothing is sent. The reply
    /// arrives in OnMsgCharacterSelect.
    /// </summary>
    void OnEquipCharacter(ushort kind)
    {
        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.CharacterSelect);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    void OnPurchaseMount(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.MountPurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Payload is the mount kind, and the reply arrives in OnMsgMountSelect.
    /// </summary>
    void OnEquipMount(ushort kind)
    {
        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.MountSelect);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    void OnPurchaseWeapon(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.WeaponPurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Payload is the weapon kind, and the reply arrives in OnMsgWeaponSelect.
    /// </summary>
    void OnEquipWeapon(ushort kind)
    {
        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.WeaponSelect);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    void OnPurchaseCostume(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.CostumePurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Acts as a toggle. If the chosen costume is already in its slot, kind becomes 0 so the server
    /// clears that slot. The packet carries the costume type and then the kind, matching what
    /// OnMsgCostumeSelect reads back.
    /// </summary>
    void OnEquipCostume(ushort kind)
    {
        DataStructure.CostumeData data = CostumeDataManager.GetData(kind);

        if (data.mType == (int)CostumeDataManager.Type.Character)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter == kind)
            {
                kind = 0;
            }
        }
        else if (data.mType == (int)CostumeDataManager.Type.Mount)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount == kind)
            {
                kind = 0;
            }
        }
        else if (data.mType == (int)CostumeDataManager.Type.Weapon)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon == kind)
            {
                kind = 0;
            }
        }

        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.CostumeSelect);
            packet.Push(data.mType);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Flips the hidden flag for the costume's slot. kind is used only to find the type. A stored
    /// flag of 0 sends 1, and any other value sends 0. For an unknown type the flag stays 0, so 1
    /// is sent.
    /// </summary>
    void OnHideCostume(ushort kind)
    {
        ushort hidden = 0;
        DataStructure.CostumeData costumeData = CostumeDataManager.GetData(kind);
        if (costumeData.mType == (int)CostumeDataManager.Type.Character)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacterHidden;
        }
        else if(costumeData.mType == (int)CostumeDataManager.Type.Mount)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMountHidden;
        }
        else if (costumeData.mType == (int)CostumeDataManager.Type.Weapon)
        {
            hidden = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeaponHidden;
        }

        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.CostumeHide);
            packet.Push(costumeData.mType);
            packet.Push((ushort)((hidden == 0) ? 1 : 0));
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    void OnPurchasePet(ushort saleKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.PetPurchase);
            packet.Push(saleKind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Same toggle rule as costumes. Choosing the equipped pet sends 0, which OnMsgPetSelect treats
    /// as no pet.
    /// </summary>
    void OnEquipPet(ushort kind)
    {
        if (LocalUser.Instance.GetAccount().mPlayerInfo.mPet == kind)
        {
            kind = 0;
        }

        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.PetSelect);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Toggles the arrow or combat item slot according to the skill's type. For any other type the
    /// kind is sent unchanged. The type goes first so the reply handler can pick the slot.
    /// </summary>
    void OnEquipSkill(ushort kind)
    {
        DataStructure.SkillData skillData = SkillDataManager.GetData(kind);

        if (skillData.mType == (int)SkillDataManager.Type.CombatItem)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem == kind)
            {
                kind = 0;
            }
        }
        else if (skillData.mType == (int)SkillDataManager.Type.Arrow)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mArrow == kind)
            {
                kind = 0;
            }
        }

        ItemDetailPanel.Hide();

        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.SkillSelect);
            packet.Push(skillData.mType);
            packet.Push(kind);
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Sends the mount kind together with its current level as LocalUser reports it. The reply is
    /// handled in OnMsgMountLevelUp.
    /// </summary>
    void OnUpgradeMount(ushort mountKind)
    {
        ServerProxyManager proxy = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        if (proxy.Connected)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.MountLevelup);
            packet.Push(mountKind);
            packet.Push(LocalUser.Instance.GetMountLevel(mountKind));
            packet.UpdateHeader();
            proxy.Send(packet);
        }
    }

    /// <summary>
    /// Passed to the detail panel as its close callback, so closing also resets the avatar preview
    /// changed by the click handlers.
    /// </summary>
    void OnHideDetailPanel()
    {
        AvatarPanel.Reset();
        ItemDetailPanel.Hide();
    }

    /// <summary>
    /// The order matters: the equipped mark on the old kind is cleared before the stored value is
    /// overwritten, then the new kind is marked. The payload is a single ushort.
    /// </summary>
    void OnMsgCharacterSelect(BinaryReader br)
    {
        ushort old = LocalUser.Instance.GetAccount().mPlayerInfo.mCharacter;
        StoreList.RefreshOwnership(old, true, false);
        ushort curr = br.ReadUInt16();
        LocalUser.Instance.GetAccount().mPlayerInfo.mCharacter = curr;
        StoreList.RefreshOwnership(curr, true, true);
        // The stored selection has changed, so the avatar panel's attributes are marked for
        // recomputation.
        AvatarPanel.SetAttributeDirty();
    }

    void OnMsgMountSelect(BinaryReader br)
    {
        ushort old = LocalUser.Instance.GetAccount().mPlayerInfo.mMount;
        StoreList.RefreshOwnership(old, true, false);
        ushort curr = br.ReadUInt16();
        LocalUser.Instance.GetAccount().mPlayerInfo.mMount = curr;
        StoreList.RefreshOwnership(curr, true, true);
        AvatarPanel.SetAttributeDirty();
    }

    void OnMsgWeaponSelect(BinaryReader br)
    {
        ushort old = LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon;
        StoreList.RefreshOwnership(old, true, false);
        ushort curr = br.ReadUInt16();
        LocalUser.Instance.GetAccount().mPlayerInfo.mWeapon = curr;
        StoreList.RefreshOwnership(curr, true, true);
        AvatarPanel.SetAttributeDirty();
    }

    /// <summary>
    /// The payload is the type and then the kind, the same order OnEquipCostume sends. Kind 0 means
    /// the slot was emptied. Choosing a costume also resets that slot's hidden flag to 0.
    /// </summary>
    void OnMsgCostumeSelect(BinaryReader br)
    {
        ushort type = br.ReadUInt16();
        ushort kind = br.ReadUInt16();

        ushort old = 0;
        if (type == (int)CostumeDataManager.Type.Character)
        {
            old = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter;
            StoreList.RefreshOwnership(old, true, false);
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter = kind;
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacterHidden = 0;
            if (kind == 0)
            {
                AvatarPanel.SetCostumeCharacter(0, false);
            }
            else
            {
                AvatarPanel.SetCostumeCharacter(kind, false);
            }
        }
        else if (type == (int)CostumeDataManager.Type.Mount)
        {
            old = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount;
            StoreList.RefreshOwnership(old, true, false);
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount = kind;
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMountHidden = 0;
            if (kind == 0)
            {
                AvatarPanel.SetCostumeMount(0, false);
            }
            else
            {
                AvatarPanel.SetCostumeMount(kind, false);
            }
        }
        else if (type == (int)CostumeDataManager.Type.Weapon)
        {
            old = LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon;
            StoreList.RefreshOwnership(old, true, false);
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon = kind;
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeaponHidden = 0;
            if (kind == 0)
            {
                AvatarPanel.SetCostumeWeapon(0, false);
            }
            else
            {
                AvatarPanel.SetCostumeWeapon(kind, false);
            }
        }

        // Runs for every type, including kind 0 and unknown types, after any old mark has been
        // cleared.
        StoreList.RefreshOwnership(kind, true, true);
        AvatarPanel.SetAttributeDirty();
    }

    /// <summary>
    /// The payload is the type and the new flag. After updating the flag and the avatar, the
    /// panel's owned buttons are redrawn as equipped with the new hidden state. Only an equipped
    /// costume offers hide, so this redraw assumes the panel still shows that costume.
    /// </summary>
    void OnMsgCostumeHide(BinaryReader br)
    {
        ushort type = br.ReadUInt16();
        ushort onOff = br.ReadUInt16();
        if (type == (int)CostumeDataManager.Type.Character)
        {
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacterHidden = onOff;
            AvatarPanel.SetCostumeCharacter(LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeCharacter, onOff == 0 ? false : true);
        }
        else if (type == (int)CostumeDataManager.Type.Mount)
        {
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMountHidden = onOff;
            AvatarPanel.SetCostumeMount(LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeMount, onOff == 0 ? false : true);
        }
        else if (type == (int)CostumeDataManager.Type.Weapon)
        {
            LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeaponHidden = onOff;
            AvatarPanel.SetCostumeWeapon(LocalUser.Instance.GetAccount().mPlayerInfo.mCostumeWeapon, onOff == 0 ? false : true);
        }

        ItemDetailPanel.SetOwnerShipOwned(true, true, true, onOff == 0 ? false : true, OnEquipCostume, OnHideCostume, null, OnHideDetailPanel);
    }

    /// <summary>
    /// A pet kind of 0 means no pet, so the preview pet is removed. A non-zero kind leaves the
    /// preview as the click handler set it.
    /// </summary>
    void OnMsgPetSelect(BinaryReader br)
    {
        ushort old = LocalUser.Instance.GetAccount().mPlayerInfo.mPet;
        StoreList.RefreshOwnership(old, true, false);
        ushort curr = br.ReadUInt16();
        LocalUser.Instance.GetAccount().mPlayerInfo.mPet = curr;
        StoreList.RefreshOwnership(curr, true, true);
        if (curr == 0)
        {
            AvatarPanel.SetPet(0);
        }
        AvatarPanel.SetAttributeDirty();
    }

    /// <summary>
    /// The payload is the skill type and then the kind. For an unknown type no slot changes and no
    /// old mark is cleared, but the new kind is still marked as equipped.
    /// </summary>
    void OnMsgSkillSelect(BinaryReader br)
    {
        ushort skillType = br.ReadUInt16();
        ushort curr = br.ReadUInt16();
        DataStructure.SkillData skillData = SkillDataManager.GetData(curr);
        ushort old = 0;
        if (skillType == (int)SkillDataManager.Type.CombatItem)
        {
            old = LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem;
            StoreList.RefreshOwnership(old, true, false);
            LocalUser.Instance.GetAccount().mPlayerInfo.mCombatItem = curr;
        }
        else if (skillType == (int)SkillDataManager.Type.Arrow)
        {
            old = LocalUser.Instance.GetAccount().mPlayerInfo.mArrow;
            StoreList.RefreshOwnership(old, true, false);
            LocalUser.Instance.GetAccount().mPlayerInfo.mArrow = curr;
        }
        StoreList.RefreshOwnership(curr, true, true);
    }

    /// <summary>
    /// The reply carries a full item instance. It is read into a temporary Mount, the inventory
    /// copy with the same ID gets the new level, and the panel is told the kind and level. The cast
    /// assumes that ID is in the inventory.
    /// </summary>
    void OnMsgMountLevelUp(BinaryReader br)
    {
        Mount mount = new Mount();
        mount.GetInstance().Read(br);
        Mount existMount = (Mount)LocalUser.Instance.GetInventory().GetItem(mount.GetID());
        existMount.SetLevel(mount.GetLevel());
        ItemDetailPanel.OnUpgrade(mount.GetKind(), mount.GetLevel());
    }

    public void OnButtonLobby()
    {
        Flow.Instance.LoadLevel("Lobby", null);
    }

    /// <summary>
    /// Entry point from other screens. It stores the request in the statics first, so both the
    /// fresh scene's Start and the live instance's ShowCategory read the same values.
    /// </summary>
    public static void Show(Category category, ushort jumpedKind = 0)
    {
        mDefaultCategory = category;
        mJumpedKind = jumpedKind;

        if (mInstance == null)
        {
            Flow.Instance.LoadLevel("Store", null);
        }
        else
        {
            mInstance.ShowCategory();
        }
    }

    /// <summary>
    /// Marks the kind as owned and not equipped in the current list, if a store is open.
    /// </summary>
    public static void RefreshItemOwnership(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.StoreList.RefreshOwnership(kind, true, false);
        }
    }

    /// <summary>
    /// Switches an open detail panel to the owned, not equipped state for characters. Each
    /// RefreshDetailPanelOwnership variant wires the same callbacks as its click handler.
    /// </summary>
    public static void RefreshDetailPanelOwnershipOwnedCharacter(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.ItemDetailPanel.SetOwnerShipOwned(false, false, false, false, mInstance.OnEquipCharacter, null, null, mInstance.OnHideDetailPanel);
        }
    }

    /// <summary>
    /// Mounts also need the upgrade section, so the detail is rebuilt through
    /// RefreshDetailPanelUpgrade.
    /// </summary>
    public static void RefreshDetailPanelOwnershipOwnedMount(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.ItemDetailPanel.SetOwnerShipOwned(false, false, false, false, mInstance.OnEquipMount, null, mInstance.OnUpgradeMount, mInstance.OnHideDetailPanel);
            RefreshDetailPanelUpgrade(kind);
        }
    }

    public static void RefreshDetailPanelOwnershipOwnedWeapon(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.ItemDetailPanel.SetOwnerShipOwned(false, false, false, false, mInstance.OnEquipWeapon, null, null, mInstance.OnHideDetailPanel);
        }
    }

    /// <summary>
    /// Costume variant with the hide button flags on but no hide callback. The new expiry time is
    /// shown, and the cast assumes the costume is now in the inventory.
    /// </summary>
    public static void RefreshDetailPanelOwnershipOwnedCostume(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.ItemDetailPanel.SetOwnerShipOwned(false, true, true, false, mInstance.OnEquipCostume, null, null, mInstance.OnHideDetailPanel);
            Costume item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, kind) as Costume;
            long expiredTime = item.GetInstance().mExpiredTime;
            mInstance.ItemDetailPanel.SetExpiredTime(expiredTime);
        }
    }

    /// <summary>
    /// Pet variant. Like costumes, it shows the expiry time of the inventory entry, which must
    /// exist.
    /// </summary>
    public static void RefreshDetailPanelOwnershipOwnedPet(ushort kind)
    {
        if (mInstance != null)
        {
            mInstance.ItemDetailPanel.SetOwnerShipOwned(false, true, false, false, mInstance.OnEquipPet, null, null, mInstance.OnHideDetailPanel);
            Pet item = LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_PET, kind) as Pet;
            long expiredTime = item.GetInstance().mExpiredTime;
            mInstance.ItemDetailPanel.SetExpiredTime(expiredTime);
        }
    }

    /// <summary>
    /// Rebuilds the mount detail the same way as the owned branch of OnStoreItemMountClicked, with
    /// the same level and cost rules. The equipped state is read from player info, the panel's
    /// position is reset, and the HP and attack summary is skipped.
    /// </summary>
    public static void RefreshDetailPanelUpgrade(ushort kind)
    {
        if (mInstance != null)
        {
            DataStructure.MountData mountData = MountDataManager.GetData(kind);
            int level = 1;

            mInstance.ItemDetailPanel.Clear();
            mInstance.ItemDetailPanel.SetContent(kind, mountData.mName, mountData.mDesc, mountData.mMaxLevel - mountData.mInitialLevel);
            bool isEquipped = LocalUser.Instance.GetAccount().mPlayerInfo.mMount == kind;
            mInstance.ItemDetailPanel.SetOwnerShipOwned(isEquipped, false, false, false, mInstance.OnEquipMount, null, mInstance.OnUpgradeMount, mInstance.OnHideDetailPanel);
            Mount mount = (Mount)LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_MOUNT, kind);
            // The cast assumes the mount is owned. Callers reach this after a purchase or from the
            // owned mount detail.
            level = mount.GetLevel();

            foreach (DataStructure.AttributeInfo attributeInfo in mountData.mAttributes)
            {
                if (attributeInfo.mKind == 0)
                {
                    continue;
                }

                DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
                if (attributeData.mInfoHide)
                {
                    continue;
                }

                float value1 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(level - 1);
                float value2 = (float)attributeInfo.mBase + (float)attributeInfo.mGrowth * (float)(mountData.mMaxLevel - mountData.mInitialLevel - 1);
                if (attributeInfo.mKind == (int)Defines.AttributeType.AT_DODGE)
                {
                    value1 += mountData.mDodge;
                    value2 += mountData.mDodge;
                }

                mInstance.ItemDetailPanel.AddAttribute(attributeInfo.mKind, value1, value2);
            }

            level = mount.GetLevel();
            bool isMaxLevel = (level >= mountData.mMaxLevel - mountData.mInitialLevel);
            if (!isMaxLevel)
            {
                mInstance.ItemDetailPanel.AddUpgradeAttribute("LV:", level, level + 1);
            }
            else
            {
                mInstance.ItemDetailPanel.AddUpgradeAttribute("LV:", level, -1);
            }

            foreach (DataStructure.AttributeInfo attributeInfo in mountData.mAttributes)
            {
                if (attributeInfo.mKind == 0)
                {
                    continue;
                }

                DataStructure.AttributeData attributeData = AttributeDataManager.GetData(attributeInfo.mKind);
                if (attributeData.mLevelupHide)
                {
                    continue;
                }

                int value1 = (int)((int)attributeInfo.mBase + (int)attributeInfo.mGrowth * (level - 1));
                int value2 = (int)((int)attributeInfo.mBase + (int)attributeInfo.mGrowth * level);
                if (attributeInfo.mKind == (int)Defines.AttributeType.AT_DODGE)
                {
                    value1 += (int)mountData.mDodge;
                    value2 += (int)mountData.mDodge;
                }

                if (value2 > value1)
                {
                    if (!isMaxLevel)
                    {
                        mInstance.ItemDetailPanel.AddUpgradeAttribute(attributeData.mLevelupDesc, value1, value2);
                    }
                    else
                    {
                        mInstance.ItemDetailPanel.AddUpgradeAttribute(attributeData.mLevelupDesc, value1, -1);
                    }
                }
            }

            // Same absolute-level lookup as in OnStoreItemMountClicked. A missing row disables the
            // upgrade as maxed with a cost of 0.
            DataStructure.LevelUpData levelUpData = MountLevelUpDataManager.GetData((ushort)(level + mountData.mInitialLevel));
            if (levelUpData != null)
            {
                mInstance.ItemDetailPanel.SetUpgradeButton(isMaxLevel, (uint)levelUpData.mCoin);
            }
            else
            {
                mInstance.ItemDetailPanel.SetUpgradeButton(true, 0);
            }

            mInstance.ItemDetailPanel.ResetPosition();

            // Re-applies the mount preview, since the rebuilt panel may follow a purchase made
            // from another selection.
            mInstance.AvatarPanel.SetMount(kind);
        }
    }
}
