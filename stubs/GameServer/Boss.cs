// Part of the stand-in for the game's login server, forward server and file host: the boss fight.
// The squad's members are places 0..n-1 (allies of each other),
// the boss place n with bosslife life. Once a member loaded, the script runs: phase 1 (the tent
// falls), then every attack seconds an attack in turn: the taiji (Spell 10, damage at once), the
// gourd (Spell 11, hitting 2 s later with Spell 12 unless sliced: Slice), the scroll (Spell 13, opened
// 1 s later with Spell 14, then three dots a second, Spell 15, unless wiped: Wipe). Spell damage
// lowers the members' life; a member at 0 dies (Died). At two thirds of its life the boss enters
// phase 2 (no part can be hit), 3 s later phase 3, at one third phase 4. Shots hit the parts the
// phase opens: tent 50%, body 100%, head 200% of the weapon's roll. The boss killed, or every member
// dead (when the clock runs out they all die): GameEnd, GameReport (boss) with each member's damage,
// a boss ticket, coins and experience for a win, applied to the accounts.
// Settings: bosslife=LIFE (400), attack=SECONDS (3; 0 = it never attacks), bossclock=SECONDS (180).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    public class Bout
    {
        public Foe Boss;
        public ushort Phase;
        public DateTime Next, PhaseAt;
        public int Attack;
        public short LastShot;
        public Dictionary<short, DateTime> Gourds = new Dictionary<short, DateTime>();
        public short Screen;
        public int Dots;
        public DateTime NextDot;
        public int[] Life, Dealt, Shots, Hits;
    }

    public partial class Server
    {
        static readonly int[] BossPartPercent = { 50, 100, 200 };

        // Called with GameAssigned of a boss fight: the fight waits for a member's LoadGame.
        void StartBoss(BossSquad squad)
        {
            PveGame g = new PveGame { Level = squad.Level, Boss = true };
            int n = squad.Members.Count;
            g.Bout = new Bout { Life = new int[n], Dealt = new int[n], Shots = new int[n], Hits = new int[n] };
            foreach (Account a in squad.Members)
            {
                g.Players.Add(a);
                g.Loaded.Add(false);
                g.Bout.Life[g.Players.Count - 1] = MaxLife(a);
                a.Pve = g;
            }
            Foe boss = g.Bout.Boss = new Foe { Id = (short)n, Kind = squad.Level.Monster, MaxLife = int.Parse(Setting("bosslife", "400")) };
            boss.Life = boss.MaxLife;
            g.Foes[boss.Id] = boss;
            if (mPveTimer == null)
            {
                mPveTimer = new System.Threading.Timer(_ => PveTick(), null, 100, 100);
            }
        }

        void Broadcast(PveGame g, NetPacket packet)
        {
            foreach (Account a in g.Players.Where(a => a.Link != null))
            {
                a.Link.Send(packet);
            }
        }

        NetPacket Spell(PveGame g, Defines.GameSpell spell)
        {
            NetPacket packet = Packet(UserMessage.Spell);
            packet.Push(g.Bout.Boss.Id);
            packet.Push((ushort)spell);
            return packet;
        }

        void Phase(PveGame g, ushort phase, DateTime now)
        {
            g.Bout.Phase = phase;
            g.Bout.PhaseAt = now;
            NetPacket packet = Spell(g, Defines.GameSpell.GS_PHASE_CHAGE);
            packet.Push(phase);
            Broadcast(g, packet);
        }

        // Spell damage to every living member; those brought to 0 die; all dead ends the fight.
        void Hurt(PveGame g, int damage)
        {
            Bout b = g.Bout;
            for (int i = 0; i < b.Life.Length; i++)
            {
                if (b.Life[i] > 0 && (b.Life[i] = Math.Max(0, b.Life[i] - damage)) == 0)
                {
                    NetPacket died = Packet(UserMessage.Died);
                    died.Push((short)i);
                    died.Push((ushort)0);
                    Broadcast(g, died);
                }
            }
            if (b.Life.All(l => l == 0))
            {
                BossEnd(g, false);
            }
        }

        void BossTick(PveGame g, DateTime now)
        {
            Bout b = g.Bout;
            double attack = Seconds("attack", "3");
            if (now > g.Ends)
            {
                Hurt(g, int.MaxValue);
            }
            else if (b.Phase == 0)
            {
                if (b.PhaseAt == default(DateTime))
                {
                    b.PhaseAt = now;
                }
                else if (now > b.PhaseAt.AddSeconds(1.5))
                {
                    Phase(g, 1, now);
                    b.Next = now.AddSeconds(attack);
                }
            }
            else if (b.Phase == 2 && now > b.PhaseAt.AddSeconds(3))
            {
                Phase(g, 3, now);
            }
            else if (b.Phase == 3 && b.Boss.Life * 3 <= b.Boss.MaxLife)
            {
                Phase(g, 4, now);
            }
            foreach (short shot in b.Gourds.Where(p => now > p.Value).Select(p => p.Key).ToList())
            {
                b.Gourds.Remove(shot);
                NetPacket hit = Spell(g, Defines.GameSpell.GS_ZIYA_GOURD_HIT);
                hit.Push(shot);
                hit.Push(20u);
                Broadcast(g, hit);
                Hurt(g, 20);
            }
            if (b.Dots > 0 && now > b.NextDot && !g.Over)
            {
                b.NextDot = now.AddSeconds(1);
                NetPacket packet;
                if (b.Dots-- == 4)
                {
                    packet = Spell(g, Defines.GameSpell.GS_ZIYA_SCROLL_HIT);
                    packet.Push(b.Screen);
                    Broadcast(g, packet);
                }
                else
                {
                    packet = Spell(g, Defines.GameSpell.GS_ZIYA_SCROLL_DOT);
                    packet.Push(b.Screen);
                    packet.Push(5u);
                    Broadcast(g, packet);
                    Hurt(g, 5);
                }
            }
            if (b.Phase != 0 && b.Phase != 2 && attack > 0 && now > b.Next && !g.Over)
            {
                b.Next = now.AddSeconds(attack);
                switch (b.Attack++ % 3)
                {
                    case 0:
                        NetPacket taiji = Spell(g, Defines.GameSpell.GS_ZIYA_TAIJI);
                        taiji.Push(10u);
                        Broadcast(g, taiji);
                        Hurt(g, 10);
                        break;
                    case 1:
                        b.Gourds[++b.LastShot] = now.AddSeconds(2);
                        NetPacket gourd = Spell(g, Defines.GameSpell.GS_ZIYA_GOURD_OUT);
                        gourd.Push(b.LastShot);
                        Broadcast(g, gourd);
                        break;
                    default:
                        b.Screen = ++b.LastShot;
                        b.Dots = 4;
                        b.NextDot = now.AddSeconds(1);
                        Broadcast(g, Spell(g, Defines.GameSpell.GS_ZIYA_SCROLL_OUT));
                        break;
                }
            }
        }

        // i16 projectileID of a gourd in flight → its hit is called off; Slice {i16 place} to all.
        void OnSlice(Link link, BinaryReader br)
        {
            PveGame g = link.Account.Pve;
            if (g != null && g.Boss && !g.Over && g.Bout.Gourds.Remove(br.ReadInt16()))
            {
                NetPacket packet = Packet(UserMessage.Slice);
                packet.Push((short)g.Players.IndexOf(link.Account));
                Broadcast(g, packet);
            }
        }

        // i16 screenID of the opened scroll → its dots stop; Wipe {i16 place} to all.
        void OnWipe(Link link, BinaryReader br)
        {
            PveGame g = link.Account.Pve;
            if (g != null && g.Boss && !g.Over && br.ReadInt16() == g.Bout.Screen && g.Bout.Dots > 0)
            {
                g.Bout.Dots = 0;
                NetPacket packet = Packet(UserMessage.Wipe);
                packet.Push((short)g.Players.IndexOf(link.Account));
                Broadcast(g, packet);
            }
        }

        // A member's shot at the boss, to every member: a hit on an open part takes its share of
        // the roll; the kill ends the fight.
        void BossShot(PveGame g, int place, ushort arrow, short hit, short part, float x, float y)
        {
            Bout b = g.Bout;
            bool open = b.Phase == 0 ? part == 0 : b.Phase != 2 && (part == 1 || part == 2);
            bool isHit = hit == b.Boss.Id && open && b.Life[place] > 0;
            b.Shots[place]++;
            NetPacket packet = Packet(UserMessage.Shoot);
            packet.Push((short)place);
            packet.Push(arrow);
            packet.Push(isHit);
            bool kill = false;
            if (isHit)
            {
                b.Hits[place]++;
                int damage = Math.Min(b.Boss.Life, Roll(g.Players[place], BossPartPercent[part]));
                b.Dealt[place] += damage;
                kill = Damage(b.Boss, damage);
                PushHit(packet, b.Boss.Id, part, x, y, damage, kill);
            }
            packet.Push((ushort)0);
            if (arrow != 0)
            {
                packet.Push((short)-1);
                packet.Push(0f);
            }
            Broadcast(g, packet);
            if (kill)
            {
                BossEnd(g, true);
            }
            else if (b.Phase == 1 && b.Boss.Life * 3 <= b.Boss.MaxLife * 2)
            {
                Phase(g, 2, DateTime.UtcNow);
            }
        }

        // GameEnd, then to each member GameReport (boss): outcome, level, its shots, hits and rating
        // (hits × 4 / shots), the damage list, a ticket, 200 coins and 60 experience for a win (50
        // and 20 otherwise); applied to the accounts.
        void BossEnd(PveGame g, bool win)
        {
            End(g);
            Bout b = g.Bout;
            Broadcast(g, Packet(UserMessage.GameEnd));
            for (int i = 0; i < g.Players.Count; i++)
            {
                Account a = g.Players[i];
                uint coin = win ? 200u : 50u, exp = win ? 60u : 20u;
                ushort tickets = (ushort)(win ? 1 : 0);
                NetPacket report = Packet(UserMessage.GameReport);
                report.Push((ushort)Result.Type.BOSS);
                report.Push((short)(win ? 1 : 0));
                report.Push(g.Level.Kind);
                report.Push((ushort)b.Shots[i]);
                report.Push((ushort)b.Hits[i]);
                report.Push((ushort)(b.Shots[i] == 0 ? 0 : b.Hits[i] * 4 / b.Shots[i]));
                report.Push((ushort)g.Players.Count);
                report.Push(tickets);
                report.Push(coin);
                report.Push(0u);
                report.Push(exp);
                for (int j = 0; j < g.Players.Count; j++)
                {
                    PushName(report, g.Players[j].Name);
                    report.Push((uint)b.Dealt[j]);
                }
                if (a.Link != null)
                {
                    a.Link.Send(report);
                }
                ushort owned;
                a.BossTickets.TryGetValue(g.Level.Kind, out owned);
                a.BossTickets[g.Level.Kind] = (ushort)(owned + tickets);
                Reward(a, coin, exp);
            }
        }
    }
}
