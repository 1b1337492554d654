// Part of the stand-in for the game's login server, forward server and file host: the hunt match
// and what the hunt and the boss fight share. A player's messages of a
// PvE match (LoadGame, Aim, Shoot, UseItem) are handled here, ahead of the PvP match's handlers.
// The hunt spawns the level's kinds in turn (Spawn), at most four at a time; a monster not shot down
// in its time leaves (Despawn); the non-prey cast their harassment spell (Spell 100-105) now and
// then. Prey have 10 life and are worth 20 score and 10 coins, the others 40, 50 and 25; a shot
// scores the worth of its kills, each followed by Died with the coin and score totals. The
// full-charge arrow 1000 hits every monster in its splash, the hunt item 1001 (2 uses, 10 s
// cooldown) hits every live monster. When the clock runs out: GameEnd, GameReport (hunt) with the
// kills by kind, stars for the three milestone scores, hunt points, coins and experience,
// applied to the account. Settings: hunt=SECONDS (60), spawn=SECONDS between spawns (2),
// stay=SECONDS a monster stays (8), spell=SECONDS between a monster's spells (4; 0 = never).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    // A monster of a PvE match (the boss included).
    public class Foe
    {
        public short Id;
        public ushort Kind;
        public bool Prey;
        public int Life, MaxLife, Score, Coin;
        public DateTime Leaves, NextSpell;
    }

    // A hunt or a boss fight and its players (the hunter, or the squad at places 0..n-1).
    public class PveGame
    {
        public PveLevel Level;
        public bool Boss, Over;
        public List<Account> Players = new List<Account>();
        public List<bool> Loaded = new List<bool>();
        public List<ushort> Kinds = new List<ushort>();
        public Dictionary<short, Foe> Foes = new Dictionary<short, Foe>();
        public short LastId;
        public int Turn, Shots, Hits, Items;
        public uint Coin;
        public short Score;
        public Dictionary<ushort, int> Kills = new Dictionary<ushort, int>();
        public DateTime Ends, NextSpawn, ItemReady;
        public Bout Bout;                       // the boss fight's own state
    }

    public partial class Account
    {
        public PveGame Pve;
    }

    public partial class Server
    {
        static readonly int[] HuntPartPercent = { 100, 200 };
        readonly Random mPveRandom = new Random();
        System.Threading.Timer mPveTimer;

        // Called with GameAssigned of a hunt: the match waits for the player's LoadGame.
        void StartHunt(Account a, PveLevel level, List<ushort> kinds)
        {
            PveGame g = new PveGame { Level = level, Kinds = kinds };
            g.Players.Add(a);
            g.Loaded.Add(false);
            a.Pve = g;
            if (mPveTimer == null)
            {
                mPveTimer = new System.Threading.Timer(_ => PveTick(), null, 100, 100);
            }
        }

        // The messages of a player in a PvE match; true when handled here.
        bool PveHandles(Link link, UserMessage id, BinaryReader br)
        {
            PveGame g = link.Account == null ? null : link.Account.Pve;
            if (g == null || id != UserMessage.GameReady && id != UserMessage.LoadGame && id != UserMessage.Aim && id != UserMessage.Shoot && id != UserMessage.UseItem)
            {
                return false;
            }
            if (g.Over || id == UserMessage.GameReady)
            {
                return true;
            }
            int place = g.Players.IndexOf(link.Account);
            if (id == UserMessage.LoadGame)
            {
                PveLoad(link, g, place);
            }
            else if (id == UserMessage.Aim && !g.Boss)
            {
                NetPacket aim = Packet(UserMessage.Aim);
                aim.Push((short)place);
                aim.Push(br.ReadUInt16());
                link.Send(aim);
            }
            else if (id == UserMessage.Shoot)
            {
                ushort arrow = br.ReadUInt16();
                short hit = br.ReadInt16();
                float x, y;
                short part = ReadPart(br, hit, out x, out y);
                List<short> splash = new List<short>();
                for (int n = br.ReadUInt16(); n > 0; --n)
                {
                    splash.Add(br.ReadInt16());
                }
                if (g.Boss)
                {
                    BossShot(g, place, arrow, hit, part, x, y);
                }
                else
                {
                    HuntShot(link, g, arrow, hit, part, x, y, splash);
                }
            }
            else if (id == UserMessage.UseItem && !g.Boss && br.ReadUInt16() == (ushort)Defines.HuntSkill.HS_ARROW_SHOWER && g.Items < 2 && DateTime.UtcNow >= g.ItemReady)
            {
                g.Items++;
                g.ItemReady = DateTime.UtcNow.AddSeconds(10);
                NetPacket item = Packet(UserMessage.UseItem);
                item.Push((short)0);
                item.Push((ushort)Defines.HuntSkill.HS_ARROW_SHOWER);
                item.Push((short)(2 - g.Items));
                item.Push(10f);
                link.Send(item);
                foreach (Foe f in g.Foes.Values.ToList())
                {
                    if (Damage(f, Roll(link.Account, 100) * 2) && Dies(g, f))
                    {
                        SendDied(link, g, f);
                    }
                }
            }
            return true;
        }

        // LoadGame: f32 clock, then the player's record (and the boss fight's others); the clock starts.
        void PveLoad(Link link, PveGame g, int place)
        {
            if (g.Loaded[place])
            {
                return;
            }
            g.Loaded[place] = true;
            double clock = g.Boss ? Seconds("bossclock", "180") : Seconds("hunt", "60");
            if (g.Ends == default(DateTime))
            {
                g.Ends = DateTime.UtcNow.AddSeconds(clock);
                g.NextSpawn = DateTime.UtcNow;
            }
            NetPacket packet = Packet(UserMessage.LoadGame);
            packet.Push((float)(g.Ends - DateTime.UtcNow).TotalSeconds);
            packet.Push((ushort)(g.Players.Count + g.Foes.Count));
            for (int i = 0; i < g.Players.Count; i++)
            {
                string[] w = Row("WeaponData", g.Players[i].Weapon);
                packet.Push((short)i);
                packet.Push((uint)MaxLife(g.Players[i]));
                packet.Push(0u);
                packet.Push(0u);
                packet.Push(float.Parse(w[9], System.Globalization.CultureInfo.InvariantCulture));
                packet.Push(float.Parse(w[11], System.Globalization.CultureInfo.InvariantCulture));
            }
            foreach (Foe f in g.Foes.Values)
            {
                packet.Push(f.Id);
                packet.Push((uint)f.MaxLife);
                packet.Push(0u);
                packet.Push(0u);
                packet.Push(1f);
                packet.Push(1f);
            }
            link.Send(packet);
        }

        // The character's base life.
        int MaxLife(Account a)
        {
            return int.Parse(Row("CharacterData", a.Character)[7]);
        }

        // The weapon's attack roll times the percentage.
        int Roll(Account a, int percent)
        {
            string[] w = Row("WeaponData", a.Weapon);
            return mPveRandom.Next(int.Parse(w[7]), int.Parse(w[8]) + 1) * percent / 100;
        }

        // Lowers the foe's life; true when this killed it.
        static bool Damage(Foe f, int damage)
        {
            bool alive = f.Life > 0;
            f.Life = Math.Max(0, f.Life - damage);
            return alive && f.Life == 0;
        }

        // A hunt kill: the foe is gone and its worth counted; true.
        static bool Dies(PveGame g, Foe f)
        {
            g.Foes.Remove(f.Id);
            g.Coin += (uint)f.Coin;
            g.Score += (short)f.Score;
            int kills;
            g.Kills.TryGetValue(f.Kind, out kills);
            g.Kills[f.Kind] = kills + 1;
            return true;
        }

        // Died {id, 1, u32 totalCoin, i16 totalScore}.
        static void SendDied(Link link, PveGame g, Foe f)
        {
            NetPacket died = Packet(UserMessage.Died);
            died.Push(f.Id);
            died.Push((ushort)1);
            died.Push(g.Coin);
            died.Push(g.Score);
            link.Send(died);
        }

        // The hit foe, the part and point (combo 0), then the damage.
        static void PushHit(NetPacket packet, short id, short part, float x, float y, int damage, bool kill)
        {
            packet.Push(id);
            packet.Push(false);
            packet.Push(part);
            packet.Push(x);
            packet.Push(y);
            packet.Push((ushort)0);
            PushDamage(packet, damage, kill);
        }

        static void PushDamage(NetPacket packet, int damage, bool kill)
        {
            packet.Push((uint)damage);
            packet.Push(0u);
            packet.Push(0f);
            packet.Push(0f);
            packet.Push((ushort)(kill ? 1 : 0));
        }

        // A hunter's shot: a direct hit on a live monster's part (body, head: 100%, 200% of the roll),
        // or 150% on each of the splash arrow's list; the reply carries the shot's score; each kill
        // is followed by Died.
        void HuntShot(Link link, PveGame g, ushort arrow, short hit, short part, float x, float y, List<short> splash)
        {
            g.Shots++;
            Foe target = null;
            bool direct = arrow != (ushort)Defines.HuntSkill.HS_SPLASH_ARROW && part >= 0 && part < 2 && g.Foes.TryGetValue(hit, out target);
            List<Foe> killed = new List<Foe>();
            NetPacket packet = Packet(UserMessage.Shoot);
            packet.Push((short)0);
            packet.Push(direct ? (ushort)0 : arrow);
            packet.Push(direct);
            if (direct)
            {
                g.Hits++;
                int damage = Roll(link.Account, HuntPartPercent[part]);
                bool kill = Damage(target, damage);
                PushHit(packet, target.Id, part, x, y, damage, kill);
                if (kill)
                {
                    killed.Add(target);
                }
            }
            List<Foe> splashed = arrow == (ushort)Defines.HuntSkill.HS_SPLASH_ARROW ? splash.Distinct().Where(g.Foes.ContainsKey).Select(s => g.Foes[s]).ToList() : new List<Foe>();
            packet.Push((ushort)splashed.Count);
            foreach (Foe f in splashed)
            {
                int damage = Roll(link.Account, 150);
                bool kill = Damage(f, damage);
                packet.Push(f.Id);
                PushDamage(packet, damage, kill);
                if (kill)
                {
                    killed.Add(f);
                }
            }
            packet.Push((ushort)killed.Sum(f => f.Score));
            if (arrow != 0)
            {
                packet.Push((short)-1);
                packet.Push(0f);
            }
            link.Send(packet);
            foreach (Foe f in killed)
            {
                Dies(g, f);
                SendDied(link, g, f);
            }
        }

        // Every 0.1 s: each match's clock, spawns, escapes and spells (the boss fight's script).
        void PveTick()
        {
            lock (mLock)
            {
                DateTime now = DateTime.UtcNow;
                foreach (PveGame g in mAccounts.Select(a => a.Pve).Where(g => g != null && !g.Over).Distinct().ToList())
                {
                    if (g.Players.All(a => a.Link == null))
                    {
                        End(g);
                    }
                    else if (!g.Loaded.Contains(true))
                    {
                    }
                    else if (g.Boss)
                    {
                        BossTick(g, now);
                    }
                    else
                    {
                        HuntTick(g, g.Players[0].Link, now);
                    }
                }
                if (!mAccounts.Any(a => a.Pve != null))
                {
                    mPveTimer.Dispose();
                    mPveTimer = null;
                }
            }
        }

        void HuntTick(PveGame g, Link link, DateTime now)
        {
            if (link == null)
            {
                return;
            }
            if (now > g.Ends)
            {
                HuntEnd(link, g);
                return;
            }
            if (now >= g.NextSpawn && g.Foes.Count < 4)
            {
                g.NextSpawn = now.AddSeconds(Seconds("spawn", "2"));
                ushort kind = g.Kinds[g.Turn++ % g.Kinds.Count];
                bool prey = Row("MonsterData", kind)[3] != "0";
                Foe f = new Foe { Id = ++g.LastId, Kind = kind, Prey = prey, MaxLife = prey ? 10 : 40, Score = prey ? 20 : 50, Coin = prey ? 10 : 25 };
                f.Life = f.MaxLife;
                f.Leaves = now.AddSeconds(Seconds("stay", "8"));
                f.NextSpell = now.AddSeconds(Seconds("spell", "4"));
                g.Foes[f.Id] = f;
                NetPacket spawn = Packet(UserMessage.Spawn);
                spawn.Push(f.Id);
                spawn.Push(kind);
                spawn.Push((uint)f.MaxLife);
                link.Send(spawn);
            }
            List<Foe> gone = g.Foes.Values.Where(f => now > f.Leaves).ToList();
            if (gone.Count > 0)
            {
                NetPacket despawn = Packet(UserMessage.Despawn);
                despawn.Push((ushort)gone.Count);
                foreach (Foe f in gone)
                {
                    g.Foes.Remove(f.Id);
                    despawn.Push(f.Id);
                }
                link.Send(despawn);
            }
            foreach (Foe f in g.Foes.Values.Where(f => !f.Prey && Seconds("spell", "4") > 0 && now > f.NextSpell))
            {
                f.NextSpell = now.AddSeconds(Seconds("spell", "4"));
                NetPacket spell = Packet(UserMessage.Spell);
                spell.Push(f.Id);
                spell.Push((ushort)(Defines.GameSpell.GS_SQUIRREL_NUT + f.Kind - 103));
                link.Send(spell);
            }
        }

        // GameEnd, then GameReport (hunt): level, stars, the milestone scores (50, 150, 300 times
        // the level's place), the kills by kind, hunt points (5 a star + 1 a kill), the coins and
        // 10 + 5 experience a kill; applied to the account.
        void HuntEnd(Link link, PveGame g)
        {
            End(g);
            link.Send(Packet(UserMessage.GameEnd));
            Account a = g.Players[0];
            int step = Math.Max(1, g.Level.Kind - 1);
            short[] milestones = { (short)(50 * step), (short)(150 * step), (short)(300 * step) };
            short stars = (short)milestones.Count(m => g.Score >= m);
            int kills = g.Kills.Values.Sum();
            ushort points = (ushort)(5 * stars + kills);
            uint exp = (uint)(10 + 5 * kills);
            NetPacket report = Packet(UserMessage.GameReport);
            report.Push((ushort)Result.Type.HUNT);
            report.Push(g.Level.Kind);
            report.Push(stars);
            foreach (short m in milestones)
            {
                report.Push(m);
            }
            report.Push((ushort)g.Kills.Count);
            report.Push(points);
            report.Push(g.Coin);
            report.Push(0u);
            report.Push(exp);
            foreach (KeyValuePair<ushort, int> k in g.Kills)
            {
                bool prey = Row("MonsterData", k.Key)[3] != "0";
                report.Push(k.Key);
                report.Push((ushort)k.Value);
                report.Push((ushort)(prey ? 20 : 50));
            }
            link.Send(report);
            a.HuntPoint += points;
            Reward(a, g.Coin, exp);
        }

        // The match is over for its players.
        static void End(PveGame g)
        {
            g.Over = true;
            foreach (Account a in g.Players.Where(a => a.Pve == g))
            {
                a.Pve = null;
            }
        }

        // Coins and experience, at most one level per report (as LocalUser.ModifyExp counts it).
        void Reward(Account a, uint coin, uint exp)
        {
            a.Coin += coin;
            string[] level = Row("AccountLevelUpData", a.Level);
            a.Exp += exp;
            if (level != null && a.Exp >= uint.Parse(level[1]))
            {
                a.Exp -= uint.Parse(level[1]);
                a.Level++;
            }
        }
    }
}
