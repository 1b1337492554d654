using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
/// <summary>
/// Holds mount rows keyed by kind; duplicate kinds are replaced with a warning.
/// </summary>
public class MountDataManager : DataManager {
	public MountDataManager()
	{}
	protected static Dictionary<ushort, DataStructure.MountData> mDataList = new Dictionary<ushort, DataStructure.MountData>();
	
	private void Start() {
		// Names and descriptions come from TextDataManager, so its data must be loaded before this
		// runs.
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
	                
				string[] array = line.Split(Separator);
				if(array.Length > 1) {
					int idx = 0;
					DataStructure.MountData ptr = new DataStructure.MountData();
					ptr.mKind	= ushort.Parse(array[idx++]);
					
					ushort key  = ushort.Parse(array[idx++]);
					ptr.mName 	= TextDataManager.GetData(key);
					
					key  	= ushort.Parse(array[idx++]);
					ptr.mDesc 	= TextDataManager.GetData(key);
					
					ptr.mRarity		= ushort.Parse(array[idx++]);
					ptr.mResourceName  = array[idx++];
					ptr.mBeastCollision = ushort.Parse(array[idx++]) > 0;
					ptr.mMaxLevel 	= ushort.Parse(array[idx++]);
					ptr.mInitialLevel = ushort.Parse(array[idx++]);
					ptr.mSpaceNumber     = ushort.Parse(array[idx++]);
					ptr.mSpaceDistance     = ushort.Parse(array[idx++]);
					// The invariant culture reads the data's '.' decimals whatever the device's locale.
					ptr.mShiftSpeed     = float.Parse(array[idx++], CultureInfo.InvariantCulture);
					ptr.mShiftStopTime     = float.Parse(array[idx++], CultureInfo.InvariantCulture);
					ptr.mDodgeCoolDown     = float.Parse(array[idx++], CultureInfo.InvariantCulture);
					ptr.mDodge     = float.Parse(array[idx++], CultureInfo.InvariantCulture);
					// Ten attribute triples follow the 14 fixed columns, giving 14 + 10 * 3 = 44
					// fields per row.
					for (int i = 0; i < Defines.MaxAttributeCount; ++i) {
						ptr.mAttributes[i] = new DataStructure.AttributeInfo();
						ptr.mAttributes[i].mKind    = ushort.Parse(array[idx++]);
						ptr.mAttributes[i].mBase    = uint.Parse(array[idx++]);
						ptr.mAttributes[i].mGrowth    = uint.Parse(array[idx++]);
					}
					
					AddData(ptr);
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
		mDataList[data.mKind] = data;
	}
}
