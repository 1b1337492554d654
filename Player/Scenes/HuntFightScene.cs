// The "HuntFight" scene: the hunt level cards (HuntFight, its ResourcePanel and the HuntOverview
// card template) with the controls' event wiring.
using UnityEngine;

public static class HuntFightScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        HuntFight hunt = global::Build.Add<HuntFight>(root, "HuntFight");
        global::Build.Set(hunt, "LevelsOverviewTemplate", Resources.Load("Scenes/HuntFight/HuntOverview"));
        global::Build.Set(hunt, "LevelsRoot", global::Build.Child(hunt.gameObject, "LevelsRoot").transform);
        global::Build.Set(hunt, "ResourcePanel", Panel(hunt.gameObject));
        global::Build.Button(hunt.gameObject, "ButtonLobby", hunt, "OnButtonLobby");
    }

    // A card: level name, cooldown, reset cost, challenge and reset buttons, five monster icons.
    [Prefab("Scenes/HuntFight/HuntOverview")]
    static GameObject Overview()
    {
        HuntOverview card = global::Build.Add<HuntOverview>(null, "HuntOverview");
        GameObject go = card.gameObject;
        card.Rumbler = go.AddComponent<RumbleRotation>();
        card.Background = global::Build.Add<UISprite>(go, "Background");
        card.Text = global::Build.Label(go, "Text");
        card.LeftTime = global::Build.Label(go, "LeftTime");
        card.ButtonChallenge = global::Build.Button(go, "ButtonChallenge", card, "OnButtonChallenge");
        card.ButtonResetTime = global::Build.Button(go, "ButtonResetTime", card, "OnButtonResetTime");
        card.ResetIngot = global::Build.Label(card.ButtonResetTime.gameObject, "ResetIngot");
        card.Icons = global::Build.Child(go, "Icons").transform;
        for (int i = 1; i <= 5; i++)
        {
            global::Build.Add<UISprite>(card.Icons.gameObject, "Icon" + i);
        }
        return go;
    }

    // The resource bar of the hunt and boss screens.
    public static ResourcePanel Panel(GameObject parent)
    {
        ResourcePanel panel = global::Build.Add<ResourcePanel>(parent, "ResourcePanel");
        panel.Stamina = global::Build.Label(panel.gameObject, "Stamina");
        panel.Coin = global::Build.Label(panel.gameObject, "Coin");
        panel.Ingot = global::Build.Label(panel.gameObject, "Ingot");
        panel.BossStamina = global::Build.Label(panel.gameObject, "BossStamina");
        return panel;
    }
}
