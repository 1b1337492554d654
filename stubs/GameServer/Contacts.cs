// Part of the stand-in for the game's login server, forward server and file host: the contacts
// (friends and friend requests, kept per account in Account.Contacts) and the challenges between
// them. Every change is pushed to whichever side is online; a request one side rejected while the
// other was offline stays Rejected until the requester's next ContactLoad has announced it.
using System.IO;
using System.Linq;

namespace GameServer
{
    public partial class Account
    {
        // The account this one has challenged and that has not answered yet, else 0.
        public uint Challenging;
        // The other player of an accepted challenge until this one queues up (Match.cs), else null.
        public Account Rival;
    }

    public partial class Server
    {
        // str16 name → u16 code: 13 (ContactNameNotExist) for no player of that name (or none given),
        // else the code of Refusal; on 0 the request is made.
        void OnContactAddByName(Link link, BinaryReader br)
        {
            string name = NetUtility.ReadString(br);
            Account target = mAccounts.Find(other => other.Level >= 1 && other.Name == name && name.Length > 0);
            ErrorCode code = target == null ? ErrorCode.ContactNameNotExist : Refusal(link.Account, target);
            SendCode(link, UserMessage.ContactAddByName, code);
            if (code == ErrorCode.Succeeded)
            {
                Request(link.Account, target);
            }
        }

        // u32 id → u16 code as ContactAddByName (GetAccountNotExist for no such player); on 0 the
        // request is made.
        void OnContactAddByID(Link link, BinaryReader br)
        {
            Account target = FindAccount(br.ReadUInt32());
            ErrorCode code = target == null || target.Level == 0 ? ErrorCode.GetAccountNotExist : Refusal(link.Account, target);
            SendCode(link, UserMessage.ContactAddByID, code);
            if (code == ErrorCode.Succeeded)
            {
                Request(link.Account, target);
            }
        }

        // Yourself, a pending request either way or a full list (Defines.MaxNumContacts on either
        // side) → UndefinedError; already friends → ContactAlreadyFriended. A Rejected entry may be
        // asked again.
        static ErrorCode Refusal(Account a, Account target)
        {
            Defines.ContactStatus status;
            if (a.Contacts.TryGetValue(target.Id, out status) && status == Defines.ContactStatus.Friended)
            {
                return ErrorCode.ContactAlreadyFriended;
            }
            bool pending = a.Contacts.ContainsKey(target.Id) && status != Defines.ContactStatus.Rejected;
            bool full = a.Contacts.Count >= Defines.MaxNumContacts || target.Contacts.Count >= Defines.MaxNumContacts;
            return a == target || pending || full ? ErrorCode.UndefinedError : ErrorCode.Succeeded;
        }

        // Requester for the asker, Requestee for the target, each told with ContactLoadIndividual.
        void Request(Account a, Account target)
        {
            a.Contacts[target.Id] = Defines.ContactStatus.Requester;
            target.Contacts[a.Id] = Defines.ContactStatus.Requestee;
            Individual(a, Defines.ContactStatus.Requester, target);
            Individual(target, Defines.ContactStatus.Requestee, a);
        }

        // ContactLoadIndividual: u16 status, AccountGeneralInfo; then ContactLogin when the contact
        // is online (the client adds a new contact as offline).
        void Individual(Account to, Defines.ContactStatus status, Account about)
        {
            if (to.Link == null)
            {
                return;
            }
            NetPacket packet = Packet(UserMessage.ContactLoadIndividual);
            packet.Push((ushort)status);
            PushGeneralInfo(packet, about);
            to.Link.Send(packet);
            if (about.Link != null)
            {
                Tell(to, UserMessage.ContactLogin, about.Id);
            }
        }

        // One u32 message to the account if it is online.
        static void Tell(Account to, UserMessage id, uint value)
        {
            if (to.Link != null)
            {
                NetPacket packet = Packet(id);
                packet.Push(value);
                to.Link.Send(packet);
            }
        }

        // The other account when this account holds it with that status, else null.
        Account Contact(Account a, BinaryReader br, Defines.ContactStatus status)
        {
            uint id = br.ReadUInt32();
            Defines.ContactStatus held;
            return a.Contacts.TryGetValue(id, out held) && held == status ? FindAccount(id) : null;
        }

        // u32 id of a Requestee → both Friended, ContactStatusModify (u32 id, u16 3) to both.
        void OnContactApprove(Link link, BinaryReader br)
        {
            Account a = link.Account, other = Contact(a, br, Defines.ContactStatus.Requestee);
            if (other != null)
            {
                a.Contacts[other.Id] = other.Contacts[a.Id] = Defines.ContactStatus.Friended;
                foreach (Account[] pair in new[] { new[] { a, other }, new[] { other, a } })
                {
                    if (pair[0].Link != null)
                    {
                        NetPacket packet = Packet(UserMessage.ContactStatusModify);
                        packet.Push(pair[1].Id);
                        packet.Push((ushort)Defines.ContactStatus.Friended);
                        pair[0].Link.Send(packet);
                    }
                }
            }
        }

        // u32 id of a Requestee → ContactRemove to the rejecter, ContactReject (u32 rejecter id) to
        // the requester if online, else Rejected kept for the requester's next ContactLoad.
        void OnContactReject(Link link, BinaryReader br)
        {
            Account a = link.Account, other = Contact(a, br, Defines.ContactStatus.Requestee);
            if (other != null)
            {
                a.Contacts.Remove(other.Id);
                Tell(a, UserMessage.ContactRemove, other.Id);
                other.Contacts[a.Id] = Defines.ContactStatus.Rejected;
                if (other.Link != null)
                {
                    other.Contacts.Remove(a.Id);
                    Tell(other, UserMessage.ContactReject, a.Id);
                }
            }
        }

        // u32 id of a Requester (the own request withdrawn) → gone on both sides, ContactRemove to both.
        void OnContactRetrieve(Link link, BinaryReader br)
        {
            Drop(link.Account, Contact(link.Account, br, Defines.ContactStatus.Requester));
        }

        // u32 id of a friend → gone on both sides, ContactRemove to both.
        void OnContactRemove(Link link, BinaryReader br)
        {
            Drop(link.Account, Contact(link.Account, br, Defines.ContactStatus.Friended));
        }

        void Drop(Account a, Account other)
        {
            if (other != null)
            {
                a.Contacts.Remove(other.Id);
                other.Contacts.Remove(a.Id);
                Tell(a, UserMessage.ContactRemove, other.Id);
                Tell(other, UserMessage.ContactRemove, a.Id);
            }
        }

        // After ContactLoad (EnterGame): the announced Rejected entries go; ContactLogin to every
        // online contact.
        void ContactsLoaded(Account a)
        {
            foreach (uint id in a.Contacts.Keys.ToList())
            {
                if (a.Contacts[id] == Defines.ContactStatus.Rejected)
                {
                    a.Contacts.Remove(id);
                }
                else
                {
                    Tell(FindAccount(id), UserMessage.ContactLogin, a.Id);
                }
            }
        }

        // The forward link closed: ContactLogout to every online contact; a pending challenge ends,
        // and the rival of an accepted one, if it waits for this player in its room, gets the bot.
        void ContactsLeft(Account a)
        {
            a.Challenging = 0;
            Account rival = a.Rival;
            a.Rival = null;
            if (rival?.Link != null && rival.Match != null && rival.Match.Sides[1] == null)
            {
                OnQueueUp(rival.Link, null);
            }
            foreach (uint id in a.Contacts.Keys)
            {
                Tell(FindAccount(id), UserMessage.ContactLogout, a.Id);
            }
        }

        // u32 target id (0 withdraws the pending challenge) → ContactChallengeReply (u32 challenger
        // id) to the target, or ContactChallenge u16 9 (ContactChallengeOffline) when it is offline.
        void OnContactChallenge(Link link, BinaryReader br)
        {
            Account a = link.Account, target = FindAccount(br.ReadUInt32());
            a.Challenging = target != null && target.Link != null ? target.Id : 0;
            if (target != null && target.Link == null)
            {
                SendCode(link, UserMessage.ContactChallenge, ErrorCode.ContactChallengeOffline);
            }
            else if (target != null)
            {
                Tell(target, UserMessage.ContactChallengeReply, a.Id);
            }
        }

        // u16 answer, u32 challenger id from the challenged player → the answer as ContactChallenge
        // to the challenger (0 accepted: to both, and both go to the Room, to be paired; 11 busy, 12 rejected). An
        // acceptance of a challenge no longer pending (withdrawn, or the challenger left) → 10
        // (ContactChallengeRetrieved) to the accepter.
        void OnContactChallengeReply(Link link, BinaryReader br)
        {
            ErrorCode answer = (ErrorCode)br.ReadUInt16();
            Account challenger = FindAccount(br.ReadUInt32());
            if (challenger == null || challenger.Link == null || challenger.Challenging != link.Account.Id)
            {
                if (answer == ErrorCode.Succeeded)
                {
                    SendCode(link, UserMessage.ContactChallenge, ErrorCode.ContactChallengeRetrieved);
                }
                return;
            }
            challenger.Challenging = 0;
            SendCode(challenger.Link, UserMessage.ContactChallenge, answer);
            if (answer == ErrorCode.Succeeded)
            {
                SendCode(link, UserMessage.ContactChallenge, answer);
                challenger.Rival = link.Account;
                link.Account.Rival = challenger;
            }
        }
    }
}
