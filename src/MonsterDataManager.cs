using UnityEngine;
using System.Collections.Generic;
using System.IO;
/// <summary>
/// Holds monster rows keyed by kind; duplicate kinds are replaced with a warning.
/// </summary>
public class MonsterDataManager : DataManager {
	public MonsterDataManager()
	{}
	public static char[] ResSeparator = new char[]{','};
	protected static Dictionary<ushort, DataStructure.MonsterData> mDataList = new Dictionary<ushort, DataStructure.MonsterData>();
		
	private void Start() {
		// The monster name key is resolved through TextDataManager, so that data has to be loaded
		// first.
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
	                
				string[] array = line.Split(Separator);
				if(array.Length > 1) {
					int idx = 0;
					DataStructure.MonsterData ptr = new DataStructure.MonsterData();
					ptr.mKind	= ushort.Parse(array[idx++]);
					
					ushort key  = ushort.Parse(array[idx++]);
					ptr.mName 	= TextDataManager.GetData(key);
					
					ptr.mResourceName  = array[idx++];
					// Any value greater than zero marks the monster as prey.
					ptr.mIsPrey	= ushort.Parse(array[idx++]) > 0? true : false;
					ptr.mMountResName  = array[idx++];
					ptr.mCharacterResName  = array[idx++];
					ptr.mWeaponResName  = array[idx++];
					ptr.mMonsterResName  = array[idx++];
					// The last column is read as a short but not stored, so a row still needs all
					// 9 fields to parse.
					short ext  = short.Parse(array[idx++]);
					
					AddData(ptr);
				}
				
	    }
	    reader.Close();
	}
	
	protected void AddData(DataStructure.MonsterData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Monster data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		mDataList[data.mKind] = data;
	}
	
	public static DataStructure.MonsterData GetData(ushort kind) {
		DataStructure.MonsterData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
}
