/*
 * Loads costume rows from the CostumeData asset into a static table keyed by kind and offers
 * per-type views of it. Start holds off loading until TextDataManager is ready, since names and
 * descriptions are resolved through it during parsing. Load ends with RaiseLoaded, which notifies
 * any managers waiting on this one and marks it loaded. Each of the three filter methods scans the
 * whole table and returns a new dictionary of the matching entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class CostumeDataManager : DataManager {
	/// <summary>
	/// These values match the numeric type column in the data: 0, 1 and 2.
	/// </summary>
	public enum Type : int {
		Character = 0,
		Mount,
		Weapon
	}
	public CostumeDataManager()
	{}
	protected static Dictionary<ushort, DataStructure.CostumeData> mDataList = new Dictionary<ushort, DataStructure.CostumeData>();
	
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("CostumeData", "CostumeData") as TextAsset;
		SerializeData(ta.text);
		// Called after parsing, so listeners see a filled table.
		RaiseLoaded();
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
					DataStructure.CostumeData data = new DataStructure.CostumeData();
					// Column order is kind, name text key, description text key, resource name and
					// type, then Defines.MaxCostumeAttributeNum pairs of attribute kind and value.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(fields[idx++]);
					data.mDesc 	= TextDataManager.GetData(key);
					
					data.mResourceName  = fields[idx++];
					// A type outside the enum is stored but is returned by none of the three
					// filter methods.
					data.mType  = ushort.Parse(fields[idx++]);
					for (int i = 0; i < Defines.MaxCostumeAttributeNum; ++i) {
						data.mAttributeKind[i]    = ushort.Parse(fields[idx++]);
						data.mAttributeData[i]    = uint.Parse(fields[idx++]);
					}
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.CostumeData GetData(ushort kind) {
		DataStructure.CostumeData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.CostumeData> GetDataList() {
		return mDataList;
	}
		
	protected void AddData(DataStructure.CostumeData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Costume data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		mDataList[data.mKind] = data;
	}
	
	
	public static Dictionary<ushort, DataStructure.CostumeData> GetCostumeCharacterDataList() {
		// A fresh dictionary is built on each call, so adding or removing keys in it leaves
		// mDataList unchanged, though its values are the same CostumeData objects.
		Dictionary<ushort, DataStructure.CostumeData> retDataList = new Dictionary<ushort, DataStructure.CostumeData>();
		foreach (KeyValuePair<ushort, DataStructure.CostumeData> kvp in mDataList) {
			if(kvp.Value.mType == (ushort) Type.Character) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
	
	public static Dictionary<ushort, DataStructure.CostumeData> GetCostumeMountDataList() {
		Dictionary<ushort, DataStructure.CostumeData> retDataList = new Dictionary<ushort, DataStructure.CostumeData>();
		foreach (KeyValuePair<ushort, DataStructure.CostumeData> kvp in mDataList) {
			if(kvp.Value.mType == (ushort) Type.Mount) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
	
	public static Dictionary<ushort, DataStructure.CostumeData> GetCostumeWeaponDataList() {
		Dictionary<ushort, DataStructure.CostumeData> retDataList = new Dictionary<ushort, DataStructure.CostumeData>();
		foreach (KeyValuePair<ushort, DataStructure.CostumeData> kvp in mDataList) {
			if(kvp.Value.mType == (ushort) Type.Weapon) {
				retDataList[kvp.Key] = kvp.Value;
			}
		}
		return retDataList;
	}
}
