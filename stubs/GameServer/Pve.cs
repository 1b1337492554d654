// Part of the stand-in for the game's login server, forward server and file host: the hunt and boss
// screens. Hunt levels, cooldowns, reset costs and boss stamina come from LevelsData: QueueUpPvE
// starts a hunt (its cooldown starts, then GameAssigned), ResetPVERecord ends a cooldown for
// ingots; boss squads are kept in memory and pushed to their members (SquadCreate, SquadJoin,
// SquadNewMember, SquadLeave), and SquadAssignToGame sends every member the fight's GameAssigned.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    // A row of LevelsData.
    public class PveLevel
    {
        public ushort Kind, Monster, BossStamina, RequestLevel, MaxMembers;
        public string Res;
        public bool IsBoss;
        public long Cooldown;
        public ulong ResetIngot;
    }

    // A boss squad waiting for its fight.
    public class BossSquad
    {
        public uint Id;
        public PveLevel Level;
        public List<Account> Members = new List<Account>();
    }

    public partial class Account
    {
        public BossSquad Squad;
    }

    public partial class Server
    {
        readonly List<BossSquad> mSquads = new List<BossSquad>();
        uint mLastSquad;

        PveLevel FindLevel(ushort kind)
        {
            string[] r = Table("LevelsData").FirstOrDefault(row => ushort.Parse(row[0]) == kind);
            return r == null ? null : new PveLevel
            {
                Kind = kind, Res = r[2], IsBoss = r[3] != "0", Monster = ushort.Parse(r[4]), BossStamina = ushort.Parse(r[5]),
                RequestLevel = ushort.Parse(r[6]), MaxMembers = ushort.Parse(r[7]), Cooldown = long.Parse(r[8]), ResetIngot = ulong.Parse(r[9]),
            };
        }

        // The SceneData kind named like the level, else the first scene.
        ushort SceneOf(PveLevel level)
        {
            List<string[]> scenes = Table("SceneData");
            string[] scene = scenes.FirstOrDefault(row => row[2] == level.Res) ?? scenes.First();
            return ushort.Parse(scene[0]);
        }

        // u16 levelKind of a cooled-down hunt level → ResetPVERecord {kind, now} (the cooldown
        // starts), then GameAssigned: hunt, the level's scene, the player as member 0, and as spawn
        // kinds the level's main monster and every prey; the hunt then runs (Hunt.cs).
        void OnQueueUpPvE(Link link, BinaryReader br)
        {
            Account a = link.Account;
            PveLevel level = FindLevel(br.ReadUInt16());
            long last;
            if (level == null || level.IsBoss || a.PveRecords.TryGetValue(level.Kind, out last) && last + level.Cooldown > Now())
            {
                return;
            }
            a.PveRecords[level.Kind] = Now();
            SendRecord(link, level.Kind, Now());
            List<ushort> spawns = Table("MonsterData").Where(row => row[3] != "0").Select(row => ushort.Parse(row[0])).Prepend(level.Monster).ToList();
            NetPacket packet = Packet(UserMessage.GameAssigned);
            packet.Push((short)Game.GameType.GT_Hunt);
            packet.Push(SceneOf(level));
            packet.Push((ushort)1);
            packet.Push((short)0);
            packet.Push((ushort)0);
            PushGamePlayer(packet, a, 0);
            packet.Push((ushort)spawns.Count);
            foreach (ushort kind in spawns)
            {
                packet.Push(kind);
            }
            link.Send(packet);
            StartHunt(a, level, spawns);
        }

        // u16 levelKind of a cooling hunt level → ModifyIngot (−reset cost) and ResetPVERecord
        // {kind, 0}; nothing when the player has too few ingots.
        void OnResetPVERecord(Link link, BinaryReader br)
        {
            Account a = link.Account;
            PveLevel level = FindLevel(br.ReadUInt16());
            long last;
            if (level == null || !a.PveRecords.TryGetValue(level.Kind, out last) || last + level.Cooldown <= Now() || a.Ingot < level.ResetIngot)
            {
                return;
            }
            a.Ingot -= level.ResetIngot;
            a.PveRecords[level.Kind] = 0;
            NetPacket ingot = Packet(UserMessage.ModifyIngot);
            ingot.Push(-(long)level.ResetIngot);
            link.Send(ingot);
            SendRecord(link, level.Kind, 0);
        }

        static void SendRecord(Link link, ushort kind, long lastPlayTime)
        {
            NetPacket packet = Packet(UserMessage.ResetPVERecord);
            packet.Push(kind);
            packet.Push(lastPlayTime);
            link.Send(packet);
        }

        // u16 levelKind of an unlocked boss (kind 1, as the client locks the others) the player has
        // the boss stamina for → ModifyBossStamina (−cost), then SquadCreate {kind, squadID, members}.
        void OnSquadCreate(Link link, BinaryReader br)
        {
            Account a = link.Account;
            PveLevel level = FindLevel(br.ReadUInt16());
            if (level == null || !level.IsBoss || level.Kind != 1 || a.Level < level.RequestLevel || a.BossStamina < level.BossStamina)
            {
                return;
            }
            LeaveSquad(a);
            a.BossStamina -= level.BossStamina;
            NetPacket stamina = Packet(UserMessage.ModifyBossStamina);
            stamina.Push((short)-level.BossStamina);
            link.Send(stamina);
            BossSquad squad = new BossSquad { Id = ++mLastSquad, Level = level };
            squad.Members.Add(a);
            a.Squad = squad;
            mSquads.Add(squad);
            NetPacket packet = Packet(UserMessage.SquadCreate);
            packet.Push(level.Kind);
            packet.Push(squad.Id);
            packet.Push((ushort)squad.Members.Count);
            PushMember(packet, a);
            link.Send(packet);
        }

        // u16 levelKind → u16 0, kind, squadID and a SquadNewMember per member (the joiner last),
        // the others get the joiner's; u16 15 when no squad of that boss has room.
        void OnSquadJoin(Link link, BinaryReader br)
        {
            Account a = link.Account;
            ushort kind = br.ReadUInt16();
            foreach (Account gone in mSquads.SelectMany(s => s.Members).Where(m => m == a || m.Link == null).ToList())
            {
                LeaveSquad(gone);
            }
            BossSquad squad = mSquads.FirstOrDefault(s => s.Level.Kind == kind && s.Members.Count < s.Level.MaxMembers);
            if (squad == null)
            {
                SendCode(link, UserMessage.SquadJoin, ErrorCode.SquadJoinNoneAvailable);
                return;
            }
            squad.Members.Add(a);
            a.Squad = squad;
            NetPacket packet = Packet(UserMessage.SquadJoin);
            packet.Push((ushort)ErrorCode.Succeeded);
            packet.Push(kind);
            packet.Push(squad.Id);
            link.Send(packet);
            foreach (Account member in squad.Members)
            {
                NetPacket joined = Packet(UserMessage.SquadNewMember);
                PushMember(joined, member);
                link.Send(joined);
                if (member != a && member.Link != null)
                {
                    NetPacket newcomer = Packet(UserMessage.SquadNewMember);
                    PushMember(newcomer, a);
                    member.Link.Send(newcomer);
                }
            }
        }

        // Empty → SquadLeave {accountID} to the remaining members; an empty squad is gone.
        void OnSquadLeave(Link link, BinaryReader br)
        {
            LeaveSquad(link.Account);
        }

        // The client asks to create or join only outside a squad, so an account still in one then
        // (it logged in again) leaves it first, as do members gone offline when someone joins.
        void LeaveSquad(Account a)
        {
            BossSquad squad = a.Squad;
            if (squad == null)
            {
                return;
            }
            squad.Members.Remove(a);
            a.Squad = null;
            if (squad.Members.Count == 0)
            {
                mSquads.Remove(squad);
            }
            foreach (Account member in squad.Members.Where(member => member.Link != null))
            {
                NetPacket packet = Packet(UserMessage.SquadLeave);
                packet.Push(a.Id);
                member.Link.Send(packet);
            }
        }

        // Empty, from any member → GameAssigned to every member: boss fight, the level's scene, the
        // members on team 0 as players 0..n-1, the boss (the level's main monster) as player n, no
        // spawn kinds. The squad is then closed and the fight runs (Boss.cs).
        void OnSquadAssignToGame(Link link, BinaryReader br)
        {
            BossSquad squad = link.Account.Squad;
            if (squad == null)
            {
                return;
            }
            mSquads.Remove(squad);
            NetPacket packet = Packet(UserMessage.GameAssigned);
            packet.Push((short)Game.GameType.GT_Boss);
            packet.Push(SceneOf(squad.Level));
            packet.Push((ushort)(squad.Members.Count + 1));
            for (int i = 0; i < squad.Members.Count; i++)
            {
                packet.Push((short)i);
                packet.Push((ushort)0);
                PushGamePlayer(packet, squad.Members[i], 0);
            }
            packet.Push((short)squad.Members.Count);
            packet.Push((ushort)1);
            packet.Push(squad.Level.Monster);
            packet.Push((ushort)0);
            StartBoss(squad);
            foreach (Account member in squad.Members)
            {
                member.Squad = null;
                if (member.Link != null)
                {
                    member.Link.Send(packet);
                }
            }
        }

        // One squad member: u32 id, str16 name, u16 level, u16 arrow, u16 combat item.
        static void PushMember(NetPacket packet, Account a)
        {
            packet.Push(a.Id);
            packet.Push(a.Name);
            packet.Push(a.Level);
            packet.Push(a.Arrow);
            packet.Push(a.CombatItem);
        }
    }
}
