// Part of the stand-in for the game's login server, forward server and file host: the writers of
// the records the client reads (src/DataStructure/DataType.cs, src/LocalUser.cs), byte for byte.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
    public partial class Server
    {
        // name18: fixed 18 bytes of UTF-16LE (9 code units), NUL-padded.
        static void PushName(NetPacket packet, string name)
        {
            byte[] bytes = new byte[18];
            Encoding.Unicode.GetBytes(name, 0, Math.Min(name.Length, 9), bytes, 0);
            packet.Push(bytes, bytes.Length);
        }

        // Account (90 bytes): u32 id + PlayerInfo (86).
        static void PushAccount(NetPacket packet, Account a)
        {
            packet.Push(a.Id);
            PushName(packet, a.Name);
            packet.Push(a.Level);
            packet.Push(a.Exp);
            packet.Push(a.Stamina);
            packet.Push(a.StaminaConsumeTime);
            packet.Push(a.BossStamina);
            packet.Push(a.Coin);
            packet.Push(a.Ingot);
            foreach (ushort value in new ushort[] { a.HuntPoint, a.Character, a.Mount, a.Weapon, a.Pet,
                a.CostumeCharacter, a.CostumeMount, a.CostumeWeapon, a.CostumeCharacterHidden, a.CostumeMountHidden,
                a.CostumeWeaponHidden, a.CharacterLevel, a.Mastery, a.SkillLevel, a.CombatItem, a.Arrow })
            {
                packet.Push(value);
            }
            packet.Push(a.LongestStreak);
        }

        // AccountGeneralInfo (44 bytes); a hidden costume shows as 0, as LocalUser.ToAccountGeneralInfo does.
        static void PushGeneralInfo(NetPacket packet, Account a)
        {
            packet.Push(a.Id);
            PushName(packet, a.Name);
            PushLooks(packet, a);
            packet.Push(a.Points);
        }

        // Level, character, its level, mount, weapon, pet and the three costumes, a hidden one as 0.
        static void PushLooks(NetPacket packet, Account a)
        {
            foreach (ushort value in new ushort[] { a.Level, a.Character, a.CharacterLevel, a.Mount, a.Weapon, a.Pet,
                a.CostumeCharacterHidden > 0 ? (ushort)0 : a.CostumeCharacter,
                a.CostumeMountHidden > 0 ? (ushort)0 : a.CostumeMount,
                a.CostumeWeaponHidden > 0 ? (ushort)0 : a.CostumeWeapon })
            {
                packet.Push(value);
            }
        }

        // GamePlayer (44 bytes): u32 id, name18, i16 team, 10 × u16 (hidden costumes as 0, as in
        // AccountGeneralInfo), i16 streak.
        static void PushGamePlayer(NetPacket packet, Account a, short team)
        {
            packet.Push(a.Id);
            PushName(packet, a.Name);
            packet.Push(team);
            PushLooks(packet, a);
            packet.Push(a.Streak);
        }

        // Character/WeaponInstance: u16 kind, u32 slot; MountInstance adds u16 level;
        // Pet/CostumeInstance add i64 expiredTime.
        static void PushItem(NetPacket packet, ItemRecord item)
        {
            packet.Push(item.Kind);
            packet.Push(item.Slot);
            if (item.Type == Item.ItemType.IT_MOUNT)
            {
                packet.Push(item.Level);
            }
            if (item.Type == Item.ItemType.IT_PET || item.Type == Item.ItemType.IT_COSTUME)
            {
                packet.Push(item.ExpiredTime);
            }
        }

        // The body of AccountLoad (12), in the order src/LocalUser.cs OnMsgAccountLoad reads it.
        static void PushAccountLoad(NetPacket packet, Account a)
        {
            foreach (Item.ItemType type in new[] { Item.ItemType.IT_CHARACTER, Item.ItemType.IT_MOUNT,
                Item.ItemType.IT_WEAPON, Item.ItemType.IT_PET, Item.ItemType.IT_COSTUME })
            {
                List<ItemRecord> items = a.Items.FindAll(item => item.Type == type);
                packet.Push((uint)items.Count);
                foreach (ItemRecord item in items)
                {
                    PushItem(packet, item);
                }
            }
            packet.Push((uint)0); // the tutorial flag: read and unused
            packet.Push(a.LastDistrict);
            if (a.LastDistrict != 0)
            {
                packet.Push(a.LastDistrictRank);
                packet.Push((ushort)(a.RewardReceived ? 1 : 0));
            }
            packet.Push(a.Streak);
            packet.Push(a.StreakDeadline);
            packet.Push((uint)a.PveRecords.Count);
            foreach (KeyValuePair<ushort, long> record in a.PveRecords)
            {
                packet.Push(record.Key);
                packet.Push(record.Value);
            }
            packet.Push((uint)a.BossTickets.Count);
            foreach (KeyValuePair<ushort, ushort> tickets in a.BossTickets)
            {
                packet.Push(tickets.Key);
                packet.Push(tickets.Value);
            }
        }
    }
}
