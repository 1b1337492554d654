using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Issue 6, the lobby, through the real screens and the stand-in server: entering, Play, resuming a
// streak, the district list and its reward, the friends tab, a profile, the shortcuts, the toasts and
// the chest; then the rules they rest on: stamina regeneration, the reward button, the streak cost.
// A player's state that a match or a week would leave is given with Server.Change.
public class LobbyTests
{
    // A player with a character, made as the client makes one: AccountCreate on the login port,
    // then AccountLoadBasics and InitCharacterSelect on the forward link.
    static void Hero(Play play, string account, string name)
    {
        uint id;
        int port;
        using (Socket login = Connect(play.LoginPort))
        {
            Send(login, UserMessage.AccountCreate, account, "pw");
            BinaryReader transmit = Read(login, UserMessage.AccountTransmit);
            id = transmit.ReadUInt32();
            transmit.ReadBytes(transmit.ReadUInt16());
            port = transmit.ReadInt32();
        }
        using (Socket forward = Connect(port))
        {
            Send(forward, UserMessage.AccountLoadBasics, id);
            Send(forward, UserMessage.InitCharacterSelect, Defines.InitialCharacterMaleKind, name);
            Assert.Equal((ushort)ErrorCode.Succeeded, Read(forward, UserMessage.InitCharacterSelect).ReadUInt16());
        }
    }

    static Socket Connect(int port)
    {
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };
        socket.Connect("127.0.0.1", port);
        return socket;
    }

    static void Send(Socket socket, UserMessage id, params object[] values)
    {
        NetPacket packet = new NetPacket();
        packet.Push((ushort)id);
        foreach (object value in values)
        {
            if (value is ushort) packet.Push((ushort)value);
            else if (value is uint) packet.Push((uint)value);
            else packet.Push((string)value);
        }
        packet.UpdateHeader();
        socket.Send(packet.Base, 0, packet.Size, SocketFlags.None);
    }

    // The body of the next message with this id.
    static BinaryReader Read(Socket socket, UserMessage id)
    {
        BinaryReader reader = new BinaryReader(new NetworkStream(socket));
        while (true)
        {
            BinaryReader body = new BinaryReader(new MemoryStream(reader.ReadBytes(reader.ReadUInt16() - 2)));
            if (body.ReadUInt16() == (ushort)id)
            {
                return body;
            }
        }
    }

    // Logs in through the login screen and waits for the lobby with its board.
    static void Lobby(Play play, string account)
    {
        Assert.True(play.Until(() => Boot.Scene == "StarterLevel"));
        play.Run("type UIRoot/Scroll/Login/InputAccount " + account);
        play.Run("type UIRoot/Scroll/Login/InputPassword pw");
        play.Run("click UIRoot/Scroll/Login/ButtonLogin");
        Assert.True(play.Until(() => Commands.Find("UIRoot/Leaderboard/Scroll/Grid/PlayerAtom(Clone)") != null));
    }

    static GameServer.Account Account(Play play, string login)
    {
        GameServer.Account account = null;
        play.Server.Change(login, a => account = a);
        return account;
    }

    static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    static string[] Look(Play play)
    {
        return play.Run("look").Split('\n');
    }

    static bool Shows(Play play, string path, string text)
    {
        return Look(play).Contains(path + ": " + text);
    }

    // The texts of the active labels at this path (siblings of one name counted as one), in order.
    static string[] Texts(Play play, string path)
    {
        return Look(play).Select(l => Regex.Replace(l, @"#\d+/", "/")).Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2)).ToArray();
    }

    static LocalUser User
    {
        get { return SingletonMonoBehavior<LocalUser>.Instance; }
    }

    const string Panel = "UIRoot/ResourcePanel/";
    const string Board = "UIRoot/Leaderboard/";
    const string Card = Board + "Scroll/Grid/PlayerAtom(Clone)/";
    const string List = Board + "AccountList/";
    const string Box = "MessageBox(Clone)/Frame/";
    const string Details = "UIRoot/AccountDetails/";

    [Fact]
    public void EnteringTheLobbyLoadsTheAccountTheDistrictAndTheContactsAndShowsResourcesAndTheBoard()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            Hero(play, "rival", "Rival");
            uint rival = Account(play, "rival").Id;
            play.Server.Change("rival", a => a.Points = 50);
            play.Server.Change("hero", a => { a.Exp = 5; a.Contacts[rival] = Defines.ContactStatus.Friended; });
            Lobby(play, "hero");
            Assert.True(play.Until(() => Texts(play, Card + "Name").Length == 2));
            Assert.Equal(new[] { "Rival", "Hero" }, Texts(play, Card + "Name"));
            Assert.Equal(new[] { "50", "0" }, Texts(play, Card + "Points"));
            Assert.True(Shows(play, Board + "DistrictRank", "Gold战区"));
            Assert.True(Shows(play, Panel + "Stamina", "5/10"));
            Assert.Matches("^(4:5[0-9]|5:00)$", Texts(play, Panel + "StaminaCountdown")[0]);
            Assert.True(Shows(play, Panel + "Coin", "1000") && Shows(play, Panel + "Ingot", "10") && Shows(play, Panel + "Level", "lv.1"));
            Assert.Equal(5f / AccountLevelUpDataManager.GetExperience(1), Commands.Find(Panel + "Exp").GetComponent<UISprite>().fillAmount);
            Assert.Equal(Account(play, "hero").Items.Count, User.GetInventory().GetItems().Count);
            Assert.Equal(2, LocalUser.District.GetAccounts().Count);
            Assert.Equal(rival, LocalUser.ContactMgr.GetContacts().Single().mDetails.mAccountID);
        }
    }

    [Fact]
    public void PlayGoesToTheRoomWithStaminaAndSaysNotEnoughStaminaWithNone()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            play.Server.Change("hero", a => { a.Stamina = 0; a.StaminaConsumeTime = Now(); });
            Lobby(play, "hero");
            play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
            Assert.True(play.Until(() => Shows(play, Box + "Content", "体力不足。")));
            Assert.True(Shows(play, Panel + "Stamina", "0/10"));
            play.Run("click " + Box + "ButtonOK");

            // Five minutes later one point has come back.
            play.Server.Change("hero", a => a.StaminaConsumeTime -= Defines.StaminaRegenTime);
            play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
            Assert.True(play.Until(() => Blackboard.Instance.NextLevel == "Room"));
            Assert.Equal(1, User.GetAccount().mPlayerInfo.mStamina);
        }
    }

    [Fact]
    public void ABrokenStreakIsResumedForItsCostInIngotsAndRefusedWithTooFew()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            play.Server.Change("hero", a => { a.Streak = -6; a.StreakDeadline = Now() + 3600; });
            Lobby(play, "hero");
            Assert.True(Shows(play, "UIRoot/StreakDisplay/Frame/Streak", "6连胜"));
            play.Run("click UIRoot/StreakDisplay/ButtonResume");
            Assert.True(play.Until(() => Shows(play, Box + "Content", "元宝不足。")));

            play.Server.Change("hero", a => a.Streak = -5);
            play.Boot();
            Lobby(play, "hero");
            play.Run("click UIRoot/StreakDisplay/ButtonResume");
            Assert.True(play.Until(() => Shows(play, Box + "Content", "消耗 10 元宝来恢复连胜纪录？")));
            play.Run("click " + Box + "ButtonOK");
            Assert.True(play.Until(() => Shows(play, "UIRoot/StreakDisplay/Frame/Streak", "5连胜") && Shows(play, Panel + "Ingot", "0")));
            Assert.Null(Commands.Find("UIRoot/StreakDisplay/ButtonResume"));
            Assert.Equal(5, Account(play, "hero").Streak);
        }
    }

    [Fact]
    public void TheDistrictListCountsDownAndTheRewardOfTheLastDistrictIsClaimedOnceAndExplained()
    {
        using (Play play = new Play("district=5"))
        {
            Hero(play, "hero", "Hero");
            Lobby(play, "hero");
            long week = LocalUser.District.GetNextGenerationTime();
            play.Run("click " + Board + "ButtonAccountList");
            Assert.True(Shows(play, List + "DistrictName", "Gold战区") && Shows(play, List + "Scroll/Item(Clone)/Name", "Hero"));
            Assert.True(play.Until(() => Texts(play, List + "Countdown")[0].StartsWith("00:00:0")));

            // The week ends: first place in a rank-1 district.
            Assert.True(play.Until(() => LocalUser.District.GetNextGenerationTime() != week));
            Assert.True(play.Until(() => Shows(play, List + "LastDistrictIndex", "1")));
            Assert.Equal(new[] { "Hero" }, Texts(play, List + "Scroll/Item(Clone)/Name"));
            Assert.Equal(new[] { "100", "7天", "5000" }, Texts(play, List + "Reward0/Text").Concat(Texts(play, List + "Reward1/Text")).Concat(Texts(play, List + "Reward2/Text")));
            play.Run("click " + List + "ButtonRewardReceive");
            Assert.True(play.Until(() => Shows(play, List + "ButtonRewardReceive/Label", "已领取")));
            Assert.True(play.Until(() => Shows(play, Panel + "Ingot", "110") && Shows(play, Panel + "Coin", "6000")));
            Assert.Equal(1, User.GetInventory().GetItems().Values.OfType<Costume>().Single().GetKind());

            play.Run("click " + List + "ButtonExplanation");
            Assert.True(play.Until(() => Shows(play, Board + "LeaderboardExplanation/Description", TextDataManager.GetData(50500))));
            Assert.Equal(new[] { "20", "50", "100" }, Enumerable.Range(0, 3).Select(i => Texts(play, Board + "LeaderboardExplanation/Ingot" + i)[0]));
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
                Hero(play, name.ToLower(), name);
            }
            play.Server.Change("hero", a =>
            {
                a.Contacts[Account(play, "pal").Id] = Defines.ContactStatus.Friended;
                a.Contacts[Account(play, "fan").Id] = Defines.ContactStatus.Requestee;
                a.Contacts[Account(play, "idol").Id] = Defines.ContactStatus.Requester;
            });
            Lobby(play, "hero");
            play.Run("click " + Board + "ToggleFriends");
            Assert.True(play.Until(() => Texts(play, Card + "Name").Length == 2));
            Assert.Equal(new[] { "Hero", "Pal" }, Texts(play, Card + "Name").OrderBy(n => n));
            Assert.True(Shows(play, Board + "ButtonAddFriends/NewFriendRequest", "1"));
            Assert.Null(Commands.Find(Board + "ButtonAccountList"));

            play.Run("click " + Board + "ButtonAddFriends");
            Assert.Equal(new[] { "Fan", "Idol" }, Texts(play, Board + "FriendPanel/Scroll/Request(Clone)/Name").OrderBy(n => n));
            Assert.NotNull(Commands.Find(Board + "FriendPanel/Scroll/Request(Clone)/ButtonApprove"));
            Assert.NotNull(Commands.Find(Board + "FriendPanel/Scroll/Request(Clone)#2/ButtonRetrieve"));
        }
    }

    [Fact]
    public void APlayersProfileOpensFromTheBoardWithItsStatsAndCloses()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            Hero(play, "rival", "Rival");
            play.Server.Change("rival", a => { a.Points = 50; a.BestPoints = 80; a.LongestStreak = 4; a.WeeklyGames = 3; a.WeeklyWon = 2; a.HistoryGames = 9; a.HistoryWon = 6; });
            Lobby(play, "hero");
            Assert.True(play.Until(() => Texts(play, Card + "Name").FirstOrDefault() == "Rival"));
            play.Run("click " + Card.TrimEnd('/'));
            Assert.True(play.Until(() => Shows(play, Details + "HistoryWon", "6胜")));
            Assert.True(Shows(play, Details + "Name", "Rival") && Shows(play, Details + "Level", "lv 1") && Shows(play, Details + "LongestStreak", "4连胜"));
            Assert.True(Shows(play, Details + "OngoingPoints", "50") && Shows(play, Details + "BestPoints", "80"));
            Assert.True(Shows(play, Details + "WeeklyGames", "3战") && Shows(play, Details + "WeeklyWon", "2胜") && Shows(play, Details + "HistoryGames", "9战"));
            Assert.NotNull(Commands.Find(Details + "ButtonFriend"));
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
            Hero(play, "hero", "Hero");
            Lobby(play, "hero");
            var shortcuts = new[]
            {
                ("Lobby/Buttons/ButtonStore", "Store", Store.Category.Character),
                ("ResourcePanel/ButtonRefillStamina", "Store", Store.Category.Stamina),
                ("ResourcePanel/ButtonRefillCoin", "Store", Store.Category.Coin),
                ("ResourcePanel/ButtonRefillIngot", "Store", Store.Category.Ingot),
            };
            foreach (var (button, level, category) in shortcuts)
            {
                Blackboard.Instance.NextLevel = null;
                Commands.Run("click UIRoot/" + button);
                Assert.Equal(level, Blackboard.Instance.NextLevel);
                Assert.Equal(category, typeof(Store).GetField("mDefaultCategory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
            }
            Commands.Run("click UIRoot/Lobby/Buttons/ButtonHunt");
            Assert.Equal("HuntFight", Blackboard.Instance.NextLevel);
            Commands.Run("click UIRoot/Lobby/Buttons/ButtonBossFight");
            Assert.Equal("BossFight", Blackboard.Instance.NextLevel);
            Assert.True(play.Until(() => Boot.Scene == "LevelLoader"));
        }
    }

    [Fact]
    public void AToastSlidesInAndOutAndTheChestCountsItsRewardIntoTheWallet()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            Hero(play, "snob", "Snob");
            play.Server.Change("hero", a => a.Contacts[Account(play, "snob").Id] = Defines.ContactStatus.Rejected);
            Lobby(play, "hero");
            Transform toast = Commands.Find("UIRoot/MessageQueue").transform;
            Assert.True(play.Until(() => Shows(play, "UIRoot/MessageQueue/Content", "Snob拒绝了你的好友请求。")));
            Assert.Null(Commands.Find("UIRoot/MessageQueue/ButtonConfirm"));
            Assert.True(play.Until(() => toast.localPosition == toast.GetComponent<MessageQueue>().OnScreen));
            Assert.True(play.Until(() => toast.localPosition == toast.GetComponent<MessageQueue>().OffScreen, 30));
            Assert.Empty(LocalUser.ContactMgr.GetContacts());

            Chest chest = Chest.Show();
            Assert.Equal("UIRoot", chest.transform.parent.name);
            StateMachine states = new StateMachine();
            states.PushState(chest.StateTriggering(300, 200));
            Assert.True(play.Until(() => { states.Update(); return Shows(play, "UIRoot/Chest(Clone)/Rewards", "300"); }));
            Assert.True(Shows(play, "UIRoot/Chest(Clone)/Wallet", "500"));
            Assert.True(play.Until(() => { states.Update(); return Shows(play, "UIRoot/Chest(Clone)/Wallet", "1000"); }));
            Assert.True(play.Until(() => { states.Update(); return chest.GetComponent<UIPanel>().alpha == 0f; }));
        }
    }

    static int Seconds(string countdown)
    {
        return countdown.Length == 0 ? 0 : int.Parse(countdown.Split(':')[0]) * 60 + int.Parse(countdown.Split(':')[1]);
    }

    [Fact]
    public void TheResourcePanelAndTheServerRegenerateStaminaAlike()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            Lobby(play, "hero");
            // stamina, seconds since consumed → stamina shown, seconds to the next point
            foreach (var (stamina, ago, shown, next) in new[] { (5, 650, 7, 250), (0, 10, 0, 290), (9, 301, 10, 0), (3, 4000, 10, 0) })
            {
                DataStructure.Account.PlayerInfo info = User.GetAccount().mPlayerInfo;
                info.mStamina = (ushort)stamina;
                info.mStaminaConsumeTime = Now() - ago;
                Assert.True(play.Until(() => Shows(play, Panel + "Stamina", shown + "/10")));
                Assert.InRange(Seconds(Texts(play, Panel + "StaminaCountdown")[0]), next - 2, next + 1);

                play.Server.Change("hero", a => { a.Stamina = (ushort)stamina; a.StaminaConsumeTime = Now() - ago; });
                info.mStaminaConsumeTime = 0;
                User.VerifyStamina(null);
                Assert.True(play.Until(() => info.mStaminaConsumeTime != 0));
                Assert.Equal(shown, info.mStamina);
                Assert.True(Shows(play, Panel + "Stamina", shown + "/10"));
                Assert.InRange(Seconds(Texts(play, Panel + "StaminaCountdown")[0]), next - 2, next + 1);
            }
        }
    }

    [Fact]
    public void TheRewardButtonIsEnabledOnlyWhileARewardIsDueAndTheServerPaysItOnce()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            Lobby(play, "hero");
            play.Run("click " + Board + "ButtonAccountList");
            UIButtonRumble button = Commands.Find(List + "ButtonRewardReceive").GetComponent<UIButtonRumble>();
            Assert.False(button.isEnabled);
            Commands.Find(List.TrimEnd('/')).GetComponent<AccountList>().OnButtonRewardReceive();
            play.Until(() => false, 0.5f);
            Assert.Equal(1000UL, Account(play, "hero").Coin);

            // Twelfth in a rank-2 district: the coins of places 11 to 50.
            play.Server.Change("hero", a => { a.LastDistrict = 12; a.LastDistrictRank = 2; a.RewardReceived = false; });
            play.Boot();
            Lobby(play, "hero");
            play.Run("click " + Board + "ButtonAccountList");
            button = Commands.Find(List + "ButtonRewardReceive").GetComponent<UIButtonRumble>();
            Assert.True(button.isEnabled);
            Assert.Equal(new[] { "1500" }, Texts(play, List + "Reward0/Text").Concat(Texts(play, List + "Reward1/Text")));
            play.Run("click " + List + "ButtonRewardReceive");
            Assert.True(play.Until(() => !button.isEnabled && Shows(play, List + "ButtonRewardReceive/Label", "已领取")));
            Commands.Find(List.TrimEnd('/')).GetComponent<AccountList>().OnButtonRewardReceive();
            play.Until(() => false, 0.5f);
            Assert.Equal(2500UL, User.GetAccount().mPlayerInfo.mCoin);
            Assert.Equal(2500UL, Account(play, "hero").Coin);
        }
    }

    [Fact]
    public void TheServerResumesAStreakOnlyForTwoOfItsOwnIngotsPerLostGame()
    {
        using (Play play = new Play())
        {
            Hero(play, "hero", "Hero");
            play.Server.Change("hero", a => { a.Streak = -2; a.StreakDeadline = Now() + 3600; });
            Lobby(play, "hero");
            foreach (ulong held in new ulong[] { 3, 4 })
            {
                play.Server.Change("hero", a => a.Ingot = held);
                play.Run("click UIRoot/StreakDisplay/ButtonResume");
                Assert.True(play.Until(() => Shows(play, Box + "Content", "消耗 4 元宝来恢复连胜纪录？")));
                play.Run("click " + Box + "ButtonOK");
                play.Until(() => false, 0.5f);
            }
            Assert.Equal(0UL, Account(play, "hero").Ingot);
            Assert.Equal(2, Account(play, "hero").Streak);
            Assert.True(Shows(play, "UIRoot/StreakDisplay/Frame/Streak", "2连胜") && Shows(play, Panel + "Ingot", "6"));
        }
    }
}
