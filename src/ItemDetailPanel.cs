/*
 * Drives a store item detail panel that can show three kinds of item: one the player owns, one on
 * sale, or one unlocked by level. Callers fill it with Clear, then SetContent, the attribute,
 * upgrade and sale rows, and one SetOwnerShip method, then call Show. Show stacks the active
 * sections through ResetPosition. Rows come from per-section pools that are hidden rather than
 * destroyed. Button handlers pass the stored item kind to the delegates the caller supplied. The
 * upgrade animation runs as nested iterator states, which the state machine advances from Update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ItemDetailPanel : MonoBehaviour
{
    public delegate void ItemDelegate(ushort kind);
    public delegate void VoidDelegate();

    public UIScrollView ContentScroll;
    public UILabel Title;
    public UILabel Desc;
    public UILabel MaxLevel;

    public GameObject AttributeProgressionTemplate;
    public GameObject AttributeStaticTemplate;
    public UIWidget AttributeBackground;
    public int AttributeHeight;
    public UILabel AttributeHitpoint;
    public UILabel AttributeAttackPower;

    public UISprite ButtonPurchase;
    public UISprite ButtonEquip;
    public UISprite ButtonHide;
    public UISprite ButtonCancel;
    public UILabel ButtonPurchaseTitle;
    public UILabel ButtonEquipTitle;
    public UILabel ButtonHideTitle;
    public UILabel Price;
    public UISprite Currency;
    public UISprite CurrencyIcon;
    public UISprite CurrencyMask;

    public GameObject SaleOptionTemplate;
    public UIWidget SaleBackground;
    public int SaleOptionHeight;

    public GameObject UpgradeAttributeTemplate;
    public UIWidget UpgradeBackground;
    public int UpgradeAttributeHeight;
    public UIButtonRumble UpgradeButton;
    public UILabel UpgradeLabel;
    public UILabel UpgradePrice;

    /// <summary>
    /// Each delegate is set by one of the SetOwnerShip methods and stays null until then, so every
    /// button handler checks for null before invoking it.
    /// </summary>
    private ItemDelegate mCallbackHide = null;
    private ItemDelegate mCallbackEquip = null;
    private ItemDelegate mCallbackPurchase = null;
    private ItemDelegate mCallbackUpgrade = null;
    private VoidDelegate mCallbackCancel = null;
    private ushort mKind;
    /// <summary>
    /// Holds the sale entry the purchase button acts on. It is set by SetOwnerShipOnSale, by the
    /// first AddSaleOption, or by a click on a sale option, and is cleared by Clear.
    /// </summary>
    private DataStructure.SaleData mSaleData;
    private long mExpiredTime;
    private ulong mUpgradePrice;
    /// <summary>
    /// These counters give the number of rows in use in each pool. They set each row's y offset and
    /// each background's height, and they can be smaller than the pool list lengths.
    /// </summary>
    private int mNumStaticAttributes = 0;
    private int mNumSlots = 0;
    private int mNumSaleOptions = 0;
    private int mNumUpgradeAttributes = 0;
    private WindowDropIn mDropIn;

    private List<AttributeProgression> mProgressions = new List<AttributeProgression>();
    private List<UILabel> mAttributeLabels = new List<UILabel>();    
    private List<SaleOption> mSaleOptions = new List<SaleOption>();
    private List<AttributeDisplay> mUpgradeAttributes = new List<AttributeDisplay>();
    private StateMachine mStateMachine = new StateMachine();

    /// <summary>
    /// Advancing the state machine each frame is what moves the level-up sequence pushed by
    /// OnUpgrade forward.
    /// </summary>
    private void Update()
    {
        mStateMachine.Update();
    }

    public void Show()
    {
        gameObject.SetActive(true);

        // The WindowDropIn component is fetched and initialized only on the first Show, so Hide
        // must not be called before Show has run once.
        if (mDropIn == null)
        {
            mDropIn = GetComponent<WindowDropIn>();
            mDropIn.Initialize();
        }

        mDropIn.DropIn(null);
        // Layout is computed here from the counters as they stand at Show time. Rows added after
        // Show are not restacked unless ResetPosition is called again.
        ResetPosition();
    }

    /// <summary>
    /// Stacks the active sections downward from y = 255: attributes, then upgrades, then
    /// description, then sale options. For example, with 3 static attributes and AttributeHeight
    /// 40, the attribute background is 120 high and y drops by 120 + 20 to 115. Two upgrade rows at
    /// height 30 then give a background of 80 and y drops by 100 to 15.
    /// </summary>
    public void ResetPosition()
    {
        float y = 255f;
        Vector3 position;
        if (AttributeBackground.gameObject.activeSelf)
        {
            position = AttributeBackground.transform.localPosition;
            position.y = y;
            AttributeBackground.transform.localPosition = position;

            // The height counts only the rows added by AddAttribute. The hitpoint and attack
            // labels do not add to it.
            AttributeBackground.height = mNumStaticAttributes * AttributeHeight;
            y -= (AttributeBackground.height + AttributeHeight * 0.5f);
        }

        if (UpgradeBackground.gameObject.activeSelf)
        {
            position = UpgradeBackground.transform.localPosition;
            position.y = y;
            UpgradeBackground.transform.localPosition = position;

            UpgradeBackground.height = mNumUpgradeAttributes * UpgradeAttributeHeight + 20;
            y -= (UpgradeBackground.height + 20);
        }

        if (Desc.transform.gameObject.activeSelf)
        {
            position = Desc.transform.localPosition;
            position.y = y;
            Desc.transform.localPosition = position;

            y -= Desc.height;
        }

        if (SaleBackground.transform.gameObject.activeSelf)
        {
            position = SaleBackground.transform.localPosition;
            position.y = y;
            SaleBackground.transform.localPosition = position;

            // The sale section is the last one, so y is not advanced after it.
            SaleBackground.height = mNumSaleOptions * SaleOptionHeight + 20;
        }

        ContentScroll.ResetPosition();
    }

    public void Hide()
    {
        mDropIn.DropOut(null);
    }

    /// <summary>
    /// Hiding the sections here is what lets the Set and Add methods show only the ones they fill.
    /// SetContent, for example, never hides Desc when the description is empty.
    /// </summary>
    public void Clear()
    {
        AttributeBackground.gameObject.SetActive(false);
        Desc.gameObject.SetActive(false);
        SaleBackground.gameObject.SetActive(false);
        UpgradeBackground.gameObject.SetActive(false);
        mSaleData = null;

        ClearAttributes();
        ClearUpgradeAttributes();
        ClearSaleOptions();
    }

    public void SetContent(ushort kind, string title, string desc, int maxLevel)
    {
        mKind = kind;
        Title.text = title;

        // An empty description leaves Desc in whatever state Clear put it, which is hidden.
        if (desc != string.Empty)
        {
            Desc.gameObject.SetActive(true);
            Desc.text = desc;
        }

        if (maxLevel > 0)
        {
            // A max level of zero or less blanks this label. SetExpiredTime writes to the same
            // label, so whichever of the two runs last decides the text.
            MaxLevel.text = "最大等级: " + maxLevel;
        }
        else
        {
            MaxLevel.text = string.Empty;
        }
    }

    public void SetHpAttack(int hp, int minAttack, int maxAttack)
    {
        if (hp > 0)
        {
            AttributeHitpoint.gameObject.SetActive(true);
            AttributeHitpoint.text = hp.ToString();
        }

        // The attack label holds a template whose {0} and {1} are filled once. ClearAttributes
        // restores the template, so calling this twice without a Clear leaves the first values in
        // place.
        if (minAttack > 0 || maxAttack > 0)
        {
            AttributeAttackPower.gameObject.SetActive(true);
            AttributeAttackPower.text = AttributeAttackPower.text.Replace("{0}", minAttack.ToString());
            AttributeAttackPower.text = AttributeAttackPower.text.Replace("{1}", maxAttack.ToString());
        }
    }

    public void SetExpiredTime(long expiredTime)
    {
        mExpiredTime = expiredTime;

        // An expiry of zero means the item never runs out, and the label shows the permanent-time
        // text.
        if (expiredTime == 0)
        {
            MaxLevel.text = "剩余时间: 永久";
        }
        else
        {
            long now = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward).GetServerRealTime();
            // Clamping to the server time keeps the span from going negative, so an expired item
            // shows a zero remaining time.
            if (expiredTime < now)
            {
                expiredTime = now;
            }

            // Both times are treated as Unix seconds, so the span equals expiredTime - now
            // seconds. For example, now = 1000 and expiredTime = 4600 give one hour.
            TimeSpan remainingTime = new DateTime(1970, 1, 1).AddSeconds(expiredTime) - new DateTime(1970, 1, 1).AddSeconds(now);
            MaxLevel.text = "剩余时间: " + GameUtility.GetTimeSpanString(remainingTime);
        }
    }

    public void SetOwnerShipOwned(bool equipped, bool detachable, bool canHidden, bool hide, ItemDelegate callbackEquip, ItemDelegate callbackHide, ItemDelegate callbackUpgrade, VoidDelegate callbackCancel)
    {
        mCallbackEquip = callbackEquip;
        mCallbackHide = callbackHide;
        mCallbackUpgrade = callbackUpgrade;
        mCallbackCancel = callbackCancel;

        // The hide button is shown only for items that can be hidden, and that choice also sets
        // the cancel and equip widths.
        LayoutButtons(canHidden, true, false);
        // The equip button has three states: not equipped gives an active equip button, equipped
        // and detachable gives an active remove button, and equipped but not detachable gives a
        // grayed, disabled label.
        if (!equipped)
        {
            ButtonEquipTitle.text = "装备";
            ButtonEquip.color = Color.white;
            ButtonEquip.GetComponent<UIButtonRumble>().isEnabled = true;
        }
        else if (detachable)
        {
            ButtonEquipTitle.text = "取下";
            ButtonEquip.color = Color.white;
            ButtonEquip.GetComponent<UIButtonRumble>().isEnabled = true;
        }
        else
        {
            ButtonEquipTitle.text = "已装备";
            ButtonEquip.color = Color.gray;
            ButtonEquip.GetComponent<UIButtonRumble>().isEnabled = false;
        }

        if (canHidden)
        {
            // Hiding only applies to an equipped item, so for an unequipped one the button is
            // shown but disabled.
            if (!equipped)
            {
                ButtonHideTitle.text = "隐藏时装";
                ButtonHide.color = Color.gray;
                ButtonHide.GetComponent<UIButtonRumble>().isEnabled = false;
            }
            else
            {
                ButtonHide.color = Color.white;
                ButtonHide.GetComponent<UIButtonRumble>().isEnabled = true;

                if (hide)
                {
                    ButtonHideTitle.text = "显示时装";
                }
                else
                {
                    ButtonHideTitle.text = "隐藏时装";
                }
            }
        }
    }

    public void SetOwnerShipOnSale(DataStructure.SaleData saleData, ItemDelegate callbackPurchase, VoidDelegate callbackCancel)
    {
        mCallbackPurchase = callbackPurchase;
        mCallbackCancel = callbackCancel;

        LayoutButtons(false, false, true);
        ButtonPurchase.color = Color.white;
        ButtonPurchase.GetComponent<UIButtonRumble>().isEnabled = true;
        ButtonPurchaseTitle.text = "购买";

        mSaleData = saleData;
        RefreshSaleInfo(mSaleData);
    }

    /// <summary>
    /// Shows the price of one sale entry, picking the first nonzero currency in the order coin,
    /// ingot, pet ticket, boss ticket. Ticket prices show the required amount and the player's
    /// current amount. A null entry hides the price and currency widgets.
    /// </summary>
    private void RefreshSaleInfo(DataStructure.SaleData saleData)
    {
        if (saleData != null)
        {
            Price.gameObject.SetActive(true);
            Currency.gameObject.SetActive(true);

            if (saleData.mCoin != 0u)
            {
                Price.text = saleData.mCoin.ToString();
                Currency.spriteName = "UIPrice_Coin";
                CurrencyIcon.gameObject.SetActive(false);
                CurrencyMask.gameObject.SetActive(false);
            }
            else if (saleData.mIngot != 0u)
            {
                Price.text = saleData.mIngot.ToString();
                Currency.spriteName = "UIPrice_Ingot";
                CurrencyIcon.gameObject.SetActive(false);
                CurrencyMask.gameObject.SetActive(false);
            }
            else if (saleData.mPetTicket != 0u)
            {
                Price.text = saleData.mPetTicket.ToString() + " / " + LocalUser.Instance.GetAccount().mPlayerInfo.mHuntPoint.ToString();
                Currency.spriteName = "UIPrice_HuntPoint";
                CurrencyIcon.gameObject.SetActive(false);
                CurrencyMask.gameObject.SetActive(false);
            }
            else if (saleData.mBossTicket != 0u)
            {
                ushort bossTicket;
                // When the player has no tickets for this boss, TryGetValue leaves bossTicket at
                // its default of 0, so the label reads as "required / 0".
                LocalUser.Instance.GetBossTicket().TryGetValue(saleData.mBossKind, out bossTicket);
                Price.text = saleData.mBossTicket.ToString() + " / " + bossTicket.ToString();
                Currency.spriteName = "UIPrice_BossTicket";

                // Boss tickets are the only currency that shows a per-boss icon and mask, built
                // from that boss level's resource name.
                DataStructure.LevelsData levelData = LevelsDataManager.GetData(saleData.mBossKind);
                GameUtility.SetIconSpriteName(CurrencyIcon, "Icon_Boss_" + levelData.mResourceName);
                CurrencyIcon.gameObject.SetActive(true);
                CurrencyMask.gameObject.SetActive(true);
            }
        }
        else
        {
            Price.gameObject.SetActive(false);
            Currency.gameObject.SetActive(false);
        }
    }

    public void SetOwnerShipAutoObtainable(int level, bool weaponOrSkill, VoidDelegate callbackCancel)
    {
        mCallbackCancel = callbackCancel;

        // Items unlocked by level reuse the purchase button as a disabled label that shows the
        // unlock level, with no price.
        LayoutButtons(false, false, true);
        if (weaponOrSkill)
        {
            ButtonPurchaseTitle.text = "射术Lv" + level + "解锁";
        }
        else
        {
            ButtonPurchaseTitle.text = "技能等级Lv" + level + "解锁";
        }

        Price.gameObject.SetActive(false);
        Currency.gameObject.SetActive(false);

        ButtonPurchase.color = Color.gray;
        ButtonPurchase.GetComponent<UIButtonRumble>().isEnabled = false;
    }

    /// <summary>
    /// Cancel and equip are resized and repositioned, and each BoxCollider is resized with its
    /// sprite so the touch area matches the drawn width. With the hide button they are 216 wide at
    /// x = ±282. Without it, cancel is 320 wide at x = -230 and equip is 446 wide at x = 167.
    /// </summary>
    private void LayoutButtons(bool showHide, bool showEquip, bool showPurchase)
    {
        if (showHide)
        {
            ButtonCancel.transform.localPosition = new Vector3(-282f, -270f);
            ButtonCancel.width = 216;
            ButtonCancel.GetComponent<BoxCollider>().size = new Vector3(216f, 98f);

            ButtonEquip.transform.localPosition = new Vector3(282f, -270f);
            ButtonEquip.width = 216;
            ButtonEquip.GetComponent<BoxCollider>().size = new Vector3(216f, 98f);
        }
        else
        {
            ButtonCancel.transform.localPosition = new Vector3(-230f, -270f);
            ButtonCancel.width = 320;
            ButtonCancel.GetComponent<BoxCollider>().size = new Vector3(320f, 98f);

            ButtonEquip.transform.localPosition = new Vector3(167f, -270f);
            ButtonEquip.width = 446;
            ButtonEquip.GetComponent<BoxCollider>().size = new Vector3(446f, 98f);
        }

        ButtonHide.gameObject.SetActive(showHide);
        ButtonEquip.gameObject.SetActive(showEquip);
        ButtonPurchase.gameObject.SetActive(showPurchase);
    }

    /// <summary>
    /// A value below its maximum gets a progression bar, and a value at its maximum gets a static
    /// label. Attributes that are missing or marked hidden are skipped and do not advance the
    /// counter, so they leave no gap.
    /// </summary>
    public void AddAttribute(ushort kind, float value, float maxValue)
    {
        if (!AttributeBackground.gameObject.activeSelf)
        {
            AttributeBackground.gameObject.SetActive(true);
        }

        DataStructure.AttributeData attribute = AttributeDataManager.GetData(kind);
        if (attribute != null && !attribute.mInfoHide)
        {
            if (value != maxValue)
            {
                AttributeProgression progression = GrabProgression();
                progression.Initialize(attribute.mLevelupDesc, value, maxValue);
                Vector3 position = progression.transform.localPosition;
                // This places the center of row n at -(n + 0.5) * AttributeHeight. For example,
                // the third row (n = 2) at height 40 sits at -100.
                position.y = -mNumStaticAttributes * AttributeHeight - AttributeHeight * 0.5f;
                progression.transform.localPosition = position;
            }
            else
            {
                UILabel label = GrabAttributeLabel();
                label.text = attribute.mInfoDesc.Replace("{0}", value.ToString());
                Vector3 position = label.transform.localPosition;
                position.y = -mNumStaticAttributes * AttributeHeight - AttributeHeight * 0.5f;
                label.transform.localPosition = position;
            }

            ++mNumStaticAttributes;
        }
    }

    private void ClearAttributes()
    {
        foreach(AttributeProgression progression in mProgressions)
        {
            progression.gameObject.SetActive(false);
        }

        foreach(UILabel label in mAttributeLabels)
        {
            label.gameObject.SetActive(false);
        }
        mNumStaticAttributes = 0;
        AttributeHitpoint.gameObject.SetActive(false);
        AttributeAttackPower.gameObject.SetActive(false);
        // Restoring the placeholder template lets SetHpAttack fill the attack range again the next
        // time the panel is used.
        AttributeAttackPower.text = "{0}~{1}";
    }

    public void AddUpgradeAttribute(string name, int from, int to)
    {
        if (!UpgradeBackground.gameObject.activeSelf)
        {
            UpgradeBackground.gameObject.SetActive(true);
        }

        AttributeDisplay upgradeAttribute = GrabUpgradeAttribute();
        upgradeAttribute.Initialize(name, from, to);
        Vector3 position = upgradeAttribute.transform.localPosition;
        position.y = -mNumUpgradeAttributes * UpgradeAttributeHeight - UpgradeAttributeHeight * 0.5f;
        upgradeAttribute.transform.localPosition = position;

        ++mNumUpgradeAttributes;
    }

    private void ClearUpgradeAttributes()
    {
        foreach(AttributeDisplay upgradeAttribute in mUpgradeAttributes)
        {
            upgradeAttribute.gameObject.SetActive(false);
        }
        mNumUpgradeAttributes = 0;
    }

    /// <summary>
    /// The price is stored even when maxed out. OnButtonUpgrade compares the player's coins against
    /// it, and the disabled button is what keeps a maxed item from reaching that check.
    /// </summary>
    public void SetUpgradeButton(bool maxedOut, uint price)
    {
        if (maxedOut)
        {
            UpgradeButton.isEnabled = false;
            UpgradeButton.GetComponent<UISprite>().color = Color.gray;
            UpgradePrice.gameObject.SetActive(false);
            UpgradeLabel.text = "等级已满";
        }
        else
        {
            UpgradeButton.isEnabled = true;
            UpgradeButton.GetComponent<UISprite>().color = Color.white;
            UpgradePrice.gameObject.SetActive(true);
            UpgradePrice.text = price.ToString();
            UpgradeLabel.text = "升级";
        }

        mUpgradePrice = price;
    }

    public void AddSaleOption(DataStructure.SaleData data)
    {
        if (!SaleBackground.gameObject.activeSelf)
        {
            SaleBackground.gameObject.SetActive(true);
        }

        SaleOption saleOption = GrabSaleOption();
        saleOption.Initialize(data);
        Vector3 position = saleOption.transform.localPosition;
        position.y = -mNumSaleOptions * SaleOptionHeight - SaleOptionHeight * 0.5f;
        saleOption.transform.localPosition = position;

        // The first option added is toggled on and becomes the price shown and the entry a
        // purchase will use, until the player picks another option.
        if (mNumSaleOptions == 0)
        {
            saleOption.Toggle.value = true;
            mSaleData = data;
            RefreshSaleInfo(mSaleData);
        }

        ++mNumSaleOptions;
    }

    private void ClearSaleOptions()
    {
        foreach(SaleOption saleOption in mSaleOptions)
        {
            saleOption.gameObject.SetActive(false);
        }
        mNumSaleOptions = 0;
    }

    public void OnUpgrade(ushort kind, ushort level)
    {
        // Upgrade notices for other items are ignored, so only the item on display plays the
        // animation.
        if (mKind == kind)
        {
            mStateMachine.PushState(StateMountLevelUp());
        }
    }

    /// <summary>
    /// Disables the upgrade button for the whole animation, runs StateLeveling as a nested state,
    /// then lets the store rebuild this panel's upgrade section for the new level. The rebuild sets
    /// the button state again.
    /// </summary>
    private IEnumerable StateMountLevelUp()
    {
        UpgradeButton.isEnabled = false;

        yield return StateLeveling();

        Store.RefreshDetailPanelUpgrade(mKind);

        yield return StateMachine.InnerState.OnExit;
    }

    /// <summary>
    /// Starts each upgrade row's animation 0.1 seconds after the previous one, then keeps yielding
    /// until every row reports it has stopped playing. Indexing by the counter touches only the
    /// rows in use and skips any spare pooled entries.
    /// </summary>
    private IEnumerable StateLeveling()
    {
        for (int i = 0; i < mNumUpgradeAttributes; ++i)
        {
            mUpgradeAttributes[i].TriggerLeveling();

            yield return UtilityStates.Delay(0.1f);
        }

        for (int i = 0; i < mNumUpgradeAttributes; ++i)
        {
            while (mUpgradeAttributes[i].Playing())
            {
                yield return StateMachine.InnerState.OnEnter;
            }
        }
    }

    public void OnButtonEquip()
    {
        if (mCallbackEquip != null)
        {
            mCallbackEquip(mKind);
        }
    }

    public void OnButtonHide()
    {
        if (mCallbackHide != null)
        {
            mCallbackHide(mKind);
        }
    }

    /// <summary>
    /// The checks run in order, and the first currency the player lacks shows a message and stops
    /// the purchase. A coin or ingot shortfall offers to open that currency's store page, while a
    /// ticket shortfall only shows a message. The callback receives the sale entry's kind rather
    /// than the panel's item kind.
    /// </summary>
    public void OnButtonPurchase()
    {
        if (mSaleData == null)
        {
            MessageBox.ShowLayout1("该商品暂不销售。");
            return;
        }

        if (mSaleData.mCoin > 0 && LocalUser.Instance.GetAccount().mPlayerInfo.mCoin < mSaleData.mCoin)
        {
            MessageBox.ShowLayout2("铜钱不足。是否进入购买界面？", OnConfirmExchangeCoin);
            return;
        }

        if (mSaleData.mIngot > 0 && LocalUser.Instance.GetAccount().mPlayerInfo.mIngot < mSaleData.mIngot)
        {
            MessageBox.ShowLayout2("元宝不足。是否进入购买界面？", OnConfirmExchangeIngot);
            return;
        }

        if (mSaleData.mPetTicket > 0 && LocalUser.Instance.GetAccount().mPlayerInfo.mHuntPoint < mSaleData.mPetTicket)
        {
            MessageBox.ShowLayout1("宠物星星不足。请去狩猎模式获得星星。");
            return;
        }

        if (mSaleData.mBossTicket > 0)
        {
            ushort bossTicket;
            LocalUser.Instance.GetBossTicket().TryGetValue(mSaleData.mBossKind, out bossTicket);
            // A missing dictionary entry counts as zero tickets, so any nonzero price fails this
            // check.
            if (mSaleData.mBossTicket > bossTicket)
            {
                MessageBox.ShowLayout1("BOSS碎片不足。请去BOSS战获得碎片。");
                return;
            }
        }

        if (mCallbackPurchase != null)
        {
            mCallbackPurchase(mSaleData.mKind);
        }
    }

    private void OnConfirmExchangeCoin(System.Object data)
    {
        // The panel drops out before the store opens on the currency page, so the store page takes
        // its place.
        Hide();
        MessageBox.Hide();
        Store.Show(Store.Category.Coin);
    }

    private void OnConfirmExchangeIngot(System.Object data)
    {
        Hide();
        MessageBox.Hide();
        Store.Show(Store.Category.Ingot);
    }

    public void OnButtonCancel()
    {
        if (mCallbackCancel != null)
        {
            mCallbackCancel();
        }
    }
    
    public void OnButtonSaleOption()
    {
        // The clicked toggle's parent must carry the SaleOption component. GrabSaleOption wires
        // this handler to each new option's toggle, which ties the handler to that object layout.
        SaleOption saleOption = UIButtonRumble.current.transform.parent.GetComponent<SaleOption>();
        mSaleData = saleOption.GetSaleData();
        RefreshSaleInfo(mSaleData);
    }

    public void OnButtonUpgrade()
    {
        if (LocalUser.Instance.GetAccount().mPlayerInfo.mCoin < mUpgradePrice)
        {
            MessageBox.ShowLayout2("铜钱不足。是否进入购买界面？", OnConfirmExchangeCoin);
            return;
        }

        if (mCallbackUpgrade != null)
        {
            mCallbackUpgrade(mKind);
        }
    }

    /// <summary>
    /// Each Grab method reuses the first inactive pooled object, or else instantiates the template
    /// under its section background and adds it to the pool. Only reactivated objects are
    /// explicitly set active, so new instances are used in whatever state the template has.
    /// </summary>
    private AttributeProgression GrabProgression()
    {
        foreach(AttributeProgression progression in mProgressions)
        {
            if (!progression.gameObject.activeSelf)
            {
                progression.gameObject.SetActive(true);
                return progression;
            }
        }

        GameObject progressionObj = GameObject.Instantiate(AttributeProgressionTemplate) as GameObject;
        GameUtility.SetParent(progressionObj.transform, AttributeBackground.transform);
        AttributeProgression newProgression = progressionObj.GetComponent<AttributeProgression>();
        mProgressions.Add(newProgression);
        return newProgression;
    }

    private UILabel GrabAttributeLabel()
    {
        foreach(UILabel label in mAttributeLabels)
        {
            if (!label.gameObject.activeSelf)
            {
                label.gameObject.SetActive(true);
                return label;
            }
        }

        GameObject labelObj = GameObject.Instantiate(AttributeStaticTemplate) as GameObject;
        GameUtility.SetParent(labelObj.transform, AttributeBackground.transform);
        UILabel newLabel = labelObj.GetComponent<UILabel>();
        mAttributeLabels.Add(newLabel);
        return newLabel;
    }

    private AttributeDisplay GrabUpgradeAttribute()
    {
        foreach (AttributeDisplay upgradeAttribute in mUpgradeAttributes)
        {
            if (!upgradeAttribute.gameObject.activeSelf)
            {
                upgradeAttribute.gameObject.SetActive(true);
                return upgradeAttribute;
            }
        }

        GameObject upgradeAttributeObj = GameObject.Instantiate(UpgradeAttributeTemplate) as GameObject;
        GameUtility.SetParent(upgradeAttributeObj.transform, UpgradeBackground.transform);
        AttributeDisplay newUpgradeAttribute = upgradeAttributeObj.GetComponent<AttributeDisplay>();
        mUpgradeAttributes.Add(newUpgradeAttribute);
        return newUpgradeAttribute;
    }

    private SaleOption GrabSaleOption()
    {
        foreach(SaleOption saleOption in mSaleOptions)
        {
            if (!saleOption.gameObject.activeSelf)
            {
                saleOption.gameObject.SetActive(true);
                return saleOption;
            }
        }

        GameObject saleOptionObj = GameObject.Instantiate(SaleOptionTemplate) as GameObject;
        GameUtility.SetParent(saleOptionObj.transform, SaleBackground.transform);
        SaleOption newSaleOption = saleOptionObj.GetComponent<SaleOption>();
        // The click handler is added once, when the option is instantiated. Reused options keep
        // it, so it is never added twice.
        newSaleOption.Toggle.GetComponent<UIButtonRumble>().onClick.Add(new EventDelegate(OnButtonSaleOption));
        mSaleOptions.Add(newSaleOption);
        return newSaleOption;
    }
}
