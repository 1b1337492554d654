using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// Issue 8, friends and challenges, through the lobby's screens and the stand-in server, the other
// player a plain protocol connection: add by name and from a profile, approve, reject, withdraw,
// remove, online notices, challenges; then the refusals of add-by-name and each challenge answer.
public class FriendsTests
{
    // A second player: a plain connection speaking the protocol with the game's NetPacket. Created
    // (with a character) or logged in, and in the game (its ContactLoad read).
    sealed class Peer : IDisposable
    {
        readonly Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000, NoDelay = true };
        public uint Id;
        public BinaryReader Loaded;

        public Peer(int port)
        {
            mSocket.Connect("127.0.0.1", port);
        }

        public Peer(Play play, string name, bool create = true) : this(play.LoginPort)
        {
            Send(create ? UserMessage.AccountCreate : UserMessage.AccountLogin, name.ToLower(), "pw");
            BinaryReader transmit = Read(UserMessage.AccountTransmit);
            Id = transmit.ReadUInt32();
            transmit.ReadBytes(transmit.ReadUInt16());
            mSocket.Close();
            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000, NoDelay = true };
            mSocket.Connect("127.0.0.1", transmit.ReadInt32());
            Send(UserMessage.AccountLoadBasics, Id);
            if (create) Send(UserMessage.InitCharacterSelect, Defines.InitialCharacterMaleKind, name);
            else Send(UserMessage.AccountLoad);
            Loaded = Read(UserMessage.ContactLoad);
        }

        public void Send(UserMessage id, params object[] values)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)id);
            foreach (object value in values)
            {
                if (value is ushort) packet.Push((ushort)value);
                else if (value is uint) packet.Push((uint)value);
                else packet.Push((string)value);
            }
            packet.UpdateHeader();
            mSocket.Send(packet.Base, 0, packet.Size, SocketFlags.None);
        }

        // The body of the next message with this id (others skipped); with a play, the game runs
        // frames while nothing has come.
        public BinaryReader Read(UserMessage id, Play play = null)
        {
            BinaryReader reader = new BinaryReader(new NetworkStream(mSocket));
            while (true)
            {
                Assert.True(play == null || play.Until(() => mSocket.Available > 0));
                BinaryReader body = new BinaryReader(new MemoryStream(reader.ReadBytes(reader.ReadUInt16() - 2)));
                if (body.ReadUInt16() == (ushort)id)
                {
                    return body;
                }
            }
        }

        public ushort Code(UserMessage id, Play play)
        {
            return Read(id, play).ReadUInt16();
        }

        public void Dispose()
        {
            mSocket.Close();
        }
    }

    const string Board = "UIRoot/Leaderboard/";
    const string Panel = Board + "FriendPanel/";
    const string Details = "UIRoot/AccountDetails/";
    const string Box = "MessageBox(Clone)/Frame/";
    const string Toast = "UIRoot/MessageQueue/";

    // Logs in through the login screen and waits for the lobby with its board.
    static void Lobby(Play play, string account)
    {
        Assert.True(play.Until(() => Boot.Scene == "StarterLevel"));
        Do(play, "type UIRoot/Scroll/Login/InputAccount " + account);
        Do(play, "type UIRoot/Scroll/Login/InputPassword pw");
        Do(play, "click UIRoot/Scroll/Login/ButtonLogin");
        Assert.True(play.Until(() => Commands.Find(Board + "Scroll/Grid/PlayerAtom(Clone)") != null));
    }

    // A command on an object that is on screen.
    static void Do(Play play, string line)
    {
        Assert.Equal("", play.Run(line));
    }

    static bool Shows(Play play, string path, string text)
    {
        return play.Run("look").Split('\n').Contains(path + ": " + text);
    }

    // Waits for the box with this text and closes it with OK.
    static void Boxed(Play play, string text)
    {
        Assert.True(play.Until(() => Shows(play, Box + "Content", text)));
        Do(play, "click " + Box + "ButtonOK");
    }

    // The names on the active objects with this component (board cards, request rows).
    static string[] Names<T>() where T : Component
    {
        return Engine.AllObjects.Where(go => go.activeInHierarchy && go.GetComponent<T>() != null)
            .Select(go => go.transform.Find("Name").GetComponent<UILabel>().text).OrderBy(n => n).ToArray();
    }

    // The path of the active object with this component and name (a card or a row).
    static string PathOf<T>(Play play, string name) where T : Component
    {
        Assert.True(play.Until(() => Names<T>().Contains(name)));
        return Commands.PathOf(Engine.AllObjects.First(go => go.activeInHierarchy && go.GetComponent<T>() != null && go.transform.Find("Name").GetComponent<UILabel>().text == name));
    }

    // Clicks the card of this name and waits for its profile.
    static void Profile(Play play, string name)
    {
        string card = PathOf<PlayerOnDisplay>(play, name);
        Assert.Equal("", Commands.Run("click " + card));
        Assert.True(play.Until(() => Shows(play, Details + "Name", name)));
    }

    // The game's player, created by a plain connection (then closed); its id.
    static uint Hero(Play play)
    {
        using (Peer hero = new Peer(play, "Hero"))
        {
            return hero.Id;
        }
    }

    // a holds b with this status, b holds a with the matching one (Requester and Requestee).
    static void Friends(Play play, string a, string b, Defines.ContactStatus status = Defines.ContactStatus.Friended)
    {
        uint idA = 0, idB = 0;
        play.Server.Change(a, x => idA = x.Id);
        play.Server.Change(b, x => idB = x.Id);
        play.Server.Change(a, x => x.Contacts[idB] = status);
        play.Server.Change(b, x => x.Contacts[idA] = status == Defines.ContactStatus.Friended ? status : 1 - status);
    }

    static Defines.ContactStatus[] Contacts(Play play, string login)
    {
        Defines.ContactStatus[] statuses = null;
        play.Server.Change(login, a => statuses = a.Contacts.Values.ToArray());
        return statuses;
    }

    [Fact]
    public void AFriendIsAskedFromAProfileAndByNameAndTheOtherPlayerGetsTheRequest()
    {
        using (Play play = new Play())
        {
            Hero(play);
            using (Peer pal = new Peer(play, "Pal"))
            using (Peer fan = new Peer(play, "Fan"))
            {
                Lobby(play, "hero");
                Profile(play, "Fan");
                Do(play, "click " + Details + "ButtonFriend");
                Boxed(play, "向Fan发出好友请求？");
                BinaryReader request = fan.Read(UserMessage.ContactLoadIndividual, play);
                Assert.Equal((ushort)Defines.ContactStatus.Requestee, request.ReadUInt16());
                DataStructure.AccountGeneralInfo asker = new DataStructure.AccountGeneralInfo();
                asker.Read(request);
                Assert.Equal("Hero", asker.mName);
                Assert.True(play.Until(() => Commands.Find(Details + "ButtonRetrieve") != null && Commands.Find(Details + "ButtonFriend") == null));
                Do(play, "click " + Details + "ButtonClose");

                Do(play, "click " + Board + "ToggleFriends");
                Do(play, "click " + Board + "ButtonAddFriends");
                Do(play, "type " + Panel + "Input Pal");
                Do(play, "click " + Panel + "ButtonAdd");
                Boxed(play, "向Pal发出好友请求？");
                Assert.Equal((ushort)Defines.ContactStatus.Requestee, pal.Read(UserMessage.ContactLoadIndividual, play).ReadUInt16());
                Assert.NotNull(Commands.Find(PathOf<FriendRequestItem>(play, "Pal") + "/ButtonRetrieve"));
                Assert.Equal(new[] { "Fan", "Pal" }, Names<FriendRequestItem>());
                Assert.Equal(new[] { Defines.ContactStatus.Requester, Defines.ContactStatus.Requester }, Contacts(play, "hero"));
                Assert.Equal(new[] { Defines.ContactStatus.Requestee }, Contacts(play, "pal"));
            }
        }
    }

    [Fact]
    public void RequestsAreApprovedRejectedAndWithdrawnFromTheRowsAndTheProfileAndBothSidesFollow()
    {
        const Defines.ContactStatus Asked = Defines.ContactStatus.Requestee, Asking = Defines.ContactStatus.Requester;
        // other player, hero's status, clicked in the row or in the profile, what the other is told
        var cases = new[]
        {
            ("Pal", Asked, "ButtonApprove", "", UserMessage.ContactStatusModify),
            ("Fan", Asked, "ButtonReject", "", UserMessage.ContactReject),
            ("Idol", Asking, "ButtonRetrieve", "", UserMessage.ContactRemove),
            ("Ace", Asked, "", "RequesteeControl/ButtonApprove", UserMessage.ContactStatusModify),
            ("Bob", Asked, "", "RequesteeControl/ButtonReject", UserMessage.ContactReject),
            ("Cat", Asking, "", "ButtonRetrieve", UserMessage.ContactRemove),
            // the other player approves, withdraws, rejects
            ("Dan", Asking, null, null, UserMessage.ContactApprove),
            ("Fay", Asked, null, null, UserMessage.ContactRetrieve),
            ("Eve", Asking, null, null, UserMessage.ContactReject),
        };
        using (Play play = new Play())
        {
            uint hero = Hero(play);
            Peer[] peers = cases.Select(c => new Peer(play, c.Item1)).ToArray();
            foreach (var c in cases)
            {
                Friends(play, "hero", c.Item1.ToLower(), c.Item2);
            }
            // Bob is away when his request is rejected.
            peers[4].Dispose();
            peers[4] = null;
            Lobby(play, "hero");
            Do(play, "click " + Board + "ToggleFriends");
            Assert.True(play.Until(() => Shows(play, Board + "ButtonAddFriends/NewFriendRequest", "5")));
            Do(play, "click " + Board + "ButtonAddFriends");
            for (int i = 0; i < cases.Length; ++i)
            {
                var (name, status, row, profile, told) = cases[i];
                if (row == null)
                {
                    peers[i].Send(told, hero);
                    continue;
                }
                string path = PathOf<FriendRequestItem>(play, name);
                if (row != "")
                {
                    Do(play, "click " + path + "/" + row);
                }
                else
                {
                    Do(play, "click " + path);
                    Assert.True(play.Until(() => Shows(play, Details + "Name", name)));
                    Do(play, "click " + Details + profile);
                }
                Assert.True(peers[i] == null || peers[i].Read(told, play).ReadUInt32() == hero);
            }
            // The profile follows the pushes: Bob's (rejected) offers the friend button again.
            Assert.True(play.Until(() => Commands.Find(Details + "ButtonFriend") != null && Commands.Find(Details + "RequesteeControl") == null));
            Assert.True(play.Until(() => Shows(play, Toast + "Content", "Eve拒绝了你的好友请求。")));
            Assert.True(play.Until(() => Names<PlayerOnDisplay>().SequenceEqual(new[] { "Ace", "Dan", "Hero", "Pal" })));
            Assert.Null(Commands.Find(Board + "ButtonAddFriends/NewFriendRequest"));
            Do(play, "click " + Panel + "ButtonClose");
            Assert.True(play.Until(() => Commands.Find(Panel.TrimEnd('/')) == null));
            Do(play, "click " + Board + "ButtonAddFriends");
            Assert.Empty(Names<FriendRequestItem>());
            Assert.Equal(new[] { Defines.ContactStatus.Friended, Defines.ContactStatus.Friended, Defines.ContactStatus.Friended }, Contacts(play, "hero"));
            Assert.Equal(new[] { Defines.ContactStatus.Friended }, Contacts(play, "ace").Concat(Contacts(play, "dan")).Distinct());
            Assert.Empty(new[] { "cat", "fan", "idol", "eve", "fay" }.SelectMany(p => Contacts(play, p)));
            foreach (Peer peer in peers)
            {
                peer?.Dispose();
            }
            // He is told once, in the ContactLoad of his next login (one contact, Rejected).
            using (Peer bob = new Peer(play, "Bob", false))
            {
                Assert.Equal(new[] { 1, (int)Defines.ContactStatus.Rejected }, new int[] { bob.Loaded.ReadUInt16(), bob.Loaded.ReadUInt16() });
            }
            using (Peer bob = new Peer(play, "Bob", false))
            {
                Assert.Equal(0, bob.Loaded.ReadUInt16());
            }
        }
    }

    [Fact]
    public void AFriendIsRemovedFromItsProfileOnBothSides()
    {
        using (Play play = new Play())
        {
            uint hero = Hero(play);
            using (Peer pal = new Peer(play, "Pal"))
            {
                Friends(play, "hero", "pal");
                Lobby(play, "hero");
                Do(play, "click " + Board + "ToggleFriends");
                Profile(play, "Pal");
                Do(play, "click " + Details + "ButtonUnfriend");
                Boxed(play, "移除好友？");
                Assert.Equal(hero, pal.Read(UserMessage.ContactRemove, play).ReadUInt32());
                Assert.True(play.Until(() => Names<PlayerOnDisplay>().SequenceEqual(new[] { "Hero" }) && Commands.Find(Details.TrimEnd('/')) == null));
                Assert.Empty(LocalUser.ContactMgr.GetContacts());
                Assert.Empty(Contacts(play, "hero").Concat(Contacts(play, "pal")));
            }
        }
    }

    [Fact]
    public void FriendsAreToldWhenTheOtherLogsInAndOutAndTheChallengeButtonFollows()
    {
        using (Play play = new Play())
        {
            uint hero = Hero(play);
            Peer pal = new Peer(play, "Pal");
            Friends(play, "hero", "pal");
            Lobby(play, "hero");
            Assert.Equal(hero, pal.Read(UserMessage.ContactLogin, play).ReadUInt32());
            Do(play, "click " + Board + "ToggleFriends");
            Profile(play, "Pal");
            UIButtonRumble challenge = Commands.Find(Details + "ButtonChallenge").GetComponent<UIButtonRumble>();
            Assert.True(challenge.isEnabled);
            pal.Dispose();
            Assert.True(play.Until(() => !challenge.isEnabled));
            Assert.False(LocalUser.ContactMgr.GetContact(pal.Id).mOnline);
            using (new Peer(play, "Pal", false))
            {
                Assert.True(play.Until(() => challenge.isEnabled));
                Assert.True(LocalUser.ContactMgr.GetContact(pal.Id).mOnline);
            }
        }
    }

    [Fact]
    public void AFriendIsChallengedWithStaminaAndAChallengeIsRejectedOrAcceptedFromTheToastThenBothGoToTheRoom()
    {
        using (Play play = new Play())
        {
            uint hero = Hero(play);
            using (Peer pal = new Peer(play, "Pal"))
            {
                Friends(play, "hero", "pal");
                play.Server.Change("hero", a => { a.Stamina = 0; a.StaminaConsumeTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });
                Lobby(play, "hero");
                Do(play, "click " + Board + "ToggleFriends");
                Profile(play, "Pal");
                Do(play, "click " + Details + "ButtonChallenge");
                Boxed(play, "体力不足。");

                play.Server.Change("hero", a => a.Stamina = 1);
                Do(play, "click " + Details + "ButtonChallenge");
                Assert.Equal(hero, pal.Read(UserMessage.ContactChallengeReply, play).ReadUInt32());
                pal.Send(UserMessage.ContactChallengeReply, (ushort)ErrorCode.ContactChallengeReject, hero);
                Boxed(play, "对方拒绝了你的邀请..");

                Transform toast = Commands.Find(Toast.TrimEnd('/')).transform;
                MessageQueue queue = toast.GetComponent<MessageQueue>();
                foreach (string button in new[] { "ButtonCancel", "ButtonConfirm" })
                {
                    pal.Send(UserMessage.ContactChallenge, hero);
                    Assert.True(play.Until(() => toast.localPosition == queue.OnScreen));
                    Assert.True(Shows(play, Toast + "Content", "Pal邀请你对战。") && Shows(play, Toast + "ButtonConfirm", "接受") && Shows(play, Toast + "ButtonCancel", "拒绝"));
                    Do(play, "click " + Toast + button);
                    Assert.True(play.Until(() => toast.localPosition == queue.OffScreen || Blackboard.Instance.NextLevel == "Room"));
                }
                Assert.Equal((ushort)ErrorCode.ContactChallengeReject, pal.Code(UserMessage.ContactChallenge, play));
                Assert.Equal((ushort)ErrorCode.Succeeded, pal.Code(UserMessage.ContactChallenge, play));
                Assert.True(play.Until(() => Blackboard.Instance.NextLevel == "Room"));
            }
        }
    }

    [Fact]
    public void EachRefusalOfAddingByNameIsShownOrAnswered()
    {
        using (Play play = new Play())
        {
            Hero(play);
            using (Peer pal = new Peer(play, "Pal"))
            using (Peer fan = new Peer(play, "Fan"))
            using (Peer idol = new Peer(play, "Idol"))
            {
                Friends(play, "hero", "pal");
                Friends(play, "hero", "fan", Defines.ContactStatus.Requester);
                Friends(play, "hero", "idol", Defines.ContactStatus.Requestee);
                Lobby(play, "hero");
                Do(play, "click " + Board + "ToggleFriends");
                Do(play, "click " + Board + "ButtonAddFriends");
                foreach (var (name, text) in new[] { ("Pal", "Pal已经是你的好友。"), ("Fan", "不能重复请求。"), ("Idol", "Idol已经对你提出了请求。"), ("Hero", "不可添加自己为好友。"), ("Nobody", "向Nobody发出好友请求？") })
                {
                    Do(play, "type " + Panel + "Input " + name);
                    Do(play, "click " + Panel + "ButtonAdd");
                    Boxed(play, text);
                }
                Boxed(play, "Nobody不存在。");
                Assert.Equal("Nobody", Commands.Find(Panel + "Input").GetComponent<UIInput>().value);
                LocalUser.ContactMgr.GetContacts().AddRange(Enumerable.Range(0, 97).Select(i => new ContactManager.ContactInfo { mDetails = new DataStructure.AccountGeneralInfo() }));
                Do(play, "click " + Panel + "ButtonAdd");
                Boxed(play, "好友人数达到上限。");

                // The server's own checks: no such name, yourself, already friends, a request
                // pending either way, a full list (the hero's 100 contacts).
                var asks = new[] { (pal, "", ErrorCode.ContactNameNotExist), (pal, "Nobody", ErrorCode.ContactNameNotExist), (pal, "Pal", ErrorCode.UndefinedError),
                    (pal, "Hero", ErrorCode.ContactAlreadyFriended), (fan, "Hero", ErrorCode.UndefinedError), (idol, "Hero", ErrorCode.UndefinedError) };
                foreach (var (peer, name, code) in asks)
                {
                    peer.Send(UserMessage.ContactAddByName, name);
                    Assert.Equal((ushort)code, peer.Code(UserMessage.ContactAddByName, null));
                }
                for (int i = 0; i < 97; ++i)
                {
                    using (Peer other = new Peer(play.LoginPort))
                    {
                        other.Send(UserMessage.AccountCreate, "x" + i, "pw");
                        uint id = other.Read(UserMessage.AccountTransmit).ReadUInt32();
                        play.Server.Change("hero", a => a.Contacts[id] = Defines.ContactStatus.Requester);
                    }
                }
                using (Peer zed = new Peer(play, "Zed"))
                {
                    zed.Send(UserMessage.ContactAddByName, "Hero");
                    Assert.Equal((ushort)ErrorCode.UndefinedError, zed.Code(UserMessage.ContactAddByName, null));
                    Assert.Empty(Contacts(play, "zed"));
                }
                Assert.Equal(3, new[] { "pal", "fan", "idol" }.SelectMany(p => Contacts(play, p)).Count());
            }
        }
    }

    [Fact]
    public void EachOtherAnswerToAChallengeShowsItsMessageAndOutsideTheLobbyTheAnswerIsBusy()
    {
        using (Play play = new Play())
        {
            uint hero = Hero(play);
            Peer pal = new Peer(play, "Pal");
            Friends(play, "hero", "pal");
            Lobby(play, "hero");
            Do(play, "click " + Board + "ToggleFriends");
            Profile(play, "Pal");
            Do(play, "click " + Details + "ButtonChallenge");
            Assert.Equal(hero, pal.Read(UserMessage.ContactChallengeReply, play).ReadUInt32());
            pal.Send(UserMessage.ContactChallengeReply, (ushort)ErrorCode.ContactChallengeBusy, hero);
            Boxed(play, "对方不在大厅中..");

            // Offline: the button is off by then, the window's handler still sends.
            pal.Dispose();
            Assert.True(play.Until(() => !LocalUser.ContactMgr.GetContact(pal.Id).mOnline));
            Commands.Find(Details.TrimEnd('/')).GetComponent<AccountDetails>().OnButtonChallenge();
            Boxed(play, "对方已经下线..");

            // Withdrawn (u32 0) before the toast is accepted.
            pal = new Peer(play, "Pal", false);
            pal.Send(UserMessage.ContactChallenge, hero);
            Assert.True(play.Until(() => Shows(play, Toast + "Content", "Pal邀请你对战。")));
            pal.Send(UserMessage.ContactChallenge, 0u);
            Assert.True(play.Until(() => { uint to = 1; play.Server.Change("pal", a => to = a.Challenging); return to == 0; }));
            Do(play, "click " + Toast + "ButtonConfirm");
            Boxed(play, "对方已撤回对战邀请..");

            // Out of the lobby the game answers busy by itself.
            Do(play, "click " + Details + "ButtonClose");
            Assert.True(play.Until(() => Commands.Find("UIRoot/Lobby/Buttons/ButtonHunt") != null));
            Do(play, "click UIRoot/Lobby/Buttons/ButtonHunt");
            Assert.True(play.Until(() => global::Lobby.Instance == null));
            pal.Send(UserMessage.ContactChallenge, hero);
            Assert.Equal((ushort)ErrorCode.ContactChallengeBusy, pal.Code(UserMessage.ContactChallenge, play));
            pal.Dispose();
        }
    }
}
