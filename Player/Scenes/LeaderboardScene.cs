// The "Leaderboard" scene, loaded on top of the Lobby: a throw-away UIRoot
// (Leaderboard.Disposable) holding Leaderboard with its tabs, scrolling board of cards
// (PlayerOnDisplay), pointer and buttons, and its three windows, all starting inactive: the district
// list (AccountList), the friend panel (FriendPanel) and the reward explanation
// (LeaderboardExplanation). Leaderboard moves itself under the Lobby's UIRoot.
using UnityEngine;

public static class LeaderboardScene
{
    public static void Build()
    {
        GameObject disposable = global::Build.UIRoot();
        Leaderboard board = global::Build.Add<Leaderboard>(disposable, "Leaderboard");
        GameObject go = board.gameObject;
        // Stored so Leaderboard can still reach the throw-away root after moving itself out from
        // under it.
        board.Disposable = disposable;

        GameObject scroll = global::Build.Child(go, "Scroll", typeof(UIPanel), typeof(UIScrollView));
        // The clip region is 1280 × 600, centred on the panel. With 320-wide cells (next lines),
        // 1280 / 320 = 4 cards fit across.
        scroll.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 1280f, 600f);
        board.Scroll = scroll.GetComponent<UIScrollView>();
        // UICenterOnChild on the grid re-centres the scroll on a card after a drag.
        board.RootWidget = global::Build.Child(scroll, "Grid", typeof(UIWidget), typeof(UIGrid), typeof(UICenterOnChild)).GetComponent<UIWidget>();
        board.RootWidget.GetComponent<UIGrid>().cellWidth = 320f;

        // The card template sits under Leaderboard, not in the grid, and is inactive. Leaderboard
        // reaches it only through PlayerAtom.
        PlayerOnDisplay card = global::Build.Add<PlayerOnDisplay>(go, "PlayerAtom");
        // Clicked ties a click on the card to PlayerOnDisplay's OnClicked.
        Clicked(card);
        card.Order = global::Build.Label(card.gameObject, "Order");
        card.Level = global::Build.Label(card.gameObject, "Level");
        card.Name = global::Build.Label(card.gameObject, "Name");
        card.Points = global::Build.Label(card.gameObject, "Points");
        card.Avatar = global::Build.Add<UISprite>(card.gameObject, "Avatar");
        card.PortraitRoot = global::Build.Child(card.gameObject, "PortraitRoot").transform;
        card.gameObject.SetActive(false);
        board.PlayerAtom = card.gameObject;

        board.Pointer = global::Build.Child(go, "Pointer", typeof(UISprite), typeof(TweenPosition)).GetComponent<UISprite>();
        board.DistrictIcon = global::Build.Add<UISprite>(go, "DistrictIcon");
        board.DistrictRank = global::Build.Label(go, "DistrictRank");
        // Both tabs are in group 1, so selecting one clears the other. The district tab is the one
        // selected at start.
        Toggle(go, "ToggleDistrict", board, "OnToggleDistrict").value = true;
        Toggle(go, "ToggleFriends", board, "OnToggleFriends");

        AccountList list = global::Build.Add<AccountList>(go, "AccountList");
        // The entry button sits on the board, outside the account list, so it stays clickable
        // while the list is hidden. Its handler is on AccountList.
        board.ButtonAccountList = global::Build.Button(go, "ButtonAccountList", list, "OnButtonEntrance");
        global::Build.Button(list.gameObject, "ButtonClose", list, "OnButtonClose");
        list.ScrollView = global::Build.Child(list.gameObject, "Scroll", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
        AccountListItem item = global::Build.Add<AccountListItem>(list.gameObject, "Item");
        Clicked(item);
        item.Order = global::Build.Label(item.gameObject, "Order");
        item.Name = global::Build.Label(item.gameObject, "Name");
        item.Points = global::Build.Label(item.gameObject, "Points");
        item.Level = global::Build.Label(item.gameObject, "Level");
        item.Avatar = global::Build.Add<UISprite>(item.gameObject, "Avatar");
        item.gameObject.SetActive(false);
        list.ItemTemplate = item.gameObject;
        list.DistrictIcon = global::Build.Add<UISprite>(list.gameObject, "DistrictIcon");
        list.DistrictName = global::Build.Label(list.gameObject, "DistrictName");
        list.Countdown = global::Build.Label(list.gameObject, "Countdown");
        list.LastDistrictIcon = global::Build.Add<UISprite>(list.gameObject, "LastDistrictIcon");
        list.LastDistricIndex = global::Build.Label(list.gameObject, "LastDistrictIndex");
        list.ButtonRewardReceive = global::Build.Button(list.gameObject, "ButtonRewardReceive", list, "OnButtonRewardReceive");
        list.ButtonRewardReceive.gameObject.AddComponent<UISprite>();
        list.RewardReceiveText = global::Build.Label(list.ButtonRewardReceive.gameObject, "Label");
        // The count follows the Rewards array on AccountList. Objects are named from Reward0,
        // matching the index.
        for (int i = 0; i < list.Rewards.Length; ++i)
        {
            GameObject reward = global::Build.Child(list.gameObject, "Reward" + i);
            list.Rewards[i] = new DistrictRewardItem { Root = reward.transform, Icon = global::Build.Add<UISprite>(reward, "Icon"), Text = global::Build.Label(reward, "Text") };
        }

        LeaderboardExplanation explanation = global::Build.Add<LeaderboardExplanation>(go, "LeaderboardExplanation");
        // The explanation window opens from a button inside the account list, not from the board.
        global::Build.Button(list.gameObject, "ButtonExplanation", explanation, "OnButtonEntrance");
        global::Build.Button(explanation.gameObject, "ButtonClose", explanation, "OnButtonClose");
        explanation.Description = global::Build.Label(explanation.gameObject, "Description");
        // Both arrays are created here with three slots, filled by labels Ingot0 to Ingot2 and
        // Mount0 to Mount2.
        explanation.IngotRewards = new UILabel[3];
        explanation.MountRewards = new UILabel[3];
        for (int i = 0; i < 3; ++i)
        {
            explanation.IngotRewards[i] = global::Build.Label(explanation.gameObject, "Ingot" + i);
            explanation.MountRewards[i] = global::Build.Label(explanation.gameObject, "Mount" + i);
        }
        // Span is a widget holding four labels, Title and Amount0 to Amount2. SpanTotalWidth is
        // set to 900 next to it.
        explanation.SpanTemplate = global::Build.Add<UIWidget>(explanation.gameObject, "Span");
        foreach (string name in new[] { "Title", "Amount0", "Amount1", "Amount2" })
        {
            global::Build.Label(explanation.SpanTemplate.gameObject, name);
        }
        explanation.SpanTotalWidth = 900f;

        FriendPanel friends = global::Build.Add<FriendPanel>(go, "FriendPanel");
        board.ButtonAddFriends = global::Build.Button(go, "ButtonAddFriends", friends, "OnButtonEntrance");
        // The rumble starts disabled, and the new-request label starts hidden. Both sit on the
        // add-friends button, which stays on the board.
        board.ButtonAddFriends.gameObject.AddComponent<ContinuousRumbling>().enabled = false;
        board.NewFriendRequest = global::Build.Label(board.ButtonAddFriends.gameObject, "NewFriendRequest");
        board.NewFriendRequest.gameObject.SetActive(false);
        global::Build.Button(friends.gameObject, "ButtonClose", friends, "OnButtonClose");
        global::Build.Button(friends.gameObject, "ButtonAdd", friends, "OnButtonAddByName");
        friends.InputField = global::Build.Add<UIInput>(friends.gameObject, "Input");
        friends.InputField.label = global::Build.Label(friends.InputField.gameObject, "Label");
        friends.Scroll = global::Build.Child(friends.gameObject, "Scroll", typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
        // A prefab asset, not a scene object: FriendPanel never activates its copies.
        friends.FriendRequestItemTemplate = (GameObject)Resources.Load(LobbyPrefabs.FriendRequestItemPath);

        // The three windows are deactivated last, after all their children and fields are set, so
        // each starts hidden but fully wired.
        list.gameObject.SetActive(false);
        explanation.gameObject.SetActive(false);
        friends.gameObject.SetActive(false);
    }

    // A click on the object calls its component's OnClicked.
    static void Clicked(MonoBehaviour target)
    {
        // The string must name a method on the target, so PlayerOnDisplay and AccountListItem each
        // need one called OnClicked.
        target.gameObject.AddComponent<UIButtonRumble>().onClick.Add(new EventDelegate(target, "OnClicked"));
    }

    // A tab of the board's toggle group.
    static UIToggle Toggle(GameObject parent, string name, Leaderboard board, string method)
    {
        UIToggle toggle = global::Build.Add<UIToggle>(parent, name);
        toggle.group = 1;
        // Each tab's change runs the Leaderboard method named by the string: OnToggleDistrict or
        // OnToggleFriends.
        toggle.onChange.Add(new EventDelegate(board, method));
        return toggle;
    }
}
