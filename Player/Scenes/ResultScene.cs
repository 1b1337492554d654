// The "Result" scene: under a UIRoot, "Result" with the scroll (ScrollRoot with
// its two ends), the clipped Window holding the titles, portraits, the PvP, boss and hunt panels and
// the loot table, the Buttons panel (continue, store, lobby, resume streak) with the wallet, and the
// templates of the star burst and the coin tracks.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build creates the result hierarchy once and hands every part to Result or its panels through
/// fields, keeping the reusable pieces (damage row, hunt record, loot row, star burst, track, float
/// text) as templates.
/// </summary>
public static class ResultScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        Result result = global::Build.Add<Result>(root, "Result");
        GameObject go = result.gameObject;
        // Left and Right are plain children of the Scroll panel; only their transforms are kept.
        result.ScrollRoot = global::Build.Add<UIPanel>(go, "Scroll");
        result.ScrollLeft = global::Build.Child(result.ScrollRoot.gameObject, "Left").transform;
        result.ScrollRight = global::Build.Child(result.ScrollRoot.gameObject, "Right").transform;
        result.Window = global::Build.Add<UIPanel>(go, "Window");
        GameObject window = result.Window.gameObject;

        result.TitleOutcome = global::Build.Add<ResultTitleOutcome>(window, "TitleOutcome");
        result.TitleOutcome.Image = global::Build.Add<UISprite>(result.TitleOutcome.gameObject, "Image");
        result.TitleHunt = global::Build.Add<ResultTitleHunt>(window, "TitleHunt");
        result.TitleHunt.StarList = new List<GameObject>();
        // Three stars, each with a Gained child made inactive; StarList holds the star objects, so
        // a Gained mark sits beneath its star.
        for (int i = 0; i < 3; ++i)
        {
            GameObject star = global::Build.Child(result.TitleHunt.gameObject, "Star", typeof(UISprite));
            global::Build.Add<UISprite>(star, "Gained").gameObject.SetActive(false);
            result.TitleHunt.StarList.Add(star);
        }
        result.TitleHunt.TocalScore = global::Build.Label(result.TitleHunt.gameObject, "TotalScore");
        result.PortraitLeft = Portrait(window, "PortraitLeft");
        result.PortraitRight = Portrait(window, "PortraitRight");

        // The chained assignment stores the same component in result.PVPInfo and in the local used
        // to fill its fields.
        ResultPVPInfo pvp = result.PVPInfo = global::Build.Add<ResultPVPInfo>(window, "PVPInfo");
        pvp.Rating = global::Build.Add<UISprite>(pvp.gameObject, "Rating");
        pvp.RatingPlus = global::Build.Add<UISprite>(pvp.gameObject, "RatingPlus");
        pvp.HitRate = global::Build.Label(pvp.gameObject, "HitRate");
        pvp.Outline = global::Build.Add<UIWidget>(pvp.gameObject, "Outline").transform;
        pvp.NumHitPersonHead = global::Build.Label(pvp.gameObject, "PersonHead");
        pvp.NumHitPersonBody = global::Build.Label(pvp.gameObject, "PersonBody");
        pvp.NumHitMountHead = global::Build.Label(pvp.gameObject, "MountHead");
        pvp.NumHitMountBody = global::Build.Label(pvp.gameObject, "MountBody");
        pvp.NumMiss = global::Build.Label(pvp.gameObject, "Miss");

        // Child is given UIWidget and ResultBossInfo together, and GetComponent then fetches the
        // second; the damage row, hunt record, loot info and loot rows follow the same pattern.
        ResultBossInfo boss = result.BossInfo = global::Build.Child(window, "BossInfo", typeof(UIWidget), typeof(ResultBossInfo)).GetComponent<ResultBossInfo>();
        boss.Rating = global::Build.Add<UISprite>(boss.gameObject, "Rating");
        boss.RatingPlus = global::Build.Add<UISprite>(boss.gameObject, "RatingPlus");
        ResultBossDamage damage = global::Build.Child(boss.gameObject, "Damage", typeof(UIWidget), typeof(ResultBossDamage)).GetComponent<ResultBossDamage>();
        damage.Name = global::Build.Label(damage.gameObject, "Name");
        damage.Damage = global::Build.Label(damage.gameObject, "Amount");
        // The single Damage row becomes the template; BossInfo and HuntInfo both use a line
        // interval of -50.
        boss.DamageTemplete = damage.gameObject;
        boss.LineInterval = -50f;

        ResultHuntInfo hunt = result.HuntInfo = global::Build.Add<ResultHuntInfo>(window, "HuntInfo");
        ResultHuntRecord record = global::Build.Child(hunt.gameObject, "Record", typeof(UIWidget), typeof(ResultHuntRecord)).GetComponent<ResultHuntRecord>();
        record.Name = global::Build.Label(record.gameObject, "Name");
        record.Amount = global::Build.Label(record.gameObject, "Amount");
        record.SingleScore = global::Build.Label(record.gameObject, "SingleScore");
        record.TotalScore = global::Build.Label(record.gameObject, "TotalScore");
        hunt.RecordTemplete = record.gameObject;
        hunt.LineInterval = -50f;

        ResultLootInfo loot = result.LootInfo = global::Build.Child(window, "LootInfo", typeof(UIWidget), typeof(ResultLootInfo)).GetComponent<ResultLootInfo>();
        // LootRow returns the ResultLootItem: the template keeps only its object, while Total
        // keeps the component.
        loot.ItemTemplete = LootRow(loot.gameObject, "Row").gameObject;
        loot.Total = LootRow(loot.gameObject, "Total");
        loot.BossStamina = global::Build.Label(loot.gameObject, "BossStamina");
        loot.BossStamina.gameObject.SetActive(false);
        // The arrays are written by index, so ResultLootInfo must already hold ColumnTitle, Icon,
        // BossIcon and Mask arrays of at least two slots, or this throws; Icon sits under its
        // column title, BossIcon and Mask under the icon.
        for (int i = 0; i < 2; ++i)
        {
            loot.ColumnTitle[i] = global::Build.Label(loot.gameObject, "Column" + i);
            loot.Icon[i] = global::Build.Add<UISprite>(loot.ColumnTitle[i].gameObject, "Icon");
            loot.BossIcon[i] = global::Build.Add<UISprite>(loot.Icon[i].gameObject, "BossIcon");
            loot.Mask[i] = global::Build.Add<UISprite>(loot.Icon[i].gameObject, "Mask");
        }

        result.Buttons = global::Build.Add<UIPanel>(go, "Buttons");
        GameObject buttons = result.Buttons.gameObject;
        // Each name gives an object and a Result method by string: "Store" gives ButtonStore
        // calling OnButtonStore; the lookups below depend on these generated names.
        foreach (string name in new[] { "Continue", "Store", "Lobby", "ResumeStreak" })
        {
            global::Build.Button(buttons, "Button" + name, result, "OnButton" + name);
        }
        // The path is "Button" plus "ResumeStreak" from the loop; if either changes, Find returns
        // null and this line throws.
        result.ButtonResumeStreak = buttons.transform.Find("ButtonResumeStreak").GetComponent<UIButtonRumble>();
        // The store text is a child label of the store button, not of the panel.
        result.StoreText = global::Build.Label(buttons.transform.Find("ButtonStore").gameObject, "Label");
        result.AmountIcon = global::Build.Add<UISprite>(buttons, "AmountIcon");
        result.AmountBossIcon = global::Build.Add<UISprite>(buttons, "AmountBossIcon");
        result.AmountMask = global::Build.Add<UISprite>(buttons, "AmountMask");
        result.Amount = global::Build.Label(buttons, "Amount");

        // The template is deactivated only after its Star and PS/Sparks children exist.
        result.ParticleEffectTemplate = global::Build.Child(go, "StarBurst");
        global::Build.Child(result.ParticleEffectTemplate, "Star");
        global::Build.Child(global::Build.Child(result.ParticleEffectTemplate, "PS"), "Sparks", typeof(ParticleSystem));
        result.ParticleEffectTemplate.SetActive(false);
        // Trail and Bomb are particle systems under the track, which is then stored and
        // deactivated like the star burst.
        ShootingStar track = global::Build.Add<ShootingStar>(go, "Track");
        track.Trail = global::Build.Add<ParticleSystem>(track.gameObject, "Trail");
        track.Bomb = global::Build.Add<ParticleSystem>(track.gameObject, "Bomb");
        result.TrackTemplate = track.gameObject;
        track.gameObject.SetActive(false);
        // Only the label's object is kept, and it starts hidden.
        result.FloatTextTemplate = global::Build.Label(go, "FloatText").gameObject;
        result.FloatTextTemplate.SetActive(false);
    }

    /// <summary>
    /// Builds both portraits with the same four parts: name, level, icon and streak label.
    /// </summary>
    static ResultPortrait Portrait(GameObject parent, string name)
    {
        ResultPortrait portrait = global::Build.Add<ResultPortrait>(parent, name);
        portrait.Name = global::Build.Label(portrait.gameObject, "Name");
        portrait.Level = global::Build.Label(portrait.gameObject, "Level");
        portrait.Icon = global::Build.Add<UISprite>(portrait.gameObject, "Icon");
        portrait.Steak = global::Build.Label(portrait.gameObject, "Streak");
        return portrait;
    }

    /// <summary>
    /// Used for the loot template row and for the total row, so both carry Name, Column1 and
    /// Column2.
    /// </summary>
    static ResultLootItem LootRow(GameObject parent, string name)
    {
        ResultLootItem row = global::Build.Child(parent, name, typeof(UIWidget), typeof(ResultLootItem)).GetComponent<ResultLootItem>();
        row.Name = global::Build.Label(row.gameObject, "Name");
        row.Column1 = global::Build.Label(row.gameObject, "Column1");
        row.Column2 = global::Build.Label(row.gameObject, "Column2");
        return row;
    }
}
