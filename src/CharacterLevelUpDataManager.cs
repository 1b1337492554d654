/*
 * Parses two-column rows of level and coin amount from the CharacterLevelUpData asset into a
 * static table keyed by level. Start only hooks Initialize to the TextFileLoader and adds no
 * dependency, so unless Dependencies is filled elsewhere, Load runs as soon as the file data is
 * ready.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class CharacterLevelUpDataManager : DataManager {
		public CharacterLevelUpDataManager()
		{}
	protected static Dictionary<ushort, DataStructure.LevelUpData> mDataList = new Dictionary<ushort, DataStructure.LevelUpData>();
	
	private void Start() {
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("CharacterLevelUpData", "CharacterLevelUpData") as TextAsset;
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
					DataStructure.LevelUpData data = new DataStructure.LevelUpData();
					// The level must fit a ushort and the coin must parse as a long; extra columns
					// are ignored and a missing one throws.
					data.mLevel	= ushort.Parse(fields[idx++]);
					data.mCoin 	= long.Parse(fields[idx++]);
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.LevelUpData GetData(ushort level) {
		DataStructure.LevelUpData ret = null;
		if(mDataList.TryGetValue(level, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.LevelUpData> GetDataList() {
		// Returns the shared static table itself, so a caller's edits are seen by all later
		// lookups.
		return mDataList;
	}
		
	protected void AddData(DataStructure.LevelUpData data) {
		
		if(mDataList.ContainsKey(data.mLevel)) {
			Debug.LogWarning("A data with the same kind " + data.mLevel + " already exists, will overwrite it with the new value.");
		}
		// A repeated level overwrites the earlier row after the warning.
		mDataList[data.mLevel] = data;
	}
}
