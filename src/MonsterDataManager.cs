/*
 * Loads monster rows from the MonsterData asset into a static table keyed by kind, and GetData
 * returns null for unknown kinds. Start waits on TextDataManager because each row's name is
 * resolved through it during parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class MonsterDataManager : DataManager {
	public MonsterDataManager()
	{}
	public static char[] ResSeparator = new char[]{','};
	protected static Dictionary<ushort, DataStructure.MonsterData> mDataList = new Dictionary<ushort, DataStructure.MonsterData>();
		
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("MonsterData", "MonsterData") as TextAsset;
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
					DataStructure.MonsterData data = new DataStructure.MonsterData();
					// Columns are kind, name text key, resource name and prey flag, then the
					// mount, character, weapon and monster resource names, which are stored as raw
					// strings.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					data.mResourceName  = fields[idx++];
					// Any value above zero marks the monster as prey.
					data.mIsPrey	= ushort.Parse(fields[idx++]) > 0? true : false;
					data.mMountResName  = fields[idx++];
					data.mCharacterResName  = fields[idx++];
					data.mWeaponResName  = fields[idx++];
					data.mMonsterResName  = fields[idx++];
					// The last column is read as a short but not stored, so a row still needs all
					// 9 fields to parse.
					short ext  = short.Parse(fields[idx++]);
					
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	protected void AddData(DataStructure.MonsterData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Monster data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// A repeated kind replaces the earlier entry after the warning.
		mDataList[data.mKind] = data;
	}
	
	public static DataStructure.MonsterData GetData(ushort kind) {
		DataStructure.MonsterData ret = null;
		// TryGetValue leaves ret null on a miss, which matches what the else branch returns.
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
}
