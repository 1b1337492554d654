/*
 * Sets the player-facing response to connection trouble. Login-server errors and disconnects ask
 * whether to retry the login connection. Losing the forward server closes it, clears the local
 * user and, once the player confirms, loads the starter level.
 */
using UnityEngine;

public class ConnectionMaintenance : MonoBehaviour
{
	private ServerProxyManager mLogin;
	private ServerProxyManager mForward;

	// Use this for initialization
	void Start()
	{
		mLogin = SingletonMonoBehavior<NetworkManager>.Instance
			.GetServerProxyManager(NetDefines.ServerType.Login);
		if (mLogin != null)
		{
			mLogin.OnError = OnErrorLogin;
			mLogin.OnDisconnect = OnErrorLogin;
		}

		mForward = SingletonMonoBehavior<NetworkManager>.Instance
			.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (mForward != null)
		{
			mForward.OnError = OnDisconnectForward;
			mForward.OnDisconnect = OnDisconnectForward;
		}
	}

	void OnErrorLogin()
	{
		MessageBox.ShowLayout1("无法连接上服务器, 重试？", OnConfirmRetryLogin, null);
	}

	void OnConfirmRetryLogin(object data)
	{
		MessageBox.Hide();
		mLogin.RetryConnect();
	}

	void OnDisconnectForward()
	{
		// Close runs only while the forward proxy component is still enabled, because Close itself
		// disables it. The local user data is cleared before the prompt appears.
		if (mForward.enabled)
			mForward.Close();
		SingletonMonoBehavior<LocalUser>.Instance.Clear();
		MessageBox.ShowLayout1("和服务器失去连接。", OnConfirmDisconnectForward, null);
	}

	void OnConfirmDisconnectForward(object data)
	{
		MessageBox.Hide();
		SingletonMonoBehavior<Flow>.Instance.LoadLevel("StarterLevel", null);
	}
}
