// The "Lobby" scene: under a UIRoot, Lobby with its buttons and the two
// backgrounds (LobbySceneVisual), ResourcePanel with its refill buttons, StreakDisplay, and the
// MessageQueue of toasts. Lobby loads the Leaderboard scene on top of it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build assembles the whole lobby in one pass and returns nothing; every part is reached later
/// through the fields it fills on Lobby, ResourcePanel, StreakDisplay and MessageQueue.
/// </summary>
public static class LobbyScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        Lobby lobby = global::Build.Add<Lobby>(root, "Lobby");
        // Scenery returns the visual's GameObject, so both lobby fields hold objects, not
        // LobbySceneVisual components.
        lobby.SceneDistrict = Scenery(lobby.gameObject, "SceneDistrict");
        lobby.SceneFriends = Scenery(lobby.gameObject, "SceneFriends");

        GameObject buttons = global::Build.Child(lobby.gameObject, "Buttons");
        // Each name yields an object and a Lobby method named by string: "Hunt" gives ButtonHunt
        // calling OnButtonHunt, so renaming a handler means renaming it here too.
        foreach (string name in new[] { "Play", "BossFight", "Hunt", "Store" })
        {
            global::Build.Button(buttons, "Button" + name, lobby, "OnButton" + name);
        }

        ResourcePanel panel = global::Build.Add<ResourcePanel>(root, "ResourcePanel");
        // Only this panel sets Dynamic; the one built in StoreScene leaves it at its default.
        panel.Dynamic = true;
        panel.Stamina = global::Build.Label(panel.gameObject, "Stamina");
        panel.StaminaCountdown = global::Build.Label(panel.gameObject, "StaminaCountdown");
        panel.Coin = global::Build.Label(panel.gameObject, "Coin");
        panel.Ingot = global::Build.Label(panel.gameObject, "Ingot");
        panel.Level = global::Build.Label(panel.gameObject, "Level");
        panel.Exp = global::Build.Add<UISprite>(panel.gameObject, "Exp");
        panel.HuntPoint = global::Build.Label(panel.gameObject, "HuntPoint");
        panel.BossStamina = global::Build.Label(panel.gameObject, "BossStamina");
        // These buttons sit on the panel yet call Lobby: "Coin" gives ButtonRefillCoin calling
        // OnButtonRefillCoin.
        foreach (string name in new[] { "Stamina", "Coin", "Ingot" })
        {
            global::Build.Button(panel.gameObject, "ButtonRefill" + name, lobby, "OnButtonRefill" + name);
        }

        StreakDisplay streak = global::Build.Add<StreakDisplay>(root, "StreakDisplay");
        // Frame gets a RumbleRotation for the next line to read back; Streak, StreakBreak and
        // Deadline are its children, while Background and ButtonResume stay outside it.
        streak.Frame = global::Build.Child(streak.gameObject, "Frame", typeof(RumbleRotation));
        streak.Rumbler = streak.Frame.GetComponent<RumbleRotation>();
        streak.Background = global::Build.Add<UISprite>(streak.gameObject, "Background");
        streak.Streak = global::Build.Label(streak.Frame, "Streak");
        streak.StreakBreak = global::Build.Add<UISprite>(streak.Frame, "StreakBreak");
        streak.Deadline = global::Build.Label(streak.Frame, "Deadline");
        streak.ButtonResume = global::Build.Button(streak.gameObject, "ButtonResume", lobby, "OnButtonResumeStreak");
        lobby.HideAsOverlapped = new List<GameObject> { buttons, streak.gameObject };

        GameObject toasts = global::Build.Child(root, "MessageQueue", typeof(MessageQueue), typeof(RumblePosition));
        MessageQueue queue = toasts.GetComponent<MessageQueue>();
        // The two points differ only in height, 300 against 500, so the toast starts 200 units
        // above its shown place.
        queue.OnScreen = new Vector3(0f, 300f, 0f);
        queue.OffScreen = new Vector3(0f, 500f, 0f);
        toasts.transform.localPosition = queue.OffScreen;
        queue.Content = global::Build.Label(toasts, "Content");
        // OnButtonOK/OnButtonCancel take the sender; the labels sit on the buttons they name.
        UIButtonRumble ok = global::Build.Button(toasts, "ButtonConfirm");
        // The lambda captures ok, so the handler receives the confirm button's own object as
        // sender; cancel below does the same.
        ok.onClick.Add(new EventDelegate(() => queue.OnButtonOK(ok.gameObject)));
        queue.ButtonConfirm = ok.gameObject.AddComponent<UILabel>();
        UIButtonRumble cancel = global::Build.Button(toasts, "ButtonCancel");
        cancel.onClick.Add(new EventDelegate(() => queue.OnButtonCancel(cancel.gameObject)));
        queue.ButtonCancel = cancel.gameObject.AddComponent<UILabel>();
    }

    // A background with one parallax layer.
    static GameObject Scenery(GameObject parent, string name)
    {
        // A single layer with mCoff 1f is added, so each background has exactly one.
        LobbySceneVisual visual = global::Build.Add<LobbySceneVisual>(parent, name);
        visual.mLayers.Add(new LobbySceneLayer { mTexture = global::Build.Add<UITexture>(visual.gameObject, "Layer"), mCoff = 1f });
        return visual.gameObject;
    }
}
