// Part of the stand-in for the game's login server, forward server and file host: the store's
// messages. Selects are echoed when the item is owned (timed items until they expire); purchases
// are paid in game currency at the price of their SaleData row, funds checked, and answered with
// the item's *Modify and the currency pushes; level-ups cost what the level-up tables say, within
// the rank limit the upgrade panel shows. A refused request gets no answer (the client reads none).
using System;
using System.IO;
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        // u16 kind → echoed when owned.
        void OnCharacterSelect(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            if (Owned(link.Account, Item.ItemType.IT_CHARACTER, kind) != null)
            {
                link.Account.Character = kind;
                Reply(link, UserMessage.CharacterSelect, kind);
            }
        }

        void OnMountSelect(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            if (Owned(link.Account, Item.ItemType.IT_MOUNT, kind) != null)
            {
                link.Account.Mount = kind;
                Reply(link, UserMessage.MountSelect, kind);
            }
        }

        void OnWeaponSelect(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            if (Owned(link.Account, Item.ItemType.IT_WEAPON, kind) != null)
            {
                link.Account.Weapon = kind;
                Reply(link, UserMessage.WeaponSelect, kind);
            }
        }

        // u16 kind (0 = none) → echoed when owned and not expired.
        void OnPetSelect(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            if (kind == 0 || Owned(link.Account, Item.ItemType.IT_PET, kind) != null)
            {
                link.Account.Pet = kind;
                Reply(link, UserMessage.PetSelect, kind);
            }
        }

        // u16 type (1 combat item, 2 arrow), u16 kind (0 = none) → echoed when the skill of that
        // type is unlocked by the skill level.
        void OnSkillSelect(Link link, BinaryReader br)
        {
            ushort type = br.ReadUInt16();
            ushort kind = br.ReadUInt16();
            Account a = link.Account;
            if (type != 1 && type != 2 || kind != 0 && !Table("SkillData").Any(row => U16(row[0]) == kind && U16(row[5]) == type && U16(row[4]) <= a.SkillLevel))
            {
                return;
            }
            if (type == 1)
            {
                a.CombatItem = kind;
            }
            else
            {
                a.Arrow = kind;
            }
            Reply(link, UserMessage.SkillSelect, type, kind);
        }

        // u16 type (CostumeData type: 0 character, 1 mount, 2 weapon), u16 kind (0 = take off) →
        // echoed when owned, not expired and of that type; the slot shows again.
        void OnCostumeSelect(Link link, BinaryReader br)
        {
            ushort type = br.ReadUInt16();
            ushort kind = br.ReadUInt16();
            Account a = link.Account;
            if (type > 2 || kind != 0 && (Owned(a, Item.ItemType.IT_COSTUME, kind) == null || !Table("CostumeData").Any(row => U16(row[0]) == kind && U16(row[4]) == type)))
            {
                return;
            }
            if (type == 0)
            {
                a.CostumeCharacter = kind;
                a.CostumeCharacterHidden = 0;
            }
            else if (type == 1)
            {
                a.CostumeMount = kind;
                a.CostumeMountHidden = 0;
            }
            else
            {
                a.CostumeWeapon = kind;
                a.CostumeWeaponHidden = 0;
            }
            Reply(link, UserMessage.CostumeSelect, type, kind);
        }

        // u16 type, u16 hidden → echoed.
        void OnCostumeHide(Link link, BinaryReader br)
        {
            ushort type = br.ReadUInt16();
            ushort hidden = br.ReadUInt16();
            Account a = link.Account;
            if (type == 0)
            {
                a.CostumeCharacterHidden = hidden;
            }
            else if (type == 1)
            {
                a.CostumeMountHidden = hidden;
            }
            else if (type == 2)
            {
                a.CostumeWeaponHidden = hidden;
            }
            else
            {
                return;
            }
            Reply(link, UserMessage.CostumeHide, type, hidden);
        }

        // u16 saleKind → CharacterModify (28) and the price's pushes; once per kind.
        void OnCharacterPurchase(Link link, BinaryReader br)
        {
            Buy(link, br.ReadUInt16(), SaleDataManager.Type.Character, Item.ItemType.IT_CHARACTER, UserMessage.CharacterModify);
        }

        // → MountModify (29); a new mount is at level 1.
        void OnMountPurchase(Link link, BinaryReader br)
        {
            Buy(link, br.ReadUInt16(), SaleDataManager.Type.Mount, Item.ItemType.IT_MOUNT, UserMessage.MountModify);
        }

        void OnWeaponPurchase(Link link, BinaryReader br)
        {
            Buy(link, br.ReadUInt16(), SaleDataManager.Type.Weapon, Item.ItemType.IT_WEAPON, UserMessage.WeaponModify);
        }

        // → CostumeModify (31): for the row's period (0 forever, 1 seven days, 2 thirty days); a timed
        // costume already held is extended in its slot, from now if it has expired.
        void OnCostumePurchase(Link link, BinaryReader br)
        {
            Buy(link, br.ReadUInt16(), SaleDataManager.Type.Costume, Item.ItemType.IT_COSTUME, UserMessage.CostumeModify);
        }

        void OnPetPurchase(Link link, BinaryReader br)
        {
            Buy(link, br.ReadUInt16(), SaleDataManager.Type.Pet, Item.ItemType.IT_PET, UserMessage.PetModify);
        }

        // u16 saleKind of goods: stamina goods add GoodsData custom0 stamina (UpdateStamina), coin goods
        // custom0 coins (ModifyCoin); there is no other kind of goods on sale.
        void OnGoodsPurchase(Link link, BinaryReader br)
        {
            Account a = link.Account;
            string[] sale = Sale(br.ReadUInt16(), SaleDataManager.Type.Goods);
            string[] goods = sale == null ? null : Table("GoodsData").FirstOrDefault(row => row[0] == sale[2]);
            if (goods == null || U16(goods[4]) != 3 && U16(goods[4]) != 4 || !Pay(link, sale))
            {
                return;
            }
            uint amount = uint.Parse(goods[5]);
            if (U16(goods[4]) == 4)
            {
                a.Coin += amount;
                Modify(link, UserMessage.ModifyCoin, amount);
                return;
            }
            Regenerate(a);
            a.Stamina = (ushort)(a.Stamina + amount);
            NetPacket packet = Packet(UserMessage.UpdateStamina);
            packet.Push(a.Stamina);
            packet.Push(a.StaminaConsumeTime);
            link.Send(packet);
        }

        // u16 current character level → ModifyCoin, CharacterLevelup (u16 new level). Cost:
        // CharacterLevelUpData at level + the character's initial level; at most 3 × rank.
        void OnCharacterLevelup(Link link, BinaryReader br)
        {
            Account a = link.Account;
            ushort level = br.ReadUInt16();
            string[] character = Table("CharacterData").FirstOrDefault(row => U16(row[0]) == a.Character);
            if (character != null && level == a.CharacterLevel && level < a.Level * 3 && LevelUp(link, "CharacterLevelUpData", level + U16(character[6])))
            {
                Reply(link, UserMessage.CharacterLevelup, ++a.CharacterLevel);
            }
        }

        // u16 mastery → ModifyCoin, MasteryLevelUp (u16 new mastery), then WeaponModify for every
        // auto-obtained weapon the new mastery reaches. Cost: WeaponLevelUpData at the mastery.
        void OnMasteryLevelUp(Link link, BinaryReader br)
        {
            Account a = link.Account;
            ushort mastery = br.ReadUInt16();
            if (mastery != a.Mastery || mastery >= a.Level * 3 || !LevelUp(link, "WeaponLevelUpData", mastery))
            {
                return;
            }
            Reply(link, UserMessage.MasteryLevelUp, ++a.Mastery);
            foreach (string[] row in Table("WeaponData").Where(row => U16(row[5]) != 0 && U16(row[6]) <= a.Mastery))
            {
                if (Owned(a, Item.ItemType.IT_WEAPON, U16(row[0])) == null)
                {
                    Modify(link, UserMessage.WeaponModify, a.Add(Item.ItemType.IT_WEAPON, U16(row[0])));
                }
            }
        }

        // u16 skill level → ModifyCoin, SkillLevelUp (u16). Cost: SkillLevelUpData at the level; at
        // most the rank.
        void OnSkillLevelUp(Link link, BinaryReader br)
        {
            Account a = link.Account;
            ushort level = br.ReadUInt16();
            if (level == a.SkillLevel && level < a.Level && LevelUp(link, "SkillLevelUpData", level))
            {
                Reply(link, UserMessage.SkillLevelUp, ++a.SkillLevel);
            }
        }

        // u16 mountKind, u16 level → ModifyCoin, MountLevelup (MountInstance). Cost: MountLevelUpData
        // at level + initial level; levels go up to maxLevel − initialLevel.
        void OnMountLevelup(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            ushort level = br.ReadUInt16();
            ItemRecord mount = Owned(link.Account, Item.ItemType.IT_MOUNT, kind);
            string[] data = Table("MountData").FirstOrDefault(row => U16(row[0]) == kind);
            if (mount != null && data != null && level == mount.Level && level < U16(data[6]) - U16(data[7]) && LevelUp(link, "MountLevelUpData", level + U16(data[7])))
            {
                mount.Level++;
                Modify(link, UserMessage.MountLevelup, mount);
            }
        }

        // The item of this type and kind the account holds and that has not expired, else null.
        static ItemRecord Owned(Account a, Item.ItemType type, ushort kind)
        {
            return a.Items.Find(item => item.Type == type && item.Kind == kind && (item.ExpiredTime == 0 || item.ExpiredTime >= Now()));
        }

        // The SaleData row of this sale kind and type, else null.
        string[] Sale(ushort saleKind, SaleDataManager.Type type)
        {
            return Table("SaleData").FirstOrDefault(row => U16(row[0]) == saleKind && U16(row[1]) == (ushort)type);
        }

        void Buy(Link link, ushort saleKind, SaleDataManager.Type saleType, Item.ItemType type, UserMessage modify)
        {
            Account a = link.Account;
            string[] sale = Sale(saleKind, saleType);
            ItemRecord held = sale == null ? null : a.Items.Find(item => item.Type == type && item.Kind == U16(sale[2]));
            bool timed = type == Item.ItemType.IT_COSTUME || type == Item.ItemType.IT_PET;
            if (sale == null || held != null && (!timed || held.ExpiredTime == 0) || !Pay(link, sale))
            {
                return;
            }
            long days = U16(sale[8]) == (ushort)SaleDataManager.PeroidType.SevenDay ? 7 : U16(sale[8]) == (ushort)SaleDataManager.PeroidType.ThirtyDay ? 30 : 0;
            long expiry = days == 0 ? 0 : Math.Max(held == null ? 0 : held.ExpiredTime, Now()) + days * 86400;
            if (held == null)
            {
                held = a.Add(type, U16(sale[2]), (ushort)(type == Item.ItemType.IT_MOUNT ? 1 : 0), expiry);
            }
            held.ExpiredTime = expiry;
            Modify(link, modify, held);
        }

        // Takes the row's price (coin, ingot, hunt points, boss tickets of its boss kind) and pushes
        // the changes; false, taking nothing, when any of them is short.
        bool Pay(Link link, string[] sale)
        {
            Account a = link.Account;
            ulong coin = ulong.Parse(sale[3]), ingot = ulong.Parse(sale[4]);
            uint hunt = uint.Parse(sale[5]), boss = uint.Parse(sale[6]);
            ushort bossKind = U16(sale[7]), tickets;
            a.BossTickets.TryGetValue(bossKind, out tickets);
            if (a.Coin < coin || a.Ingot < ingot || a.HuntPoint < hunt || tickets < boss)
            {
                return false;
            }
            if (coin > 0)
            {
                a.Coin -= coin;
                Modify(link, UserMessage.ModifyCoin, -(long)coin);
            }
            if (ingot > 0)
            {
                a.Ingot -= ingot;
                Modify(link, UserMessage.ModifyIngot, -(long)ingot);
            }
            if (hunt > 0)
            {
                a.HuntPoint -= (ushort)hunt;
                Modify(link, UserMessage.ModifyHuntPoint, (short)-hunt);
            }
            if (boss > 0)
            {
                a.BossTickets[bossKind] = (ushort)(tickets - boss);
                Modify(link, UserMessage.ModifyBossTicket, bossKind, (short)-boss);
            }
            return true;
        }

        // Pays the coins of the level-up table's row for this level; false when there is no row
        // (the top level) or too few coins.
        bool LevelUp(Link link, string table, int level)
        {
            string[] row = Table(table).FirstOrDefault(r => U16(r[0]) == level);
            ulong cost = row == null ? 0 : ulong.Parse(row[1]);
            if (row == null || link.Account.Coin < cost)
            {
                return false;
            }
            link.Account.Coin -= cost;
            Modify(link, UserMessage.ModifyCoin, -(long)cost);
            return true;
        }

        static void Reply(Link link, UserMessage id, params ushort[] values)
        {
            NetPacket packet = Packet(id);
            foreach (ushort value in values)
            {
                packet.Push(value);
            }
            link.Send(packet);
        }

        // A push of one record or value: an item, i64 (coin, ingot), i16 (hunt points) or u16 + i16
        // (boss tickets).
        static void Modify(Link link, UserMessage id, params object[] values)
        {
            NetPacket packet = Packet(id);
            foreach (object value in values)
            {
                if (value is ItemRecord) PushItem(packet, (ItemRecord)value);
                else if (value is ushort) packet.Push((ushort)value);
                else if (value is short) packet.Push((short)value);
                else packet.Push(Convert.ToInt64(value));
            }
            link.Send(packet);
        }

        static ushort U16(string field)
        {
            return ushort.Parse(field);
        }
    }
}
