/*
 * Plays hunts and boss fights through the client's screens with Play, and checks the rules behind
 * them by speaking the protocol directly through Link. Play is built with option strings (hunt,
 * spawn, stay, spell, bosslife, attack) that shape each match; Open logs in and opens a lobby
 * screen, Score reads the hunt bar, and ToResult waits for the result screen. The protocol tests
 * open a player with Hunter or Fighter, which return after the LoadGame reply, then read Spawn,
 * Despawn, Died, Shoot and Spell messages in order. Link's reads skip messages with other ids, so
 * each read consumes the stream and anything passed over cannot be read again.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Issue 11, the hunt and the boss fight to their result screens, through the real screens and the
// stand-in server; then the rules they rest on.
public class HuntBossTests
{
    /// <summary>
    /// Ends with a slash so ToResult's lines and the Continue button path append directly.
    /// </summary>
    const string Result = "UIRoot/Result/";

    // "hero" logged in to the lobby, then on the screen its button opens.
    static void Open(Play play, string button, string scene)
    {
        play.Hero();
        play.Run("click UIRoot/Lobby/Buttons/" + button);
        Assert.True(play.Until(() => Boot.Scene == scene));
    }

    static string Score()
    {
        // An empty label means no score has been shown yet, which the hunt test's shooting loop
        // stops on.
        return Commands.Find("UIRoot/Game/HuntBar/Score").GetComponent<UILabel>().text;
    }

    // On the result screen until this line shows; then the screen's lines.
    static string[] ToResult(Play play, string line)
    {
        // Up to 40 s is allowed because the match must end first; the expected line must then be
        // in Look's lines and Continue active, so the lines returned come from a filled-in screen.
        Assert.True(play.Until(() => Boot.Scene == "Result", 40));
        Assert.True(play.Until(() => play.Look().Contains(Result + line) && play.Active(Result + "Buttons/ButtonContinue")));
        return play.Look();
    }

    [Fact]
    public void AHuntSpawnsMonstersThatAreShotForScoreAndEndsOnTheResultScreenWhoseContinueGoesBackToTheHunt()
    {
        using (Play play = new Play("hunt=25", "spawn=0.5", "stay=30", "spell=2"))
        {
            Open(play, "ButtonHunt", "HuntFight");
            play.Run("click UIRoot/HuntFight/LevelsRoot/HuntOverview(Clone)/ButtonChallenge");
            Assert.True(play.Until(Play.InMatch));
            // The arrow shower starts on its cool-down, when its button can't be touched.
            Assert.True(play.Until(() => play.Active("UIRoot/Game/CombatItemBar")));
            // A click on an object with a disabled collider returns this message instead of an
            // empty string, which is how the cool-down is asserted.
            Assert.Equal("collider disabled: UIRoot/Game/CombatItemBar", play.Run("click UIRoot/Game/CombatItemBar"));
            Assert.True(play.Until(() => play.Active("UIRoot/Game/Nut(Clone)")));
            Assert.Equal("", play.Run("press UIRoot/Game/Nut(Clone)"));
            System.Collections.Generic.List<EnemyObject> shown = new System.Collections.Generic.List<EnemyObject>();
            // At most 8 shots, each followed by a wait of up to 1 s for a score; every enemy
            // object seen before a shot is kept so the killed one can be found gone later.
            for (int i = 0; i < 8 && Score() == ""; ++i)
            {
                shown.AddRange(Game.Instance.GetEnemies().Values.Select(e => e.GetOnlyObject()));
                play.Shoot();
                play.Until(() => Score() != "", 1);
            }
            Assert.NotEqual("", Score());
            // The monster shot dead leaves the screen (the others stay longer than the hunt).
            Assert.True(play.Until(() => shown.Any(enemy => enemy == null)));
            GameServer.Account hero = play.Account("hero");
            short score = hero.Pve.Score;
            string coin = hero.Pve.Coin.ToString();
            // The hunt bar must show exactly the score and coin the server's account holds after
            // the kill.
            Assert.True(play.Until(() => Score() == score.ToString() && play.Shows("UIRoot/Game/HuntBar/Coin", coin)));

            // The loot total must equal the server's coin and the title score the server's score.
            string[] look = ToResult(play, "Window/LootInfo/Total/Column2: " + coin);
            Assert.Contains(Result + "Window/TitleHunt/TotalScore: " + score, look);
            Assert.Contains(look, line => line.StartsWith(Result + "Window/HuntInfo/Record/Name: "));
            Assert.True(hero.HuntPoint > 0);
            // The hunt points the server gave must reach the local account as well.
            Assert.Equal(hero.HuntPoint, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mHuntPoint);
            play.Run("click " + Result + "Buttons/ButtonContinue");
            Assert.True(play.Until(() => Boot.Scene == "HuntFight"));
            // The next hunt (level 1 cools down) holds only its own kinds that may spawn.
            string next = "UIRoot/HuntFight/LevelsRoot/HuntOverview(Clone)#2/ButtonChallenge";
            Assert.True(play.Until(() => play.Active(next)));
            play.Run("click " + next);
            Assert.True(play.Until(Play.InMatch));
            // The room's possible spawns must equal the server's kinds list for this hunt, element
            // for element.
            Assert.Equal(play.Account("hero").Pve.Kinds, LocalUser.GameRoom.GetPotentialSpawns());
        }
    }

    [Fact]
    public void ABossFightRunsItsIntroAndAttacksAndEndsOnTheResultScreenWhoseContinueGoesBackToTheBossScreen()
    {
        using (Play play = new Play("bosslife=30", "attack=1.5"))
        {
            Open(play, "ButtonBossFight", "BossFight");
            string card = "UIRoot/BossFight/BossList/ViewRoot/BossOverview(Clone)/";
            Assert.True(play.Until(() => play.Active(card + "ButtonChallenge")));
            play.Run("click " + card + "ButtonChallenge");
            Assert.True(play.Until(() => play.Active("UIRoot/BossFight/Squad/ButtonStart")));
            play.Run("click UIRoot/BossFight/Squad/ButtonStart");
            // The intro dialogue with text 50600 is awaited before the match state.
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/Dialogue/Background/Text", TextDataManager.GetData(50600))));
            Assert.True(play.Until(Play.InMatch));
            Assert.True(play.Until(() => play.Active("UIRoot/Game/Gourd(Clone)")));
            Assert.Equal("", play.Run("press UIRoot/Game/Gourd(Clone)"));
            Assert.True(play.Until(() => play.Active("UIRoot/Game/ScrollOpened(Clone)")));
            // Pressing the gourd opens a scroll, which a drag of 500 along x must close before
            // shooting starts.
            Assert.Equal("", play.Run("drag UIRoot/Game/ScrollOpened(Clone) 500 0"));
            Assert.True(play.Until(() => !play.Active("UIRoot/Game/ScrollOpened(Clone)")));
            // At most 12 shots, stopping once the scene leaves Game or enemy 1 has no life; with
            // bosslife=30 and one attacker, the damage line reads 30 (100%).
            for (int i = 0; i < 12 && Boot.Scene == "Game" && Game.Instance.GetEnemy(1).GetLife() > 0; ++i)
            {
                play.Shoot();
                play.Until(() => Game.Instance.GetEnemy(1).GetLife() == 0, 1);
            }

            string[] look = ToResult(play, "Window/LootInfo/Total/Column2: 200");
            Assert.Contains(Result + "Window/BossInfo/Damage/Name: Hero", look);
            Assert.Contains(Result + "Window/BossInfo/Damage/Amount: 30 (100%)", look);
            // The boss ticket count at index 1 must be 1 after the fight.
            Assert.Equal(1, SingletonMonoBehavior<LocalUser>.Instance.GetBossTicket()[1]);
            play.Run("click " + Result + "Buttons/ButtonContinue");
            Assert.True(play.Until(() => Boot.Scene == "BossFight"));
        }
    }

    // A boss with four reward pairs in the sale data: its card shows three and still opens the squad.
    [Fact]
    public void ABossCardWithMoreRewardsThanSlotsStillWorks()
    {
        using (Play play = new Play())
        {
            play.Hero();
            // Both entries are written into the sale list after login and before the boss screen
            // opens, giving boss kind 1 its extra reward pairs when the card is built.
            SaleDataManager.GetDataList()[60] = new DataStructure.SaleData { mKind = 60, mType = 4, mSubKind = 1, mBossKind = 1 };
            SaleDataManager.GetDataList()[61] = new DataStructure.SaleData { mKind = 61, mType = 1, mSubKind = 12, mBossKind = 1 };
            play.Run("click UIRoot/Lobby/Buttons/ButtonBossFight");
            string card = "UIRoot/BossFight/BossList/ViewRoot/BossOverview(Clone)/";
            Assert.True(play.Until(() => play.Look(card + "Sale3").Contains(card + "Sale3/Icon: [Icon_Char_ArcherGold]")));
            play.Run("click " + card + "ButtonChallenge");
            Assert.True(play.Until(() => play.Active("UIRoot/BossFight/Squad/ButtonStart")));
        }
    }

    // A lion (which the stand-in's levels don't spawn, so it is added to this hunt's spawns) flings
    // a boar that lands on the screen and flashes the injury again and again.
    [Fact]
    public void ALionsBoarOnTheScreenRepeatsTheInjury()
    {
        using (Play play = new Play("hunt=60", "spawn=0.2", "stay=60", "spell=1"))
        {
            Open(play, "ButtonHunt", "HuntFight");
            play.Run("click UIRoot/HuntFight/LevelsRoot/HuntOverview(Clone)/ButtonChallenge");
            Assert.True(play.Until(() => LocalUser.GameRoom.GetPotentialSpawns().Count > 0));
            // Kind 108 is added both locally and at the front of the server's kinds list, keeping
            // the two in agreement.
            LocalUser.GameRoom.AddPotentialSpawn(108);
            play.Server.Change("hero", a => a.Pve.Kinds.Insert(0, 108));
            Assert.True(play.Until(Play.InMatch));
            Assert.True(play.Until(() => play.Active("UIRoot/Game/LionBoar(Clone)")));
            Assert.True(play.Until(() => play.Active("UIRoot/Game/Effects/HeadInjury(Clone)")));
        }
    }

    // A monster's Died carries the hunt's coin and score totals; the hunt bar takes them and the
    // flying score shows the difference from the last totals.
    [Fact]
    public void DiedTotalsAreShownAsTheirDifferenceFromTheLastTotals()
    {
        using (Play play = new Play("hunt=60", "spawn=0.2", "stay=60", "spell=0"))
        {
            Open(play, "ButtonHunt", "HuntFight");
            play.Run("click UIRoot/HuntFight/LevelsRoot/HuntOverview(Clone)/ButtonChallenge");
            Assert.True(play.Until(() => Play.InMatch() && Game.Instance.GetEnemies().Count >= 2));
            short[] ids = Game.Instance.GetEnemies().Keys.ToArray();
            // Two Died messages for two live enemies with rising totals: coin 30 and score 50,
            // then coin 45 and score 70. The first flying score reads +50, the second 70 - 50 =
            // +20, and the bar ends on 70 and 45.
            foreach (object[] totals in new[] { new object[] { ids[0], 30u, (short)50 }, new object[] { ids[1], 45u, (short)70 } })
            {
                NetPacket died = new NetPacket();
                died.Push((ushort)UserMessage.Died);
                died.Push((short)totals[0]);
                died.Push((ushort)1);
                died.Push((uint)totals[1]);
                died.Push((short)totals[2]);
                // Each packet goes out on the hero's server link, so the client handles it as a
                // message from the server.
                play.Server.Change("hero", a => a.Link.Send(died));
            }
            Assert.True(play.Until(() => play.Shows("UIRoot/Game/ScoreText(Clone)#2/Label", "+20")));
            Assert.Contains("UIRoot/Game/ScoreText(Clone)/Label: +50", play.Look());
            Assert.True(play.Until(() => Score() == "70" && play.Shows("UIRoot/Game/HuntBar/Coin", "45")));
        }
    }

    // Start of a hunt on level 2 over the protocol: the LoadGame reply read.
    static Link Hunter(Play play)
    {
        Link hunter = Link.Player(play, "Bee");
        // Queues for level 2, then asks LoadGame; the caller reads the match's messages after this
        // reply.
        hunter.Ask(UserMessage.QueueUpPvE, UserMessage.GameAssigned, (ushort)2);
        hunter.Ask(UserMessage.LoadGame, UserMessage.LoadGame);
        return hunter;
    }

    [Fact]
    public void OnlyLiveSpawnedMonstersDespawnAndAShotDownOneNever()
    {
        using (Play play = new Play("hunt=3", "spawn=0.2", "stay=1", "spell=0"))
        using (Link hunter = Hunter(play))
        {
            // Each Died or Despawn must remove a monster listed from Spawn, so a despawn of one
            // already shot down, or of one never spawned, fails the assert.
            System.Collections.Generic.List<short> live = new System.Collections.Generic.List<short>(), gone = new System.Collections.Generic.List<short>();
            while (true)
            {
                // ReadAny rewinds the body, so the message id is read here before its fields.
                BinaryReader body = hunter.ReadAny(UserMessage.Spawn, UserMessage.Despawn, UserMessage.Died, UserMessage.GameEnd);
                UserMessage id = (UserMessage)body.ReadUInt16();
                if (id == UserMessage.GameEnd)
                {
                    break;
                }
                if (id == UserMessage.Spawn)
                {
                    short monster = body.ReadInt16();
                    live.Add(monster);
                    // The field after the monster id is compared to 101; only those monsters get
                    // one Shoot on part 1.
                    if (body.ReadUInt16() == 101)
                    {
                        // The rabbit (10 life) shot in the head.
                        hunter.Send(UserMessage.Shoot, (ushort)0, monster, (ushort)1, 0f, 0f, (ushort)0);
                    }
                }
                else if (id == UserMessage.Died)
                {
                    Assert.True(live.Remove(body.ReadInt16()));
                }
                else
                {
                    // Despawn carries a count followed by that many monster ids.
                    for (int n = body.ReadUInt16(); n > 0; --n)
                    {
                        short monster = body.ReadInt16();
                        Assert.True(live.Remove(monster));
                        gone.Add(monster);
                    }
                }
            }
            // With hunt=3 and stay=1, at least two monsters must have despawned before GameEnd.
            Assert.True(gone.Count >= 2);
        }
    }

    // Start of a boss fight alone over the protocol: the LoadGame reply read.
    static Link Fighter(Play play)
    {
        Link fighter = Link.Player(play, "Bee");
        // A squad for boss 1 is created and assigned straight to a game, then LoadGame is asked.
        fighter.Ask(UserMessage.SquadCreate, UserMessage.SquadCreate, (ushort)1);
        fighter.Ask(UserMessage.SquadAssignToGame, UserMessage.GameAssigned);
        fighter.Ask(UserMessage.LoadGame, UserMessage.LoadGame);
        return fighter;
    }

    // The next Spell of the boss (place 1): its spell id, then its payload.
    static BinaryReader Spell(Link link)
    {
        // Read skips every other message id, but a Spell for a place other than 1 fails the
        // assert.
        BinaryReader body = link.Read(UserMessage.Spell);
        Assert.Equal(1, body.ReadInt16());
        return body;
    }

    [Fact]
    public void TheBossLosingAThirdOfItsLifeHidesItsPartsForACutSceneAndThenComesBackBloodthirsty()
    {
        using (Play play = new Play("bosslife=30", "attack=0"))
        using (Link fighter = Fighter(play))
        {
            BinaryReader phase = Spell(fighter);
            // Each phase Spell's payload is read as two ushorts and compared with 0 and the phase:
            // 1 at the start, 2 after the one shot, 3 after the cut-scene.
            Assert.Equal((0, 1), (phase.ReadUInt16(), phase.ReadUInt16()));
            // With bosslife=30 a single shot on part 1 is enough here to start phase 2; the
            // reply's boolean is true for the hit.
            BinaryReader shot = fighter.Ask(UserMessage.Shoot, UserMessage.Shoot, (ushort)0, (short)1, (ushort)1, 0f, 0f, (ushort)0);
            Assert.Equal((0, 0, true, 1), (shot.ReadInt16(), shot.ReadUInt16(), shot.ReadBoolean(), shot.ReadInt16()));
            phase = Spell(fighter);
            Assert.Equal((0, 2), (phase.ReadUInt16(), phase.ReadUInt16()));
            // In the cut-scene no part can be hit.
            BinaryReader missed = fighter.Ask(UserMessage.Shoot, UserMessage.Shoot, (ushort)0, (short)1, (ushort)2, 0f, 0f, (ushort)0);
            // The same shot fields on part 2 during phase 2 come back with false.
            Assert.Equal((0, 0, false), (missed.ReadInt16(), missed.ReadUInt16(), missed.ReadBoolean()));
            phase = Spell(fighter);
            Assert.Equal((0, 3), (phase.ReadUInt16(), phase.ReadUInt16()));
        }
    }

    [Fact]
    public void ASlicedGourdIsAnsweredAndNeverHitsWhileAnUnslicedOneDoes()
    {
        using (Play play = new Play("attack=0.3"))
        using (Link fighter = Fighter(play))
        {
            // -1 means no gourd has been sliced yet, so only the first GOURD_OUT is answered with
            // Slice and later ones are passed over.
            short sliced = -1;
            while (true)
            {
                BinaryReader spell = Spell(fighter);
                ushort id = spell.ReadUInt16();
                if (id == (ushort)Defines.GameSpell.GS_ZIYA_GOURD_OUT && sliced == -1)
                {
                    sliced = spell.ReadInt16();
                    // The Slice reply's first short must be 0 for the gourd just sliced.
                    Assert.Equal(0, fighter.Ask(UserMessage.Slice, UserMessage.Slice, sliced).ReadInt16());
                }
                else if (id == (ushort)Defines.GameSpell.GS_ZIYA_GOURD_HIT)
                {
                    // The first GOURD_HIT must be for a gourd other than the sliced one; the loop
                    // then ends.
                    Assert.NotEqual(sliced, spell.ReadInt16());
                    break;
                }
            }
        }
    }
}
