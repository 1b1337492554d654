/*
 * Loads level rows from the LevelsData asset into a static table keyed by kind. Each level's name
 * is looked up through TextDataManager, which Start registers as a dependency so that text is
 * loaded first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class LevelsDataManager : DataManager {
	public LevelsDataManager()
	{}
	public static char[] ResSeparator = new char[]{','};
	protected static Dictionary<ushort, DataStructure.LevelsData> mDataList = new Dictionary<ushort, DataStructure.LevelsData>();
		
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("LevelsData", "LevelsData") as TextAsset;
		SerializeData(ta.text);
	}

	private void SerializeData(string text) {
		
		StringReader reader = new StringReader(text);
	        while(true) {
	                string line = reader.ReadLine();
	                if (line == null){
	                        break;
	                }
	                
				string[] fields = line.Split(Separator);
				if(fields.Length > 1) {
					int idx = 0;
					DataStructure.LevelsData data = new DataStructure.LevelsData();
					// Ten columns in order: kind, name text key, resource name, boss flag, main
					// monster kind, boss stamina, request level, max members, cooldown time and
					// reset ingot.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					data.mResourceName  = fields[idx++];
					
					// Any nonzero value marks a boss and 0 means not; a negative value fails
					// ushort.Parse.
					data.mIsBoss	= ushort.Parse(fields[idx++]) == 0? false : true;
					data.mMainMonsterKind  = ushort.Parse(fields[idx++]);
					data.mBossStamina  = ushort.Parse(fields[idx++]);
					data.mRequestLevel = ushort.Parse(fields[idx++]);
					data.mMaxMembers = ushort.Parse(fields[idx++]);
					// The cooldown parses as a long and the reset ingot as a ulong, so these two
					// columns accept values beyond the ushort range of the others.
					data.mCooldownTime = long.Parse(fields[idx++]);
					data.mResetIngot = ulong.Parse(fields[idx++]);
					
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.LevelsData GetData(ushort kind) {
		DataStructure.LevelsData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.LevelsData> GetDataList() {
		return mDataList;
	}
		
	protected void AddData(DataStructure.LevelsData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Monster data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// A later row with the same kind replaces the earlier one.
		mDataList[data.mKind] = data;
	}
}
