/*
 * Drives the store screen end to end through the Play harness. Each test creates and logs in an
 * account whose server record setup can change, opens the store at a category, clicks UI objects
 * by path and waits for `look` output or for client and server fields to reach expected values.
 * The helpers build every path from the fixed prefixes, and Show advances engine time after clicks
 * that rebuild the list. Server-side refusals are checked by sending raw forward-link messages,
 * followed by a SkillSelect whose echo (arrow 200 on the client) marks that the earlier messages
 * were handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 7, through the real store and the stand-in server: browse, details, equip and take off,
// buy, level up, back to the lobby; then the rules they rest on: short funds, level-up limits,
// expired timed items.
public class StoreTests
{
    /// <summary>
    /// Object path prefixes under the UI root: the store, its list grid, its detail and upgrade
    /// panels, and the frame of a cloned message box.
    /// </summary>
    const string S = "UIRoot/Store/";
    const string G = S + "StoreList/Scroll/Grid/";
    const string D = S + "Detail/";
    const string U = S + "UpgradePanel/";
    const string M = "MessageBox(Clone)/Frame/";

    // The n-th tile of the list (copies of one template: "#n" from the second on).
    static string Tile(int n)
    {
        // Tile(1) gives G + "StoreItem(Clone)", Tile(3) gives G + "StoreItem(Clone)#3".
        return G + "StoreItem(Clone)" + (n > 1 ? "#" + n : "");
    }

    // The player "hero" made through the protocol, changed by setup on the server, logged in through
    // the login screen; the store opens at this category as the lobby's buttons open it. Returns the
    // server's record of the account.
    static GameServer.Account Enter(Play play, Store.Category category, Action<GameServer.Account> setup = null)
    {
        play.Hero(setup);
        Store.Show(category);
        // Waits until the scene is the store and the first tile exists, so callers can click tiles
        // straight away; if Until gives up, the test fails here.
        Assert.True(play.Until(() => Boot.Scene == "Store" && Commands.Find(Tile(1)) != null));
        // Tests keep this record and read its fields at the end to check what the server stored.
        return play.Account("hero");
    }

    // Waits until `look PATH` shows that line for the object at PATH.
    static bool Sees(Play play, string path, string text)
    {
        // The check is a containment, not an equality: the shown text only needs to include PATH,
        // a colon, a space and the expected text, which may be followed by more. Returns false if
        // Until gives up.
        return play.Until(() => play.Look(path).Contains(path + ": " + text));
    }

    static void Click(Play play, string path)
    {
        // Waits for the object to exist first, because panels and tiles appear some frames after
        // the action that makes them; the path doubles as the failure message.
        Assert.True(play.Until(() => Commands.Find(path) != null), path);
        play.Run("click " + path);
    }

    // A click that changes the list (category, title tile, back, refill), then the 2.5 s the list
    // takes to clear and fill again.
    static void Show(Play play, string path)
    {
        Click(play, path);
        // 50 steps of 0.05 s give the 2.5 s of engine time, advanced in full whether or not the
        // list is ready sooner.
        for (int i = 0; i < 50; ++i)
        {
            Engine.Step(0.05f);
        }
    }

    // A category: its menu toggle, then for the sub-lists the n-th title tile.
    static void Open(Play play, string category, int sub = 0)
    {
        Show(play, S + "Menu/" + category);
        // A sub of 0 clicks only the menu toggle. For example, Open(play, "Costume", 1) clicks
        // Menu/Costume and then Tile(1).
        if (sub > 0)
        {
            Show(play, Tile(sub));
        }
    }

    // The n-th tile's detail panel, once the panel from before has closed.
    static void Detail(Play play, int n)
    {
        // Waits for the old Detail to be gone, so the click reaches the list tile and later Sees
        // calls read the new panel.
        Assert.True(play.Until(() => Commands.Find(S + "Detail") == null));
        Click(play, Tile(n));
    }

    // A message sent on the game's own forward link, as a client would send it.
    static void Send(UserMessage id, params ushort[] values)
    {
        NetPacket packet = new NetPacket();
        // The message id goes first, then each value as a ushort in order; UpdateHeader is called
        // once every value is pushed.
        packet.Push((ushort)id);
        foreach (ushort value in values)
        {
            packet.Push(value);
        }
        packet.UpdateHeader();
        // Goes straight to the forward server's proxy, so none of the store UI's checks run before
        // the message is sent.
        NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward).Send(packet);
    }

    static DataStructure.Account.PlayerInfo Info()
    {
        // The logged-in client's player info, polled by tests to see when the server's answers
        // have arrived.
        return LocalUser.Instance.GetAccount().mPlayerInfo;
    }

    [Fact]
    public void BrowsingListsEveryCategoryWithOwnedEquippedAndLockedStatesBesideTheEquippedAvatar()
    {
        using (Play play = new Play())
        {
            Enter(play, Store.Category.Character);
            Assert.True(Sees(play, S + "Avatar/Character", "弓箭手") && Sees(play, S + "Avatar/Mount", "战马") && Sees(play, S + "Avatar/Weapon", "木弓"));
            Assert.True(Sees(play, S + "Avatar/HitPoint", "650") && Sees(play, S + "Avatar/AttackPower", "22~43"));
            // Tile 1 shows the equipped tick and a level, while tile 2 shows a portrait, a lock
            // and a price instead.
            Assert.True(Sees(play, Tile(1) + "/Status", "[UILogin_Tick]") && Sees(play, Tile(1) + "/Level", "Lv 1"));
            Assert.True(Sees(play, Tile(2) + "/Portrait", "[Icon_Char_Huntress_1]") && Sees(play, Tile(2) + "/Lock", "[]") && Sees(play, Tile(2) + "/PriceTag", "1000"));

            // Category, sub-list (0: none), then tile → a line it shows.
            foreach (string[] row in new[]
            {
                new[] { "Mount", "0", "1", "/Level", "Lv 1" }, new[] { "Mount", "0", "2", "/PriceTag", "300" },
                new[] { "Weapon", "0", "1", "/Portrait", "[Icon_Weapon_Bow_1]" }, new[] { "Weapon", "0", "2", "/PriceTag", "射术Lv4" },
                new[] { "Weapon", "0", "3", "/PriceTag/PriceCurrency", "[UIPrice_Coin]" },
                new[] { "Costume", "1", "1", "/Portrait", "[Icon_Char_ArcherGold]" }, new[] { "Costume", "2", "1", "/PriceTag", "30" },
                new[] { "Costume", "3", "1", "/PriceTag", "20000" }, new[] { "Pet", "0", "2", "/PriceTag", "30 / 0" },
                new[] { "Skill", "1", "1", "/Status", "[UIShop_Tick1]" }, new[] { "Skill", "1", "3", "/Lock", "[]" },
                new[] { "Skill", "2", "4", "/Portrait", "[Icon_Ship]" },
            })
            {
                // Each row opens its list fresh and returns to Character afterwards. For example,
                // {"Costume","2","1",…} opens the second costume sub-list and checks its first
                // tile's price.
                Open(play, row[0], int.Parse(row[1]));
                Assert.True(Sees(play, Tile(int.Parse(row[2])) + row[3], row[4]), string.Join(" ", row));
                Show(play, S + "Menu/Character");
            }
            // The refill lists open from their own buttons, not the menu. After the loop the ingot
            // list is still shown, and the last assert checks its second tile.
            foreach (string[] row in new[] { new[] { "Stamina", "5" }, new[] { "Coin", "1000" }, new[] { "Ingot", "60" } })
            {
                Show(play, S + "Refill" + row[0]);
                Assert.True(Sees(play, Tile(1) + "/AmountOnSale", row[1]));
            }
            Assert.True(Sees(play, Tile(2) + "/PriceTag", "非卖品"));
        }
    }

    [Fact]
    public void TheDetailPanelShowsAttributesPowerSaleOptionsAndTheTimeLeft()
    {
        using (Play play = new Play())
        {
            // Costume 3 expires 3 days and 1800 s ahead. The time left later reads 3天 0小时 in whole
            // hours, so the extra half hour keeps it from dropping to 2天 23小时 while the test runs.
            Enter(play, Store.Category.Character, a => a.Add(Item.ItemType.IT_COSTUME, 3, 0, Play.Now() + 3 * 86400 + 1800));
            Detail(play, 2);
            Assert.True(Sees(play, D + "Title", "女猎手") && Sees(play, D + "Purchase/Price", "1000"));
            Assert.True(Sees(play, D + "HitPoint", "490") && Sees(play, D + "AttackPower", "12~22"));
            Assert.True(Sees(play, D + "Content/Attributes/AttributeProgression(Clone)/Number", "490/954"));
            Click(play, D + "Cancel");

            Open(play, "Costume", 1);
            Detail(play, 1);
            Assert.True(Sees(play, D + "Content/Sale/SaleOption(Clone)/Length", "7 天") && Sees(play, D + "Content/Sale/SaleOption(Clone)#2/Length", "30 天"));
            Assert.True(Sees(play, D + "Purchase/Price", "30"));
            // Choosing the second sale option (30 days) raises the price from 30 to 100.
            Click(play, D + "Content/Sale/SaleOption(Clone)#2/Toggle");
            Assert.True(Sees(play, D + "Purchase/Price", "100"));
            Click(play, D + "Cancel");

            Show(play, S + "StoreList/Back");
            // Back at the costume titles, this opens the third sub-list, whose first tile is the
            // costume owned through setup; that is why the panel shows time left and Equip and
            // Hide buttons.
            Show(play, Tile(3));
            Detail(play, 1);
            Assert.True(Sees(play, D + "Title", "黄金弓") && Sees(play, D + "MaxLevel", "剩余时间: 3天 0小时"));
            Assert.True(Sees(play, D + "Equip/Label", "装备") && Sees(play, D + "Hide/Label", "隐藏时装"));
        }
    }

    [Fact]
    public void EquippingAndTakingOffFollowTheServersEcho()
    {
        using (Play play = new Play())
        {
            // Setup gives character 2, costume 1 and pet 1 (expiring in a day), so each can be
            // equipped without buying.
            GameServer.Account hero = Enter(play, Store.Category.Character, a =>
            {
                a.Add(Item.ItemType.IT_CHARACTER, 2);
                a.Add(Item.ItemType.IT_COSTUME, 1);
                a.Add(Item.ItemType.IT_PET, 1, 0, Play.Now() + 86400);
            });
            Detail(play, 2);
            Click(play, D + "Equip");
            // After the echo the two marks swap: tile 2 gets the equipped tick and tile 1 the
            // owned tick.
            Assert.True(Sees(play, Tile(2) + "/Status", "[UILogin_Tick]") && Sees(play, Tile(1) + "/Status", "[UIShop_Tick1]"));
            Assert.True(Sees(play, S + "Avatar/Character", "女猎手"));

            // Costume: equip, hide, show, take off.
            Open(play, "Costume", 1);
            // Each step reopens the panel, checks a button label, clicks the button and waits for
            // the avatar name. The Equip button reads 装备 before and 取下 after, and Hide switches
            // between its two labels.
            foreach (string[] step in new[] { new[] { "Equip", "装备", "女猎手(黄金弓箭手)" }, new[] { "Hide", "隐藏时装", "女猎手" },
                new[] { "Hide", "显示时装", "女猎手(黄金弓箭手)" }, new[] { "Equip", "取下", "女猎手" } })
            {
                Detail(play, 1);
                Assert.True(Sees(play, D + step[0] + "/Label", step[1]), step[1]);
                Click(play, D + step[0]);
                Assert.True(Sees(play, S + "Avatar/Character", step[2]), step[1]);
            }
            Assert.True(play.Until(() => Info().mCostumeCharacter == 0));

            Open(play, "Pet");
            Detail(play, 1);
            Click(play, D + "Equip");
            Assert.True(Sees(play, S + "Avatar/Pet", "招财猫") && Sees(play, Tile(1) + "/Status", "[UILogin_Tick]"));
            // A second Equip click on the same pet takes it off.
            Detail(play, 1);
            Click(play, D + "Equip");
            Assert.True(Sees(play, S + "Avatar/Pet", ""));

            Open(play, "Skill", 1);
            Detail(play, 1);
            Click(play, D + "Equip");
            // Equipping the first tile of skill sub-list 1 sets the client's arrow to 200.
            Assert.True(Sees(play, Tile(1) + "/Status", "[UILogin_Tick]") && play.Until(() => Info().mArrow == 200));
            Show(play, S + "StoreList/Back");
            Show(play, Tile(2));
            Detail(play, 2);
            Click(play, D + "Equip");
            Assert.True(play.Until(() => Info().mCombatItem == 2));
            // The server's record agrees: character 2, no costume, no pet, arrow 200, combat item
            // 2.
            Assert.Equal(new ushort[] { 2, 0, 0, 200, 2 }, new[] { hero.Character, hero.CostumeCharacter, hero.Pet, hero.Arrow, hero.CombatItem });
        }
    }

    [Fact]
    public void BuyingPaysTheSalePriceInGameCurrencyAndThePushesMakeTheItemOwned()
    {
        using (Play play = new Play())
        {
            // Setup gives 10000 coins, 1000 ingots and 30 hunt points.
            GameServer.Account hero = Enter(play, Store.Category.Character, a => { a.Coin = 10000; a.Ingot = 1000; a.HuntPoint = 30; });
            // Category, sub-list, tile, sale option (0: the first) → coins and ingots afterwards.
            foreach (string[] row in new[]
            {
                new[] { "Character", "0", "3", "0", "10000", "800" }, new[] { "Mount", "0", "2", "0", "10000", "500" },
                new[] { "Weapon", "0", "3", "0", "2000", "500" }, new[] { "Costume", "1", "1", "2", "2000", "400" },
                new[] { "Pet", "0", "2", "0", "2000", "400" },
            })
            {
                // Tracing the rows: character tile 3 takes 200 ingots (1000 → 800), mount tile 2
                // takes 300 (→ 500), weapon tile 3 takes 8000 coins (10000 → 2000) and costume
                // option 2 takes 100 ingots (→ 400). The pet leaves both unchanged and pays its 30
                // hunt points, checked after the loop. The Character row skips Open because the
                // store opened there.
                if (row[0] != "Character")
                {
                    Open(play, row[0], int.Parse(row[1]));
                }
                Detail(play, int.Parse(row[2]));
                if (row[3] != "0")
                {
                    Click(play, D + "Content/Sale/SaleOption(Clone)#" + row[3] + "/Toggle");
                }
                Click(play, D + "Purchase");
                // The panel turns to an Equip button and the tile to the owned tick once the
                // server's pushes have made the item owned.
                Assert.True(Sees(play, D + "Equip/Label", "装备"), string.Join(" ", row));
                Assert.True(Sees(play, Tile(int.Parse(row[2])) + "/Status", "[UIShop_Tick1]"));
                Assert.True(Sees(play, S + "Resources/Coin", row[4]) && Sees(play, S + "Resources/Ingot", row[5]));
                Click(play, D + "Cancel");
            }
            Assert.True(Sees(play, S + "Resources/HuntPoint", "0"));
            Costume costume = (Costume)LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_COSTUME, 1);
            // The 30-day option was chosen, so expiry is 30 × 86400 = 2592000 s ahead, with up to
            // 60 s allowed for the test's own run time.
            Assert.InRange(costume.GetInstance().mExpiredTime - Play.Now(), 30 * 86400 - 60, 30 * 86400);

            Show(play, S + "RefillStamina");
            Detail(play, 1);
            Click(play, D + "Purchase");
            // The stamina refill costs 10 ingots (400 → 390) and fills stamina to 10/10.
            Assert.True(Sees(play, S + "Resources/Stamina", "10/10") && Sees(play, S + "Resources/Ingot", "390"));
            Show(play, S + "RefillCoin");
            Click(play, Tile(2));
            Assert.True(Sees(play, M + "Content", "消耗100元宝换取12000钱币？"));
            Click(play, M + "ButtonOK");
            // The exchange confirmed in the message box: 100 ingots (390 → 290) for 12000 coins
            // (2000 → 14000).
            Assert.True(Sees(play, S + "Resources/Coin", "14000") && Sees(play, S + "Resources/Ingot", "290"));

            // Every item the server holds has its own slot, and the client inventory holds the
            // same number of items.
            List<uint> slots = hero.Items.Select(item => item.Slot).ToList();
            Assert.Equal(slots.Distinct().Count(), slots.Count);
            Assert.Equal(slots.Count, LocalUser.Instance.GetInventory().GetItems().Count);
        }
    }

    [Fact]
    public void LevelingUpTheMountHeroMasteryAndSkillCostsTheTablesCoins()
    {
        using (Play play = new Play())
        {
            // The mount's first level-up costs 2000 coins (10000 → 8000), lifts hit points from
            // 650 to 670 and shows the next price, 3000.
            GameServer.Account hero = Enter(play, Store.Category.Mount, a => { a.Coin = 10000; a.Level = 2; a.Mastery = 3; });
            Detail(play, 1);
            Assert.True(Sees(play, D + "Content/Upgrade/Button/Price", "2000"));
            Click(play, D + "Content/Upgrade/Button");
            Assert.True(Sees(play, D + "Content/Upgrade/AttributeDisplay(Clone)/From", "2") && Sees(play, D + "Content/Upgrade/Button/Price", "3000"));
            Assert.True(Sees(play, S + "Avatar/HitPoint", "670"));
            Assert.True(Sees(play, S + "Resources/Coin", "8000"));
            Click(play, D + "Cancel");

            // Tab → price, then the level and the coins after the upgrade.
            Show(play, S + "Menu/Upgrade");
            // Coins run 8000 → 7600 → 6400 → 5400 as each tab's price is paid. The third column is
            // the new level shown under From.
            foreach (string[] row in new[] { new[] { "Hero", "400", "2", "7600" }, new[] { "Mastery", "1200", "4", "6400" }, new[] { "Skill", "1000", "2", "5400" } })
            {
                Click(play, U + row[0]);
                Assert.True(Sees(play, U + "Price", row[1]), row[0]);
                Click(play, U + "Upgrade");
                Assert.True(Sees(play, U + "Scroll/Attributes/AttributeDisplay(Clone)/From", row[2]) && Sees(play, S + "Resources/Coin", row[3]), row[0]);
            }
            Assert.True(Sees(play, S + "Avatar/CharacterLevel", "Lv.2"));
            // The server's record: mount level 2, character level 2, mastery 4, skill level 2.
            Assert.Equal(new ushort[] { 2, 2, 4, 2 }, new[] { hero.Items.Single(i => i.Type == Item.ItemType.IT_MOUNT).Level, hero.CharacterLevel, hero.Mastery, hero.SkillLevel });
            // Mastery 4 reaches the recurve bow (request level 4): the server hands it over.
            Assert.True(play.Until(() => LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_WEAPON, 2) != null));
        }
    }

    [Fact]
    public void TheBackButtonReturnsToTheLobby()
    {
        using (Play play = new Play())
        {
            Enter(play, Store.Category.Character);
            Click(play, S + "Lobby");
            Assert.True(play.Until(() => Boot.Scene == "Lobby"));
        }
    }

    [Fact]
    public void ShortFundsOfferTheRefillCategoryAndTheServerRefusesWhatTheClientSendsAnyway()
    {
        using (Play play = new Play())
        {
            // 999 coins are one short of character tile 2's price of 1000, and 9 ingots cannot pay
            // the mount tile's 300.
            GameServer.Account hero = Enter(play, Store.Category.Character, a => { a.Coin = 999; a.Ingot = 9; });
            Detail(play, 2);
            Click(play, D + "Purchase");
            Assert.True(Sees(play, M + "Content", "铜钱不足。是否进入购买界面？"));
            Show(play, M + "ButtonOK");
            // OK on the short-coins box switches to the coin refill list, titled by text 50306,
            // whose first tile offers 1000 coins.
            Assert.True(Sees(play, S + "Title", TextDataManager.GetData(50306)) && Sees(play, Tile(1) + "/AmountOnSale", "1000"));
            // The exchange is sent without an ingot check (9 < 10): the server refuses it.
            Click(play, Tile(1));
            Click(play, M + "ButtonOK");

            Open(play, "Mount");
            Detail(play, 2);
            Click(play, D + "Purchase");
            Assert.True(Sees(play, M + "Content", "元宝不足。是否进入购买界面？"));
            Show(play, M + "ButtonOK");
            Assert.True(Sees(play, S + "Title", TextDataManager.GetData(50307)));
            Click(play, Tile(1));
            // The ingot list's first tile only shows a notice and buys nothing.
            Assert.True(Sees(play, M + "Content", "暂未开放，敬请期待。"));
            Click(play, M + "ButtonOK");

            // Short on coins, sent as the client would: no item, no charge (the echo after it shows
            // the server got that far).
            Send(UserMessage.CharacterPurchase, 2);
            Send(UserMessage.SkillSelect, 2, 200);
            Assert.True(play.Until(() => Info().mArrow == 200));
            Assert.Null(LocalUser.Instance.GetInventory().GetItem(Item.ItemType.IT_CHARACTER, 2));
            // Client and server both still hold 999 coins and 9 ingots, so neither the exchange
            // nor the purchase charged anything.
            Assert.Equal(new ulong[] { 999, 9, 999, 9 }, new[] { Info().mCoin, Info().mIngot, hero.Coin, hero.Ingot });
        }
    }

    [Fact]
    public void TheHeroTabKeepsEachAvatarsIconPastALevelBandAndALevelUpAnsweredOnAnotherTabLeavesThatTab()
    {
        using (Play play = new Play())
        {
            // At character level 21 the unlock list shows different icons for the second and third
            // archer avatars.
            Enter(play, Store.Category.Character, a => { a.Coin = 10000; a.Level = 8; a.CharacterLevel = 21; });
            Show(play, S + "Menu/Upgrade");
            Assert.True(Sees(play, U + "Scroll/Unlocks/Unlockable(Clone)/Icon", "[Icon_Char_Archer_2]") && Sees(play, U + "Scroll/Unlocks/Unlockable(Clone)#2/Icon", "[Icon_Char_Archer_3]"));

            // The mastery tab is chosen before the next frame, so before the reply.
            Commands.Run("click " + U + "Upgrade");
            Commands.Run("click " + U + "Mastery");
            Assert.True(play.Until(() => Info().mCharacterLevel == 22));
            // Until, given the shorter limit of 3, has to give up: the hero tab's name does not
            // come back after the reply.
            Assert.False(play.Until(() => play.Look(U + "Name").Contains(U + "Name: 英雄等级"), 3));
            // The mastery tab stays open and shows its own price, 600.
            Assert.True(Sees(play, U + "Name", "射术") && Sees(play, U + "Price", "600"));
        }
    }

    [Fact]
    public void LevelUpsStopAtTheRankLimitAtTheTopLevelAndOnShortCoins()
    {
        using (Play play = new Play())
        {
            // Coins 500, character level 3, mount at level 9.
            GameServer.Account hero = Enter(play, Store.Category.Mount, a =>
            {
                a.Coin = 500;
                a.CharacterLevel = 3;
                a.Items.Single(i => i.Type == Item.ItemType.IT_MOUNT).Level = 9;
            });
            Detail(play, 1);
            // The mount is at its top level: the button reads full and the To column shows a dash.
            Assert.True(Sees(play, D + "Content/Upgrade/Button/Label", "等级已满") && Sees(play, D + "Content/Upgrade/AttributeDisplay(Clone)/To", "-"));
            Click(play, D + "Cancel");
            Show(play, S + "Menu/Upgrade");
            Click(play, U + "Upgrade");
            // Hero level-up is refused because the rank is too low, before any coin check.
            Assert.True(Sees(play, M + "Content", "超出等级限制，需要更高的军衔等级。"));
            Click(play, M + "ButtonOK");
            Click(play, U + "Mastery");
            Assert.True(Sees(play, U + "Price", "600"));
            Click(play, U + "Upgrade");
            // Mastery costs 600 but only 500 coins are held.
            Assert.True(Sees(play, M + "Content", "铜钱不足。是否进入购买界面？"));
            Click(play, M + "ButtonCancel");

            // The same requests sent anyway change nothing on the server.
            Send(UserMessage.CharacterLevelup, 3);
            Send(UserMessage.MountLevelup, 11, 9);
            Send(UserMessage.SkillLevelUp, 1);
            Send(UserMessage.MasteryLevelUp, 1);
            Send(UserMessage.SkillSelect, 2, 200);
            Assert.True(play.Until(() => Info().mArrow == 200));
            // Nothing moved: character level 3, mount 9, skill 1, mastery 1, coins 500.
            Assert.Equal(new ulong[] { 3, 9, 1, 1, 500 }, new ulong[] { hero.CharacterLevel, hero.Items.Single(i => i.Type == Item.ItemType.IT_MOUNT).Level, hero.SkillLevel, hero.Mastery, hero.Coin });
        }
    }

    [Fact]
    public void AnExpiredCostumeCountsAsNotOwnedAndBuyingItAgainRunsFromNow()
    {
        using (Play play = new Play())
        {
            // Costume 1 expired 60 s ago, and 100 ingots are enough to buy it again.
            GameServer.Account hero = Enter(play, Store.Category.Costume, a => { a.Ingot = 100; a.Add(Item.ItemType.IT_COSTUME, 1, 0, Play.Now() - 60); });
            Show(play, Tile(1));
            // It is treated as not owned, so it shows the lock and its price of 30.
            Assert.True(Sees(play, Tile(1) + "/Lock", "[]") && Sees(play, Tile(1) + "/PriceTag", "30"));
            Send(UserMessage.CostumeSelect, 0, 1);
            Send(UserMessage.SkillSelect, 2, 200);
            Assert.True(play.Until(() => Info().mArrow == 200));
            // Selecting the expired costume was ignored: neither server nor client records a
            // costume character.
            Assert.Equal(0, hero.CostumeCharacter + Info().mCostumeCharacter);

            Detail(play, 1);
            Click(play, D + "Purchase");
            Assert.True(Sees(play, Tile(1) + "/Status", "[UIShop_Tick1]"));
            // Either reading passes, 7天 0小时 or, once time has moved on, 6天 23小时, because only
            // whole hours are shown.
            Assert.True(play.Until(() => new[] { "7天 0小时", "6天 23小时" }.Any(left => play.Run("look " + D + "MaxLevel") == D + "MaxLevel: 剩余时间: " + left)));
            // The expiry counts 7 days from now, not from the old expiry, which had already
            // passed.
            Assert.InRange(hero.Items.Single(i => i.Type == Item.ItemType.IT_COSTUME).ExpiredTime - Play.Now(), 7 * 86400 - 60, 7 * 86400);
        }
    }
}
