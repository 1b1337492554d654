// Part of the stand-in for the game's login server, forward server and file host: the login role.
// Connection 1 checks the executable version, lists the data files and names the file host;
// connection 2 logs in or creates an account and hands the client its forward address.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    public partial class Server
    {
        // i32 version → u16 1, or u16 0 + str8 url of the update page.
        void OnVersionVerification(Link link, BinaryReader br)
        {
            bool current = br.ReadInt32() >= int.Parse(Setting("version", "1"));
            NetPacket packet = Packet(UserMessage.VersionVerification);
            packet.Push((ushort)(current ? 1 : 0));
            if (!current)
            {
                packet.Push(Setting("url", "http://127.0.0.1/update"), Encoding.ASCII);
            }
            link.Send(packet);
        }

        // u16 platform (every platform gets the same files) → u16 n × {str8 file, str8 md5,
        // i32 version, u32 size} for every <Name>.unity3d in the data folder. The version is taken
        // from the MD5, so a changed file gets a new version.
        void OnDataHash(Link link, BinaryReader br)
        {
            br.ReadUInt16();
            string folder = Setting("data", "data");
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.unity3d") : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            NetPacket packet = Packet(UserMessage.DataHash);
            packet.Push((ushort)files.Length);
            foreach (string file in files)
            {
                byte[] bytes = File.ReadAllBytes(file);
                byte[] md5 = MD5.HashData(bytes);
                packet.Push(Path.GetFileName(file), Encoding.ASCII);
                packet.Push(Convert.ToHexStringLower(md5), Encoding.ASCII);
                packet.Push(BitConverter.ToInt32(md5, 0) & int.MaxValue);
                packet.Push((uint)bytes.Length);
            }
            link.Send(packet);
        }

        // → str8 base URL of the file host; the client adds "PC/" + file.
        void OnFileHostRequest(Link link, BinaryReader br)
        {
            NetPacket packet = Packet(UserMessage.FileHostRequest);
            packet.Push("http://127.0.0.1:" + HttpPort + "/", Encoding.ASCII);
            link.Send(packet);
        }

        // str16 account, str16 password → AccountTransmit, or u16 5 (no account) / 7 (wrong password).
        void OnAccountLogin(Link link, BinaryReader br)
        {
            string login = NetUtility.ReadString(br);
            string password = NetUtility.ReadString(br);
            Account account = mAccounts.Find(a => a.Login == login);
            if (account == null)
            {
                SendCode(link, UserMessage.AccountLogin, ErrorCode.AccountNotExist);
            }
            else if (account.Password != password)
            {
                SendCode(link, UserMessage.AccountLogin, ErrorCode.LoginAccountWrongPassword);
            }
            else
            {
                Transmit(link, account);
            }
        }

        // str16 account, str16 password → u16 3 (name taken), or a new account (level 0) logged
        // straight in with AccountTransmit.
        void OnAccountCreate(Link link, BinaryReader br)
        {
            string login = NetUtility.ReadString(br);
            string password = NetUtility.ReadString(br);
            if (mAccounts.Exists(a => a.Login == login))
            {
                SendCode(link, UserMessage.AccountCreate, ErrorCode.CreateAccountExistedAccount);
                return;
            }
            Account account = new Account { Id = (uint)mAccounts.Count + 1, Login = login, Password = password };
            mAccounts.Add(account);
            Transmit(link, account);
        }

        // AccountTransmit: u32 accountID, u16 len + ASCII ip, i32 forward port, i64 server time.
        void Transmit(Link link, Account account)
        {
            NetPacket packet = Packet(UserMessage.AccountTransmit);
            packet.Push(account.Id);
            packet.Push("127.0.0.1", Encoding.ASCII);
            packet.Push(ForwardPort);
            packet.Push(Now());
            link.Send(packet);
        }
    }
}
