/*
 * Loads the SkillLevelUpData text asset into a static table keyed by level, with each row holding
 * a level and a coin amount. Load is started by TextFileLoader.OnDataReady through Initialize.
 * Unlike most managers here, its Load calls RaiseLoaded itself once parsing is done.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using DataStructure;

public class SkillLevelUpDataManager : DataManager
{
	protected static Dictionary<ushort,LevelUpData> mDataList = new Dictionary<ushort,LevelUpData>();
	
	void Start()
	{
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("SkillLevelUpData", "SkillLevelUpData") as TextAsset;
		SerializeData(ta.text);
		// Runs only after SerializeData has filled the whole table.
		RaiseLoaded();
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
				LevelUpData data = new LevelUpData();
				data.mLevel = ushort.Parse(section[idx++]);
				// The coin amount is parsed as a long and may be negative.
				data.mCoin = long.Parse(section[idx++]);
				AddData(data);
			}
		}
		reader.Close();
	}

	public static LevelUpData GetData(ushort level)
	{
		LevelUpData data = null;
		if( mDataList.TryGetValue(level, out data) )
		{
			return data;
		}
		return null;
	}

	public static Dictionary<ushort, LevelUpData> GetDataList()
	{
		return mDataList;
	}
	
	protected void AddData(LevelUpData data)
	{
		// A repeated level is logged, and the later row replaces the earlier one.
		if( mDataList.ContainsKey(data.mLevel) )
		{
			Debug.LogWarning("A data with the same kind " + data.mLevel + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mLevel] = data;
	}
}
