/*
 * Loads character rows and level-ranged avatar rows from two text assets into static tables and
 * serves lookups by kind. Start makes this component wait on TextDataManager, because parsing
 * resolves name and description keys through it, and hooks Initialize to the TextFileLoader's
 * OnDataReady event. Load clears both tables, then parses character data and then avatar data.
 * GetAvatarData reads both tables: it clamps the requested level to the character's maximum before
 * searching that kind's avatar ranges.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class CharacterDataManager : DataManager {
	public CharacterDataManager()
	{}
	/// <summary>
	/// Static, so one table keyed by mKind is shared by every instance of this component and lasts
	/// until the next Load clears it.
	/// </summary>
	protected static Dictionary<ushort, DataStructure.CharacterData> mDataList = new Dictionary<ushort, DataStructure.CharacterData>();
	
	/// <summary>
	/// Each kind maps to its avatar rows in file order; unlike mDataList, rows with a repeated kind
	/// accumulate instead of overwriting.
	/// </summary>
	protected static Dictionary<ushort, List<DataStructure.CharacterAvatarData>> mAvatarList = new Dictionary<ushort, List<DataStructure.CharacterAvatarData>>();
	
	private void Start() {
		// Registering the dependency before Initialize runs makes DataManager hold off Load until
		// text data is ready.
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		mAvatarList.Clear();
		TextAsset ta = AssetLoader.Load("CharacterData", "CharacterData") as TextAsset;
		SerializeData(ta.text);
		
		TextAsset ta2 = AssetLoader.Load("CharacterAvatarData", "CharacterAvatarData") as TextAsset;
		SerializeAvatarData(ta2.text);
	}

	private void SerializeData(string text) {
		
		StringReader reader = new StringReader(text);
	        while(true) {
	                string line = reader.ReadLine();
	                if (line == null){
	                        break;
	                }
	                
				// Each single space or tab ends a column, so doubled separators yield empty fields
				// that ushort.Parse rejects; a line with only one field, such as a blank line, is
				// skipped.
				string[] fields = line.Split(Separator);
				if(fields.Length > 1) {
					int idx = 0;
					DataStructure.CharacterData data = new DataStructure.CharacterData();
					// Column order is kind, name text key, description text key, rarity, resource
					// name, max level, initial level and base life, then Defines.MaxAttributeCount
					// triples of kind, base and growth, so a row needs 8 + 3 × MaxAttributeCount
					// fields.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(fields[idx++]);
					data.mDesc 	= TextDataManager.GetData(key);
					
					data.mRare		= ushort.Parse(fields[idx++]);
					data.mResourceName  = fields[idx++];
					data.mMaxLevel 	= ushort.Parse(fields[idx++]);
					data.mInitialLevel = ushort.Parse(fields[idx++]);
					data.mBaseLife     = uint.Parse(fields[idx++]);
					for (int i = 0; i < Defines.MaxAttributeCount; ++i) {
						data.mAttributes[i] = new DataStructure.AttributeInfo();
						data.mAttributes[i].mKind    = ushort.Parse(fields[idx++]);
						data.mAttributes[i].mBase    = uint.Parse(fields[idx++]);
						data.mAttributes[i].mGrowth    = uint.Parse(fields[idx++]);
					}
					
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.CharacterData GetData(ushort kind) {
		DataStructure.CharacterData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.CharacterData> GetDataList() {
		return mDataList;
	}
		
	protected void AddData(DataStructure.CharacterData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Character data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// Assigning through the indexer lets a later row with the same kind replace the earlier
		// one after the warning.
		mDataList[data.mKind] = data;
	}
	
	
	private void SerializeAvatarData(string text) {
		
		StringReader reader = new StringReader(text);
	        while(true) {
	                string line = reader.ReadLine();
	                if (line == null){
	                        break;
	                }
	                
				string[] fields = line.Split(Separator);
				if(fields.Length > 1) {
					int idx = 0;
					DataStructure.CharacterAvatarData data = new DataStructure.CharacterAvatarData();
					// Columns are kind, min level and max level, then one resource name for each
					// Defines.AvatarPart slot up to Count.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					data.mMinLevel = ushort.Parse(fields[idx++]);
					
					data.mMaxLevel	= ushort.Parse(fields[idx++]);
					
					for (int i = 0; i < (int)Defines.AvatarPart.Count; ++i) {
					 	data.mAvatarNames[i] = fields[idx++];
					} 
					
					AddAvatarData(data);
				}
				
	    }
	    reader.Close();
	}
	
	protected void AddAvatarData(DataStructure.CharacterAvatarData data) {
		
		if(!mAvatarList.ContainsKey(data.mKind)) {
			mAvatarList.Add(data.mKind, new List<DataStructure.CharacterAvatarData>());
		}
		mAvatarList[data.mKind].Add(data);
	}

	/// <summary>
	/// Gets the avatar data.
	/// </summary>
	/// <returns>The avatar data.</returns>
	/// <param name="kind">Kind.</param>
	/// <param name="level">Level.</param>
	public static DataStructure.CharacterAvatarData GetAvatarData(ushort kind, ushort level) {
		if(!mDataList.ContainsKey(kind)) {
			return null;
		}
		// Example: a character with max level 50 and avatar rows 1–20 and 21–50 has a request for
		// level 60 clamped to 50, which returns the second row; the first row whose inclusive
		// range holds the level wins.
		level = System.Math.Min(level, mDataList[kind].mMaxLevel);
		List<DataStructure.CharacterAvatarData> retList = null;
		if(mAvatarList.TryGetValue(kind, out retList)) {
			foreach(DataStructure.CharacterAvatarData data in retList) {
				if(level >=  data.mMinLevel  && level <= data.mMaxLevel) {
					return data;
				}
			}
		}
		// Null when the kind has no character row, has no avatar rows, or has no range covering
		// the clamped level.
		return null;
	}
	
	public static List<DataStructure.CharacterAvatarData> GetAvatarDataOfKind(ushort kind) {
		List<DataStructure.CharacterAvatarData> retList = null;
		// TryGetValue leaves retList null for an unknown kind, so callers get null rather than an
		// empty list.
		mAvatarList.TryGetValue(kind, out retList);
		return retList;
	}
}
