/*
 * Controls the lobby screen. Start records this object as the static instance, takes the forward
 * server proxy, loads the Leaderboard scene additively and fills the district view. The static
 * helpers change scene objects only while an instance exists. The buttons open other levels or the
 * store. Resuming a streak and replying to a challenge send packets through the forward server.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lobby : MonoBehaviour
{
    public List<GameObject> HideAsOverlapped;

    public GameObject SceneDistrict;
    public GameObject SceneFriends;

	private ServerProxyManager mForwardServer = null;

    private ContactManager.ContactInfo mChallenging = null;

    protected LobbySceneVisual mScene = null;
    protected List<GameObject> mPlayerList = new List<GameObject>();
    private static Lobby mInstance = null;

    void Start()
    {
        mInstance = this;

        // This proxy is null-checked before every send in this class, and a null proxy means the
        // request is silently skipped.
        mForwardServer = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);

        ResourcePanel.SetDirty();

        Application.LoadLevelAdditive("Leaderboard");
        Leaderboard.ShowDistrict();
    }

    void OnDestroy()
    {
        mInstance = null;
    }

    void Update()
    {

    }

    public static Lobby Instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// True hides every listed object and false shows them again.
    /// </summary>
    public static void SetOverlapped(bool set)
    {
        if (mInstance != null)
        {
            foreach (GameObject obj in mInstance.HideAsOverlapped)
                obj.SetActive(!set);
        }
    }

    public static void SetSceneDistrict()
    {
        if (mInstance != null)
        {
            mInstance.SceneDistrict.SetActive(true);
            mInstance.SceneFriends.SetActive(false);
        }
    }

    public static void SetSceneFriends()
    {
        if (mInstance != null)
        {
            mInstance.SceneDistrict.SetActive(false);
            mInstance.SceneFriends.SetActive(true);
        }
    }

    public void OnButtonPlay()
    {
        LocalUser.Instance.VerifyStamina(OnStaminaVerified);
    }

    void OnStaminaVerified(ushort stamina)
    {
        if (stamina > 0)
        {
            Flow.Instance.LoadLevel("Room", null);
        }
        else
        {
            MessageBox.ShowLayout1("体力不足。", null, null);
        }
    }

    public void OnButtonBossFight()
    {
        Flow.Instance.LoadLevel("BossFight", null);
    }

    public void OnButtonHunt()
    {
        Flow.Instance.LoadLevel("HuntFight", null);
    }

    public void OnButtonStore()
    {
        Store.Show(Store.Category.Character, 0);
    }

    public void OnButtonResumeStreak()
    {
        // Only a negative streak can be resumed, at 2 ingots per lost step. For example, a streak
        // of -3 costs 6. A streak of zero or above does nothing.
        int streak = StreakDisplay.GetStreak();
        if (streak < 0)
        {
            if (LocalUser.Instance.GetAccount().mPlayerInfo.mIngot < (uint)(Mathf.Abs(streak) * 2))
            {
                MessageBox.ShowLayout1("元宝不足。", null, null);
            }
            else
            {
                MessageBox.ShowLayout2("消耗 " + (Mathf.Abs(streak) * 2) + " 元宝来恢复连胜纪录？", OnConfirmResumeStreak, null, null, null);
            }
        }
    }

    void OnConfirmResumeStreak(object data)
    {
        MessageBox.Hide();

        if (mForwardServer != null)
        {
            NetPacket packet = new NetPacket();
            // The packet carries only the message id, and the cost is not sent.
            packet.Push((ushort)UserMessage.ResumeStreak);
            packet.UpdateHeader();
            mForwardServer.Send(packet);
        }
    }

    public void OnButtonRefillStamina()
    {
        Store.Show(Store.Category.Stamina, 0);
    }

    public void OnButtonRefillCoin()
    {
        Store.Show(Store.Category.Coin, 0);
    }

    public void OnButtonRefillIngot()
    {
        Store.Show(Store.Category.Ingot, 0);
    }

    /// <summary>
    /// Queues a 10 second prompt with the contact as data for both buttons. An unknown contact id
    /// is ignored.
    /// </summary>
    public void HandleContactChallengeReply(uint contactID)
    {
        ContactManager.ContactInfo contact = LocalUser.ContactMgr.GetContact(contactID);

        if (contact != null)
        {
            MessageQueue.EnqueueLayout2(10.0f,
                contact.mDetails.mName + "邀请你对战。",
                "接受",
                "拒绝",
                OnAcceptChallenge,
                contact,
                OnRejectChallenge,
                contact);
        }
    }

    void OnAcceptChallenge(object data)
    {
        MessageBox.Hide();

        LocalUser.Instance.VerifyStamina(OnAcceptingChallengeStaminaVerified);

        // OnAcceptingChallengeStaminaVerified reads this field to get the challenger's account id
        // for its reply.
        mChallenging = data as ContactManager.ContactInfo;
    }

    void OnRejectChallenge(object data)
    {
        MessageBox.Hide();

        ContactManager.ContactInfo contact = data as ContactManager.ContactInfo;

        if (mForwardServer != null)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)UserMessage.ContactChallengeReply);
            packet.Push((ushort)ErrorCode.ContactChallengeReject);
            packet.Push(contact.mDetails.mAccountID);
            packet.UpdateHeader();
            mForwardServer.Send(packet);
        }
    }

    /// <summary>
    /// Both branches reply to the challenger. With stamina the reply is Succeeded, and without it a
    /// message box appears and the reply is ContactChallengeReject.
    /// </summary>
    void OnAcceptingChallengeStaminaVerified(ushort stamina)
    {
        if (stamina > 0)
        {
            if (mForwardServer != null)
            {
                NetPacket packet = new NetPacket();
                packet.Push((ushort)UserMessage.ContactChallengeReply);
                packet.Push((ushort)ErrorCode.Succeeded);
                packet.Push(mChallenging.mDetails.mAccountID);
                packet.UpdateHeader();
                mForwardServer.Send(packet);
            }
        }
        else
        {
            MessageBox.ShowLayout1("体力不足。", null, null);

            if (mForwardServer != null)
            {
                NetPacket packet = new NetPacket();
                packet.Push((ushort)UserMessage.ContactChallengeReply);
                packet.Push((ushort)ErrorCode.ContactChallengeReject);
                packet.Push(mChallenging.mDetails.mAccountID);
                packet.UpdateHeader();
                mForwardServer.Send(packet);
            }
        }
    }
}
