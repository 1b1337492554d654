/*
 * Loads mount rows from the MountData asset into a static table keyed by kind, then raises
 * DataLoaded so managers that list this one as a dependency can load. Start holds off loading
 * until TextDataManager is ready, since names and descriptions are looked up through it while
 * parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
public class MountDataManager : DataManager {
	public MountDataManager()
	{}
	protected static Dictionary<ushort, DataStructure.MountData> mDataList = new Dictionary<ushort, DataStructure.MountData>();
	
	private void Start() {
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("MountData", "MountData") as TextAsset;
		SerializeData(ta.text);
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
					DataStructure.MountData data = new DataStructure.MountData();
					// Columns are kind, name text key, description text key, rarity, resource
					// name, collision flag, max level, initial level, space number, space distance
					// and four floats, then Defines.MaxAttributeCount triples, so a row needs 14 +
					// 3 × MaxAttributeCount fields.
					data.mKind	= ushort.Parse(fields[idx++]);
					
					ushort key  = ushort.Parse(fields[idx++]);
					data.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(fields[idx++]);
					data.mDesc 	= TextDataManager.GetData(key);
					
					data.mRarity		= ushort.Parse(fields[idx++]);
					data.mResourceName  = fields[idx++];
					// Any positive value turns the flag on.
					data.mBeastCollision = ushort.Parse(fields[idx++]) > 0;
					data.mMaxLevel 	= ushort.Parse(fields[idx++]);
					data.mInitialLevel = ushort.Parse(fields[idx++]);
					data.mSpaceNumber     = ushort.Parse(fields[idx++]);
					data.mSpaceDistance     = ushort.Parse(fields[idx++]);
					// The invariant culture reads the data's '.' decimals whatever the device's locale.
					data.mShiftSpeed     = float.Parse(fields[idx++], CultureInfo.InvariantCulture);
					data.mShiftStopTime     = float.Parse(fields[idx++], CultureInfo.InvariantCulture);
					data.mDodgeCoolDown     = float.Parse(fields[idx++], CultureInfo.InvariantCulture);
					data.mDodge     = float.Parse(fields[idx++], CultureInfo.InvariantCulture);
					for (int i = 0; i < Defines.MaxAttributeCount; ++i) {
						// Each slot gets a fresh AttributeInfo, so mAttributes must already have
						// MaxAttributeCount slots.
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
	
	/// <summary>
	/// Gets the data.
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="kind">Kind.</param>
	public static DataStructure.MountData GetData(ushort kind) {
		
		DataStructure.MountData ret = null;
		// Returns null for a kind not in the table, including before Load has run.
		if(mDataList.TryGetValue(kind, out ret)) {
			return ret;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Gets the data list.
	/// </summary>
	/// <returns>The data list.</returns>
	public static Dictionary<ushort, DataStructure.MountData> GetDataList() {
		// The shared static table itself is returned, so a caller's edits are seen by all later
		// lookups.
		return mDataList;
	}

	/// <summary>
	/// Adds the data.
	/// </summary>
	/// <param name="data">Data.</param>
	protected void AddData(DataStructure.MountData data) {
		
		if(mDataList.ContainsKey(data.mKind)) {
			Debug.LogWarning("A Mount data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		// A repeated kind replaces the earlier row after the warning.
		mDataList[data.mKind] = data;
	}
}
