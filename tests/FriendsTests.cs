/*
 * Plays the friend and challenge features end to end. The game under Play enters the lobby as
 * Hero, the other players are Link connections that send and read protocol messages directly, and
 * play.Server.Change seeds or reads an account's contacts, stamina or challenge state. Helpers
 * wrap the screen commands (run a command expecting no error text, close a box by its text, find a
 * card or request row by its Name label, open a profile) and set friend statuses on both accounts.
 * Each test works through the Leaderboard, friend panel, AccountDetails and toast screens, then
 * checks what the peer received and both accounts' stored contacts.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, friends and challenges, through the lobby's screens and the stand-in server, the other
// player a plain protocol connection: add by name and from a profile, approve, reject, withdraw,
// remove, online notices, challenges and the match of the two; then the refusals of add-by-name and
// each challenge answer.
public class FriendsTests
{
    /// <summary>
    /// Paths under UIRoot; those ending in '/' are prefixes for child paths, and TrimEnd('/') gives
    /// the screen object itself.
    /// </summary>
    const string Board = "UIRoot/Leaderboard/";
    const string Panel = Board + "FriendPanel/";
    const string Details = "UIRoot/AccountDetails/";
    const string Box = "MessageBox(Clone)/Frame/";
    const string Toast = "UIRoot/MessageQueue/";
    const string Room = "UIRoot/Room/";

    // A command on an object that is on screen.
    static void Do(Play play, string line)
    {
        // An empty reply from Run is taken as success; any other text fails the test.
        Assert.Equal("", play.Run(line));
    }

    // Waits for the box with this text and closes it with OK.
    static void Boxed(Play play, string text)
    {
        Assert.True(play.Until(() => play.Shows(Box + "Content", text)));
        Do(play, "click " + Box + "ButtonOK");
    }

    // The names on the active objects with this component (board cards, request rows).
    static string[] Names<T>() where T : Component
    {
        // Only active objects count, so hidden cards and rows drop out. Names come from the Name
        // child's label and are sorted, so tests can compare against an ordered array.
        return Engine.AllObjects.Where(go => go.activeInHierarchy && go.GetComponent<T>() != null)
            .Select(go => go.transform.Find("Name").GetComponent<UILabel>().text).OrderBy(n => n).ToArray();
    }

    // The path of the active object with this component and name (a card or a row).
    static string PathOf<T>(Play play, string name) where T : Component
    {
        // Waits for the name first so the lookup below finds a match. If two active objects share
        // a name, the first one wins.
        Assert.True(play.Until(() => Names<T>().Contains(name)));
        return Commands.PathOf(Engine.AllObjects.First(go => go.activeInHierarchy && go.GetComponent<T>() != null && go.transform.Find("Name").GetComponent<UILabel>().text == name));
    }

    // Clicks the card of this name and waits for its profile.
    static void Profile(Play play, string name)
    {
        string card = PathOf<PlayerOnDisplay>(play, name);
        Assert.Equal("", Commands.Run("click " + card));
        Assert.True(play.Until(() => play.Shows(Details + "Name", name)));
    }

    // The player logged in again on a plain connection, in the game (AccountLoad sent).
    static Link Again(Play play, string name)
    {
        // Logins are the lower-case display names throughout these tests.
        Link peer = Link.Enter(play, UserMessage.AccountLogin, name.ToLower(), "pw");
        peer.Send(UserMessage.AccountLoad);
        return peer;
    }

    // a holds b with this status, b holds a with the matching one (Requester and Requestee).
    static void Friends(Play play, string a, string b, Defines.ContactStatus status = Defines.ContactStatus.Friended)
    {
        uint idA = play.Account(a).Id, idB = play.Account(b).Id;
        // Friended is stored on both sides. A request status is swapped for the other side with 1
        // - status, so Requester for a gives Requestee for b.
        play.Server.Change(a, x => x.Contacts[idB] = status);
        play.Server.Change(b, x => x.Contacts[idA] = status == Defines.ContactStatus.Friended ? status : 1 - status);
    }

    static Defines.ContactStatus[] Contacts(Play play, string login)
    {
        Defines.ContactStatus[] statuses = null;
        // Change is used here only to read: the callback copies the values out. Order follows the
        // dictionary, so tests compare only runs of equal values or empty results.
        play.Server.Change(login, a => statuses = a.Contacts.Values.ToArray());
        return statuses;
    }

    [Fact]
    public void AFriendIsAskedFromAProfileAndByNameAndTheOtherPlayerGetsTheRequest()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            using (Link fan = Link.Player(play, "Fan"))
            {
                play.Lobby("hero");
                // Asking from Fan's card, and later by name for Pal, must each send the other a
                // ContactLoadIndividual marked Requestee, followed by the asker's general info.
                Profile(play, "Fan");
                Do(play, "click " + Details + "ButtonFriend");
                Boxed(play, "向Fan发出好友请求？");
                BinaryReader request = fan.Read(UserMessage.ContactLoadIndividual, play);
                Assert.Equal((ushort)Defines.ContactStatus.Requestee, request.ReadUInt16());
                DataStructure.AccountGeneralInfo asker = new DataStructure.AccountGeneralInfo();
                asker.Read(request);
                Assert.Equal("Hero", asker.mName);
                // Once the request is out, the profile swaps its Friend button for Retrieve.
                Assert.True(play.Until(() => Commands.Find(Details + "ButtonRetrieve") != null && Commands.Find(Details + "ButtonFriend") == null));
                Do(play, "click " + Details + "ButtonClose");

                Do(play, "click " + Board + "ToggleFriends");
                Do(play, "click " + Board + "ButtonAddFriends");
                Do(play, "type " + Panel + "Input Pal");
                Do(play, "click " + Panel + "ButtonAdd");
                Boxed(play, "向Pal发出好友请求？");
                Assert.Equal((ushort)Defines.ContactStatus.Requestee, pal.Read(UserMessage.ContactLoadIndividual, play).ReadUInt16());
                // The request list holds both outgoing requests, with a Retrieve button on Pal's
                // row.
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
            uint hero = Link.Create(play, "Hero");
            // Peers are made in case order, so peers[i] belongs to cases[i].
            Link[] peers = cases.Select(c => Link.Player(play, c.Item1)).ToArray();
            foreach (var c in cases)
            {
                // Every case pairs the other player with Hero at the case's status before Hero
                // enters the lobby.
                Friends(play, "hero", c.Item1.ToLower(), c.Item2);
            }
            // Bob is away when his request is rejected.
            peers[4].Dispose();
            // The null slot tells the loop below not to read from Bob.
            peers[4] = null;
            play.Lobby("hero");
            Do(play, "click " + Board + "ToggleFriends");
            // The badge counts the five requests addressed to Hero, one for each Asked case: Pal,
            // Fan, Ace, Bob and Fay.
            Assert.True(play.Until(() => play.Shows(Board + "ButtonAddFriends/NewFriendRequest", "5")));
            Do(play, "click " + Board + "ButtonAddFriends");
            for (int i = 0; i < cases.Length; ++i)
            {
                var (name, status, row, profile, told) = cases[i];
                // A null row means the other player acts: the peer sends the case's message with
                // Hero's id, and nothing is clicked.
                if (row == null)
                {
                    peers[i].Send(told, hero);
                    continue;
                }
                string path = PathOf<FriendRequestItem>(play, name);
                // A non-empty row names a button in the request row. An empty one means the row is
                // clicked to open the profile, and the profile button is clicked instead.
                if (row != "")
                {
                    Do(play, "click " + path + "/" + row);
                }
                else
                {
                    Do(play, "click " + path);
                    Assert.True(play.Until(() => play.Shows(Details + "Name", name)));
                    Do(play, "click " + Details + profile);
                }
                // Each peer acted on must receive the case's message carrying Hero's id; Bob,
                // disconnected, is skipped.
                Assert.True(peers[i] == null || peers[i].Read(told, play).ReadUInt32() == hero);
            }
            // The profile follows the pushes: Bob's (rejected) offers the friend button again.
            Assert.True(play.Until(() => Commands.Find(Details + "ButtonFriend") != null && Commands.Find(Details + "RequesteeControl") == null));
            // Eve's rejection reaches Hero as a toast.
            Assert.True(play.Until(() => play.Shows(Toast + "Content", "Eve拒绝了你的好友请求。")));
            // The board then shows Hero and the three who ended as friends: Pal and Ace, approved
            // by Hero, and Dan, who approved himself.
            Assert.True(play.Until(() => Names<PlayerOnDisplay>().SequenceEqual(new[] { "Ace", "Dan", "Hero", "Pal" })));
            // No badge remains once every request is settled, and the reopened panel lists no
            // rows.
            Assert.Null(Commands.Find(Board + "ButtonAddFriends/NewFriendRequest"));
            Do(play, "click " + Panel + "ButtonClose");
            Assert.True(play.Until(() => Commands.Find(Panel.TrimEnd('/')) == null));
            Do(play, "click " + Board + "ButtonAddFriends");
            Assert.Empty(Names<FriendRequestItem>());
            // On the server Hero holds exactly those three as Friended, and the other listed
            // accounts hold nothing. Bob is left out because he still holds the Rejected notice
            // checked below.
            Assert.Equal(new[] { Defines.ContactStatus.Friended, Defines.ContactStatus.Friended, Defines.ContactStatus.Friended }, Contacts(play, "hero"));
            Assert.Equal(new[] { Defines.ContactStatus.Friended }, Contacts(play, "ace").Concat(Contacts(play, "dan")).Distinct());
            Assert.Empty(new[] { "cat", "fan", "idol", "eve", "fay" }.SelectMany(p => Contacts(play, p)));
            // These peers were not in using blocks, so they are disposed here; Bob's slot is null.
            foreach (Link peer in peers)
            {
                peer?.Dispose();
            }
            // He is told once, in the ContactLoad of his next login (one contact, Rejected).
            using (Link bob = Again(play, "Bob"))
            {
                BinaryReader loaded = bob.Read(UserMessage.ContactLoad);
                Assert.Equal(new[] { 1, (int)Defines.ContactStatus.Rejected }, new int[] { loaded.ReadUInt16(), loaded.ReadUInt16() });
            }
            // A second login sees zero contacts, so the Rejected notice is gone after one
            // delivery.
            using (Link bob = Again(play, "Bob"))
            {
                Assert.Equal(0, bob.Read(UserMessage.ContactLoad).ReadUInt16());
            }
        }
    }

    [Fact]
    public void AFriendIsRemovedFromItsProfileOnBothSides()
    {
        using (Play play = new Play())
        {
            uint hero = Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            {
                Friends(play, "hero", "pal");
                play.Lobby("hero");
                Do(play, "click " + Board + "ToggleFriends");
                Profile(play, "Pal");
                Do(play, "click " + Details + "ButtonUnfriend");
                Boxed(play, "移除好友？");
                // Pal is told through a ContactRemove carrying Hero's id. Hero's board shrinks to
                // himself, the profile closes, and neither account keeps a contact.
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
            uint hero = Link.Create(play, "Hero");
            Link pal = Link.Player(play, "Pal");
            Friends(play, "hero", "pal");
            play.Lobby("hero");
            // Pal, already online, receives ContactLogin with Hero's id when Hero enters the
            // lobby.
            Assert.Equal(hero, pal.Read(UserMessage.ContactLogin, play).ReadUInt32());
            Do(play, "click " + Board + "ToggleFriends");
            Profile(play, "Pal");
            // The button is kept so its enabled state can be watched as Pal goes offline and logs
            // in again.
            UIButtonRumble challenge = Commands.Find(Details + "ButtonChallenge").GetComponent<UIButtonRumble>();
            Assert.True(challenge.isEnabled);
            pal.Dispose();
            Assert.True(play.Until(() => !challenge.isEnabled));
            Assert.False(LocalUser.ContactMgr.GetContact(pal.Id).mOnline);
            using (Again(play, "Pal"))
            {
                Assert.True(play.Until(() => challenge.isEnabled));
                Assert.True(LocalUser.ContactMgr.GetContact(pal.Id).mOnline);
            }
        }
    }

    [Fact]
    public void AFriendIsChallengedWithStaminaAndAChallengeIsRejectedOrAcceptedFromTheToastThenBothMeetInTheRoom()
    {
        using (Play play = new Play())
        {
            uint hero = Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            {
                Friends(play, "hero", "pal");
                // Stamina 0, consumed just now, makes the first challenge fail with the stamina
                // box; setting it to 1 lets the second one go out.
                play.Server.Change("hero", a => { a.Stamina = 0; a.StaminaConsumeTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(); });
                play.Lobby("hero");
                Do(play, "click " + Board + "ToggleFriends");
                Profile(play, "Pal");
                Do(play, "click " + Details + "ButtonChallenge");
                Boxed(play, "体力不足。");

                play.Server.Change("hero", a => a.Stamina = 1);
                Do(play, "click " + Details + "ButtonChallenge");
                // The challenge reaches Pal as a ContactChallengeReply with Hero's id, and Pal's
                // reply with the reject code brings up the rejection box.
                Assert.Equal(hero, pal.Read(UserMessage.ContactChallengeReply, play).ReadUInt32());
                pal.Send(UserMessage.ContactChallengeReply, (ushort)ErrorCode.ContactChallengeReject, hero);
                Boxed(play, "对方拒绝了你的邀请..");

                Transform toast = Commands.Find(Toast.TrimEnd('/')).transform;
                MessageQueue queue = toast.GetComponent<MessageQueue>();
                // Pal challenges twice, answered first with Cancel and then with Confirm. The
                // toast must be on screen before each click, and each wait ends when it slides off
                // or, after Confirm, when the next level is Room.
                foreach (string button in new[] { "ButtonCancel", "ButtonConfirm" })
                {
                    pal.Send(UserMessage.ContactChallenge, hero);
                    Assert.True(play.Until(() => toast.localPosition == queue.OnScreen));
                    Assert.True(play.Shows(Toast + "Content", "Pal邀请你对战。") && play.Shows(Toast + "ButtonConfirm", "接受") && play.Shows(Toast + "ButtonCancel", "拒绝"));
                    Do(play, "click " + Toast + button);
                    Assert.True(play.Until(() => toast.localPosition == queue.OffScreen || Blackboard.Instance.NextLevel == "Room"));
                }
                // Pal gets the answers in click order: the reject code first, then Succeeded.
                Assert.Equal((ushort)ErrorCode.ContactChallengeReject, pal.Read(UserMessage.ContactChallenge, play).ReadUInt16());
                Assert.Equal((ushort)ErrorCode.Succeeded, pal.Read(UserMessage.ContactChallenge, play).ReadUInt16());
                Assert.True(play.Until(() => Blackboard.Instance.NextLevel == "Room"));
                // Hero is already headed for the room; once Pal sends QueueUp, the room shows Pal
                // as the opponent.
                pal.Send(UserMessage.QueueUp);
                Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Pal")));
                BinaryReader assigned = pal.Read(UserMessage.GameAssigned);
                // The first 6 bytes of GameAssigned are skipped, then 4 more before each of the
                // two members. Names are sorted so the order they arrive in does not matter.
                assigned.ReadBytes(6);
                Assert.Equal(new[] { "Hero", "Pal" }, Enumerable.Range(0, 2).Select(i =>
                {
                    DataStructure.GamePlayer member = new DataStructure.GamePlayer();
                    assigned.ReadBytes(4);
                    member.Read(assigned);
                    return member.mName;
                }).OrderBy(n => n));
            }
        }
    }

    // Pal has challenged, the hero has accepted from the toast: both are headed for the room.
    static void Accepted(Play play, Link pal, uint hero)
    {
        // Leaves Pal's challenge accepted with its Succeeded answer already read; callers go on to
        // send QueueUp or drop Pal.
        Friends(play, "hero", "pal");
        play.Lobby("hero");
        pal.Send(UserMessage.ContactChallenge, hero);
        Assert.True(play.Until(() => play.Shows(Toast + "Content", "Pal邀请你对战。")));
        Do(play, "click " + Toast + "ButtonConfirm");
        Assert.Equal((ushort)ErrorCode.Succeeded, pal.Read(UserMessage.ContactChallenge, play).ReadUInt16());
    }

    [Fact]
    public void TheTwoFriendsPlayEachOtherStartWhenBothAreReadyHurtEachOtherAndBothGetTheirReport()
    {
        using (Play play = new Play())
        {
            uint hero = Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            {
                Accepted(play, pal, hero);
                pal.Send(UserMessage.QueueUp);
                Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Pal")));
                pal.Send(UserMessage.GameReady);
                // Pal's GameReady shows as the remote Ready mark while the scene is still Room,
                // and Hero's Ready click then starts the match.
                Assert.True(play.Until(() => play.Active(Room + "RemotePlayer/Ready")));
                Assert.Equal("Room", Boot.Scene);
                Do(play, "click " + Room + "PanelRoom/Ready");
                Assert.True(play.Until(Play.InMatch));
                pal.Send(UserMessage.LoadGame);
                // The match is read through Pal's server account. Sides holds the two fighters
                // indexed by Id, so the other side is at 1 - me.Id.
                GameServer.Match match = play.Account("pal").Match;
                GameServer.Fighter me = match.Sides.First(f => f.Name == "Hero"), other = match.Sides[1 - me.Id];
                play.Shoot();
                BinaryReader shot = pal.Read(UserMessage.Shoot, play);
                // Hero's shot reaches Pal as shooter id, a zero ushort, true and the target id,
                // and it lowers Pal's server life.
                Assert.Equal((me.Id, (ushort)0, true, other.Id), (shot.ReadInt16(), shot.ReadUInt16(), shot.ReadBoolean(), shot.ReadInt16()));
                Assert.True(other.Life < other.MaxLife);
                pal.Send(UserMessage.Shoot, (ushort)0, me.Id, (ushort)3, 0f, 0f, (ushort)0);
                // Pal's shot at Hero must bring the game's own life down to the server's value for
                // Hero.
                Assert.True(play.Until(() => Game.Instance.GamePlayer.GetLife() < me.MaxLife && Game.Instance.GamePlayer.GetLife() == me.Life));
                // With Pal at 1 life, Hero's next shot ends the match: the game moves to Result
                // showing a win, and Pal gets GameEnd and a PVP report with two zero shorts.
                play.Server.Change("pal", a => other.Life = 1);
                play.Shoot();
                Assert.True(play.Until(() => Boot.Scene == "Result"));
                Assert.True(play.Until(() => play.Run("look UIRoot/Result/Window/TitleOutcome").Contains("[UIBattle_Win]")));
                pal.Read(UserMessage.GameEnd);
                BinaryReader report = pal.Read(UserMessage.GameReport);
                Assert.Equal(((ushort)Result.Type.PVP, (short)0, (short)0), (report.ReadUInt16(), report.ReadInt16(), report.ReadInt16()));
            }
        }
    }

    [Fact]
    public void WhenTheRoomEndsAfterTheHeroReadiedHisMarkGoesAndHeReadiesInTheNextMatch()
    {
        using (Play play = new Play("room=3"))
        {
            uint hero = Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            {
                Accepted(play, pal, hero);
                pal.Send(UserMessage.QueueUp);
                Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Pal")));
                Do(play, "click " + Room + "PanelRoom/Ready");
                Assert.True(play.Until(() => play.Active(Room + "LocalPlayer/Ready")));
                // Pal never readies: the room ends and the hero, queued up again, gets the bot.
                Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Huntress")));
                // The next room starts with Hero's Ready mark cleared, and his new Ready click
                // starts the match.
                Assert.False(play.Active(Room + "LocalPlayer/Ready"));
                Do(play, "click " + Room + "PanelRoom/Ready");
                Assert.True(play.Until(Play.InMatch));
            }
        }
    }

    [Fact]
    public void WhenTheChallengerLeavesBeforeQueueingUpTheOtherGetsTheBot()
    {
        using (Play play = new Play())
        {
            uint hero = Link.Create(play, "Hero");
            Link pal = Link.Player(play, "Pal");
            Accepted(play, pal, hero);
            // The hero has queued up and waits for Pal.
            Assert.True(play.Until(() => play.Account("hero").Match != null));
            // Dropping Pal after Hero has queued leaves the opponent slot to Huntress.
            pal.Dispose();
            Assert.True(play.Until(() => play.Shows(Room + "PanelRoom/RemoteName", "Huntress")));
        }
    }

    [Fact]
    public void EachRefusalOfAddingByNameIsShownOrAnswered()
    {
        using (Play play = new Play())
        {
            Link.Create(play, "Hero");
            using (Link pal = Link.Player(play, "Pal"))
            using (Link fan = Link.Player(play, "Fan"))
            using (Link idol = Link.Player(play, "Idol"))
            {
                // Hero is friends with Pal, has asked Fan and has been asked by Idol, so each
                // typed name below gets its own box.
                Friends(play, "hero", "pal");
                Friends(play, "hero", "fan", Defines.ContactStatus.Requester);
                Friends(play, "hero", "idol", Defines.ContactStatus.Requestee);
                play.Lobby("hero");
                Do(play, "click " + Board + "ToggleFriends");
                Do(play, "click " + Board + "ButtonAddFriends");
                // Nobody passes the game's checks and is sent, so its confirm box is followed by
                // the server's not-exist box, and the input keeps the typed name.
                foreach (var (name, text) in new[] { ("Pal", "Pal已经是你的好友。"), ("Fan", "不能重复请求。"), ("Idol", "Idol已经对你提出了请求。"), ("Hero", "不可添加自己为好友。"), ("Nobody", "向Nobody发出好友请求？") })
                {
                    Do(play, "type " + Panel + "Input " + name);
                    Do(play, "click " + Panel + "ButtonAdd");
                    Boxed(play, text);
                }
                Boxed(play, "Nobody不存在。");
                Assert.Equal("Nobody", Commands.Find(Panel + "Input").GetComponent<UIInput>().value);
                // Ninety-seven blank contacts added to Pal, Fan and Idol fill the list to 100,
                // where the game refuses before asking.
                LocalUser.ContactMgr.GetContacts().AddRange(Enumerable.Range(0, 97).Select(i => new ContactManager.ContactInfo { mDetails = new DataStructure.AccountGeneralInfo() }));
                Do(play, "click " + Panel + "ButtonAdd");
                Boxed(play, "好友人数达到上限。");

                // The server's own checks: no such name, yourself, already friends, a request
                // pending either way, a full list (the hero's 100 contacts).
                var asks = new[] { (pal, "", ErrorCode.ContactNameNotExist), (pal, "Nobody", ErrorCode.ContactNameNotExist), (pal, "Pal", ErrorCode.UndefinedError),
                    (pal, "Hero", ErrorCode.ContactAlreadyFriended), (fan, "Hero", ErrorCode.UndefinedError), (idol, "Hero", ErrorCode.UndefinedError) };
                // Sent straight from the peers. An empty or unknown name is not found, Pal naming
                // himself and a pending request either way give UndefinedError, and an existing
                // friend gives ContactAlreadyFriended.
                foreach (var (peer, name, code) in asks)
                {
                    peer.Send(UserMessage.ContactAddByName, name);
                    Assert.Equal((ushort)code, peer.Read(UserMessage.ContactAddByName, null).ReadUInt16());
                }
                // Each of 97 new accounts is stored in Hero's contacts as Requester, which with
                // Pal, Fan and Idol gives Hero 100 server contacts, so Zed's request is refused
                // and leaves Zed nothing.
                for (int i = 0; i < 97; ++i)
                {
                    using (Link other = new Link(play.LoginPort))
                    {
                        other.Send(UserMessage.AccountCreate, "x" + i, "pw");
                        uint id = other.Read(UserMessage.AccountTransmit).ReadUInt32();
                        play.Server.Change("hero", a => a.Contacts[id] = Defines.ContactStatus.Requester);
                    }
                }
                using (Link zed = Link.Player(play, "Zed"))
                {
                    zed.Send(UserMessage.ContactAddByName, "Hero");
                    Assert.Equal((ushort)ErrorCode.UndefinedError, zed.Read(UserMessage.ContactAddByName, null).ReadUInt16());
                    Assert.Empty(Contacts(play, "zed"));
                }
                // Pal, Fan and Idol still hold one contact each, so none of the refused requests
                // changed them.
                Assert.Equal(3, new[] { "pal", "fan", "idol" }.SelectMany(p => Contacts(play, p)).Count());
            }
        }
    }

    [Fact]
    public void EachOtherAnswerToAChallengeShowsItsMessageAndOutsideTheLobbyTheAnswerIsBusy()
    {
        using (Play play = new Play())
        {
            uint hero = Link.Create(play, "Hero");
            Link pal = Link.Player(play, "Pal");
            Friends(play, "hero", "pal");
            play.Lobby("hero");
            Do(play, "click " + Board + "ToggleFriends");
            Profile(play, "Pal");
            Do(play, "click " + Details + "ButtonChallenge");
            Assert.Equal(hero, pal.Read(UserMessage.ContactChallengeReply, play).ReadUInt32());
            // A busy reply brings up the not-in-lobby box.
            pal.Send(UserMessage.ContactChallengeReply, (ushort)ErrorCode.ContactChallengeBusy, hero);
            Boxed(play, "对方不在大厅中..");

            // Offline: the button is off by then, the window's handler still sends.
            pal.Dispose();
            // The wait ends only once the game has marked Pal offline.
            Assert.True(play.Until(() => !LocalUser.ContactMgr.GetContact(pal.Id).mOnline));
            Commands.Find(Details.TrimEnd('/')).GetComponent<AccountDetails>().OnButtonChallenge();
            Boxed(play, "对方已经下线..");

            // Withdrawn (u32 0) before the toast is accepted.
            pal = Again(play, "Pal");
            pal.Send(UserMessage.ContactChallenge, hero);
            Assert.True(play.Until(() => play.Shows(Toast + "Content", "Pal邀请你对战。")));
            // Pal withdraws by sending id 0. The wait starts from 1 and ends only when the server
            // shows Pal's Challenging cleared, so the withdrawal has landed before Hero confirms.
            pal.Send(UserMessage.ContactChallenge, 0u);
            Assert.True(play.Until(() => { uint to = 1; play.Server.Change("pal", a => to = a.Challenging); return to == 0; }));
            Do(play, "click " + Toast + "ButtonConfirm");
            Boxed(play, "对方已撤回对战邀请..");

            // Out of the lobby the game answers busy by itself.
            Do(play, "click " + Details + "ButtonClose");
            Assert.True(play.Until(() => Commands.Find("UIRoot/Lobby/Buttons/ButtonHunt") != null));
            Do(play, "click UIRoot/Lobby/Buttons/ButtonHunt");
            // Hunt takes Hero out of the lobby; once Lobby.Instance is null, the game itself must
            // answer Pal's challenge with the busy code.
            Assert.True(play.Until(() => global::Lobby.Instance == null));
            pal.Send(UserMessage.ContactChallenge, hero);
            Assert.Equal((ushort)ErrorCode.ContactChallengeBusy, pal.Read(UserMessage.ContactChallenge, play).ReadUInt16());
            pal.Dispose();
        }
    }
}
