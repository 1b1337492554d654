/*
 * Loads goods rows from the GoodsData asset into a static table keyed by kind, resolving names and
 * descriptions through TextDataManager, which Start therefore registers as a dependency. Each of
 * the three filter methods scans the whole table and returns a new dictionary holding the entries
 * of one goods type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class GoodsDataManager : DataManager {
	/// <summary>
	/// These values match the type column in the data; a row with any other value is stored but is
	/// returned by no filter.
	/// </summary>
	public enum Type : int {
		Stamina	=	3,
		Coin =	4,
		Ingot =	5,
	}
	public GoodsDataManager()
	{}
	protected static Dictionary<ushort, DataStructure.GoodsData> mDataList = new Dictionary<ushort, DataStructure.GoodsData>();
	
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("GoodsData", "GoodsData") as TextAsset;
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
					DataStructure.GoodsData data = new DataStructure.GoodsData();
					// Column order is kind, name text key, description text key and resource name,
					// then the type and its custom values.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(fields[idx++]);
					data.mDesc 	= TextDataManager.GetData(key);
					
					data.mResourceName  = fields[idx++];
					// Four custom values always follow the type column, so a row needs 9 fields.
					data.mTypes  = ushort.Parse(fields[idx++]);
					// Indices 0 to 3 are filled in column order, so mCustomData needs at least
					// four slots.
					data.mCustomData[0]  = uint.Parse(fields[idx++]);
					data.mCustomData[1]  = uint.Parse(fields[idx++]);
					data.mCustomData[2]  = uint.Parse(fields[idx++]);
					data.mCustomData[3]  = uint.Parse(fields[idx++]);
					
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.GoodsData GetData(ushort kind) {
		DataStructure.GoodsData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.GoodsData> GetDataList() {
		// Returns the shared static table itself, so a caller's changes are seen by every later
		// lookup.
		return mDataList;
	}
	
	/// <summary>
	/// Returns the entries whose type is Stamina.
	/// </summary>
	public static Dictionary<ushort, DataStructure.GoodsData> GetRecoveryDataList() {
		// A new dictionary is built on each call; changing its keys leaves mDataList unchanged,
		// but its values are the same GoodsData objects.
		Dictionary<ushort, DataStructure.GoodsData> retDataList = new Dictionary<ushort, DataStructure.GoodsData>();
		foreach (KeyValuePair<ushort, DataStructure.GoodsData> kvp in mDataList) {
			if(kvp.Value.mTypes == (ushort) Type.Stamina) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
	
	public static Dictionary<ushort, DataStructure.GoodsData> GetCoinDataList() {
		Dictionary<ushort, DataStructure.GoodsData> retDataList = new Dictionary<ushort, DataStructure.GoodsData>();
		foreach (KeyValuePair<ushort, DataStructure.GoodsData> kvp in mDataList) {
			if(kvp.Value.mTypes == (ushort) Type.Coin) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
	
	public static Dictionary<ushort, DataStructure.GoodsData> GetIngotDataList() {
		Dictionary<ushort, DataStructure.GoodsData> retDataList = new Dictionary<ushort, DataStructure.GoodsData>();
		foreach (KeyValuePair<ushort, DataStructure.GoodsData> kvp in mDataList) {
			if(kvp.Value.mTypes == (ushort) Type.Ingot) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
		
	protected void AddData(DataStructure.GoodsData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Goods data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// A repeated kind replaces the earlier row after the warning.
		mDataList[data.mKind] = data;
	}
}
