// The "AccountDetails" scene, loaded on top of the Lobby: a throw-away UIRoot
// (AccountDetails.Disposable) holding the profile window (AccountDetails + WindowDropIn) with its
// labels, avatar root and buttons. The window moves itself under the Lobby's UIRoot.
using UnityEngine;

public static class AccountDetailsScene
{
    public static void Build()
    {
        // The UIRoot is stored on the component as Disposable, so AccountDetails can still reach
        // it after the window leaves it.
        GameObject disposable = global::Build.UIRoot();
        GameObject go = global::Build.Child(disposable, "AccountDetails", typeof(AccountDetails), typeof(WindowDropIn));
        AccountDetails d = go.GetComponent<AccountDetails>();
        d.Disposable = disposable;
        d.AvatarRoot = global::Build.Child(go, "AvatarRoot").transform;
        // The close button keeps no field. Each handler is named by string, so it must match a
        // method on AccountDetails: here OnButtonLobby.
        global::Build.Button(go, "ButtonClose", d, "OnButtonLobby");
        d.ButtonFriend = global::Build.Button(go, "ButtonFriend", d, "OnButtonFriend");
        // The unfriend button calls OnButtonRemove, a handler whose name differs from the
        // button's.
        d.ButtonUnfriend = global::Build.Button(go, "ButtonUnfriend", d, "OnButtonRemove");
        d.ButtonRetrieve = global::Build.Button(go, "ButtonRetrieve", d, "OnButtonRetrieve");
        d.ButtonChallenge = global::Build.Button(go, "ButtonChallenge", d, "OnButtonChallenge");
        // Only the challenge button gets a UISprite of its own on top of what Build.Button makes.
        d.ButtonChallenge.gameObject.AddComponent<UISprite>();
        d.LabelFriend = global::Build.Label(go, "LabelFriend");
        // The approve and reject buttons sit under this widget rather than under the window. Both
        // call handlers on AccountDetails.
        d.RequesteeControl = global::Build.Add<UIWidget>(go, "RequesteeControl");
        global::Build.Button(d.RequesteeControl.gameObject, "ButtonApprove", d, "OnButtonApprove");
        global::Build.Button(d.RequesteeControl.gameObject, "ButtonReject", d, "OnButtonReject");
        // From here on, each label's object name matches the AccountDetails field it fills.
        d.Level = global::Build.Label(go, "Level");
        d.Name = global::Build.Label(go, "Name");
        d.LongestStreak = global::Build.Label(go, "LongestStreak");
        d.OngoingPoints = global::Build.Label(go, "OngoingPoints");
        d.BestPoints = global::Build.Label(go, "BestPoints");
        d.WeeklyGames = global::Build.Label(go, "WeeklyGames");
        d.WeeklyWon = global::Build.Label(go, "WeeklyWon");
        d.HistoryGames = global::Build.Label(go, "HistoryGames");
        d.HistoryWon = global::Build.Label(go, "HistoryWon");
        d.HitPoint = global::Build.Label(go, "HitPoint");
        d.AttackPower = global::Build.Label(go, "AttackPower");
    }
}
