/*
 * Keeps the local data files in step with a server over the login connection before the rest of
 * the game loads them. Start or Reset sends the executable version; once accepted, the server's
 * list of file names, MD5 hashes, versions and sizes goes into mDataList. Two coroutine states
 * pushed onto mStateMachine then hash each local copy and either raise OnDataReady or raise
 * OnUpdateRequired and ask for a file host. The host reply pushes a download state and a closing
 * state, which ends in ready or a retry prompt. Update steps the states once per frame, and
 * mProgression runs from 0.05 to 1.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class RemoteData : SingletonMonoBehavior<RemoteData>
{
	public delegate void VoidHandler();
	public delegate void IntHandler(int size);

	/// <summary>
	/// One entry of the server's hash list: mMD5 is compared with the hash of the local copy, and
	/// mSize is summed for OnUpdateRequired.
	/// </summary>
	public class DataInfo
	{
		public string mFilename;
		public string mMD5;
		public int mVersion;
		public uint mSize;
	}

	private ServerProxyManager mLoginServer;

	/// <summary>
	/// Keyed by file name, so a name repeated in the hash list keeps only its last entry.
	/// </summary>
	private Dictionary<string, DataInfo> mDataList = new Dictionary<string, DataInfo>();
	/// <summary>
	/// Entries whose local copy failed to load or whose hash differs; StateDownload fetches them in
	/// list order.
	/// </summary>
	private List<DataInfo> mUpdates = new List<DataInfo>();
	private StateMachine mStateMachine = new StateMachine();

	private string mPersistentPath;
	private string mWWWLocalPath;

	[SerializeField]
	private int ExecutableVersion;
	[SerializeField]
	private int ConcurrentMD5Checking = 5;
	[SerializeField]
	private int ConcurrentDownloading = 3;

	/// <summary>
	/// Receives the summed mSize of every pending update, just before the file host is requested.
	/// </summary>
	public event IntHandler OnUpdateRequired;
	public event VoidHandler OnDataReady;

	private float mProgression;
	private bool mDownloadFailed;

	void Start()
	{
		// 200 * 1024 * 1024 = 209,715,200 bytes of cache.
		Caching.maximumAvailableDiskSpace = 200 * 1024 * 1024;

		mPersistentPath = Application.persistentDataPath + "/";
		mWWWLocalPath = "file:///" + mPersistentPath;
		
		mLoginServer = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Login);
		if( mLoginServer.Connected )
		{
			RequestVersion();
		}
		else
		{
			// RequestVersion removes itself from OnConnect, so a later reconnect doesn't send the
			// version twice.
			mLoginServer.OnConnect += RequestVersion;
		}
	}

	void Update()
    {
		mStateMachine.Update();
	}

	/// <summary>
	/// Reopens the connection and reruns the version, hash and check sequence from the start.
	/// </summary>
	public void Reset()
	{
		mLoginServer.Open();

		if( mLoginServer.Connected )
		{
			RequestVersion();
		}
		else
		{
			mLoginServer.OnConnect += RequestVersion;
		}
	}

	public float GetProgression()
	{
		return mProgression;
	}

	public void RequestDataUpdate()
	{
		NetPacket packet = new NetPacket();
		packet.Push((ushort)UserMessage.FileHostRequest);
		packet.UpdateHeader();
		mLoginServer.Send(packet);
		mLoginServer.Subscribe(UserMessage.FileHostRequest, OnMsgFileHostRequest);
	}

	public DataInfo GetDataInfo(string filename)
	{
		DataInfo info = null;
		mDataList.TryGetValue(filename, out info);
		return info;
	}

	void RaiseDataReady()
	{
		mProgression = 1.0f;
		if( OnDataReady != null ) OnDataReady();
	}
	/// <summary>
	/// Sizes are cast to int and added; e.g. files of 1000 and 2500 bytes report 3500.
	/// </summary>
	void RaiseUpdateRequired()
	{
		int size = 0;
		foreach( DataInfo info in mUpdates )
		{
			size += (int)info.mSize;
		}
		if( OnUpdateRequired != null ) OnUpdateRequired(size);

		// The file host is requested right away, so OnUpdateRequired handlers are told the size
		// but aren't asked to confirm.
		RequestDataUpdate();
	}

	void RequestVersion()
	{
		mLoginServer.OnConnect -= RequestVersion;

		NetPacket packet = new NetPacket();
		packet.Push((ushort)UserMessage.VersionVerification);
		packet.Push(ExecutableVersion);
		packet.UpdateHeader();
		mLoginServer.Send(packet);
		
		mLoginServer.Subscribe(UserMessage.VersionVerification, OnMsgVersionVerification);
	}
	void RequestDataHash()
	{
		NetPacket packet = new NetPacket();
		packet.Push((ushort)UserMessage.DataHash);
		packet.Push((ushort)Application.platform);
		packet.UpdateHeader();
		mLoginServer.Send(packet);

		mLoginServer.Subscribe(UserMessage.DataHash, OnMsgDataHash);
	}
	void OnMsgVersionVerification(BinaryReader br)
	{
		// Unsubscribing first means only one reply is handled.
		mLoginServer.Unsubscribe(UserMessage.VersionVerification);
		
		ushort succeed = br.ReadUInt16();
		// A zero reply carries an ASCII URL; the message box's confirm handler opens it and quits,
		// and the connection is closed. Any other value goes on to the hash request.
		if( succeed == 0 )
		{
			string url = NetUtility.ReadString(br, Encoding.ASCII);
			MessageBox.ShowLayout1("可执行程序已过期，请下载最新版本。", OnConfirmUpdateExecutable, url);
			mLoginServer.Close();
		}
		else
		{
			RequestDataHash();
		}
	}
	void OnConfirmUpdateExecutable(object data)
	{
		string url = data as string;

		Application.OpenURL(url);
		Application.Quit();
	}
	void OnMsgDataHash(BinaryReader br)
	{
		// Progress moves to 0.05 once the hash list has arrived.
		mProgression = 0.05f;
		mLoginServer.Unsubscribe(UserMessage.DataHash);
		
		ushort numItems = br.ReadUInt16();
		for( int i=0; i<numItems; ++i )
		{
			DataInfo item = new DataInfo();
			item.mFilename = NetUtility.ReadString(br, Encoding.ASCII);
			item.mMD5 = NetUtility.ReadString(br, Encoding.ASCII);
			item.mVersion = br.ReadInt32();
			item.mSize = br.ReadUInt32();
            if (mDataList.ContainsKey(item.mFilename))
            {
                Debug.Log(item.mFilename);
            }
			mDataList[item.mFilename] = item;
		}
		
		// StatePostCheckMD5 reads mUpdates, which is only complete after StateCheckMD5 has counted
		// every entry.
		mStateMachine.PushState(StateCheckMD5());
		mStateMachine.PushState(StatePostCheckMD5());
	}
	void OnMsgFileHostRequest(BinaryReader br)
	{
		string filehost = NetUtility.ReadString(br, Encoding.ASCII);
		// The platform folder is appended to the host; e.g. a host "X/" on Android becomes
		// "X/Android/", and platforms other than Android and iOS use "PC/".
		switch( Application.platform )
		{
		case RuntimePlatform.Android:
			filehost += "Android/";
			break;
		case RuntimePlatform.IPhonePlayer:
			filehost += "iOS/";
			break;
		default:
			filehost += "PC/";
			break;
		}
		
		mStateMachine.PushState(StateDownload(filehost));
		mStateMachine.PushState(StatePostDownload());
	}

	/// <summary>
	/// Each pass walks mDataList in one fixed order, and the running index pairs each entry with
	/// its loader and processed flag. It starts loads up to the cap, collects finished ones, and
	/// yields a frame. With an empty list the loop never runs and the state ends at once.
	/// </summary>
	IEnumerable StateCheckMD5()
	{
		int numChecked = 0;
		int numLoading = 0;
		WWW[] loaders = new WWW[mDataList.Count];
		bool[] processed = new bool[mDataList.Count];
		for( int i=0; i<mDataList.Count; ++i ) processed[i] = false;
		
		while( numChecked < mDataList.Count )
		{
			int index = 0;
			foreach( DataInfo info in mDataList.Values )
			{
				if( processed[index]==false && numLoading<ConcurrentMD5Checking )
				{
					string url = mWWWLocalPath + info.mFilename;
	                loaders[index] = new WWW(url);
					processed[index] = true;
					numLoading++;
				}
				
				if( loaders[index] != null && loaders[index].isDone )
				{
					bool needUpdate = true;
					// A load error, such as a file that isn't there yet, leaves needUpdate true,
					// so the file is queued for download.
					if( string.IsNullOrEmpty(loaders[index].error) )
					{
						string localmd5 = CryptographyUtility.ComputeMd5Hash(loaders[index].bytes);
						if( localmd5 == info.mMD5 ) needUpdate = false;
					}
					
					if( needUpdate )
					{
						mUpdates.Add(info);
					}
					
					// Disposing and nulling frees the slot for the next entry, and the null check
					// keeps the entry from being counted twice.
					loaders[index].Dispose();
					loaders[index] = null;
					numLoading--;
					numChecked++;
				}

				index++;
			}
			
			yield return StateMachine.InnerState.OnUpdate;
		}
	}

	IEnumerable StatePostCheckMD5()
	{
		// Progress is 0.1 once checking is done; if nothing needs an update, the connection is
		// closed before ready is raised.
		mProgression = 0.1f;
		
		//processing updates
		if( mUpdates.Count>0 )
		{
			RaiseUpdateRequired();
		}
		else
		{
			mLoginServer.Close();
			RaiseDataReady();
		}
		
		yield return StateMachine.InnerState.OnExit;
	}

	IEnumerable StateDownload(string filehost)
	{
		int numDownloaded = 0;
		int numDownloading = 0;
		// The flag is reset on each run, so only failures from this pass decide the retry prompt.
		mDownloadFailed = false;
		WWW[] downloaders = new WWW[mUpdates.Count];
		bool[] processed = new bool[mUpdates.Count];
		for( int i=0; i<mUpdates.Count; ++i ) processed[i] = false;
		
		while( numDownloaded < mUpdates.Count )
		{
			int index = 0;
			foreach( DataInfo info in mUpdates )
			{
				if( processed[index]==false && numDownloading<ConcurrentDownloading )
				{
					string url = filehost + info.mFilename;
					downloaders[index] = new WWW(url);
					processed[index] = true;
					numDownloading++;
				}
				
				if( downloaders[index] != null && downloaders[index].isDone )
				{
					// A failed download still counts as done, so the loop ends after every file
					// has been tried.
					if( downloaders[index].error != null )
					{
						SingletonMonoBehavior<OnScreenLogger>.Instance.LogMessage(downloaders[index].error, Color.white);
						mDownloadFailed = true;
					}
					else
					{
						string localPath;
						// The file is written only when its name resolves inside the persistent
						// folder.
						if( TryGetPersistentFilePath(info.mFilename, out localPath) )
						{
							File.WriteAllBytes(localPath, downloaders[index].bytes);
						}
						else
						{
							SingletonMonoBehavior<OnScreenLogger>.Instance.LogMessage("Invalid data file name: " + info.mFilename, Color.white);
						}
					}
				
					downloaders[index].Dispose();
					downloaders[index] = null;
					numDownloading--;
					numDownloaded++;
				
					// With 4 updates, one finished file gives 0.1 + 1/4 * 0.9 = 0.325, and all
					// four give 1.0.
					mProgression = 0.1f + (float)numDownloaded / (float)mUpdates.Count * 0.9f;
				}
				
				index++;
			}
			
			yield return StateMachine.InnerState.OnUpdate;
		}
	}

	/// <summary>
	/// Resolves the name against the persistent folder and accepts only a path strictly below it:
	/// "a/b.bin" passes, "../b.bin" falls outside and fails, and a name that resolves to the folder
	/// itself fails the length test. Any exception from the path calls returns false.
	/// </summary>
	private bool TryGetPersistentFilePath(string filename, out string fullPath)
	{
		fullPath = null;
		if( string.IsNullOrEmpty(filename) ) return false;
		try
		{
			string basePath = Path.GetFullPath(mPersistentPath);
			string candidate = Path.GetFullPath(Path.Combine(basePath, filename));
			if( !candidate.StartsWith(basePath, StringComparison.Ordinal) || candidate.Length == basePath.Length ) return false;
			fullPath = candidate;
			return true;
		}
		catch( Exception )
		{
			return false;
		}
	}

	IEnumerable StatePostDownload()
	{
		mLoginServer.Close();
		
		// A failed download is not taken as ready: as for a lost connection, the player is asked
		// to retry, and the retry runs the version and hash check again.
		if( mDownloadFailed ) MessageBox.ShowLayout1("无法连接上服务器, 重试？", OnConfirmRetryDownload, null);
		else RaiseDataReady();
		
		yield return StateMachine.InnerState.OnExit;
	}
	void OnConfirmRetryDownload(object data)
	{
		// The prompt is hidden before Reset reopens the connection.
		MessageBox.Hide();
		Reset();
	}
}
