// Part of the stand-in for the game's login server, forward server and file host: the accounts kept
// in memory and the forward-role messages that log a player in and enter the game (AccountLoadBasics,
// AccountLoad, InitCharacterSelect, StaminaVerify, ResumeStreak).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    // One owned item; slots are unique across all item kinds of an account.
    public class ItemRecord
    {
        public Item.ItemType Type;
        public ushort Kind;
        public uint Slot;
        public ushort Level;     // mounts
        public long ExpiredTime; // pets and costumes; 0 = never
    }

    public partial class Account
    {
        public uint Id;
        public string Login, Password, Name = "";
        public ushort Level, Stamina, BossStamina, HuntPoint, Character, Mount, Weapon, Pet;
        public ushort CostumeCharacter, CostumeMount, CostumeWeapon;
        public ushort CostumeCharacterHidden, CostumeMountHidden, CostumeWeaponHidden;
        public ushort CharacterLevel, Mastery, SkillLevel, CombatItem, Arrow;
        public uint Exp, Points;
        public ulong Coin, Ingot;
        public long StaminaConsumeTime;
        public short Streak, LongestStreak;
        public long StreakDeadline;
        public ushort LastDistrict, LastDistrictRank;
        public bool RewardReceived;
        public uint LastSlot;
        public List<ItemRecord> Items = new List<ItemRecord>();
        public Dictionary<ushort, long> PveRecords = new Dictionary<ushort, long>();
        public Dictionary<ushort, ushort> BossTickets = new Dictionary<ushort, ushort>();
        // Other account id → that contact's status as this account sees it.
        public Dictionary<uint, Defines.ContactStatus> Contacts = new Dictionary<uint, Defines.ContactStatus>();
        // The forward connection while online, else null.
        public Link Link;

        public ItemRecord Add(Item.ItemType type, ushort kind, ushort level = 0, long expiredTime = 0)
        {
            ItemRecord item = new ItemRecord { Type = type, Kind = kind, Slot = ++LastSlot, Level = level, ExpiredTime = expiredTime };
            Items.Add(item);
            return item;
        }
    }

    public partial class Server
    {
        // Account ids are their index + 1.
        readonly List<Account> mAccounts = new List<Account>();

        Account FindAccount(uint id)
        {
            return id >= 1 && id <= mAccounts.Count ? mAccounts[(int)id - 1] : null;
        }

        // u32 accountID → i64 server time + Account. A second login of the same account kicks the
        // older forward connection (AccountKick, then closed).
        void OnAccountLoadBasics(Link link, BinaryReader br)
        {
            Account account = FindAccount(br.ReadUInt32());
            if (account == null || link.Account != null)
            {
                return;
            }
            if (account.Link != null)
            {
                Link old = account.Link;
                old.Account = null;
                old.Send(Packet(UserMessage.AccountKick));
                old.Close();
            }
            link.Account = account;
            account.Link = link;
            Regenerate(account);
            NetPacket packet = Packet(UserMessage.AccountLoadBasics);
            packet.Push(Now());
            PushAccount(packet, account);
            link.Send(packet);
        }

        // Empty request from an account with a character → the pushes AccountLoad, DistrictLoad,
        // ContactLoad.
        void OnAccountLoad(Link link, BinaryReader br)
        {
            if (link.Account.Level != 0)
            {
                EnterGame(link);
            }
        }

        // u16 characterKind (1 male, 2 female), str16 name → u16 0 + Account, then the pushes of
        // EnterGame; u16 4 when another account has the name.
        void OnInitCharacterSelect(Link link, BinaryReader br)
        {
            ushort kind = br.ReadUInt16();
            string name = NetUtility.ReadString(br);
            Account a = link.Account;
            if (a.Level != 0)
            {
                return;
            }
            if (kind != Defines.InitialCharacterMaleKind && kind != Defines.InitialCharacterFemaleKind)
            {
                SendCode(link, UserMessage.InitCharacterSelect, ErrorCode.NoCharacter);
                return;
            }
            if (mAccounts.Exists(other => other.Name == name))
            {
                SendCode(link, UserMessage.InitCharacterSelect, ErrorCode.AccountExistedName);
                return;
            }
            a.Name = name;
            a.Level = 1;
            a.Coin = 1000;
            a.Ingot = 10;
            a.Stamina = 5;
            a.StaminaConsumeTime = Now();
            a.BossStamina = Defines.MaxBossStamina;
            a.CharacterLevel = a.Mastery = a.SkillLevel = Defines.InitialLevel;
            a.Character = a.Add(Item.ItemType.IT_CHARACTER, kind).Kind;
            // Every auto-obtained weapon the mastery reaches, and the first mount of the tables.
            foreach (string[] row in Table("WeaponData").Where(row => ushort.Parse(row[5]) != 0 && ushort.Parse(row[6]) <= a.Mastery))
            {
                ushort weapon = a.Add(Item.ItemType.IT_WEAPON, ushort.Parse(row[0])).Kind;
                a.Weapon = a.Weapon == 0 ? weapon : a.Weapon;
            }
            ushort mount = Table("MountData").Select(row => ushort.Parse(row[0])).DefaultIfEmpty().Min();
            if (mount != 0)
            {
                a.Mount = a.Add(Item.ItemType.IT_MOUNT, mount, 1).Kind;
            }
            NetPacket packet = Packet(UserMessage.InitCharacterSelect);
            packet.Push((ushort)ErrorCode.Succeeded);
            PushAccount(packet, a);
            link.Send(packet);
            EnterGame(link);
        }

        // → UpdateStamina: u16 stamina, i64 consume time, after regeneration.
        void OnStaminaVerify(Link link, BinaryReader br)
        {
            Regenerate(link.Account);
            NetPacket packet = Packet(UserMessage.UpdateStamina);
            packet.Push(link.Account.Stamina);
            packet.Push(link.Account.StaminaConsumeTime);
            link.Send(packet);
        }

        // A broken streak (negative) is restored for 2 ingots per game: ModifyIngot and UpdateStreak.
        void OnResumeStreak(Link link, BinaryReader br)
        {
            Account a = link.Account;
            ulong cost = a.Streak < 0 ? (ulong)(-a.Streak * 2) : 0;
            if (cost == 0 || a.Ingot < cost)
            {
                return;
            }
            a.Ingot -= cost;
            a.Streak = (short)-a.Streak;
            NetPacket ingot = Packet(UserMessage.ModifyIngot);
            ingot.Push(-(long)cost);
            link.Send(ingot);
            NetPacket streak = Packet(UserMessage.UpdateStreak);
            streak.Push(a.Streak);
            if (a.Streak == 1)
            {
                streak.Push(a.StreakDeadline);
            }
            link.Send(streak);
        }

        // Stamina comes back one point per Defines.StaminaRegenTime seconds since the consume time,
        // up to Defines.MaxStamina, as src/ResourcePanel.cs shows it.
        static void Regenerate(Account a)
        {
            long points = (Now() - a.StaminaConsumeTime) / Defines.StaminaRegenTime;
            if (a.Stamina >= Defines.MaxStamina || points <= 0)
            {
                return;
            }
            if (a.Stamina + points >= Defines.MaxStamina)
            {
                a.Stamina = Defines.MaxStamina;
                return;
            }
            a.Stamina += (ushort)points;
            a.StaminaConsumeTime += points * Defines.StaminaRegenTime;
        }

        void EnterGame(Link link)
        {
            Account a = link.Account;
            NetPacket load = Packet(UserMessage.AccountLoad);
            PushAccountLoad(load, a);
            link.Send(load);

            SendDistrict(link);

            NetPacket contacts = Packet(UserMessage.ContactLoad);
            contacts.Push((ushort)a.Contacts.Count);
            foreach (KeyValuePair<uint, Defines.ContactStatus> contact in a.Contacts)
            {
                contacts.Push((ushort)contact.Value);
                PushGeneralInfo(contacts, FindAccount(contact.Key));
            }
            List<uint> online = a.Contacts.Keys.Where(id => FindAccount(id).Link != null).ToList();
            contacts.Push((ushort)online.Count);
            foreach (uint id in online)
            {
                contacts.Push(id);
            }
            link.Send(contacts);
            ContactsLoaded(a);
        }

        // The rows of a data table, <data>/<name>.unity3d (the bundle holds the table's text), split
        // as the game's managers split them; none when the file is missing.
        List<string[]> Table(string name)
        {
            string file = Path.Combine(Setting("data", "data"), name + ".unity3d");
            if (!File.Exists(file))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(file).Select(line => line.Split(' ', '\t')).Where(row => row.Length > 1).ToList();
        }
    }
}
