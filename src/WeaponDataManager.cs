/*
 * Loads the WeaponData text asset into a static table keyed by kind. Start adds TextDataManager to
 * the inherited Dependencies list, since name and description are looked up by text id while
 * parsing. Each row holds 13 leading fields, then a kind, base and growth triple for each of
 * Defines.MaxAttributeCount attributes. The static lookups return one row or the whole table.
 */
using UnityEngine;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using DataStructure;

public class WeaponDataManager : DataManager
{
	protected static Dictionary<ushort, WeaponData> mDataList = new Dictionary<ushort, WeaponData>();
	
	void Start()
	{
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("WeaponData", "WeaponData") as TextAsset;
		SerializeData(ta.text);
	}

	void SerializeData(string text)
	{
		StringReader reader = new StringReader(text);
		while( true )
		{
			string line = reader.ReadLine();
			if( line==null ) break;
			string[] section = line.Split(Separator);
			if( section.Length>1 )
			{
				int idx = 0;
				WeaponData data = new WeaponData();
				data.mKind = ushort.Parse(section[idx++]);
				ushort textid = ushort.Parse(section[idx++]);
				// An id missing from the text table gives a null name; the same holds for the
				// description.
				data.mName = TextDataManager.GetData(textid);
				ushort descid = ushort.Parse(section[idx++]);
				data.mDesc = TextDataManager.GetData(descid);
				data.mRare = ushort.Parse(section[idx++]);
				data.mResourceName = section[idx++];
				// Any nonzero value means true; e.g. 0 gives false and 2 gives true.
				data.mAutoObtain = ushort.Parse(section[idx++]) == 0 ? false : true;
				data.mRequestLevel = ushort.Parse(section[idx++]);
				data.mDamageMin = uint.Parse(section[idx++]);
				data.mDamageMax = uint.Parse(section[idx++]);
				// The four timing fields use the invariant culture, so decimal points parse the
				// same on any locale.
				data.mAimTime = float.Parse(section[idx++], CultureInfo.InvariantCulture);
				data.mSteadyTime = float.Parse(section[idx++], CultureInfo.InvariantCulture);
				data.mReloadTime = float.Parse(section[idx++], CultureInfo.InvariantCulture);
				data.mSmooth = float.Parse(section[idx++], CultureInfo.InvariantCulture);
				// Each attribute takes three fields, so a row needs 13 + 3 *
				// Defines.MaxAttributeCount fields.
				for(int i=0; i<Defines.MaxAttributeCount; ++i )
				{
					data.mAttributes[i] = new AttributeInfo();
					data.mAttributes[i].mKind = ushort.Parse(section[idx++]);
					data.mAttributes[i].mBase = uint.Parse(section[idx++]);
					data.mAttributes[i].mGrowth = uint.Parse(section[idx++]);
				}
				AddData(data);
			}
		}
		reader.Close();
	}

	public static WeaponData GetData(ushort kind)
	{
		WeaponData data = null;
		if( mDataList.TryGetValue(kind, out data) )
		{
			return data;
		}
		return null;
	}

	public static Dictionary<ushort, WeaponData> GetDataList()
	{
		return mDataList;
	}
	
	protected void AddData(WeaponData data)
	{
		// A repeated kind is logged, and the later row replaces the earlier one.
		if( mDataList.ContainsKey(data.mKind) )
		{
			Debug.LogWarning("A Weapon data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
	}
}
