/*
 * Keeps the client's contact list in step with contact messages from the forward server: Start
 * registers a handler for each contact message and OnDestroy removes them by message ID. Each
 * handler decodes its BinaryReader payload and changes the shared mContacts list through
 * AddContact, GetContact and RemoveContact. Handlers then tell Leaderboard and AccountDetails so
 * those views follow the list. Leaderboard's friend-request count is lowered when a Requestee
 * entry is removed or has its status changed, which is why Clear removes entries one at a time.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ContactManager : MonoBehaviour
{
    /// <summary>
    /// Runs once when the component starts. If the Forward proxy is missing, no contact handler is
    /// registered and the list only changes through direct calls.
    /// </summary>
    void Start()
    {

        ServerProxyManager forwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);

        if (forwardServer != null)
        {
            forwardServer.Subscribe(UserMessage.ContactLoad, OnMsgContactLoad);
            forwardServer.Subscribe(UserMessage.ContactLoadIndividual, OnMsgContactLoadIndividual);
            forwardServer.Subscribe(UserMessage.ContactAddByID, OnMsgContactAdd);
            forwardServer.Subscribe(UserMessage.ContactReject, OnMsgContactReject);
            forwardServer.Subscribe(UserMessage.ContactRemove, OnMsgContactRemove);
            forwardServer.Subscribe(UserMessage.ContactStatusModify, OnMsgContactStatusModify);
            forwardServer.Subscribe(UserMessage.ContactLogin, OnMsgContactLogin);
            forwardServer.Subscribe(UserMessage.ContactLogout, OnMsgContactLogout);
        }
    }

    /// <summary>
    /// Removes the same eight registrations made in Start, so no message reaches a handler on a
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        ServerProxyManager forwardServer = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);

        if (forwardServer != null)
        {
            forwardServer.Unsubscribe(UserMessage.ContactLoad);
            forwardServer.Unsubscribe(UserMessage.ContactLoadIndividual);
            forwardServer.Unsubscribe(UserMessage.ContactAddByID);
            forwardServer.Unsubscribe(UserMessage.ContactReject);
            forwardServer.Unsubscribe(UserMessage.ContactRemove);
            forwardServer.Unsubscribe(UserMessage.ContactStatusModify);
            forwardServer.Unsubscribe(UserMessage.ContactLogin);
            forwardServer.Unsubscribe(UserMessage.ContactLogout);
        }
    }

    /// <summary>
    /// One contact entry. mDetails.mAccountID is the key every lookup and removal compares against.
    /// </summary>
    public class ContactInfo
    {
        public Defines.ContactStatus                mStatus;
        /// <summary>
        /// False when the entry is added. It becomes true from the online list in a load message or
        /// from a login message, and false from a logout message.
        /// </summary>
        public bool                                 mOnline;
        public DataStructure.AccountGeneralInfo     mDetails;
    }

    /// <summary>
    /// Entries stay in arrival order. AddContact does not check for an existing account ID, so
    /// lookups return the first match.
    /// </summary>
    private List<ContactInfo>       mContacts = new List<ContactInfo>();

    public void Clear()
    {
        // One by one, so that the leaderboard's friend request count drops with the Requestee entries.
        while (mContacts.Count > 0)
        {
            // RemoveContact finds the first entry with this ID, which is index 0 itself, so every
            // pass shrinks the list and the loop ends.
            RemoveContact(mContacts[0].mDetails.mAccountID);
        }
    }

    /// <summary>
    /// Always appends a new entry that starts offline, and passes the same object to Leaderboard so
    /// both refer to one instance.
    /// </summary>
    public void AddContact(Defines.ContactStatus status, DataStructure.AccountGeneralInfo details)
    {
        ContactInfo info = new ContactInfo();
        info.mStatus = status;
        info.mOnline = false;
        info.mDetails = details;

        mContacts.Add(info);
        Leaderboard.AddNewContact(info);
    }

    /// <summary>
    /// Returns the list itself, so callers see later changes and can alter the live entries.
    /// </summary>
    public List<ContactInfo> GetContacts()
    {
        return mContacts;
    }

    /// <summary>
    /// Linear search that returns the first entry with a matching account ID, or null when there is
    /// none.
    /// </summary>
    public ContactInfo GetContact(uint accountID)
    {
        foreach (ContactInfo info in mContacts)
        {
            if (info.mDetails.mAccountID == accountID)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses an exact, case-sensitive string comparison and returns the first match, or null.
    /// </summary>
    public ContactInfo FindContactByName(string name)
    {
        foreach (ContactInfo info in mContacts)
        {
            if (info.mDetails.mName == name)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// If the loop runs to the end, index equals Count and nothing is removed. A Requestee entry
    /// lowers the leaderboard's request count before it goes.
    /// </summary>
    private void RemoveContact(uint contactID)
    {
        int index = 0;
        for (; index < mContacts.Count; ++index)
        {
            if (mContacts[index].mDetails.mAccountID == contactID)
                break;
        }
        if (index < mContacts.Count)
        {
            if (mContacts[index].mStatus == Defines.ContactStatus.Requestee)
            {
                Leaderboard.DecreaseFriendRequest();
            }
            mContacts.RemoveAt(index);
        }
    }

    /// <summary>
    /// Payload is a ushort contact count, then for each contact a ushort status and an
    /// AccountGeneralInfo record, then a ushort count of uint online IDs. For example, count 2 with
    /// statuses Rejected and Requestee queues one notice and stores only the second contact. An
    /// online ID that is not in the list is skipped.
    /// </summary>
    private void OnMsgContactLoad(BinaryReader br)
    {
        ushort contactSize = br.ReadUInt16();
        for (int i = 0; i < contactSize; ++i)
        {
            Defines.ContactStatus   status = (Defines.ContactStatus)br.ReadUInt16();
            DataStructure.AccountGeneralInfo   details = new DataStructure.AccountGeneralInfo();
            details.Read(br);
            // Rejected contacts are never stored. They only produce a queued notice carrying the
            // contact's name.
            if (status == Defines.ContactStatus.Rejected)
            {
                MessageQueue.EnqueueLayout0(5.0f, details.mName + "拒绝了你的好友请求。");
            }
            else
            {
                AddContact(status, details);
            }
        }

        ushort onlineSize = br.ReadUInt16();
        for (int i = 0; i < onlineSize; ++i)
        {
            uint accountID = br.ReadUInt32();
            ContactInfo contactInfo = GetContact(accountID);
            if (contactInfo != null)
            {
                contactInfo.mOnline = true;
            }
        }
    }

    /// <summary>
    /// Reads one contact in the same layout as a load entry. Unlike a load, it adds the contact
    /// without checking for Rejected.
    /// </summary>
    private void OnMsgContactLoadIndividual(BinaryReader br)
    {
        Defines.ContactStatus   contactStatus = (Defines.ContactStatus)br.ReadUInt16();
        DataStructure.AccountGeneralInfo   details = new DataStructure.AccountGeneralInfo();
        details.Read(br);
        AddContact(contactStatus, details);
    }

    private void OnMsgContactAdd(BinaryReader br)
    {
    }

    /// <summary>
    /// A rejection for an unknown ID is ignored. A known one gets a notice, is removed, and makes
    /// the friends leaderboard redraw.
    /// </summary>
    private void OnMsgContactReject(BinaryReader br)
    {
        uint    accountID = br.ReadUInt32();

        ContactInfo info = GetContact(accountID);
        if (info != null)
        {
            MessageQueue.EnqueueLayout0(5.0f, info.mDetails.mName + "拒绝了你的好友请求。");
            RemoveContact(accountID);
            Leaderboard.SetDirty(Leaderboard.DisplayType.Friends);
        }
        
    }

    /// <summary>
    /// Removal is a no-op for an unknown ID, but the leaderboard is still marked dirty and
    /// AccountDetails is reset to Undefined for that ID.
    /// </summary>
    private void OnMsgContactRemove(BinaryReader br)
    {
        uint accountID = br.ReadUInt32();
        RemoveContact(accountID);
        Leaderboard.SetDirty(Leaderboard.DisplayType.Friends);
        AccountDetails.SetContactStatus(accountID, Defines.ContactStatus.Undefined);
    }

    /// <summary>
    /// Payload is a uint account ID followed by a ushort status.
    /// </summary>
    private void OnMsgContactStatusModify(BinaryReader br)
    {
        uint accountID = br.ReadUInt32();
        Defines.ContactStatus status = (Defines.ContactStatus)br.ReadUInt16();

        ContactInfo info = GetContact(accountID);
        if (info != null)
        {
            // Remove friend request if any.
            if (info.mStatus == Defines.ContactStatus.Requestee)
            {
                Leaderboard.DecreaseFriendRequest();
            }
            // The old status is checked first, so a pending request leaves the leaderboard's count
            // before the status is overwritten.
            info.mStatus = status;
        }

        Leaderboard.SetDirty(Leaderboard.DisplayType.Friends);

        // Runs even when the contact is not in the list, so AccountDetails gets the new status
        // either way.
        AccountDetails.SetContactStatus(accountID, status);
    }

    /// <summary>
    /// Only known contacts are updated. A login for any other ID changes nothing.
    /// </summary>
    private void OnMsgContactLogin(BinaryReader br)
    {
        uint accountID = br.ReadUInt32();

        ContactInfo info = GetContact(accountID);
        if (info != null)
        {
            info.mOnline = true;
            AccountDetails.SetContactOnline(accountID, true);
        }
    }
    /// <summary>
    /// Mirrors the login handler and clears the online flag for a known contact only.
    /// </summary>
    private void OnMsgContactLogout(BinaryReader br)
    {
        uint accountID = br.ReadUInt32();

        ContactInfo info = GetContact(accountID);
        if (info != null)
        {
            info.mOnline = false;
            AccountDetails.SetContactOnline(accountID, false);
        }
    }
};
