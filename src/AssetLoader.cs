/*
 * Loads asset bundles in batches and keeps the assets reserved in them in memory. Callers reserve
 * a bundle with ReserveBundle, name assets in it with ReserveAsset, then call Prepare. Prepare
 * hands the batch to a state machine that downloads bundles through WWW, at most NumConcurrent at
 * a time, loads each reserved asset and then invokes an optional callback. Load returns the loaded
 * object or null. Sweep clears every reservation, and UnloadUnused, run each frame, frees
 * unreserved bundles once their rough total size passes RoughMemoryLimit.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class AssetLoader : MonoBehaviour
{
	public delegate void VoidDelegate(object userData);
	#region usable singleton
	private static AssetLoader instance = null;
	#endregion 
	#region member vars
	[SerializeField]
	// number of updated bundles downloaded from web simultaneously
	private int NumConcurrent = 1;
	[SerializeField]
	// rough memory limit of loaded bundles before unused ones are unloaded
	private int RoughMemoryLimit = 50; // MB

	/// <summary>
	/// Every bundle container ever reserved, keyed by bundle name; entries are never removed here,
	/// only emptied by UnloadUnused.
	/// </summary>
	private static Dictionary<string, AssetBundleInterface> mBundles = new Dictionary<string, AssetBundleInterface>();
	/// <summary>
	/// Bundles reserved since the last Prepare; TriggerPreparing swaps in a fresh list so that
	/// later reservations form a new batch.
	/// </summary>
	private static List<AssetBundleInterface> mReservingBundles = new List<AssetBundleInterface>();
	/// <summary>
	/// Target of ReserveAsset; ReserveBundle sets it and Prepare clears it, so ReserveAsset only
	/// has an effect between the two.
	/// </summary>
	private static AssetBundleInterface mCurrentBundle = null;
	private StateMachine mBundleStateMachine = new StateMachine();
	private static string WWWFetchPath;
	#endregion 
	#region helper classes
	private class AssetInterface
	{
		public Type mType;
		public bool mReserved;
		public UnityEngine.Object mAsset;
		public AssetBundleRequest mRequest;

		public AssetInterface(Type type, bool reserved)
		{
			mType = type;
			mReserved = reserved;
		}
	}

	private class AssetBundleInterface
	{
		public string mName;
		public bool mError;
		public Dictionary<string, AssetInterface> mAssets = new Dictionary<string, AssetInterface>();
		public UnityEngine.AssetBundle mBundle;
		public WWW mWWW;
		public uint mRoughSize;

		public AssetBundleInterface(string name)
		{
			mName = name;
		}

		/// <summary>
		/// Only reserved assets that are not yet loaded are requested. Async mode stores an
		/// AssetBundleRequest for StatePreparing to poll, while sync mode stores the object at
		/// once. Bundles flagged with an error are skipped.
		/// </summary>
		public void PreloadAssets(bool async){
			if(!mError){
				foreach (KeyValuePair<string, AssetInterface> el in mAssets) {
					if (el.Value.mReserved && el.Value.mAsset == null) {
						if (async) {
							el.Value.mRequest = mBundle.LoadAsync (el.Key, el.Value.mType);
						} else {
							el.Value.mAsset = mBundle.Load (el.Key, el.Value.mType);
						}
					}	
				}
			}
		}

		public AssetInterface GetAsset(string name)
		{
			AssetInterface a = null;
			mAssets.TryGetValue(name, out a);
			return a;
		}

		/// <summary>
		/// A bundle counts as reserved while any of its assets is; UnloadUnused frees only bundles
		/// for which this returns false.
		/// </summary>
		public bool Reserved()
		{
			foreach (AssetInterface el in mAssets.Values)
			{
				if(el.mReserved)
				{
					return true;
				}
			}
			return false;
		}
	}

	#endregion
	#region unity routine 
	void Awake()
	{
		AssetLoader.instance = this;
	}

	void OnDestroy()
	{
	}
	void Start()
	{
		WWWFetchPath = "file:///" + Application.persistentDataPath + "/";
	}

	void Update(){
		mBundleStateMachine.Update();

		UnloadUnused();
	}
	#endregion
	#region
	private float mTimer;
	/// <summary>
	/// Hands the current batch to the state machine as two states, the download state and the
	/// preparation state, both bound to the same list.
	/// </summary>
	private void TriggerPreparing(bool async, VoidDelegate callback, object userData)
	{
		List<AssetBundleInterface> savedReservingBundle = mReservingBundles;
		// reset current one
		mReservingBundles = new List<AssetBundleInterface>();

		mBundleStateMachine.PushState(StateDownloading(savedReservingBundle));
		mBundleStateMachine.PushState(StatePreparing(savedReservingBundle, async, callback, userData));
	}

	private IEnumerable StateDownloading(List<AssetBundleInterface> bundles)
	{
		// mTimer is shared with StatePreparing, whose log reports time measured from this point.
		mTimer = Time.time;
		int numDownloads = 0;
		int numFinished = 0;
		// Bundles still in memory from an earlier batch count as finished up front.
		foreach (AssetBundleInterface bundleInterface in bundles)
		{
			if (bundleInterface.mBundle != null)
			{
				++numFinished;
			}
		}
		
		while (numFinished < bundles.Count)
		{
			foreach (AssetBundleInterface bundleInterface in bundles)
			{
				if (bundleInterface.mWWW == null)
				{
					// numDownloads counts downloads in flight. With NumConcurrent 1 and three
					// bundles, only one download runs, and the next starts on a pass after the
					// running one is seen done.
					if (bundleInterface.mBundle == null && numDownloads < NumConcurrent && !bundleInterface.mError)
					{
						bundleInterface.mWWW = StartDownloading(bundleInterface.mName, out bundleInterface.mRoughSize);

						// Without download info for the bundle, it is marked failed and counted
						// finished so that the loop can still end.
						if (bundleInterface.mWWW == null)
						{
							bundleInterface.mError = true;
							++numFinished;
						}
						else
						{
							++numDownloads;
						}
					}
				}
				else if (bundleInterface.mWWW.isDone)
				{
					if (bundleInterface.mWWW.error != null)
					{
						OnScreenLogger.Instance.LogMessage(bundleInterface.mWWW.error, Color.white);
						bundleInterface.mError = true;
					}
					bundleInterface.mBundle = bundleInterface.mWWW.assetBundle;
					// The WWW is disposed once its bundle is taken, which frees a download slot
					// for the next bundle.
					bundleInterface.mWWW.Dispose();
					bundleInterface.mWWW = null;
					--numDownloads;
					++numFinished;
				}
			}
			// Polls again on the next state-machine update until every bundle is counted finished.
			yield return StateMachine.InnerState.OnUpdate;
		}

		OnScreenLogger.Instance.LogMessage("bundles loaded into memory. Time spent: " + (Time.time - mTimer), Color.white);
	}

	private IEnumerable StatePreparing(List<AssetBundleInterface> bundles, bool async, VoidDelegate callback, object userData)
	{
		// One flag per bundle, so a bundle adds to numFinished only once, on the pass where none
		// of its requests are still pending.
		bool[] prepared = new bool[bundles.Count];
		for(int i = 0; i < bundles.Count; i++){
			prepared[i] = false;
		}
		
		foreach(AssetBundleInterface bundleInterface in bundles){
			bundleInterface.PreloadAssets(async);
		}

		if (async)
		{
			int numFinished = 0;
			while (numFinished < bundles.Count)
			{
				int i = 0;
				foreach (AssetBundleInterface bundleInterface in bundles)
				{
					// For a bundle with two requests where only one is done, the done one's asset
					// is stored and its request cleared, while the other resets prepared[i] to
					// false so the bundle is revisited on the next pass.
					if (!prepared[i])
					{
						prepared[i] = true;
						foreach (AssetInterface asset in bundleInterface.mAssets.Values)
						{
							if (asset.mRequest != null)
							{
								if (asset.mRequest.isDone)
								{
									asset.mAsset = asset.mRequest.asset;
									asset.mRequest = null;
								}
								else
								{
									prepared[i] = false;
								}
							}
						}
						if (prepared[i])
						{
							++numFinished;
						}
					}
					++i;
				}
				yield return StateMachine.InnerState.OnUpdate;
			}
		}
		else
		{
			// In sync mode the assets were loaded in PreloadAssets; this single yield still defers
			// the log and the callback to the next update.
			yield return StateMachine.InnerState.OnUpdate;
		}

		OnScreenLogger.Instance.LogMessage("all prepared. preparation time: " + (Time.time - mTimer), Color.white);

		// The callback runs when it has no target, or when its target's ToString is not the text
		// "null".
		if (callback != null && (callback.Target == null || callback.Target.ToString() != "null"))
		{
			callback(userData);
		}
	}


	private void UnloadUnused()
	{
		// Sizes come from RemoteData through StartDownloading and count only for bundles that
		// still hold asset entries.
		uint usedBytes = 0;
		foreach (AssetBundleInterface el in mBundles.Values)
		{
			if (el.mAssets.Count > 0)
			{
				usedBytes += el.mRoughSize;
			}
		}
		// With the default of 50 the limit is 52,428,800 bytes. Two 30 MB bundles with assets
		// total 62,914,560 bytes, which triggers unloading of every unreserved bundle.
		if (usedBytes > RoughMemoryLimit * 1048576)
		{
			foreach (AssetBundleInterface el in mBundles.Values)
			{
				if (!el.Reserved())
				{
					foreach (AssetInterface asset in el.mAssets.Values)
					{
						if (asset.mAsset != null)
						{
							// Passing true lets DestroyImmediate destroy asset objects.
							GameObject.DestroyImmediate(asset.mAsset, true);
						}
						asset.mAsset = null;
					}
					if (el.mBundle != null)
					{
						// Unload(false) frees the bundle's data but not objects already loaded
						// from it; those were destroyed above.
						el.mBundle.Unload(false);
					}
					el.mBundle = null;
					// With its entries cleared, the bundle no longer adds its size to later
					// totals.
					el.mAssets.Clear();

				}
			}
			Resources.UnloadUnusedAssets();
		}
	}
	#endregion
	#region	public logic 
	
	// handle client files
	public static void ReserveAsset(string assetName, System.Type type){
		// Asset names are scoped to the current bundle. Reserving a name that already exists keeps
		// its type and loaded object and only sets the flag.
		if (mCurrentBundle != null)
		{
			AssetInterface reservingAsset = mCurrentBundle.GetAsset(assetName);
			if (reservingAsset == null)
			{
				reservingAsset = new AssetInterface(type, true);
				mCurrentBundle.mAssets.Add(assetName, reservingAsset);
			}
			else
			{
				reservingAsset.mReserved = true;
			}
		}
	}

	// handle remote bundles.
	// WWW download -> bundle in memory -> request for streaming of assets
	public static void ReserveBundle(string bundleName){
		AssetBundleInterface reservingBundle = GetBundle(bundleName);

		if (reservingBundle == null)
		{ // it's a reserve request, but no existing bundle container
			reservingBundle = new AssetBundleInterface(bundleName);
			mBundles.Add(bundleName, reservingBundle);
		}

		// assert reservingBundle != null
		reservingBundle.mError = false; // reset the error. so a retry can be done by the next reserve request.
		// The Contains check keeps a bundle from appearing twice in one batch when it is reserved
		// repeatedly.
		if (!mReservingBundles.Contains(reservingBundle))
		{ // in addition to reserve all assets in it, we need load the bundle into memory as well.
			mReservingBundles.Add(reservingBundle);
		}
		mCurrentBundle = reservingBundle;
	}


	// assert ReserveBundleRequests are all queued in
	public static void Prepare(bool async = false, VoidDelegate callback = null, object userData = null)
	{
		// Clearing the current bundle stops later ReserveAsset calls from adding to a batch that
		// has been handed off. The instance used next is set in Awake.
		mCurrentBundle = null;
		AssetLoader.instance.TriggerPreparing(async, callback, userData);
	}

	/// <summary>
	/// Only the flags are cleared; nothing is freed until UnloadUnused next finds the total over
	/// the limit.
	/// </summary>
	public static void Sweep(){
		foreach(AssetBundleInterface bundle in mBundles.Values){
			foreach(AssetInterface asset in bundle.mAssets.Values){
				asset.mReserved = false;
			}
		}
	}


	/// <summary>
	/// Returns null for an unknown bundle or asset, and for a reserved asset that is not yet loaded
	/// or has been unloaded.
	/// </summary>
	public static UnityEngine.Object Load(string bundleName, string assetName)
	{
		UnityEngine.Object asset = null;

		AssetBundleInterface bundleInterface = GetBundle(bundleName);
		if (bundleInterface != null)
		{
			AssetInterface assetInterface = null;
			bundleInterface.mAssets.TryGetValue(assetName, out assetInterface);
			if (assetInterface != null)
			{
				asset = assetInterface.mAsset;
			}
		}
		
		return asset;
	}

	private static AssetBundleInterface GetBundle(string name)
	{
		AssetBundleInterface bundle = null;
		mBundles.TryGetValue(name, out bundle);
		
		return bundle;
	}

	private static WWW StartDownloading(string bundleName, out uint size)
	{
		// The RemoteData lookup by file name supplies size and version, and
		// LoadFromCacheOrDownload uses that version for caching. Missing info gives size 0 and a
		// null WWW, which StateDownloading treats as a failure.
		RemoteData.DataInfo info = RemoteData.Instance.GetDataInfo(bundleName + ".unity3d");
		string path = WWWFetchPath + bundleName + ".unity3d";

		if (info != null)
		{
			size = info.mSize;
			return WWW.LoadFromCacheOrDownload(path, info.mVersion);
		}

		size = 0;

		return null;
	}

	#endregion


}
