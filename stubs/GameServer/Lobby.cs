// Part of the stand-in for the game's login server, forward server and file host: the lobby's
// messages. The district (DistrictLoad) and its generations: at every boundary of the district week
// (setting district=SECONDS, default a week from Monday 00:00 UTC) each player's place becomes its
// last district with a reward due (DistrictRewardDistribute); DistrictRewardReceive pays that reward
// as the district list advertises it (data/DistrictRewardData); StatsGet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    public partial class Account
    {
        public uint BestPoints, HistoryGames, HistoryWon, WeeklyGames, WeeklyWon;
    }

    public partial class Server
    {
        System.Threading.Timer mDistrictTimer;
        long mNextGeneration;

        // Runs change on the account with this login name under the handlers' lock (how tests give
        // a player the state a match or a week would leave).
        public void Change(string login, Action<Account> change)
        {
            lock (mLock)
            {
                change(mAccounts.Find(a => a.Login == login));
            }
        }

        long NextGeneration()
        {
            long period = long.Parse(Setting("district", "604800"));
            return ((Now() - 4 * 86400) / period + 1) * period + 4 * 86400;
        }

        void StartDistrict()
        {
            mNextGeneration = NextGeneration();
            mDistrictTimer = new System.Threading.Timer(_ =>
            {
                lock (mLock)
                {
                    if (Now() >= mNextGeneration)
                    {
                        Generate();
                    }
                }
            }, null, 100, 100);
        }

        // One district of every account with a character, best points first.
        List<Account> District()
        {
            return mAccounts.Where(other => other.Level >= 1).OrderByDescending(other => other.Points).ToList();
        }

        void Generate()
        {
            mNextGeneration = NextGeneration();
            List<Account> district = District();
            for (int i = 0; i < district.Count; ++i)
            {
                Account a = district[i];
                a.LastDistrict = (ushort)(i + 1);
                a.LastDistrictRank = 1;
                a.RewardReceived = false;
                if (a.Link != null)
                {
                    SendDistrict(a.Link);
                    NetPacket packet = Packet(UserMessage.DistrictRewardDistribute);
                    packet.Push(a.LastDistrict);
                    packet.Push(a.LastDistrictRank);
                    a.Link.Send(packet);
                }
            }
        }

        // DistrictLoad: u16 rank (1), i64 next generation, u16 n × AccountGeneralInfo.
        void SendDistrict(Link link)
        {
            List<Account> district = District();
            NetPacket packet = Packet(UserMessage.DistrictLoad);
            packet.Push((ushort)1);
            packet.Push(mNextGeneration);
            packet.Push((ushort)district.Count);
            foreach (Account other in district)
            {
                PushGeneralInfo(packet, other);
            }
            link.Send(packet);
        }

        // Empty → empty reply (marked received), then the reward of the last district's place:
        // the first place's ingots, the costume for 7 days down to its place, the coins of the
        // place's span. Nothing when no reward is due.
        void OnDistrictRewardReceive(Link link, BinaryReader br)
        {
            Account a = link.Account;
            string[] row = Table("DistrictRewardData").Find(r => ushort.Parse(r[0]) == a.LastDistrictRank);
            if (a.LastDistrict == 0 || a.RewardReceived || row == null)
            {
                return;
            }
            a.RewardReceived = true;
            link.Send(Packet(UserMessage.DistrictRewardReceive));
            ushort place = a.LastDistrict;
            if (place == 1)
            {
                a.Ingot += ushort.Parse(row[1]);
                NetPacket ingot = Packet(UserMessage.ModifyIngot);
                ingot.Push((long)ushort.Parse(row[1]));
                link.Send(ingot);
            }
            if (ushort.Parse(row[2]) != 0 && place <= ushort.Parse(row[3]))
            {
                NetPacket costume = Packet(UserMessage.CostumeModify);
                PushItem(costume, a.Add(Item.ItemType.IT_COSTUME, ushort.Parse(row[2]), 0, Now() + 7 * 86400));
                link.Send(costume);
            }
            for (int i = 5; i + 2 < row.Length; i += 3)
            {
                if (place >= ushort.Parse(row[i]) && place <= ushort.Parse(row[i + 1]))
                {
                    a.Coin += ushort.Parse(row[i + 2]);
                    NetPacket coin = Packet(UserMessage.ModifyCoin);
                    coin.Push((long)ushort.Parse(row[i + 2]));
                    link.Send(coin);
                    break;
                }
            }
        }

        // u32 accountID → AccountStats: id, u16 longest streak, u32 best, ongoing points, history
        // games, won, weekly games, won.
        void OnStatsGet(Link link, BinaryReader br)
        {
            Account a = FindAccount(br.ReadUInt32());
            if (a == null)
            {
                return;
            }
            NetPacket packet = Packet(UserMessage.StatsGet);
            packet.Push(a.Id);
            packet.Push((ushort)Math.Max((short)0, a.LongestStreak));
            foreach (uint value in new[] { Math.Max(a.BestPoints, a.Points), a.Points, a.HistoryGames, a.HistoryWon, a.WeeklyGames, a.WeeklyWon })
            {
                packet.Push(value);
            }
            link.Send(packet);
        }
    }
}
