/*
 * Drives the hunt and boss screens end to end. Play boots the game against an in-process server,
 * the tests click UI paths and read the lines `look` prints, and extra squad members are Link
 * protocol connections to the same server. Each test checks what the screens show, the client's
 * LocalUser, GameRoom and Squad state, and, through Server.Change, the server's account record.
 * The later tests cover the rules behind the screens: cooldown timing from the PvE records,
 * refusals for too few ingots or too little boss stamina both on screen and over the protocol, and
 * a boss locked above the player's level.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Issue 9, the hunt and boss screens, through the real screens and the stand-in server: hunt levels
// and a hunt start, a cooldown reset, the boss list, squads, the boss fight start;
// then the rules they rest on. Other squad members are plain protocol connections.
public class PveTests
{
    /// <summary>
    /// The bare path is the first hunt card and a #n suffix is the nth, which shows level n. The
    /// first card's cooldown follows PveRecords[2], #2 follows [3] and #3 follows [4], as the
    /// record tests rely on.
    /// </summary>
    const string Cards = "UIRoot/HuntFight/LevelsRoot/HuntOverview(Clone)";
    const string Boss = "UIRoot/BossFight/";
    const string Card = Boss + "BossList/ViewRoot/BossOverview(Clone)/";
    const string Squad = Boss + "Squad/";
    /// <summary>
    /// The message box sits outside UIRoot; OK clicks its confirm button to accept or dismiss it.
    /// </summary>
    const string Box = "MessageBox(Clone)/Frame/";
    const string OK = "click " + Box + "ButtonOK";

    // Clicks the path and waits for the scene.
    static void Open(Play play, string click, string scene)
    {
        // An empty reply means the click was delivered; the scene loads over later frames, hence
        // the wait.
        Assert.Equal("", play.Run("click " + click));
        Assert.True(play.Until(() => Boot.Scene == scene));
    }

    // The match was asked for: "Game" is the level being loaded and the room holds this game.
    static bool Assigned(short gameType)
    {
        // The conditions run in order, so GetLocalGamePlayer is null-tested before its account id
        // is compared with the logged-in account.
        return Blackboard.Instance.NextLevel == "Game" && LocalUser.GameRoom.GetGameType() == gameType
            && LocalUser.GameRoom.GetLocalGamePlayer() != null && LocalUser.GameRoom.GetLocalGamePlayer().mAccountID == LocalUser.Instance.GetAccountID();
    }

    [Fact]
    public void TheHuntScreenListsTheLevelsWithMonstersAndCooldownsAndAChallengeStartsTheHunt()
    {
        using (Play play = new Play())
        {
            play.Hero();
            Open(play, "UIRoot/Lobby/Buttons/ButtonHunt", "HuntFight");
            // Card #3 showing its cooled-down text is the sign that the records have arrived and
            // all cards are filled in.
            Assert.True(play.Until(() => play.Shows(Cards + "#3/LeftTime", "已冷却")));
            string[] look = play.Look("UIRoot/HuntFight/LevelsRoot");
            foreach (string card in new[] { "", "#2", "#3" })
            {
                Assert.Contains(Cards + card + "/Text: 关卡 " + (card == "" ? "1" : card.Substring(1)), look);
                // With no PvE records every card is open: the challenge button shows and the reset
                // button does not.
                Assert.True(play.Active(Cards + card + "/ButtonChallenge") && !play.Active(Cards + card + "/ButtonResetTime"));
            }
            Assert.Contains(Cards + "/Icons/Icon1: [Icon_Pet_Lion]", look);
            Assert.Contains(Cards + "#3/Icons/Icon5: [Icon_Pet_Pheasant]", look);

            play.Run("click " + Cards + "/ButtonChallenge");
            Assert.True(play.Until(() => Assigned((short)Game.GameType.GT_Hunt)));
            // Monster 103 must be among the room's possible spawns for the first hunt level.
            Assert.Contains((ushort)103, LocalUser.GameRoom.GetPotentialSpawns());
            // The first card's challenge stamps record 2 with the start time; the range allows 5 s
            // for the round trip.
            Assert.InRange(LocalUser.Instance.GetPVERecords()[2], Play.Now() - 5, Play.Now());
        }
    }

    // Back on the hunt screen after the hunt (as the result screen's continue goes there).
    static void Rehunt(Play play)
    {
        // Loads the hunt screen directly instead of playing the hunt out. Waiting for card #3's
        // button makes sure the cards are rebuilt.
        Flow.Instance.LoadLevel("HuntFight");
        Assert.True(play.Until(() => Boot.Scene == "HuntFight" && play.Active(Cards + "#3/ButtonChallenge")));
    }

    [Fact]
    public void ResettingAHuntCooldownCostsItsIngotsAfterConfirmationAndTheCardFollowsTheRecord()
    {
        using (Play play = new Play())
        {
            play.Hero();
            Open(play, "UIRoot/Lobby/Buttons/ButtonHunt", "HuntFight");
            play.Run("click " + Cards + "/ButtonChallenge");
            Assert.True(play.Until(() => Assigned((short)Game.GameType.GT_Hunt)));
            Rehunt(play);
            // Record 2 was just stamped, so about 30 minutes remain. Either minute is accepted
            // because the display drops to 29 as soon as any seconds pass.
            Assert.True(play.Until(() => play.Shows(Cards + "/LeftTime", "冷却剩余: 0小时29分钟") || play.Shows(Cards + "/LeftTime", "冷却剩余: 0小时30分钟")));
            // While the card cools down, it swaps its challenge button for the reset button,
            // priced at 10 ingots.
            Assert.True(play.Shows(Cards + "/ButtonResetTime/ResetIngot", "10") && !play.Active(Cards + "/ButtonChallenge"));
            Assert.True(play.Shows("UIRoot/HuntFight/ResourcePanel/Ingot", "10"));

            play.Run("click " + Cards + "/ButtonResetTime");
            // This is checked without waiting: the confirmation box opens on the click itself, and
            // nothing is spent until OK.
            Assert.True(play.Shows(Box + "Content", "确认花费元宝消除重置时间吗。"));
            play.Run(OK);
            Assert.True(play.Until(() => play.Shows(Cards + "/LeftTime", "已冷却") && play.Active(Cards + "/ButtonChallenge")));
            Assert.False(play.Active(Cards + "/ButtonResetTime"));
            // The reset clears the client's record to 0, which turns the card back to cooled-down
            // with its challenge button.
            Assert.Equal(0L, LocalUser.Instance.GetPVERecords()[2]);
            // 10 − 10 leaves no ingots. The panel updates only once the server's reply arrives, so
            // this waits.
            Assert.True(play.Until(() => play.Shows("UIRoot/HuntFight/ResourcePanel/Ingot", "0")));
        }
    }

    [Fact]
    public void TheBossListShowsEachBossWithItsRewardsAndARewardJumpsToItInTheStore()
    {
        using (Play play = new Play())
        {
            // Seven tickets for boss 1 on the server account become the card's OwnAmount.
            play.Hero(a => a.BossTickets[1] = 7);
            Open(play, "UIRoot/Lobby/Buttons/ButtonBossFight", "BossFight");
            Assert.True(play.Until(() => play.Shows(Card + "Name", "子牙")));
            string[] look = play.Look(Card.TrimEnd('/'));
            Assert.Contains(Card + "OwnAmount: 7", look);
            Assert.Contains(Card + "ChallengePrice: 2", look);
            Assert.Contains(Card + "BossIcon: [Icon_Boss_ZiYa]", look);
            Assert.Contains(Card + "Sale1/Icon: [Icon_Mount_HorseGold]", look);
            Assert.Contains(Card + "Sale2/Icon: [Icon_Weapon_BowGold]", look);
            Assert.Contains(Card + "ButtonJoin: [UIStore_ButtonPurchase]", look);
            Assert.False(play.Active(Card + "Lock"));
            // The boss model appears in the avatar panel after the card text, so it gets its own
            // wait.
            Assert.True(play.Until(() => play.Active(Card + "AvatarPanel/AvatarRoot/MonsterZiYaIdle(Clone)")));

            // Only the Sale1 jump is asserted: it must open the store on a line ending in that
            // item's name.
            play.Run("click " + Card + "Sale3/ButtonJump");
            play.Run("click " + Card + "Sale1/ButtonJump");
            Assert.True(play.Until(() => Boot.Scene == "Store" && play.Look().Any(line => line.EndsWith(": 黄金战马"))));
        }
    }

    // A second player, joined to the first squad of boss 1: its join reply and squad id.
    static uint Join(Link member)
    {
        // The join reply reads as error code, boss id, then squad id, in that order.
        member.Send(UserMessage.SquadJoin, (ushort)1);
        BinaryReader join = member.Read(UserMessage.SquadJoin);
        Assert.Equal((ushort)ErrorCode.Succeeded, join.ReadUInt16());
        Assert.Equal(1, join.ReadUInt16());
        return join.ReadUInt32();
    }

    [Fact]
    public void JoiningASquadShowsItsMembersArrivingAndLeavingAndLeavingGoesBackToTheLobby()
    {
        using (Play play = new Play())
        using (Link bee = Link.Player(play, "Bee"))
        using (Link cat = Link.Player(play, "Cat"))
        {
            play.Hero();
            Open(play, "UIRoot/Lobby/Buttons/ButtonBossFight", "BossFight");
            Assert.True(play.Until(() => play.Active(Card + "ButtonJoin")));
            play.Run("click " + Card + "ButtonJoin");
            // With no squad yet for boss 1, the join is refused with a message box, which OK
            // dismisses.
            Assert.True(play.Until(() => play.Shows(Box + "Content", "目前没有可加入的队伍。")));
            play.Run(OK);

            bee.Send(UserMessage.SquadCreate, (ushort)1);
            BinaryReader created = bee.Read(UserMessage.SquadCreate);
            // The create reply starts with the boss id, followed by the new squad id that the hero
            // should end up in.
            Assert.Equal(1, created.ReadUInt16());
            uint squadID = created.ReadUInt32();
            play.Run("click " + Card + "ButtonJoin");
            // The creator keeps the first slot, so the hero, joining second, lands in #2.
            Assert.True(play.Until(() => play.Shows(Squad + "MemberRoot/SquadMember(Clone)#2/Name", "Hero")));
            Assert.Equal(squadID, global::Squad.SquadID);
            string[] look = play.Look(Squad.TrimEnd('/'));
            Assert.Contains(Squad + "BossName: 子牙", look);
            Assert.Contains(Squad + "MemberRoot/SquadMember(Clone)/Name: Bee", look);
            Assert.Contains(Squad + "MemberRoot/SquadMember(Clone)/Level: Lv 1", look);
            Assert.Contains(Squad + "MemberRoot/SquadMember(Clone)#2/Index: 2", look);
            // Inside a squad, the boss list is hidden in favour of the squad panel.
            Assert.False(play.Active(Boss + "BossList/ViewRoot"));

            Assert.Equal(squadID, Join(cat));
            Assert.True(play.Until(() => play.Shows(Squad + "MemberRoot/SquadMember(Clone)#3/Name", "Cat")));
            cat.Send(UserMessage.SquadLeave);
            // Cat's leave removes its slot and leaves the first two.
            Assert.True(play.Until(() => !play.Active(Squad + "MemberRoot/SquadMember(Clone)#3")));
            // Bee's notices come in arrival order: the hero's join, Cat's join, then Cat's leave.
            Assert.Equal(LocalUser.Instance.GetAccountID(), bee.Read(UserMessage.SquadNewMember).ReadUInt32());
            Assert.Equal(cat.Id, bee.Read(UserMessage.SquadNewMember).ReadUInt32());
            Assert.Equal(cat.Id, bee.Read(UserMessage.SquadLeave).ReadUInt32());

            play.Run("click " + Boss + "ButtonLobby");
            // Leaving the screen while in a squad asks first. OK then sends the leave, which Bee
            // sees, and returns to the lobby.
            Assert.True(play.Shows(Box + "Content", "在队伍中, 确认要退出队伍吗?"));
            play.Run(OK);
            Assert.Equal(LocalUser.Instance.GetAccountID(), bee.Read(UserMessage.SquadLeave).ReadUInt32());
            Assert.True(play.Until(() => Boot.Scene == "Lobby"));
        }
    }

    [Fact]
    public void StartingTheBossFightSendsEveryMemberToTheMatch()
    {
        using (Play play = new Play())
        using (Link bee = Link.Player(play, "Bee"))
        {
            play.Hero();
            Open(play, "UIRoot/Lobby/Buttons/ButtonBossFight", "BossFight");
            Assert.True(play.Until(() => play.Active(Card + "ButtonChallenge")));
            play.Run("click " + Card + "ButtonChallenge");
            // Challenging makes a new squad with the hero as its only member.
            Assert.True(play.Until(() => play.Shows(Squad + "MemberRoot/SquadMember(Clone)/Name", "Hero")));
            // 18/20 is a full 20 less the challenge price of 2 shown on the card.
            Assert.True(play.Until(() => play.Shows("UIRoot/BossFight/ResourcePanel/BossStamina", "18/20")));
            Join(bee);
            Assert.True(play.Until(() => play.Active(Squad + "MemberRoot/SquadMember(Clone)#2")));

            play.Run("click " + Squad + "ButtonStart");
            Assert.True(play.Until(() => Assigned((short)Game.GameType.GT_Boss)));
            // The room lists the hero then Bee, in the squad's join order, and holds the single
            // boss monster 201.
            Assert.Equal(new[] { LocalUser.Instance.GetAccountID(), bee.Id }, LocalUser.GameRoom.GetMembers().Values.Select(m => m.mAccountID).ToArray());
            Assert.Equal((ushort)201, LocalUser.GameRoom.GetMonsters().Values.Single());
            // Starting the match clears the client's squad id.
            Assert.Equal(0u, global::Squad.SquadID);
            // Bee, as a squad member, receives its own assignment with the same game type.
            BinaryReader assigned = bee.Read(UserMessage.GameAssigned);
            Assert.Equal((short)Game.GameType.GT_Boss, assigned.ReadInt16());
            assigned.ReadUInt16();
            Assert.Equal(3, assigned.ReadUInt16());
            bee.Send(UserMessage.GameReady);
        }
    }

    [Fact]
    public void AHuntCardShowsTheTimeLeftUntilLastPlayPlusTheLevelCooldownAndOpensWhenItEnds()
    {
        using (Play play = new Play())
        {
            play.Hero(a =>
            {
                // Record 2 is 5 s past a 30-minute cooldown, so the first card is open.
                a.PveRecords[2] = Play.Now() - 1800 - 5;
                // The expected 43 minutes fit a one-hour cooldown: 3600 − 1000 = 2600 s, which is
                // 43 min 20 s shown in whole minutes.
                a.PveRecords[3] = Play.Now() - 1000;
                // This is eight seconds short of a two-hour cooldown. The card shows 0 minutes but
                // stays closed, then opens within the 20 s wait.
                a.PveRecords[4] = Play.Now() - 7200 + 8;
            });
            Open(play, "UIRoot/Lobby/Buttons/ButtonHunt", "HuntFight");
            Assert.True(play.Until(() => play.Shows(Cards + "#2/LeftTime", "冷却剩余: 0小时43分钟")));
            Assert.True(play.Shows(Cards + "/LeftTime", "已冷却") && play.Active(Cards + "/ButtonChallenge"));
            Assert.True(play.Shows(Cards + "#3/LeftTime", "冷却剩余: 0小时0分钟") && !play.Active(Cards + "#3/ButtonChallenge"));
            Assert.True(play.Until(() => play.Shows(Cards + "#3/LeftTime", "已冷却") && play.Active(Cards + "#3/ButtonChallenge")));
            // A card that cooled down by time has no reset button either.
            Assert.False(play.Active(Cards + "#3/ButtonResetTime"));
        }
    }

    [Fact]
    public void TooFewIngotsOrTooLittleBossStaminaIsRefusedOnTheScreenAndByTheServer()
    {
        using (Play play = new Play())
        using (Link bee = Link.Player(play, "Bee"))
        {
            play.Hero(a =>
            {
                // Five ingots are below the 10 a reset costs. Setting record 2 to now keeps the
                // first card cooling, and 1 stamina is below the boss's price of 2.
                a.Ingot = 5;
                a.PveRecords[2] = Play.Now();
                a.BossStamina = 1;
            });
            Open(play, "UIRoot/Lobby/Buttons/ButtonHunt", "HuntFight");
            Assert.True(play.Until(() => play.Active(Cards + "/ButtonResetTime")));
            play.Run("click " + Cards + "/ButtonResetTime");
            play.Run(OK);
            // The refusal replaces the confirmation after OK; the second OK dismisses it.
            Assert.True(play.Shows(Box + "Content", "元宝不足。"));
            play.Run(OK);
            Open(play, "UIRoot/HuntFight/ButtonLobby", "Lobby");
            // Back in the lobby, the client still holds the cooling record and all 5 ingots.
            Assert.True(LocalUser.Instance.GetPVERecords()[2] > 0 && LocalUser.Instance.GetAccount().mPlayerInfo.mIngot == 5);

            Open(play, "UIRoot/Lobby/Buttons/ButtonBossFight", "BossFight");
            Assert.True(play.Until(() => play.Active(Card + "ButtonChallenge")));
            play.Run("click " + Card + "ButtonChallenge");
            Assert.True(play.Shows(Box + "Content", "挑战令牌不足。对战胜利可获得挑战令牌。"));
            // The refused challenge opens no squad panel.
            Assert.False(play.Active(Squad.TrimEnd('/')));

            // The same rules are checked on the server, bypassing the screens. With Bee at 1
            // stamina, the join finding no squad shows that the create made none.
            play.Server.Change("bee", a => a.BossStamina = 1);
            bee.Send(UserMessage.SquadCreate, (ushort)1);
            bee.Send(UserMessage.SquadJoin, (ushort)1);
            Assert.Equal((ushort)ErrorCode.SquadJoinNoneAvailable, bee.Read(UserMessage.SquadJoin).ReadUInt16());
            // Queuing with 2 starts a hunt and stamps record 2, which gives the reset below a
            // cooldown to clear.
            bee.Send(UserMessage.QueueUpPvE, (ushort)2);
            bee.Read(UserMessage.GameAssigned);
            play.Server.Change("bee", a => a.Ingot = 5);
            bee.Send(UserMessage.ResetPVERecord, (ushort)2);
            // The StaminaVerify round trip is sent after the reset, so the record is checked only
            // once the server has answered a later message.
            bee.Send(UserMessage.StaminaVerify);
            bee.Read(UserMessage.UpdateStamina);
            // Ingots are still 5 and record 2 is still set, so the reset was refused.
            play.Server.Change("bee", a => Assert.True(a.Ingot == 5 && a.PveRecords[2] > 0));
        }
    }

    [Fact]
    public void ABossAboveThePlayersLevelIsShownLockedAndCannotBeChallenged()
    {
        // A private copy of data/ keeps the extra row out of the repo's files; the copy is deleted
        // in finally.
        string data = Path.Combine(Path.GetTempPath(), "pve_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        foreach (string file in Directory.GetFiles(Path.Combine(Play.Root, "data")))
        {
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        }
        // Appends a boss row that the test expects as the second card, locked for the new hero and
        // priced at 4.
        File.AppendAllText(Path.Combine(data, "LevelsData.unity3d"), "5 1801 ZiYa 1 201 4 10 3 0 0\n");
        try
        {
            // The copy is handed to the server as an extra setting.
            using (Play play = new Play("data=" + data))
            {
                play.Hero();
                Open(play, "UIRoot/Lobby/Buttons/ButtonBossFight", "BossFight");
                string locked = Card.TrimEnd('/') + "#2/";
                Assert.True(play.Until(() => play.Active(locked + "Lock")));
                Assert.False(play.Active(Card + "Lock"));
                string[] look = play.Look(locked.TrimEnd('/'));
                Assert.Contains(locked + "ChallengePrice: 4", look);
                Assert.Contains(locked + "ButtonChallenge: [UIStore_ButtonCancel]", look);
                Assert.Contains(locked + "ButtonJoin: [UIStore_ButtonCancel]", look);
                // A locked boss's model is drawn at 0.6 alpha.
                Assert.Equal(0.6f, Commands.Find(locked + "AvatarPanel").GetComponent<UIPanel>().alpha);
                play.Run("click " + locked + "ButtonChallenge");
                play.Run("click " + locked + "ButtonJoin");
                // Running look steps another frame, so anything the clicks opened would exist
                // before the check.
                play.Run("look");
                // Neither locked button opened a squad or a message box.
                Assert.False(play.Active(Squad.TrimEnd('/')) || play.Active(Box.TrimEnd('/')));
            }
        }
        finally
        {
            Directory.Delete(data, true);
        }
    }
}
