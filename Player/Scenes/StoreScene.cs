// The "Store" scene: the store and upgrade screens (Store, StoreList and its StoreItem tiles,
// ItemDetailPanel with its SaleOption, AttributeProgression and AttributeDisplay rows, UpgradePanel
// with its UnlockableDisplay icons, AvatarPanel, ResourcePanel) under a UIRoot, with the controls'
// event wiring. The templates sit active under an inactive holder, so the
// copies the code makes of them start active, as the code expects.
using UnityEngine;

/// <summary>
/// Build makes the store hierarchy and one Templates holder that List, Detail and Upgrade all fill,
/// so every template the store copies lives under that holder.
/// </summary>
public static class StoreScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        Store store = global::Build.Add<Store>(root, "Store");
        GameObject go = store.gameObject;
        // Created before any panel because List, Detail and Upgrade each place their templates
        // here.
        GameObject templates = global::Build.Child(go, "Templates");
        templates.SetActive(false);

        store.Title = global::Build.Label(go, "Title");
        GameObject menu = global::Build.Child(go, "Menu");
        // MenuToggles follows this array's order, so index 0 is Character and 5 is Skill, and each
        // toggle calls "OnToggle" plus its category, e.g. OnTogglePet.
        string[] categories = { "Character", "Mount", "Weapon", "Costume", "Pet", "Skill" };
        store.MenuToggles = new UIToggle[categories.Length];
        for (int i = 0; i < categories.Length; ++i)
        {
            // Group 1 makes the six categories exclusive; both tweens on each toggle start
            // disabled.
            store.MenuToggles[i] = Toggle(menu, categories[i], 1, store, "OnToggle" + categories[i]);
            store.MenuToggles[i].gameObject.AddComponent<TweenScale>().enabled = false;
            store.MenuToggles[i].gameObject.AddComponent<TweenPosition>().enabled = false;
        }
        // In the menu's group, so choosing a category turns the upgrade panel off again.
        store.UpgradeButton = Toggle(menu, "Upgrade", 1, store, "ShowUpgrade").gameObject;
        // The refill and lobby buttons sit on the store object and call Store methods by name.
        global::Build.Button(go, "RefillStamina", store, "OnRefillStamina");
        global::Build.Button(go, "RefillCoin", store, "OnRefillCoin");
        global::Build.Button(go, "RefillIngot", store, "OnRefillIngot");
        global::Build.Button(go, "Lobby", store, "OnButtonLobby");

        // Unlike the lobby's panel, this one leaves Dynamic unset.
        ResourcePanel resources = global::Build.Add<ResourcePanel>(go, "Resources");
        resources.Stamina = global::Build.Label(resources.gameObject, "Stamina");
        resources.StaminaCountdown = global::Build.Label(resources.gameObject, "StaminaCountdown");
        resources.Coin = global::Build.Label(resources.gameObject, "Coin");
        resources.Ingot = global::Build.Label(resources.gameObject, "Ingot");
        resources.Level = global::Build.Label(resources.gameObject, "Level");
        resources.Exp = Sprite(resources.gameObject, "Exp");
        resources.HuntPoint = global::Build.Label(resources.gameObject, "HuntPoint");
        resources.BossStamina = global::Build.Label(resources.gameObject, "BossStamina");

        // AvatarPanel is built first because Upgrade takes it; Detail and Upgrade both call
        // AttributeRow, so the holder ends up with two AttributeDisplay rows.
        store.AvatarPanel = Avatar(go);
        store.StoreList = List(go, templates);
        store.ItemDetailPanel = Detail(go, templates);
        store.UpgradePanel = Upgrade(go, templates, store.AvatarPanel);
    }

    static AvatarPanel Avatar(GameObject parent)
    {
        AvatarPanel a = global::Build.Add<AvatarPanel>(parent, "Avatar");
        a.CharacterName = global::Build.Label(a.gameObject, "Character");
        a.CharacterLevel = global::Build.Label(a.gameObject, "CharacterLevel");
        a.MountName = global::Build.Label(a.gameObject, "Mount");
        a.WeaponName = global::Build.Label(a.gameObject, "Weapon");
        a.PetName = global::Build.Label(a.gameObject, "Pet");
        a.CharacterHighlight = global::Build.Child(a.gameObject, "CharacterHighlight");
        a.MountHighlight = global::Build.Child(a.gameObject, "MountHighlight");
        a.WeaponHighlight = global::Build.Child(a.gameObject, "WeaponHighlight");
        a.PetHighlight = global::Build.Child(a.gameObject, "PetHighlight");
        a.Lock = global::Build.Child(a.gameObject, "Lock");
        a.HitPoint = global::Build.Label(a.gameObject, "HitPoint");
        a.AttackPower = global::Build.Label(a.gameObject, "AttackPower");
        return a;
    }

    /// <summary>
    /// Fills StoreList by member name through Build.Set, so each string here must match a StoreList
    /// member.
    /// </summary>
    static StoreList List(GameObject parent, GameObject templates)
    {
        StoreList list = global::Build.Child(parent, "StoreList", typeof(UIWidget), typeof(StoreList)).GetComponent<StoreList>();
        GameObject scroll = global::Build.Child(list.gameObject, "Scroll", typeof(UIPanel), typeof(UIScrollView));
        // The clip region is centred at 0,0 and spans 1000 by 700 units (x, y, width, height).
        scroll.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 1000f, 700f);
        GameObject grid = global::Build.Child(scroll, "Grid", typeof(UIGrid), typeof(UIWidget));
        // The tile is built under the holder, not under Grid, which starts empty.
        global::Build.Set(list, "StoreItemTemplate", Tile(templates));
        global::Build.Set(list, "Scroll", scroll.GetComponent<UIScrollView>());
        global::Build.Set(list, "Grid", grid.GetComponent<UIGrid>());
        global::Build.Set(list, "ArrowLeft", Sprite(list.gameObject, "ArrowLeft"));
        global::Build.Set(list, "ArrowRight", Sprite(list.gameObject, "ArrowRight"));
        global::Build.Set(list, "ButtonBack", global::Build.Button(list.gameObject, "Back"));
        global::Build.Set(list, "TopBorder", 20f);
        return list;
    }

    // One tile: a click on it calls OnClicked.
    static GameObject Tile(GameObject templates)
    {
        // Rumbler is read back from the UIButtonRumble the Child call added, and a click calls
        // OnClicked on the tile itself.
        StoreItem item = global::Build.Child(templates, "StoreItem", typeof(UIButtonRumble), typeof(StoreItem)).GetComponent<StoreItem>();
        GameObject t = item.gameObject;
        item.Rumbler = t.GetComponent<UIButtonRumble>();
        item.Rumbler.onClick.Add(new EventDelegate(item, "OnClicked"));
        // Eight sprites and four labels, each stored in the StoreItem member of the same name.
        foreach (string name in new[] { "Background", "Lock", "Portrait", "Rare", "Female", "Male", "Status", "Splash" })
        {
            global::Build.Set(item, name, Sprite(t, name));
        }
        foreach (string name in new[] { "PriceTag", "MaxLevel", "AmountOnSale", "Level" })
        {
            global::Build.Set(item, name, global::Build.Label(t, name));
        }
        // The currency sits on the price tag (hiding the tag hides it), the boss icon on the currency.
        UISprite currency = Sprite(t.transform.Find("PriceTag").gameObject, "PriceCurrency");
        // The currency becomes the tile's PriceCurrency; its icon and mask are made under it.
        global::Build.Set(item, "PriceCurrency", currency);
        global::Build.Set(item, "PriceIcon", Sprite(currency.gameObject, "PriceIcon"));
        global::Build.Set(item, "PriceMask", Sprite(currency.gameObject, "PriceMask"));
        // Asteroid receives all three nested stars as one array.
        global::Build.Set(item, "Asteroid", Asteroids(t));
        // Paths are relative to the tile with '/' between levels, so the icon and mask are found
        // through PriceTag and PriceCurrency; the currency itself stays shown.
        Hide(t, "Status", "Splash", "PriceTag/PriceCurrency/PriceIcon", "PriceTag/PriceCurrency/PriceMask");
        return t;
    }

    static ItemDetailPanel Detail(GameObject parent, GameObject templates)
    {
        // The panel carries a WindowDropIn; its object is deactivated at the end, after every
        // field is set.
        ItemDetailPanel d = global::Build.Child(parent, "Detail", typeof(WindowDropIn), typeof(ItemDetailPanel)).GetComponent<ItemDetailPanel>();
        GameObject go = d.gameObject;
        // Attributes, Upgrade, Desc and Sale sit inside the scrolling content; the heights 40, 40
        // and 60 go with those three backgrounds.
        GameObject content = global::Build.Child(go, "Content", typeof(UIPanel), typeof(UIScrollView));
        d.ContentScroll = content.GetComponent<UIScrollView>();
        d.Title = global::Build.Label(go, "Title");
        d.MaxLevel = global::Build.Label(go, "MaxLevel");
        d.AttributeBackground = global::Build.Add<UIWidget>(content, "Attributes");
        d.AttributeHeight = 40;
        d.UpgradeBackground = global::Build.Add<UIWidget>(content, "Upgrade");
        d.UpgradeAttributeHeight = 40;
        d.Desc = global::Build.Label(content, "Desc");
        d.SaleBackground = global::Build.Add<UIWidget>(content, "Sale");
        d.SaleOptionHeight = 60;
        // Hit point and attack power labels stay outside the scroll, on the panel itself.
        d.AttributeHitpoint = global::Build.Label(go, "HitPoint");
        d.AttributeAttackPower = global::Build.Label(go, "AttackPower");

        // Purchase, Equip and Hide get title labels; Cancel has none.
        d.ButtonPurchase = SpriteButton(go, "Purchase", d, "OnButtonPurchase");
        d.ButtonPurchaseTitle = global::Build.Label(d.ButtonPurchase.gameObject, "Label");
        d.ButtonEquip = SpriteButton(go, "Equip", d, "OnButtonEquip");
        d.ButtonEquipTitle = global::Build.Label(d.ButtonEquip.gameObject, "Label");
        d.ButtonHide = SpriteButton(go, "Hide", d, "OnButtonHide");
        d.ButtonHideTitle = global::Build.Label(d.ButtonHide.gameObject, "Label");
        d.ButtonCancel = SpriteButton(go, "Cancel", d, "OnButtonCancel");
        // The price sits on the purchase button and goes with it.
        d.Price = global::Build.Label(d.ButtonPurchase.gameObject, "Price");
        // The currency hangs on the purchase button, its icon and mask hidden at build.
        d.Currency = Sprite(d.ButtonPurchase.gameObject, "Currency");
        d.CurrencyIcon = Sprite(d.Currency.gameObject, "Icon");
        d.CurrencyMask = Sprite(d.Currency.gameObject, "Mask");
        Hide(d.Currency.gameObject, "Icon", "Mask");
        // The upgrade button lives in the Upgrade background inside the scroll, so it scrolls with
        // that content; a click calls OnButtonUpgrade.
        UISprite upgrade = SpriteButton(d.UpgradeBackground.gameObject, "Button", d, "OnButtonUpgrade");
        d.UpgradeButton = upgrade.GetComponent<UIButtonRumble>();
        d.UpgradeLabel = global::Build.Label(upgrade.gameObject, "Label");
        d.UpgradePrice = global::Build.Label(upgrade.gameObject, "Price");

        // Three row templates for the detail panel: a progression row with a meter, a plain
        // attribute label and a row from AttributeRow.
        AttributeProgression progression = global::Build.Add<AttributeProgression>(templates, "AttributeProgression");
        progression.Name = global::Build.Label(progression.gameObject, "Name");
        progression.Meter = Sprite(progression.gameObject, "Meter");
        progression.Number = global::Build.Label(progression.gameObject, "Number");
        d.AttributeProgressionTemplate = progression.gameObject;
        d.AttributeStaticTemplate = global::Build.Label(templates, "Attribute").gameObject;
        d.UpgradeAttributeTemplate = AttributeRow(templates);

        SaleOption option = global::Build.Add<SaleOption>(templates, "SaleOption");
        option.Toggle = global::Build.Child(option.gameObject, "Toggle", typeof(UIToggle), typeof(UIButtonRumble)).GetComponent<UIToggle>();
        // Group 2 keeps sale options exclusive among themselves, apart from the menu's group 1 and
        // the upgrade tabs' group 3.
        option.Toggle.group = 2;
        option.Length = global::Build.Label(option.gameObject, "Length");
        option.Currency = Sprite(option.gameObject, "Currency");
        option.CurrencyIcon = Sprite(option.Currency.gameObject, "Icon");
        option.CurrencyMask = Sprite(option.Currency.gameObject, "Mask");
        option.Price = global::Build.Label(option.gameObject, "Price");
        Hide(option.Currency.gameObject, "Icon", "Mask");
        d.SaleOptionTemplate = option.gameObject;
        go.SetActive(false);
        return d;
    }

    /// <summary>
    /// Reuses the AvatarPanel built in Build instead of making another.
    /// </summary>
    static UpgradePanel Upgrade(GameObject parent, GameObject templates, AvatarPanel avatar)
    {
        UpgradePanel u = global::Build.Add<UpgradePanel>(parent, "UpgradePanel");
        GameObject go = u.gameObject;
        u.AvatarPanel = avatar;
        u.AttributeTemplate = AttributeRow(templates);
        UnlockableDisplay unlockable = global::Build.Child(templates, "Unlockable", typeof(UnlockableDisplay), typeof(UIButtonRumble)).GetComponent<UnlockableDisplay>();
        unlockable.Icon = Sprite(unlockable.gameObject, "Icon");
        unlockable.Level = global::Build.Label(unlockable.gameObject, "Level");
        unlockable.Lock = Sprite(unlockable.gameObject, "Lock");
        // Asteriods gets three slots, filled from the nested stars' UISprite components.
        unlockable.Asteriods = new UISprite[3];
        GameObject[] asteroids = Asteroids(unlockable.gameObject);
        for (int i = 0; i < 3; ++i)
        {
            unlockable.Asteriods[i] = asteroids[i].GetComponent<UISprite>();
        }
        u.UnlockableTemplate = unlockable.gameObject;
        // The level-up effect is another template: a PS child holding a Particles system.
        GameObject effect = global::Build.Child(templates, "LevelUpEffect");
        global::Build.Child(global::Build.Child(effect, "PS"), "Particles", typeof(ParticleSystem));
        u.ParticleEffectTemplate = effect;

        u.Name = global::Build.Label(go, "Name");
        u.MaxLevel = global::Build.Label(go, "MaxLevel");
        GameObject scroll = global::Build.Child(go, "Scroll", typeof(UIPanel), typeof(UIScrollView));
        u.Scroll = scroll.GetComponent<UIScrollView>();
        u.AttributeBackground = Sprite(scroll, "Attributes");
        u.Unlockables = global::Build.Label(scroll, "Unlockables");
        u.UnlockableBackground = global::Build.Add<UIWidget>(scroll, "Unlocks");
        // Fixed layout values: border 10, attribute height 40, unlockable width 100.
        u.AttributeBorder = 10f;
        u.AttributeHeight = 40f;
        u.UnlockableWidth = 100f;
        // Hero, Mastery and Skill share group 3 and call OnToggleCharacter, OnToggleWeapon and
        // OnToggleSkill; only the Hero toggle is stored, the other two only through their icons'
        // tweens.
        u.ToggleCharacter = Toggle(go, "Hero", 3, u, "OnToggleCharacter");
        u.TweenIconCharacter = Icon(u.ToggleCharacter.gameObject);
        u.TweenIconWeapon = Icon(Toggle(go, "Mastery", 3, u, "OnToggleWeapon").gameObject);
        u.TweenIconSkill = Icon(Toggle(go, "Skill", 3, u, "OnToggleSkill").gameObject);
        u.Price = global::Build.Label(go, "Price");
        u.Currency = Sprite(go, "Currency");
        // A null target leaves this button with no click handler here.
        u.ButtonUpgrade = SpriteButton(go, "Upgrade", null, null).GetComponent<UIButtonRumble>();
        u.UpgradeTitle = global::Build.Label(u.ButtonUpgrade.gameObject, "Label");
        // The panel is made inactive once built.
        go.SetActive(false);
        return u;
    }

    // An attribute row: name, from, arrow, to, with its particles.
    static GameObject AttributeRow(GameObject templates)
    {
        // Each call adds a new row under the holder, so Detail and Upgrade each get their own.
        AttributeDisplay row = global::Build.Add<AttributeDisplay>(templates, "AttributeDisplay");
        row.Name = global::Build.Label(row.gameObject, "Name");
        row.From = global::Build.Label(row.gameObject, "From");
        row.Arrow = Sprite(row.gameObject, "Arrow");
        row.To = global::Build.Label(row.gameObject, "To");
        row.Particles = global::Build.Add<ParticleSystem>(row.gameObject, "Particles");
        return row.gameObject;
    }

    /// <summary>
    /// The change handler is the target's method named by string; the group decides which toggles
    /// exclude one another.
    /// </summary>
    static UIToggle Toggle(GameObject parent, string name, int group, MonoBehaviour target, string method)
    {
        UIToggle toggle = global::Build.Add<UIToggle>(parent, name);
        toggle.group = group;
        toggle.onChange.Add(new EventDelegate(target, method));
        return toggle;
    }

    // A tab's icon, which grows while its tab is chosen.
    static TweenScale Icon(GameObject tab)
    {
        // The tween is added disabled.
        TweenScale tween = global::Build.Add<TweenScale>(tab, "Icon");
        tween.enabled = false;
        return tween;
    }

    static UISprite Sprite(GameObject parent, string name)
    {
        return global::Build.Add<UISprite>(parent, name);
    }

    // A sprite with a button (and the collider the panels resize); a click calls target's method.
    static UISprite SpriteButton(GameObject parent, string name, MonoBehaviour target, string method)
    {
        // A null target skips the wiring, so the button gets no click handler.
        GameObject button = global::Build.Child(parent, name, typeof(UISprite), typeof(UIButtonRumble), typeof(BoxCollider));
        if (target != null)
        {
            button.GetComponent<UIButtonRumble>().onClick.Add(new EventDelegate(target, method));
        }
        return button.GetComponent<UISprite>();
    }

    // The three mastery stars, each inside the one before: the code hides only the first to hide
    // them all.
    static GameObject[] Asteroids(GameObject parent)
    {
        // Trace: Asteroid0 goes under parent, Asteroid1 under Asteroid0, Asteroid2 under
        // Asteroid1.
        GameObject[] asteroids = new GameObject[3];
        for (int i = 0; i < 3; ++i)
        {
            asteroids[i] = Sprite(i == 0 ? parent : asteroids[i - 1], "Asteroid" + i).gameObject;
        }
        return asteroids;
    }

    // Children that start hidden until the code shows them.
    static void Hide(GameObject parent, params string[] paths)
    {
        // A missing path makes Find return null and this line throw.
        foreach (string path in paths)
        {
            parent.transform.Find(path).gameObject.SetActive(false);
        }
    }
}
