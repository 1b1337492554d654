/*
 * Loads the SaleData text asset into a static table keyed by kind. Start adds TextDataManager to
 * the inherited Dependencies list and hooks Initialize to TextFileLoader.OnDataReady; Load clears
 * the table and parses the asset. Each line is split on Separator into nine numeric fields in a
 * fixed order. The static lookups return one row by kind, every row matching a type and sub-kind,
 * or a row only when it is the single match.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DataStructure;

public class SaleDataManager : DataManager
{
	public enum Type
	{
		Character,
		Mount,
		Weapon,
		Goods,
		Costume,
		Pet,
	}

	public enum PeroidType
	{
		Forever,
		SevenDay,
		ThirtyDay,
	}

	/// <summary>
	/// Static, so every instance shares one table, and each Load empties it first.
	/// </summary>
	protected static Dictionary<ushort,SaleData> mDataList = new Dictionary<ushort,SaleData>();

	void Start()
	{
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();

		TextAsset ta = AssetLoader.Load("SaleData", "SaleData") as TextAsset;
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
			// Lines with fewer than two fields, such as blank lines, are skipped; a shorter row or
			// a non-number throws from Parse.
			if( section.Length>1 )
			{
				int idx = 0;
				SaleData data = new SaleData();
				data.mKind = ushort.Parse(section[idx++]);
				data.mType = ushort.Parse(section[idx++]);
				data.mSubKind = ushort.Parse(section[idx++]);
				data.mCoin = ulong.Parse(section[idx++]);
				data.mIngot = ulong.Parse(section[idx++]);
				data.mPetTicket = uint.Parse(section[idx++]);
				data.mBossTicket = uint.Parse(section[idx++]);
				data.mBossKind = ushort.Parse(section[idx++]);
				data.mPeroidType = ushort.Parse(section[idx++]);
				AddData(data);
			}
		}
		reader.Close();
	}

	public static SaleData GetData(ushort kind)
	{
		SaleData data = null;
		if( mDataList.TryGetValue(kind, out data) )
		{
			return data;
		}
		return null;
	}

	public static Dictionary<ushort, SaleData> GetDataList()
	{
		return mDataList;
	}
	
	protected void AddData(SaleData data)
	{
		// A repeated kind is logged, and the later row replaces the earlier one.
		if( mDataList.ContainsKey(data.mKind) )
		{
			Debug.LogWarning("A Sale data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
	}

	/// <summary>
	/// Linear scan; e.g. (Type.Mount, 3) returns every row with mType 1 and mSubKind 3.
	/// </summary>
	public static List<SaleData> GetSaleData(Type type, ushort kind)
	{
		List<SaleData> data = new List<SaleData>();
		foreach (SaleData item in mDataList.Values)
		{
			if ((ushort)type == item.mType && item.mSubKind == kind)
			{
				data.Add(item);
			}
		}
		return data;
	}

	/// <summary>
	/// Returns null both when nothing matches and when two or more rows match.
	/// </summary>
	public static SaleData GetOnlySaleData(Type type, ushort kind)
	{
		SaleData data = null;
		foreach (SaleData item in mDataList.Values)
		{
			if ((ushort)type == item.mType && item.mSubKind == kind)
			{
				if (data != null)
				{
					return null;
				}
				data = item;
			}
		}
		
		return data;
	}
}
