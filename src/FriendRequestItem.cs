/*
 * Shows one pending friend request row and sends the player's answer to the server. Initialize
 * fills the level, name and avatar from the contact and chooses which buttons are visible from the
 * contact's status. Each button handler first removes the row from the owning panel. It then sends
 * a packet only if the forward server proxy is connected. So with no connection the row still
 * disappears, but nothing reaches the server.
 */
using UnityEngine;

public class FriendRequestItem : MonoBehaviour
{
    public UILabel Level;
    public UILabel Name;
    public UISprite Avatar;
    public GameObject ButtonApprove;
    public GameObject ButtonReject;
    public GameObject ButtonRetrieve;

    /// <summary>
    /// Both fields are set only by Initialize, so it must run before OnClicked or any button
    /// handler touches them.
    /// </summary>
    private FriendPanel mFriendPanel;
	private ContactManager.ContactInfo mContact;

	public void Initialize(FriendPanel friendPanel, ContactManager.ContactInfo contact)
	{
		mFriendPanel = friendPanel;
		mContact = contact;

		Level.text = "Lv " + contact.mDetails.mLevel;
		Name.text = contact.mDetails.mName;

		GameUtility.SetAccountAvatarIcon(Avatar, contact.mDetails.mCharacter, contact.mDetails.mCharacterLevel);

		// Requestee shows approve and reject; Requester shows only retrieve. Any other status leaves
		// the buttons as they are in the prefab.
		if (contact.mStatus == Defines.ContactStatus.Requestee)
		{
			ButtonApprove.SetActive(true);
			ButtonReject.SetActive(true);
			ButtonRetrieve.SetActive(false);
		}
		else if (contact.mStatus == Defines.ContactStatus.Requester)
		{
			ButtonApprove.SetActive(false);
			ButtonReject.SetActive(false);
			ButtonRetrieve.SetActive(true);
		}
	}

    public void OnClicked()
    {
        // pop up the account detail and let user verify it's his/her friend
        AccountDetails.ShowAsFriend(mContact.mDetails);
    }

	public void OnButtonApprove()
	{
		// The row is removed before the connection check, so it is dropped from the panel whether
		// or not the packet goes out.
		mFriendPanel.RemoveItem(this);

		ServerProxyManager proxy = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (proxy.Connected)
		{
			// The packet body is a ushort message id followed by the contact's account id, with
			// UpdateHeader called after the last Push. Reject and retrieve build the same shape
			// and differ only in the message id.
			NetPacket packet = new NetPacket();
			packet.Push((ushort)UserMessage.ContactApprove);
			packet.Push(mContact.mDetails.mAccountID);
			packet.UpdateHeader();
			proxy.Send(packet);
		}
	}

	public void OnButtonReject()
	{
		mFriendPanel.RemoveItem(this);

		ServerProxyManager proxy = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (proxy.Connected)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)UserMessage.ContactReject);
			packet.Push(mContact.mDetails.mAccountID);
			packet.UpdateHeader();
			proxy.Send(packet);
		}
	}

	public void OnButtonRetrieve()
	{
		mFriendPanel.RemoveItem(this);

		ServerProxyManager proxy = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (proxy.Connected)
		{
			NetPacket packet = new NetPacket();
			packet.Push((ushort)UserMessage.ContactRetrieve);
			packet.Push(mContact.mDetails.mAccountID);
			packet.UpdateHeader();
			proxy.Send(packet);
		}
	}
}
