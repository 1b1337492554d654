/*
 * Drives the lobby through its real screens. Each test creates accounts with Link.Create, sets the
 * server's copy of a player with play.Server.Change, enters with play.Lobby, acts with play.Run or
 * Commands.Run, and polls labels with play.Until, Shows and Texts. Order matters: a Change made
 * before play.Lobby is what the client loads on entry. A later Change reaches the client only
 * through a request it makes, such as a button press or VerifyStamina, or through play.Boot
 * followed by play.Lobby again. Assertions compare three things: the visible text, LocalUser's
 * state and the server's account from play.Account.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Issue 6, the lobby, through the real screens and the stand-in server: entering, Play, resuming a
// streak, the district list and its reward, the friends tab, a profile, the shortcuts, the toasts;
// then the rules they rest on: stamina regeneration, the reward button, the streak cost.
// A player's state that a match or a week would leave is given with Server.Change.
public class LobbyTests
{
    // The texts of the active labels at this path (siblings of one name counted as one), in order.
    static string[] Texts(Play play, string path)
    {
        // Look yields lines of the form "path: text". The regex drops a "#digits" index that is
        // followed by a slash, so for the path "X/Item(Clone)/Name" the line
        // "X/Item(Clone)#2/Name: Pal" becomes "X/Item(Clone)/Name: Pal" and yields "Pal". An index
        // on the last segment stays, because the pattern needs the slash after it. Substring skips
        // the path plus ": ", which is why path.Length + 2 is used.
        return play.Look().Select(l => Regex.Replace(l, @"#\d+/", "/")).Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2)).ToArray();
    }

    const string Panel = "UIRoot/ResourcePanel/";
    const string Board = "UIRoot/Leaderboard/";
    /// <summary>
    /// One row template of the board's grid. With Texts it reads that field of every cloned row at
    /// once, in screen order.
    /// </summary>
    const string Card = Board + "Scroll/Grid/PlayerAtom(Clone)/";
    const string List = Board + "AccountList/";
    const string Box = "MessageBox(Clone)/Frame/";
    const string Details = "UIRoot/AccountDetails/";

    [Fact]
    public void EnteringTheLobbyLoadsTheAccountTheDistrictAndTheContactsAndShowsResourcesAndTheBoard()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            Link.Create(play, "Rival");
            uint rival = play.Account("rival").Id;
            play.Server.Change("rival", a => a.Points = 50);
            // The Rival gets 50 points and the hero none, so the board must list Rival above Hero.
            // The Rival is also made the hero's friend, so the contact list loads exactly one
            // entry.
            play.Server.Change("hero", a => { a.Exp = 5; a.Contacts[rival] = Defines.ContactStatus.Friended; });
            play.Lobby("hero");
            // The board fills after entering, so the test waits for both rows before reading their
            // order.
            Assert.True(play.Until(() => Texts(play, Card + "Name").Length == 2));
            Assert.Equal(new[] { "Rival", "Hero" }, Texts(play, Card + "Name"));
            Assert.Equal(new[] { "50", "0" }, Texts(play, Card + "Points"));
            Assert.True(play.Shows(Board + "DistrictRank", "黄金战区"));
            Assert.True(play.Shows(Panel + "Stamina", "5/10"));
            // The stamina regenerates one point per Defines.StaminaRegenTime, which the stamina
            // test treats as 300 seconds. The countdown therefore reads 5:00 just after
            // consumption, and the regex allows up to ten seconds to pass before it is read.
            Assert.Matches("^(4:5[0-9]|5:00)$", Texts(play, Panel + "StaminaCountdown")[0]);
            Assert.True(play.Shows(Panel + "Coin", "1000") && play.Shows(Panel + "Ingot", "10") && play.Shows(Panel + "Level", "lv.1"));
            // The experience bar's fill is current exp over the level's requirement: 5 divided by
            // GetExperience(1).
            Assert.Equal(5f / AccountLevelUpDataManager.GetExperience(1), Commands.Find(Panel + "Exp").GetComponent<UISprite>().fillAmount);
            // Only the count of items is compared, so this checks that the whole server inventory
            // arrived, not the contents of each item.
            Assert.Equal(play.Account("hero").Items.Count, LocalUser.Instance.GetInventory().GetItems().Count);
            Assert.Equal(2, LocalUser.District.GetAccounts().Count);
            Assert.Equal(rival, LocalUser.ContactMgr.GetContacts().Single().mDetails.mAccountID);
        }
    }

    [Fact]
    public void PlayGoesToTheRoomWithStaminaAndSaysNotEnoughStaminaWithNone()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            // With the consume time set to now, no point has come back yet, so Play must refuse.
            play.Server.Change("hero", a => { a.Stamina = 0; a.StaminaConsumeTime = Play.Now(); });
            play.Lobby("hero");
            play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
            Assert.True(play.Until(() => play.Shows(Box + "Content", "体力不足。")));
            Assert.True(play.Shows(Panel + "Stamina", "0/10"));
            play.Run("click " + Box + "ButtonOK");

            // Five minutes later one point has come back.
            play.Server.Change("hero", a => a.StaminaConsumeTime -= Defines.StaminaRegenTime);
            play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
            Assert.True(play.Until(() => Blackboard.Instance.NextLevel == "Room"));
            // The client's own stamina reads 1 once the Room is next, which shows the server's
            // regenerated point reached it.
            Assert.Equal(1, LocalUser.Instance.GetAccount().mPlayerInfo.mStamina);
        }
    }

    [Fact]
    public void ABrokenStreakIsResumedForItsCostInIngotsAndRefusedWithTooFew()
    {
        using (Play play = new Play("bot=0", "streak=600"))
        {
            Link.Create(play, "Hero");
            play.Server.Change("hero", a => a.Ingot = 1);
            play.Lobby("hero");
            // A match from the lobby that the clock ends (the side given 1 life loses), back to the lobby.
            void PlayMatch(int loser)
            {
                play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
                Assert.True(play.Until(() => play.Shows("UIRoot/Room/PanelRoom/RemoteName", "Huntress")));
                play.Run("click UIRoot/Room/PanelRoom/Ready");
                Assert.True(play.Until(Play.InMatch));
                play.Server.Change("hero", a => { a.Match.Sides[loser].Life = 1; a.Match.Ends = DateTime.UtcNow; });
                Assert.True(play.Until(() => Boot.Scene == "Result"));
                play.Run("click UIRoot/Result/Buttons/ButtonLobby");
                // After both a win and a loss the display still reads a streak of 1: after the
                // loss it is the broken streak that can be resumed.
                Assert.True(play.Until(() => play.Shows("UIRoot/StreakDisplay/Frame/Streak", "1连胜")));
            }
            // Side 1 loses, so the hero wins and starts a streak of 1 with a fresh deadline.
            PlayMatch(1);
            string deadline = Texts(play, "UIRoot/StreakDisplay/Frame/Deadline")[0];
            // The deadline counts down from the 600 seconds given by "streak=600", so it reads
            // 00:10:00 or a moment less.
            Assert.Matches("^00:(10:00|09:[0-5][0-9])$", deadline);
            // The deadline has the fixed "hh:mm:ss" width, so an ordinal string comparison orders
            // it like a time: the later reading must be smaller.
            Assert.True(play.Until(() => string.CompareOrdinal(Texts(play, "UIRoot/StreakDisplay/Frame/Deadline")[0], deadline) < 0));
            // There is no Resume button while the streak is unbroken.
            Assert.Null(Commands.Find("UIRoot/StreakDisplay/ButtonResume"));
            // Side 0 loses this time, breaking the streak.
            PlayMatch(0);
            play.Run("click UIRoot/StreakDisplay/ButtonResume");
            // The hero holds 1 ingot and the cost of resuming is 2, so the client refuses with a
            // message.
            Assert.True(play.Until(() => play.Shows(Box + "Content", "元宝不足。")));

            // Only the server's count changes, so the client is rebooted and logged in again to
            // load the 2 ingots.
            play.Server.Change("hero", a => a.Ingot = 2);
            play.Boot();
            play.Lobby("hero");
            play.Run("click UIRoot/StreakDisplay/ButtonResume");
            Assert.True(play.Until(() => play.Shows(Box + "Content", "消耗 2 元宝来恢复连胜纪录？")));
            play.Run("click " + Box + "ButtonOK");
            // Paying leaves 2 − 2 = 0 ingots and restores the streak of 1.
            Assert.True(play.Until(() => play.Shows("UIRoot/StreakDisplay/Frame/Streak", "1连胜") && play.Shows(Panel + "Ingot", "0")));
            Assert.Null(Commands.Find("UIRoot/StreakDisplay/ButtonResume"));
            Assert.Equal(1, play.Account("hero").Streak);
        }
    }

    [Fact]
    public void TheDistrictListCountsDownAndTheRewardOfTheLastDistrictIsClaimedOnceAndExplained()
    {
        // With "district=5", the district's week lasts seconds rather than days: the countdown
        // soon reads "00:00:0…".
        using (Play play = new Play("district=5"))
        {
            Link.Create(play, "Hero");
            play.Lobby("hero");
            // The current end of the week is kept so the test can tell when the next one has been
            // generated.
            long week = LocalUser.District.GetNextGenerationTime();
            play.Run("click " + Board + "ButtonAccountList");
            Assert.True(play.Shows(List + "DistrictName", "黄金战区") && play.Shows(List + "Scroll/Item(Clone)/Name", "Hero"));
            Assert.True(play.Until(() => Texts(play, List + "Countdown")[0].StartsWith("00:00:0")));

            // The week ends: first place in a rank-1 district.
            Assert.True(play.Until(() => LocalUser.District.GetNextGenerationTime() != week));
            // The hero is alone in its district, so it finished first. The last district's index
            // shows 1.
            Assert.True(play.Until(() => play.Shows(List + "LastDistrictIndex", "1")));
            Assert.Equal(new[] { "Hero" }, Texts(play, List + "Scroll/Item(Clone)/Name"));
            // The rewards for first place in a rank-1 district: 100 ingots, a 7-day item and 5000
            // coins, read from the three reward slots in order.
            Assert.Equal(new[] { "100", "7天", "5000" }, Texts(play, List + "Reward0/Text").Concat(Texts(play, List + "Reward1/Text")).Concat(Texts(play, List + "Reward2/Text")));
            play.Run("click " + List + "ButtonRewardReceive");
            Assert.True(play.Until(() => play.Shows(List + "ButtonRewardReceive/Label", "已领取")));
            // The rewards are added to the starting 10 ingots and 1000 coins: 110 and 6000.
            Assert.True(play.Until(() => play.Shows(Panel + "Ingot", "110") && play.Shows(Panel + "Coin", "6000")));
            // The 7-day reward arrives as the one Costume in the inventory, of kind 1.
            Assert.Equal(1, LocalUser.Instance.GetInventory().GetItems().Values.OfType<Costume>().Single().GetKind());

            play.Run("click " + List + "ButtonExplanation");
            Assert.True(play.Until(() => play.Shows(Board + "LeaderboardExplanation/Description", TextDataManager.GetData(50500))));
            // Each ingot label is read by its own numbered name, so the order is fixed by index 0
            // to 2.
            Assert.Equal(new[] { "20", "50", "100" }, Enumerable.Range(0, 3).Select(i => Texts(play, Board + "LeaderboardExplanation/Ingot" + i)[0]));
            // The first span is the template and the rest are its clones, so the two queries are
            // joined to get all three place ranges in order.
            Assert.Equal(new[] { "1 ~ 10名", "11 ~ 50名", "51 ~ 100名" }, Texts(play, Board + "LeaderboardExplanation/Span/Title").Concat(Texts(play, Board + "LeaderboardExplanation/Span(Clone)/Title")));
        }
    }

    [Fact]
    public void TheFriendsTabShowsFriendsAndThePanelListsPendingRequests()
    {
        using (Play play = new Play())
        {
            foreach (string name in new[] { "Hero", "Pal", "Fan", "Idol" })
            {
                Link.Create(play, name);
            }
            // Pal becomes a friend, while Fan and Idol hold the two request statuses. The friends
            // tab must show only Pal, and the request panel only the other two.
            play.Server.Change("hero", a =>
            {
                a.Contacts[play.Account("pal").Id] = Defines.ContactStatus.Friended;
                a.Contacts[play.Account("fan").Id] = Defines.ContactStatus.Requestee;
                a.Contacts[play.Account("idol").Id] = Defines.ContactStatus.Requester;
            });
            play.Lobby("hero");
            play.Run("click " + Board + "ToggleFriends");
            Assert.True(play.Until(() => Texts(play, Card + "Name").Length == 2));
            // The friends tab lists the hero beside its friend. OrderBy makes the check
            // independent of row order.
            Assert.Equal(new[] { "Hero", "Pal" }, Texts(play, Card + "Name").OrderBy(n => n));
            // The badge counts one of the two pending requests, not both.
            Assert.True(play.Shows(Board + "ButtonAddFriends/NewFriendRequest", "1"));
            // The district list's button is hidden on the friends tab.
            Assert.Null(Commands.Find(Board + "ButtonAccountList"));

            play.Run("click " + Board + "ButtonAddFriends");
            Assert.Equal(new[] { "Fan", "Idol" }, Texts(play, Board + "FriendPanel/Scroll/Request(Clone)/Name").OrderBy(n => n));
            // One request row offers Approve and the other, under index #2, offers Retrieve,
            // matching the two request directions.
            Assert.NotNull(Commands.Find(Board + "FriendPanel/Scroll/Request(Clone)/ButtonApprove"));
            Assert.NotNull(Commands.Find(Board + "FriendPanel/Scroll/Request(Clone)#2/ButtonRetrieve"));
        }
    }

    [Fact]
    public void APlayersProfileOpensFromTheBoardWithItsStatsAndCloses()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            Link.Create(play, "Rival");
            // Each stat gets a distinct value, so every label checked below can only have come
            // from its own field.
            play.Server.Change("rival", a => { a.Points = 50; a.BestPoints = 80; a.LongestStreak = 4; a.WeeklyGames = 3; a.WeeklyWon = 2; a.HistoryGames = 9; a.HistoryWon = 6; });
            play.Lobby("hero");
            // Rival has the most points, so it heads the board and the first row's click opens its
            // profile.
            Assert.True(play.Until(() => Texts(play, Card + "Name").FirstOrDefault() == "Rival"));
            // TrimEnd removes the trailing slash from Card so the click targets the row itself.
            play.Run("click " + Card.TrimEnd('/'));
            Assert.True(play.Until(() => play.Shows(Details + "HistoryWon", "6胜")));
            Assert.True(play.Shows(Details + "Name", "Rival") && play.Shows(Details + "Level", "lv 1") && play.Shows(Details + "LongestStreak", "4连胜"));
            Assert.True(play.Shows(Details + "OngoingPoints", "50") && play.Shows(Details + "BestPoints", "80"));
            Assert.True(play.Shows(Details + "WeeklyGames", "3战") && play.Shows(Details + "WeeklyWon", "2胜") && play.Shows(Details + "HistoryGames", "9战"));
            Assert.NotNull(Commands.Find(Details + "ButtonFriend"));
            // The lobby's buttons are gone while the profile is open, and come back when it
            // closes.
            Assert.True(play.Until(() => Commands.Find("UIRoot/Lobby/Buttons") == null));

            play.Run("click " + Details + "ButtonClose");
            Assert.True(play.Until(() => Commands.Find(Details.TrimEnd('/')) == null));
            Assert.NotNull(Commands.Find("UIRoot/Lobby/Buttons"));
        }
    }

    [Fact]
    public void TheShortcutsAskForTheStoreWithItsCategoryAndForTheHuntAndBossScreens()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            play.Lobby("hero");
            var shortcuts = new[]
            {
                ("Lobby/Buttons/ButtonStore", "Store", Store.Category.Character),
                ("ResourcePanel/ButtonRefillStamina", "Store", Store.Category.Stamina),
                ("ResourcePanel/ButtonRefillCoin", "Store", Store.Category.Coin),
                ("ResourcePanel/ButtonRefillIngot", "Store", Store.Category.Ingot),
            };
            foreach (var (button, level, category) in shortcuts)
            {
                // Cleared before every click so that each assertion sees only the level set by
                // that click.
                Blackboard.Instance.NextLevel = null;
                Commands.Run("click UIRoot/" + button);
                Assert.Equal(level, Blackboard.Instance.NextLevel);
                // Store keeps its category in a private static field, read here by reflection.
                // Each button must set both the next level and its own category.
                Assert.Equal(category, typeof(Store).GetField("mDefaultCategory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            }
            Commands.Run("click UIRoot/Lobby/Buttons/ButtonHunt");
            Assert.Equal("HuntFight", Blackboard.Instance.NextLevel);
            Commands.Run("click UIRoot/Lobby/Buttons/ButtonBossFight");
            Assert.Equal("BossFight", Blackboard.Instance.NextLevel);
            // After these requests the client moves to the LevelLoader scene.
            Assert.True(play.Until(() => Boot.Scene == "LevelLoader"));
        }
    }

    [Fact]
    public void AToastSlidesInAndOut()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            Link.Create(play, "Snob");
            // A Rejected status produces a notice that the named player refused the hero's
            // request.
            play.Server.Change("hero", a => a.Contacts[play.Account("snob").Id] = Defines.ContactStatus.Rejected);
            play.Lobby("hero");
            Transform toast = Commands.Find("UIRoot/MessageQueue").transform;
            Assert.True(play.Until(() => play.Shows("UIRoot/MessageQueue/Content", "Snob拒绝了你的好友请求。")));
            // The toast has no confirm button; it leaves by itself.
            Assert.Null(Commands.Find("UIRoot/MessageQueue/ButtonConfirm"));
            Assert.True(play.Until(() => toast.localPosition == toast.GetComponent<MessageQueue>().OnScreen));
            // The second argument lengthens the wait, allowing time for the toast to stay on
            // screen and slide back out.
            Assert.True(play.Until(() => toast.localPosition == toast.GetComponent<MessageQueue>().OffScreen, 30));
            // The rejected contact is shown as a toast but not kept as a contact.
            Assert.Empty(LocalUser.ContactMgr.GetContacts());
        }
    }

    static int Seconds(string countdown)
    {
        // Turns "m:ss" into seconds, for example "4:10" → 4 × 60 + 10 = 250. An empty countdown,
        // shown at full stamina, counts as 0.
        return countdown.Length == 0 ? 0 : int.Parse(countdown.Split(':')[0]) * 60 + int.Parse(countdown.Split(':')[1]);
    }

    [Fact]
    public void TheResourcePanelAndTheServerRegenerateStaminaAlike()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            play.Lobby("hero");
            // stamina, seconds since consumed → stamina shown, seconds to the next point
            foreach (var (stamina, ago, shown, next) in new[] { (5, 650, 7, 250), (0, 10, 0, 290), (9, 301, 10, 0), (3, 4000, 10, 0) })
            {
                DataStructure.Account.PlayerInfo info = LocalUser.Instance.GetAccount().mPlayerInfo;
                // First only the client's copy is set, so the panel must work out regeneration
                // alone.
                info.mStamina = (ushort)stamina;
                info.mStaminaConsumeTime = Play.Now() - ago;
                Assert.True(play.Until(() => play.Shows(Panel + "Stamina", shown + "/10")));
                // The range allows for seconds that pass between setting the time and reading the
                // label.
                Assert.InRange(Seconds(Texts(play, Panel + "StaminaCountdown")[0]), next - 2, next + 1);

                // Then the same case is set on the server. The client's consume time is zeroed so
                // that the wait below ends only when the server's verified values have replaced
                // it.
                play.Server.Change("hero", a => { a.Stamina = (ushort)stamina; a.StaminaConsumeTime = Play.Now() - ago; });
                info.mStaminaConsumeTime = 0;
                LocalUser.Instance.VerifyStamina(null);
                Assert.True(play.Until(() => info.mStaminaConsumeTime != 0));
                // The server's count equals what the panel worked out alone, so both sides use the
                // same regeneration rule.
                Assert.Equal(shown, info.mStamina);
                Assert.True(play.Shows(Panel + "Stamina", shown + "/10"));
                Assert.InRange(Seconds(Texts(play, Panel + "StaminaCountdown")[0]), next - 2, next + 1);
            }
        }
    }

    // A second resource panel beside the lobby's: a change shows on both.
    [Fact]
    public void AChangeShowsOnEveryResourcePanelOnScreen()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            play.Lobby("hero");
            // The copy is placed under UIRoot beside the lobby's panel.
            GameObject copy = (GameObject)UnityEngine.Object.Instantiate(Commands.Find("UIRoot/ResourcePanel"));
            GameUtility.SetParent(copy.transform, Commands.Find("UIRoot").transform);
            LocalUser.Instance.ModifyCoin(234);
            // 1000 starting coins + 234 = 1234 must show on both panels.
            Assert.True(play.Until(() => play.Shows(Panel + "Coin", "1234") && play.Shows("UIRoot/ResourcePanel(Clone)/Coin", "1234")));
        }
    }

    [Fact]
    public void TheRewardButtonIsEnabledOnlyWhileARewardIsDueAndTheServerPaysItOnce()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            play.Lobby("hero");
            play.Run("click " + Board + "ButtonAccountList");
            UIButtonRumble button = Commands.Find(List + "ButtonRewardReceive").GetComponent<UIButtonRumble>();
            // A new player has no reward due, so the button starts disabled.
            Assert.False(button.isEnabled);
            // The handler is called directly, around the disabled button. The server must still
            // pay nothing, so the coins stay at 1000.
            Commands.Find(List.TrimEnd('/')).GetComponent<AccountList>().OnButtonRewardReceive();
            // The condition is never true, so this only waits half a second for any server reply.
            play.Until(() => false, 0.5f);
            Assert.Equal(1000UL, play.Account("hero").Coin);

            // Twelfth in a rank-2 district: the coins of places 11 to 50.
            play.Server.Change("hero", a => { a.LastDistrict = 12; a.LastDistrictRank = 2; a.RewardReceived = false; });
            play.Boot();
            play.Lobby("hero");
            play.Run("click " + Board + "ButtonAccountList");
            button = Commands.Find(List + "ButtonRewardReceive").GetComponent<UIButtonRumble>();
            Assert.True(button.isEnabled);
            // Only the coin slot has text: 1500 for places 11 to 50.
            Assert.Equal(new[] { "1500" }, Texts(play, List + "Reward0/Text").Concat(Texts(play, List + "Reward1/Text")));
            play.Run("click " + List + "ButtonRewardReceive");
            Assert.True(play.Until(() => !button.isEnabled && play.Shows(List + "ButtonRewardReceive/Label", "已领取")));
            // The handler is called again after the claim. The coins stay at 1000 + 1500 = 2500 on
            // both the client and the server.
            Commands.Find(List.TrimEnd('/')).GetComponent<AccountList>().OnButtonRewardReceive();
            play.Until(() => false, 0.5f);
            Assert.Equal(2500UL, LocalUser.Instance.GetAccount().mPlayerInfo.mCoin);
            Assert.Equal(2500UL, play.Account("hero").Coin);
        }
    }

    [Fact]
    public void TheServerResumesAStreakOnlyForTwoOfItsOwnIngotsPerLostGame()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            // A streak of −2 with an hour left to resume. The cost shown is 4.
            play.Server.Change("hero", a => { a.Streak = -2; a.StreakDeadline = Play.Now() + 3600; });
            play.Lobby("hero");
            // First the server holds 3 ingots and must refuse. Then it holds 4, pays, and ends at
            // 0.
            foreach (ulong held in new ulong[] { 3, 4 })
            {
                play.Server.Change("hero", a => a.Ingot = held);
                play.Run("click UIRoot/StreakDisplay/ButtonResume");
                Assert.True(play.Until(() => play.Shows(Box + "Content", "消耗 4 元宝来恢复连胜纪录？")));
                play.Run("click " + Box + "ButtonOK");
                play.Until(() => false, 0.5f);
            }
            Assert.Equal(0UL, play.Account("hero").Ingot);
            Assert.Equal(2, play.Account("hero").Streak);
            // The panel reads 6, the client's own 10 − 4. The server judged only by its own count,
            // so with 3 held the client's 10 did not help.
            Assert.True(play.Shows("UIRoot/StreakDisplay/Frame/Streak", "2连胜") && play.Shows(Panel + "Ingot", "6"));
        }
    }
}
