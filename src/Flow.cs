/*
 * Switches scenes through an intermediate LevelLoader scene and handles account-kick messages from
 * the forward server. LoadLevel records the target in Blackboard for that scene to read. When a
 * LevelIntro is given, scene activation waits until its outro finishes and OnTweenFinished
 * releases it. A kick closes the forward connection, clears the local user and shows a message
 * box, and confirming it returns to StarterLevel.
 */
using System;

using UnityEngine;

public class Flow : SingletonMonoBehavior<Flow>{
	void Start(){
		ServerProxyManager proxyMgr = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (proxyMgr != null){
			proxyMgr.Subscribe(UserMessage.AccountKick, new ServerProxyManager.MessageHandler(OnMsgAccountKick));
		}
	}

	private AsyncOperation mAsync;
	public void LoadLevel(string name, LevelIntro levelTweener = null){
		Blackboard.Instance.LastLevel = Blackboard.Instance.NextLevel;
		Blackboard.Instance.NextLevel = name;
		mAsync = Application.LoadLevelAsync("LevelLoader");
		if (levelTweener != null)
		{
			mAsync.allowSceneActivation = false;
			levelTweener.PlayOutro();
			levelTweener.OnFinished += OnTweenFinished;
		}
	}

	public void OnTweenFinished()
	{
		mAsync.allowSceneActivation = true;
		mAsync = null;
	}

	private void OnMsgAccountKick(System.IO.BinaryReader br)
	{
		Debug.Log("kicked");

		ServerProxyManager proxyMgr = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if (proxyMgr != null){
			proxyMgr.Close();
		}
		LocalUser.Instance.Clear();

		MessageBox.ShowLayout1("帐号在另一位置登录，你已经被踢下线。", OnConfirmKicked, null);
	}

	private void OnConfirmKicked(System.Object data)
	{
		LoadLevel("StarterLevel", null);
	}
}
