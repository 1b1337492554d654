/*
 * Loads pet rows from the PetData asset into a static table keyed by kind. Each name and
 * description is resolved through TextDataManager, which Start registers as a dependency so that
 * text loads first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class PetDataManager : DataManager {
	public PetDataManager()
	{}
	protected static Dictionary<ushort, DataStructure.PetData> mDataList = new Dictionary<ushort, DataStructure.PetData>();
	
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		// Clearing first makes a repeated Load replace the table rather than merge into it.
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("PetData", "PetData") as TextAsset;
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
					DataStructure.PetData data = new DataStructure.PetData();
					// Columns are kind, name text key, description text key and resource name,
					// then Defines.MaxPetAttributeNum pairs of attribute kind and value, so a row
					// needs 4 + 2 × MaxPetAttributeNum fields.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(fields[idx++]);
					data.mDesc 	= TextDataManager.GetData(key);
					
					data.mResourceName  = fields[idx++];
					for (int i = 0; i < Defines.MaxPetAttributeNum; ++i) {
						data.mAttributeKind[i]    = ushort.Parse(fields[idx++]);
						data.mAttributeData[i]    = uint.Parse(fields[idx++]);
					}
						
					AddData(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static DataStructure.PetData GetData(ushort kind) {
		DataStructure.PetData ret = null;
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}
	
	public static Dictionary<ushort, DataStructure.PetData> GetDataList() {
		// Returns the shared static table itself, so a caller's edits affect every later lookup.
		return mDataList;
	}
		
	protected void AddData(DataStructure.PetData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Pet data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// A repeated kind replaces the earlier row after the warning.
		mDataList[data.mKind] = data;
	}
}
