/*
 * Plays the Room and the PvP match against the server's bot, then the result screen. ToRoom makes
 * and logs in the hero through play.Hero and presses Play. ToMatch goes on from there: it waits
 * for the bot "Huntress", readies, and waits for Play.InMatch. The change argument edits the
 * hero's server account before login. Match reads the hero's current server match through
 * Server.Change, so tests can both set its fields, such as lives, end time and next bot shot, and
 * poll them. Options passed to Play, such as "bot=", "room=" and "clock=", set the server's
 * behaviour for the test.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 10, the Room and the PvP match to the result screen, through the real screens and the
// stand-in server's bot; then the rules the match rests on.
public class MatchTests
{
    const string Room = "UIRoot/Room/";

    // A player "hero" with the male character, made through the protocol, logged in through the
    // login screen, in the lobby, then Play to the room.
    static void ToRoom(Play play, Action<GameServer.Account> change = null)
    {
        play.Hero(change);
        play.Run("click UIRoot/Lobby/Buttons/ButtonPlay");
        Assert.True(play.Until(() => Boot.Scene == "Room"));
    }

    // From the lobby through the room into a loaded match (LoadGame applied).
    static void ToMatch(Play play, Action<GameServer.Account> change = null)
    {
        ToRoom(play, change);
        Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Huntress")));
        play.Run("click " + Room + "PanelRoom/Ready");
        Assert.True(play.Until(Play.InMatch));
    }

    static GameServer.Match Match(Play play)
    {
        GameServer.Match match = null;
        // Change hands over the hero's server account. The lambda only captures its match, so
        // nothing is altered.
        play.Server.Change("hero", a => match = a.Match);
        return match;
    }

    [Fact]
    public void TheRoomShowsTheBotCountsDownTakesTheSkillsAndStartsTheMatch()
    {
        using (Play play = new Play("room=1"))
        {
            // Skill level 1 makes the special arrows available to pick in the room.
            ToRoom(play, a => a.SkillLevel = 1);
            Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Huntress")));
            Assert.True(play.Shows(Room + "PanelRoom/LocalName", "Hero"));
            Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/TimeLeft", "28")));
            // Not readied in time: GameEnd returns the room to waiting, and it queues up again.
            Assert.True(play.Until(() => play.Look().Any(l => l.StartsWith(Room + "PanelRoom/Waitting: Waiting"))));
            Assert.True(play.Until(() => Commands.Find(Room + "PanelRoom/Ready") != null));
            play.Run("click " + Room + "PanelRoom/ItemSelects/Arrow");
            // The fourth item in the list is the poison arrow, picked for the arrow slot. The
            // third is then picked for the combat item.
            Assert.True(play.Shows(Room + "ItemListPanel/ItemList/Item(Clone)#3/Name", "毒箭"));
            play.Run("click " + Room + "ItemListPanel/ItemList/Item(Clone)#3");
            play.Run("click " + Room + "PanelRoom/ItemSelects/CombatItem");
            play.Run("click " + Room + "ItemListPanel/ItemList/Item(Clone)#2");
            Assert.True(play.Until(() => play.Run("look " + Room + "PanelRoom/ItemSelects").Contains("CombatItem/Icon: [Icon_Food]")));
            Assert.Contains("Arrow/Icon: [Icon_PoisonArrow]", play.Run("look " + Room + "PanelRoom/ItemSelects"));
            play.Run("click " + Room + "PanelRoom/Ready");
            Assert.True(play.Until(() => Boot.Scene == "Game"));
            // The choices reach the account: combat item 1 and arrow 201.
            Assert.Equal((1, 201), (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCombatItem, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mArrow));
        }
    }

    [Fact]
    public void TheMatchLoadsTheArtBuildsTheBotAndAppliesTheServersStats()
    {
        using (Play play = new Play("bot=0"))
        {
            ToMatch(play);
            GameEnemy bot = Game.Instance.GetEnemy(1);
            // The client must use the server's numbers: 650 life for the player, 590 for the bot,
            // and a dodge value of 11 on the bot's EnemyShift.
            Assert.Equal(650u, Game.Instance.GamePlayer.GetMaxLife());
            Assert.Equal(590u, bot.GetLife());
            Assert.Equal(11f, bot.GetOnlyObject().GetComponentInChildren<EnemyShift>().DodgeValue);
            Assert.NotNull(Commands.Find("UIRoot/Game/CameraWorld/Enemy1/EnemyObject(Clone)/Player(Clone)"));
            Assert.True(play.Shows("UIRoot/Game/CameraWorld/Enemy1/EnemyObject(Clone)/HP/Name", "Huntress"));
        }
    }

    // A mount with a single lane: once in, the bot shifts about it, and its moves throw nothing.
    [Fact]
    public void ABotOnAOneLaneMountStillShifts()
    {
        using (Play play = new Play("bot=0"))
        {
            ToRoom(play);
            // Mount 11's data is changed between Room and Ready, so the match loads with one lane.
            MountDataManager.GetData(11).mSpaceNumber = 1;
            Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Huntress")));
            play.Run("click " + Room + "PanelRoom/Ready");
            Assert.True(play.Until(Play.InMatch));
            GameEnemy bot = Game.Instance.GetEnemy(1);
            // The test waits until the bot is riding and centred before capturing errors, so only
            // its later moves are checked.
            Assert.True(play.Until(() => bot.GetState() == GameEnemy.EnemyState.ES_RIDING && bot.GetOnlyObject().transform.localPosition.x == 0f));
            System.IO.StringWriter errors = new System.IO.StringWriter();
            System.IO.TextWriter before = Console.Error;
            // Console.Error is redirected to catch errors written while the bot shifts. finally
            // restores it even if the wait fails.
            Console.SetError(errors);
            try
            {
                Assert.True(play.Until(() => bot.GetOnlyObject().transform.localPosition.x != 0f));
            }
            finally
            {
                Console.SetError(before);
            }
            Assert.DoesNotContain("EnemyShift", errors.ToString());
        }
    }

    [Fact]
    public void AShotAtTheBotIsAnsweredWithItsDamageAndTheSpecialArrowsUsesAndAKillWins()
    {
        using (Play play = new Play("bot=0"))
        {
            ToMatch(play, a => { a.SkillLevel = 1; a.Arrow = 201; });
            GameEnemy bot = Game.Instance.GetEnemy(1);
            GameServer.Fighter me = Match(play).Sides[0], other = Match(play).Sides[1];
            play.Shoot(true);
            Assert.True(play.Until(() => bot.GetLife() < 590));
            // Damage is checked only loosely, between half the minimum and twice the maximum
            // attack of the hero's side.
            Assert.InRange(590 - (int)bot.GetLife(), me.MinAttack / 2, me.MaxAttack * 2);
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame/Amount", "2")));
            // Within its cooldown the arrow can't be armed (its frame's collider is off); a plain shot keeps its uses.
            Assert.Equal("collider disabled: UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame", play.Run("hold UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame"));
            play.Shoot();
            Assert.True(play.Until(() => me.Shots == 2));
            // The second shot was plain: the server counts two shots but only one use of arrow
            // 201.
            Assert.Equal(1, me.Used[201]);
            // The poison's Dot ticks land on the bot, not on the shooter.
            Assert.True(play.Until(() => Match(play).Dots == 0 && bot.GetLife() == other.Life));
            Assert.Equal(650u, Game.Instance.GamePlayer.GetLife());
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame/Amount", "2")));
            // The bot is left with 1 life, so the next hit kills it and ends the match as a win.
            play.Server.Change("hero", a => a.Match.Sides[1].Life = 1);
            play.Shoot();
            Assert.True(play.Until(() => bot.GetLife() == 0));
            Assert.True(Match(play).Over);
            Assert.True(play.Until(() => Boot.Scene == "Result"));
            Assert.True(play.Until(() => play.Run("look UIRoot/Result/Window/TitleOutcome").Contains("[UIBattle_Win]")));
            // The hero started without a streak, so the win shows a streak of 1.
            Assert.True(play.Shows("UIRoot/Result/Window/PortraitLeft/Streak", "1连胜"));
        }
    }

    [Fact]
    public void TheBotShootsBackTheHealthBarFallsAndItsKillLoses()
    {
        // Unlike "bot=0", this option makes the bot hit the hero.
        using (Play play = new Play("bot=0.2"))
        {
            ToMatch(play);
            GamePlayer me = Game.Instance.GamePlayer;
            Assert.True(play.Until(() => me.GetLife() < 650));
            // The yellow fill is life over 650, compared to three decimal places.
            Assert.Equal(me.GetLife() / 650f, Commands.Find("UIRoot/Game/HealthBar/Yellow").GetComponent<UISprite>().fillAmount, 3);
            // The hero is left with 1 life, so the bot's next hit kills it.
            play.Server.Change("hero", a => a.Match.Sides[0].Life = 1);
            // The player enters its ending state and the health bar is removed before the result
            // scene.
            Assert.True(play.Until(() => me.GetState() == GamePlayer.PlayerState.PS_ENDING && Commands.Find("UIRoot/Game/HealthBar") == null));
            Assert.True(play.Until(() => Boot.Scene == "Result"));
            Assert.True(play.Until(() => play.Run("look UIRoot/Result/Window/TitleOutcome").Contains("[UIBattle_Lose]")));
        }
    }

    [Fact]
    public void TheCombatItemHealsOnceAndAPickedDropHeals()
    {
        using (Play play = new Play("bot=0.2"))
        {
            // Combat item 1 heals 100 once.
            ToMatch(play, a => a.CombatItem = 1);
            GamePlayer me = Game.Instance.GamePlayer;
            GameServer.Fighter side = Match(play).Sides[0];
            Assert.True(play.Until(() => me.GetLife() < 500));
            // Pushing the bot's next shot to the far future stops its fire, so the hero's life can
            // settle and match the server's.
            play.Server.Change("hero", a => a.Match.NextBot = DateTime.MaxValue);
            Assert.True(play.Until(() => me.GetLife() == side.Life, 5));
            uint life = me.GetLife();
            play.Run("click UIRoot/Game/CombatItemBar");
            // The heal is applied on both sides: the client's life and the server fighter's life
            // both rise by 100.
            Assert.True(play.Until(() => me.GetLife() == life + 100 && side.Life == life + 100));
            // The item is used up and its bar is removed.
            Assert.True(play.Until(() => Commands.Find("UIRoot/Game/CombatItemBar") == null));
            play.Shoot();
            Assert.True(play.Until(() => Commands.Find("UIRoot/Game/Drop(Clone)") != null));
            play.Run("press UIRoot/Game/Drop(Clone)");
            // A hit leaves a drop, and picking it up heals beyond the item's 100, with the
            // server's life kept equal.
            Assert.True(play.Until(() => me.GetLife() > life + 100 && me.GetLife() == side.Life));
            Assert.True(play.Until(() => Commands.Find("UIRoot/Game/Drop(Clone)") == null));
        }
    }

    [Fact]
    public void TheEndWaitsForTheDeathAndTheReportAppliesItsRewardsAndTheButtonsLeadOn()
    {
        using (Play play = new Play("bot=0.2"))
        {
            // Starting from 90 exp and a streak of 2 lets the report show a level-up and a broken
            // streak.
            ToMatch(play, a => { a.Exp = 90; a.Streak = 2; });
            play.Server.Change("hero", a => a.Match.Sides[0].Life = 1);
            Assert.True(play.Until(() => Match(play).Over));
            // The report is in (its rewards applied), and the death sequence still plays.
            DataStructure.Account.PlayerInfo info = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo;
            // The report's 30 coins are added to the starting 1000 while the death sequence still
            // plays.
            Assert.True(play.Until(() => info.mCoin == 1030));
            float end = Time.time + 3f;
            // Three seconds after the report the scene is still Game: the result waits for the
            // death to finish.
            play.Until(() => Time.time > end);
            Assert.Equal("Game", Boot.Scene);
            Assert.True(play.Until(() => Commands.Find("UIRoot/LevelUpEffect(Clone)") != null));
            Assert.True(play.Until(() => Boot.Scene == "Result"));
            GameServer.Account server = play.Account("hero");
            // The report takes the hero to level 2, with 10 exp left over, and the server holds
            // the same values.
            Assert.Equal((1030ul, (ushort)2, 10u), (info.mCoin, info.mLevel, info.mExp));
            Assert.Equal((server.Coin, server.Level, server.Exp), (info.mCoin, info.mLevel, info.mExp));
            Assert.True(play.Until(() => play.Shows("UIRoot/Result/Window/LootInfo/Total/Column2", "30")));
            Assert.True(play.Shows("UIRoot/Result/Window/PortraitLeft/Streak", "2连胜终结"));
            play.Run("click UIRoot/Result/Buttons/ButtonResumeStreak");
            // Resuming a broken streak of 2 costs 4, twice the cost of 2 for a streak of 1 in the
            // lobby test.
            Assert.True(play.Shows("MessageBox(Clone)/Frame/Content", "消耗 4 元宝来恢复连胜纪录？"));
            play.Run("click MessageBox(Clone)/Frame/ButtonOK");
            // The server restores the streak of 2, and the client's 10 ingots drop by 4 to 6.
            Assert.True(play.Until(() => server.Streak == 2 && info.mIngot == 6));
            play.Run("click UIRoot/Result/Buttons/ButtonContinue");
            Assert.True(play.Until(() => Boot.Scene == "Room"));
        }
    }

    [Fact]
    public void WhenTheClockRunsOutTheLowerLifeDiesByDied()
    {
        // With "clock=3" the match ends on time within seconds.
        using (Play play = new Play("bot=0", "clock=3"))
        {
            ToMatch(play, a => a.Streak = 1);
            // The bot is given 100 life, lower than the hero's, so the clock's end kills the bot
            // and the hero wins.
            play.Server.Change("hero", a => a.Match.Sides[1].Life = 100);
            Assert.True(play.Until(() => Boot.Scene == "Result"));
            Assert.True(play.Until(() => play.Run("look UIRoot/Result/Window/TitleOutcome").Contains("[UIBattle_Win]")));
            // The win extends the starting streak of 1 to 2.
            Assert.True(play.Shows("UIRoot/Result/Window/PortraitLeft/Streak", "2连胜"));
        }
    }

    // 59.2 seconds left reads a whole minute, not 0:00.
    [Fact]
    public void TheClockRoundsUpToTheWholeMinute()
    {
        using (Play play = new Play("bot=0", "clock=60"))
        {
            ToMatch(play);
            // With a 60-second clock, a part-elapsed first second still reads 1:00. The display
            // then reaches 0:59.
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/Clock/Time", "1:00")));
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/Clock/Time", "0:59")));
        }
    }

    [Fact]
    public void TheAxesPanTheCamera()
    {
        using (Play play = new Play("bot=0"))
        {
            ToMatch(play);
            // Let go after a steady aim, the camera drops the aim's wave shake and rests on its offset.
            play.Shoot();
            play.Look();
            // After the shot, the camera has dropped its aim shake and rests at x 0, y −42.
            Vector3 at = Game.Instance.Camera.transform.localPosition;
            Assert.Equal((0f, -42f), (at.x, at.y));
            play.Run("axis Horizontal -1");
            // The axes pan the camera opposite to their sign: Horizontal −1 drives the offset
            // percent to +1, and +1 drives it to −1.
            Assert.True(play.Until(() => Game.Instance.Camera.GetOffsetPercent().x >= .99f));
            play.Run("axis Horizontal 1");
            Assert.True(play.Until(() => Game.Instance.Camera.GetOffsetPercent().x <= -.99f));
            // The axis is reset to 0 so that no input is left held.
            play.Run("axis Horizontal 0");
        }
    }
}
