// Part of the stand-in for the game's login server, forward server and file host: the PvP match.
// QueueUp (the Room's request) assigns the player (place 0, team 0) a bot
// (place 1, team 1, account id 0) built from the first other character, mount and auto-obtained
// weapon of the tables; the two players of an accepted challenge get each other instead (the one
// who queues up first is place 0 and waits for the other). A room not readied within the room time
// is ended (GameEnd). GameReady → GameReady for that place to both players; once all are ready, the
// bot's GameReady and GameStart (one stamina spent each); LoadGame → both sides' life, dodge,
// aim and reload, summed from the character, mount, weapon, costume and pet tables as
// GameUtility.CalcBasicsAttributes sums them. Aim is echoed; Shoot is answered with the hit, the
// damage (attack roll × part × combo, + the special arrow's extra; a poison arrow's as Dot ticks) and the
// kill; a hit drops a health drop (Drop), taken by Pick; UseItem applies the combat item with its
// uses and cooldown; the bot aims and shoots on a timer. Every answer goes to both players. A kill,
// or the clock running out (Died for the lower life), ends the match: GameEnd, then each player's
// GameReport with the points, coins and experience, applied to its account.
// Settings: room=SECONDS (30), bot=SECONDS between bot shots (3; 0 = it never shoots), clock=SECONDS (90),
// streak=SECONDS from a streak's first win to its deadline (86400).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    // One side of a match and its figures.
    public class Fighter
    {
        public short Id;
        public Account Account; // null for the bot
        public string Name;
        public ushort Level, Character, CharacterLevel, Mount, Weapon;
        public int Life, MaxLife, MinAttack, MaxAttack, Dodge, Rare;
        public float Aim, Reload;
        public int Shots, Combo, Combos;
        public int[] Hits = new int[4];             // by part: mount body, mount head, body, head
        public Dictionary<ushort, int> Used = new Dictionary<ushort, int>();
        public Dictionary<ushort, DateTime> Ready = new Dictionary<ushort, DateTime>();
        public DateTime Guarded, Blinded;           // mirror/ship on this side; shower on this side
        public bool Readied;
    }

    public class Match
    {
        public Fighter[] Sides = new Fighter[2];
        public ushort Scene;
        public bool Started, Loaded, Over, Aiming;
        public DateTime Assigned, NextBot, Ends, NextDot;
        public int Dots, DotDamage;             // a poison arrow's ticks left on its target, and each one's damage
        public Fighter Poisoned;
        public short LastDrop;
        public Dictionary<short, KeyValuePair<DateTime, int>> Drops = new Dictionary<short, KeyValuePair<DateTime, int>>();
    }

    public partial class Account
    {
        public Match Match;
    }

    public partial class Server
    {
        static readonly int[] PartPercent = { 50, 100, 100, 200 };
        readonly Random mRandom = new Random();
        System.Threading.Timer mMatchTimer;

        double Seconds(string key, string fallback)
        {
            return double.Parse(Setting(key, fallback), System.Globalization.CultureInfo.InvariantCulture);
        }

        // Empty → GameAssigned: PvP, a scene other than the tutorial's, the player and the bot. The
        // player of an accepted challenge waits (place 1 empty) while the other is online and has not
        // queued up, and takes place 1 of the other's waiting match: GameAssigned to both.
        void OnQueueUp(Link link, BinaryReader br)
        {
            Account a = link.Account, rival = a.Rival;
            a.Rival = null;
            Match m = a.Match = rival?.Link != null && rival.Match != null && rival.Match.Sides[1] == null ? rival.Match : new Match();
            m.Assigned = DateTime.UtcNow;
            if (m.Sides[0] != null)
            {
                m.Sides[1] = Player(1, a);
            }
            else
            {
                m.Sides[0] = Player(0, a);
                List<string[]> scenes = Table("SceneData").Where(row => row[0] != "3").ToList();
                m.Scene = U16(scenes[mRandom.Next(scenes.Count)][0]);
                if (rival?.Link == null || rival.Rival != a)
                {
                    string[] character = Table("CharacterData").FirstOrDefault(row => U16(row[0]) != a.Character) ?? Table("CharacterData").First();
                    string[] weapon = Table("WeaponData").First(row => row[5] != "0");
                    m.Sides[1] = Side(1, null, character[4], a.Level, U16(character[0]), 1, U16(Table("MountData").First()[0]), 1, U16(weapon[0]), a.Mastery, 0, 0, 0, 0);
                }
            }
            if (m.Sides[1] != null)
            {
                NetPacket packet = Packet(UserMessage.GameAssigned);
                packet.Push((short)Game.GameType.GT_Normal);
                packet.Push(m.Scene);
                packet.Push((ushort)2);
                foreach (Fighter f in m.Sides)
                {
                    packet.Push(f.Id);
                    packet.Push((ushort)0);
                    PushFighter(packet, f);
                }
                packet.Push((ushort)0);
                Send(m, packet);
            }
            if (mMatchTimer == null)
            {
                mMatchTimer = new System.Threading.Timer(_ => Tick(), null, 100, 100);
            }
        }

        // A player's side, from its account.
        Fighter Player(short id, Account a)
        {
            return Side(id, a, a.Name, a.Level, a.Character, a.CharacterLevel, a.Mount, Owned(a, Item.ItemType.IT_MOUNT, a.Mount)?.Level ?? 1,
                a.Weapon, a.Mastery, a.Pet, Worn(a.CostumeCharacter, a.CostumeCharacterHidden), Worn(a.CostumeMount, a.CostumeMountHidden), Worn(a.CostumeWeapon, a.CostumeWeaponHidden));
        }

        // The side of its match that the link's player plays.
        static Fighter Me(Link link)
        {
            return link.Account.Match.Sides.First(f => f.Account == link.Account);
        }

        // The players still in the match, online (the bot is none).
        static IEnumerable<Fighter> Players(Match m)
        {
            return m.Sides.Where(f => f?.Account != null && f.Account.Match == m && f.Account.Link != null).ToList();
        }

        // One message to every player of the match.
        static void Send(Match m, NetPacket packet)
        {
            foreach (Fighter f in Players(m))
            {
                f.Account.Link.Send(packet);
            }
        }

        static ushort Worn(ushort kind, ushort hidden)
        {
            return hidden > 0 ? (ushort)0 : kind;
        }

        // GamePlayer (44 bytes) of a side: the account's own record, or the bot's (account id 0).
        static void PushFighter(NetPacket packet, Fighter f)
        {
            if (f.Account != null)
            {
                PushGamePlayer(packet, f.Account, f.Id);
                return;
            }
            packet.Push(0u);
            PushName(packet, f.Name);
            packet.Push(f.Id);
            foreach (ushort value in new ushort[] { f.Level, f.Character, f.CharacterLevel, f.Mount, f.Weapon, 0, 0, 0, 0 })
            {
                packet.Push(value);
            }
            packet.Push((short)0);
        }

        // A side and its figures: attribute sums by Defines.AttributeType, percentages applied last.
        Fighter Side(short id, Account a, string name, ushort level, ushort character, ushort characterLevel, ushort mount, ushort mountLevel,
            ushort weapon, ushort mastery, ushort pet, ushort costumeCharacter, ushort costumeMount, ushort costumeWeapon)
        {
            Fighter f = new Fighter { Id = id, Account = a, Name = name, Level = level, Character = character, CharacterLevel = characterLevel, Mount = mount, Weapon = weapon };
            int[] sums = new int[20];
            string[] c = Row("CharacterData", character), mo = Row("MountData", mount), w = Row("WeaponData", weapon);
            Sum(sums, c, 8, 3, characterLevel - 1);
            Sum(sums, mo, 14, 3, mountLevel - 1);
            Sum(sums, w, 13, 3, w[5] != "0" ? Math.Clamp(mastery - U16(w[6]), 0, 3) : 0);
            foreach (ushort costume in new[] { costumeCharacter, costumeMount, costumeWeapon })
            {
                Sum(sums, Row("CostumeData", costume), 5, 2, 0);
            }
            Sum(sums, Row("PetData", pet), 4, 2, 0);
            f.MaxLife = f.Life = (sums[1] + int.Parse(c[7])) * (100 + sums[2]) / 100;
            f.MinAttack = (sums[3] + int.Parse(w[7]) + sums[8]) * (100 + sums[9]) / 100;
            f.MaxAttack = (sums[5] + int.Parse(w[8]) + sums[8]) * (100 + sums[9]) / 100;
            f.Dodge = sums[19] + (int)float.Parse(mo[13], System.Globalization.CultureInfo.InvariantCulture);
            f.Aim = float.Parse(w[9], System.Globalization.CultureInfo.InvariantCulture);
            f.Reload = float.Parse(w[11], System.Globalization.CultureInfo.InvariantCulture);
            f.Rare = U16(c[3]) + U16(mo[3]) + U16(w[3]);
            return f;
        }

        string[] Row(string table, ushort kind)
        {
            return kind == 0 ? null : Table(table).FirstOrDefault(row => U16(row[0]) == kind);
        }

        // Adds the (kind, base, growth) triples at steps of growth, or the (kind, value) pairs.
        static void Sum(int[] sums, string[] row, int at, int width, int steps)
        {
            for (int i = at; row != null && i + width <= row.Length; i += width)
            {
                int kind = int.Parse(row[i]);
                if (kind < sums.Length)
                {
                    sums[kind] += int.Parse(row[i + 1]) + (width == 3 ? steps * int.Parse(row[i + 2]) : 0);
                }
            }
        }

        // Empty → GameReady for the player's place to both players; once every player is ready, the
        // bot's GameReady and GameStart, and each player spends one stamina (UpdateStamina).
        void OnGameReady(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            if (m == null || m.Started || m.Sides[1] == null || Me(link).Readied)
            {
                return;
            }
            Me(link).Readied = true;
            m.Started = m.Sides.All(f => f.Readied || f.Account == null);
            foreach (Fighter f in m.Sides.Where(f => f.Account == link.Account || m.Started && f.Account == null))
            {
                NetPacket ready = Packet(UserMessage.GameReady);
                ready.Push(f.Id);
                Send(m, ready);
            }
            if (!m.Started)
            {
                return;
            }
            Send(m, Packet(UserMessage.GameStart));
            foreach (Account a in Players(m).Select(f => f.Account))
            {
                Regenerate(a);
                if (a.Stamina > 0)
                {
                    a.StaminaConsumeTime = a.Stamina >= Defines.MaxStamina ? Now() : a.StaminaConsumeTime;
                    a.Stamina--;
                }
                NetPacket stamina = Packet(UserMessage.UpdateStamina);
                stamina.Push(a.Stamina);
                stamina.Push(a.StaminaConsumeTime);
                a.Link.Send(stamina);
            }
        }

        // Empty, once the enemies entered → f32 clock, then per side: id, max life, dodge, wave (0),
        // aim and reload seconds. The clock and the bot start with the first.
        void OnLoadGame(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            if (m == null || !m.Started)
            {
                return;
            }
            if (!m.Loaded)
            {
                m.Ends = DateTime.UtcNow.AddSeconds(Seconds("clock", "90"));
                m.NextBot = DateTime.UtcNow.AddSeconds(Seconds("bot", "3"));
            }
            m.Loaded = true;
            NetPacket packet = Packet(UserMessage.LoadGame);
            packet.Push((float)Seconds("clock", "90"));
            packet.Push((ushort)2);
            foreach (Fighter f in m.Sides)
            {
                packet.Push(f.Id);
                packet.Push((uint)f.MaxLife);
                packet.Push((uint)f.Dodge);
                packet.Push(0u);
                packet.Push(f.Aim);
                packet.Push(f.Reload);
            }
            link.Send(packet);
        }

        // u16 arrowKind → echoed as {i16 place, u16 arrow}.
        void OnAim(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            if (m != null && m.Loaded && !m.Over)
            {
                NetPacket packet = Packet(UserMessage.Aim);
                packet.Push(Me(link).Id);
                packet.Push(br.ReadUInt16());
                Send(m, packet);
            }
        }

        // u16 arrow, i16 hitPlayer, [u16 part, f32 x, f32 y], u16 n × i16 splash → the reply.
        void OnShoot(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            if (m == null || !m.Loaded || m.Over)
            {
                return;
            }
            ushort arrow = br.ReadUInt16();
            short hit = br.ReadInt16();
            float x, y;
            short part = ReadPart(br, hit, out x, out y);
            Fighter me = Me(link), other = m.Sides[1 - me.Id];
            string[] skill = arrow == 0 ? null : Row("SkillData", arrow);
            bool special = skill != null && U16(skill[5]) == 2 && arrow == link.Account.Arrow && Usable(me, skill);
            Shot(m, me, other, special ? skill : null, hit == other.Id && part >= 0 && part < 4 && !Blocked(me, other, DateTime.UtcNow) ? part : (short)-1, x, y);
        }

        // A shot's [u16 part, f32 x, f32 y], there when something was hit: the part (-1 without).
        static short ReadPart(BinaryReader br, short hit, out float x, out float y)
        {
            x = y = 0f;
            if (hit == -1 || br.BaseStream.Length - br.BaseStream.Position < 12)
            {
                return -1;
            }
            short part = (short)br.ReadUInt16();
            x = br.ReadSingle();
            y = br.ReadSingle();
            return part;
        }

        // Whether a skill of this side has uses left and is cooled down; if so the use is counted.
        static bool Usable(Fighter f, string[] skill)
        {
            ushort kind = U16(skill[0]);
            int used, max = U16(skill[7]);
            DateTime ready;
            f.Used.TryGetValue(kind, out used);
            if (max != 0 && used >= max || f.Ready.TryGetValue(kind, out ready) && ready > DateTime.UtcNow)
            {
                return false;
            }
            f.Used[kind] = used + 1;
            f.Ready[kind] = DateTime.UtcNow.AddSeconds(double.Parse(skill[8], System.Globalization.CultureInfo.InvariantCulture));
            return true;
        }

        // i16 remaining uses (-1 unlimited), f32 cooldown seconds.
        static void PushUses(NetPacket packet, Fighter f, string[] skill)
        {
            int max = U16(skill[7]);
            packet.Push((short)(max == 0 ? -1 : max - f.Used[U16(skill[0])]));
            packet.Push(float.Parse(skill[8], System.Globalization.CultureInfo.InvariantCulture));
        }

        // One shot of the shooter at the target's part (-1 = miss): the damage is the attack roll
        // times the part's percentage, plus half of it per earlier hit of the combo (FloatText takes
        // it apart so), and the combo is the count of those hits; the special arrow adds its custom0
        // as extra damage and lasts custom1 seconds (an ice arrow slows as long; a poison arrow's
        // custom0 comes instead as one Dot a second). The player's hit that does not kill drops a
        // health drop worth half of it; a kill ends the match.
        void Shot(Match m, Fighter shooter, Fighter target, string[] arrow, short part, float x, float y)
        {
            shooter.Shots++;
            NetPacket packet = Packet(UserMessage.Shoot);
            packet.Push(shooter.Id);
            packet.Push(arrow == null ? (ushort)0 : U16(arrow[0]));
            packet.Push(part >= 0);
            int damage = 0;
            bool kill = false;
            if (part < 0)
            {
                shooter.Combo = 0;
            }
            else
            {
                shooter.Hits[part]++;
                shooter.Combos += shooter.Combo > 0 ? 1 : 0;
                damage = mRandom.Next(shooter.MinAttack, shooter.MaxAttack + 1) * PartPercent[part] * (2 + shooter.Combo) / 200;
                int extra = arrow == null ? 0 : U16(arrow[9]);
                float length = arrow == null ? 0f : U16(arrow[10]);
                if (arrow != null && U16(arrow[6]) == (ushort)SkillDataManager.SubType.PoisonArrow)
                {
                    m.Poisoned = target;
                    m.Dots = Math.Max(1, (int)length);
                    m.DotDamage = extra / m.Dots;
                    m.NextDot = DateTime.UtcNow.AddSeconds(1);
                    extra = 0;
                }
                target.Life = Math.Max(0, target.Life - damage - extra);
                kill = target.Life == 0;
                packet.Push(target.Id);
                packet.Push(false);
                packet.Push(part);
                packet.Push(x);
                packet.Push(y);
                packet.Push((ushort)shooter.Combo++);
                packet.Push((uint)damage);
                packet.Push((uint)extra);
                packet.Push(length);
                packet.Push(arrow != null && U16(arrow[6]) == (ushort)SkillDataManager.SubType.IceArrow ? length : 0f);
                packet.Push((ushort)(kill ? 1 : 0));
            }
            packet.Push((ushort)0);
            if (shooter.Account != null && arrow != null)
            {
                PushUses(packet, shooter, arrow);
            }
            Send(m, packet);
            if (kill)
            {
                End(m, shooter);
            }
            else if (shooter.Account != null && part >= 0 && damage > 1)
            {
                m.Drops[++m.LastDrop] = new KeyValuePair<DateTime, int>(DateTime.UtcNow.AddSeconds(Defines.GameDropLife), damage / 2);
                NetPacket drop = Packet(UserMessage.Drop);
                drop.Push(target.Id);
                drop.Push((ushort)Defines.GameDrop.GD_HEALTH);
                drop.Push((ushort)1);
                drop.Push((uint)(damage / 2));
                drop.Push(m.LastDrop);
                Send(m, drop);
            }
        }

        // i16 dropID of a live drop → {i16 place, i16 dropID, u16 kind, u32 magnet}; it heals as much.
        void OnPick(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            short id = br.ReadInt16();
            KeyValuePair<DateTime, int> drop;
            if (m == null || m.Over || !m.Drops.TryGetValue(id, out drop) || drop.Key < DateTime.UtcNow)
            {
                return;
            }
            m.Drops.Remove(id);
            Fighter me = Me(link);
            me.Life = Math.Min(me.MaxLife, me.Life + drop.Value);
            NetPacket packet = Packet(UserMessage.Pick);
            packet.Push(me.Id);
            packet.Push(id);
            packet.Push((ushort)Defines.GameDrop.GD_HEALTH);
            packet.Push((uint)drop.Value);
            Send(m, packet);
        }

        // u16 itemKind, the equipped combat item with uses left, cooled down → {i16 place, u16 kind,
        // i16 remaining, f32 cooldown}. Food heals custom0; mirror and ship guard custom0 seconds;
        // the shower blinds the other side custom1 seconds (its shots miss meanwhile).
        void OnUseItem(Link link, BinaryReader br)
        {
            Match m = link.Account.Match;
            ushort kind = br.ReadUInt16();
            string[] skill = Row("SkillData", kind);
            if (m == null || !m.Loaded || m.Over || skill == null || U16(skill[5]) != 1 || kind != link.Account.CombatItem || !Usable(Me(link), skill))
            {
                return;
            }
            Fighter me = Me(link);
            ushort sub = U16(skill[6]);
            if (sub == (ushort)SkillDataManager.SubType.Food)
            {
                me.Life = Math.Min(me.MaxLife, me.Life + U16(skill[9]));
            }
            else if (sub == (ushort)SkillDataManager.SubType.Shower)
            {
                m.Sides[1 - me.Id].Blinded = DateTime.UtcNow.AddSeconds(U16(skill[10]));
            }
            else
            {
                me.Guarded = DateTime.UtcNow.AddSeconds(U16(skill[9]));
            }
            NetPacket packet = Packet(UserMessage.UseItem);
            packet.Push(me.Id);
            packet.Push(kind);
            PushUses(packet, me, skill);
            Send(m, packet);
        }

        // Every 0.1 s: rooms not readied in time end, the bots aim and shoot, clocks run out.
        void Tick()
        {
            lock (mLock)
            {
                DateTime now = DateTime.UtcNow;
                foreach (Account a in mAccounts.Where(a => a.Match != null && !a.Match.Over && a.Link == null))
                {
                    a.Match = null;
                }
                foreach (Match m in mAccounts.Select(a => a.Match).Where(m => m != null && !m.Over).Distinct().ToList())
                {
                    if (!m.Started && now > m.Assigned.AddSeconds(Seconds("room", "30")))
                    {
                        foreach (Fighter f in Players(m))
                        {
                            f.Account.Match = null;
                            f.Account.Link.Send(Packet(UserMessage.GameEnd));
                        }
                    }
                    else if (m.Loaded && now > m.Ends)
                    {
                        Fighter loser = m.Sides[0].Life * m.Sides[1].MaxLife < m.Sides[1].Life * m.Sides[0].MaxLife ? m.Sides[0] : m.Sides[1];
                        NetPacket died = Packet(UserMessage.Died);
                        died.Push(loser.Id);
                        died.Push((ushort)0);
                        Send(m, died);
                        End(m, m.Sides[1 - loser.Id]);
                    }
                    else if (m.Dots > 0 && now > m.NextDot)
                    {
                        Dot(m);
                    }
                    else if (m.Loaded && m.Sides[1].Account == null && Seconds("bot", "3") > 0 && now > m.NextBot)
                    {
                        Bot(m, now);
                    }
                }
                if (!mAccounts.Any(a => a.Match != null && !a.Match.Over))
                {
                    mMatchTimer.Dispose();
                    mMatchTimer = null;
                }
            }
        }

        // A tick of the poison on its target: Dot {i16 speller, i16 target, u16 damage}; it may kill.
        void Dot(Match m)
        {
            m.Dots--;
            m.NextDot = DateTime.UtcNow.AddSeconds(1);
            Fighter target = m.Poisoned, speller = m.Sides[1 - target.Id];
            int damage = Math.Min(target.Life, m.DotDamage);
            target.Life -= damage;
            NetPacket packet = Packet(UserMessage.Dot);
            packet.Push(speller.Id);
            packet.Push(target.Id);
            packet.Push((ushort)damage);
            Send(m, packet);
            if (target.Life == 0)
            {
                NetPacket died = Packet(UserMessage.Died);
                died.Push(target.Id);
                died.Push((ushort)0);
                Send(m, died);
                End(m, speller);
            }
        }

        // The bot aims, and half its period later shoots: a random part, missed while the player is
        // guarded or it is blinded, or by the player's dodge (out of 100 × 55, as EnemyShift rolls).
        void Bot(Match m, DateTime now)
        {
            m.NextBot = now.AddSeconds(Seconds("bot", "3") / 2);
            m.Aiming = !m.Aiming;
            if (m.Aiming)
            {
                NetPacket aim = Packet(UserMessage.Aim);
                aim.Push(m.Sides[1].Id);
                aim.Push((ushort)0);
                Send(m, aim);
                return;
            }
            Fighter player = m.Sides[0];
            bool miss = Blocked(m.Sides[1], player, now) || mRandom.Next(5500) < player.Dodge;
            Shot(m, m.Sides[1], player, null, miss ? (short)-1 : (short)mRandom.Next(4), 0f, 0f);
        }

        // A shot misses while its target is guarded or its shooter blinded.
        static bool Blocked(Fighter shooter, Fighter target, DateTime now)
        {
            return target.Guarded > now || shooter.Blinded > now;
        }

        // The match is over: each player gets its report.
        void End(Match m, Fighter winner)
        {
            m.Over = true;
            foreach (Fighter me in Players(m))
            {
                Report(me.Account.Link, me, winner);
            }
        }

        // GameEnd, then GameReport (PvP) for the player, applied to the account; UpdateStreak.
        void Report(Link link, Fighter me, Fighter winner)
        {
            link.Send(Packet(UserMessage.GameEnd));
            Account a = me.Account;
            bool win = winner == me;
            short streak = (short)(win ? Math.Max((short)0, a.Streak) + 1 : a.Streak > 0 ? -a.Streak : 0);
            int hits = me.Hits.Sum(), bonus = 10 * (me.Rare - 3);
            uint basePoints = win ? 20u : 5u, streakPoints = win ? 5u * (uint)(streak - 1) : 0u, equipmentPoints = (uint)(basePoints * bonus / 100);
            uint baseCoins = win ? 100u : 30u, headshotCoins = 10u * (uint)me.Hits[3], comboCoins = 5u * (uint)me.Combos;
            uint equipmentCoins = (uint)(baseCoins * bonus / 100), exp = win ? 60u : 20u;
            ushort bossStamina = (ushort)(win && a.BossStamina < Defines.MaxBossStamina ? 1 : 0);

            NetPacket report = Packet(UserMessage.GameReport);
            report.Push((ushort)Result.Type.PVP);
            report.Push((short)0);
            report.Push((short)(win ? 1 : 0));
            foreach (int value in new[] { me.Shots, me.Hits[0], me.Hits[1], me.Hits[2], me.Hits[3], me.Combos, me.Shots == 0 ? 0 : hits * 4 / me.Shots })
            {
                report.Push((ushort)value);
            }
            report.Push(streak);
            foreach (uint value in new[] { basePoints, streakPoints, equipmentPoints, baseCoins, headshotCoins, comboCoins, equipmentCoins, exp })
            {
                report.Push(value);
            }
            report.Push(bossStamina);
            link.Send(report);

            a.Points += basePoints + streakPoints + equipmentPoints;
            a.BestPoints = Math.Max(a.BestPoints, a.Points);
            a.Coin += baseCoins + headshotCoins + comboCoins + equipmentCoins;
            a.BossStamina += bossStamina;
            // At most one level per report, as LocalUser.ModifyExp counts it.
            string[] level = Row("AccountLevelUpData", a.Level);
            a.Exp += exp;
            if (a.Exp >= (level == null ? 0 : uint.Parse(level[1])))
            {
                a.Exp -= level == null ? 0 : uint.Parse(level[1]);
                a.Level++;
            }
            a.Streak = streak;
            a.LongestStreak = Math.Max(a.LongestStreak, streak);
            a.HistoryGames++;
            a.WeeklyGames++;
            a.HistoryWon += win ? 1u : 0u;
            a.WeeklyWon += win ? 1u : 0u;
            NetPacket update = Packet(UserMessage.UpdateStreak);
            update.Push(a.Streak);
            if (a.Streak == 1)
            {
                a.StreakDeadline = Now() + (long)Seconds("streak", "86400");
                update.Push(a.StreakDeadline);
            }
            link.Send(update);
        }
    }
}
