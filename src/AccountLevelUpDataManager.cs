/*
 * Loads a table of experience values per account level from a text asset into a dictionary shared
 * by the whole class, and answers lookups by level. Start hooks Initialize to the TextFileLoader's
 * OnDataReady event. Load, overriding the base class, empties the table, fetches the asset and
 * hands its text to SerializeData. SerializeData parses one row per line and stores each row
 * through AddData.
 */
using System;   
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AccountLevelUpDataManager : DataManager
{
    public class AccountLevelUpData
    {
        public UInt16  mLevel;
        public UInt32  mExperience;
    }

    /// <summary>
    /// Static, so every instance and GetExperience share one table. Load clears it, so a reload
    /// replaces the table rather than merging into it.
    /// </summary>
    protected static Dictionary<UInt16, AccountLevelUpData> mDataList = new Dictionary<UInt16, AccountLevelUpData>();

    void Start () 
	{
        GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

    protected override void Load()
    {
        mDataList.Clear();

        UnityEngine.TextAsset textAsset = AssetLoader.Load("AccountLevelUpData", "AccountLevelUpData") as TextAsset;

        if(textAsset != null)
        {
            SerializeData(textAsset.text);
        }
        else
        {
             SingletonMonoBehavior<OnScreenLogger>.Instance.LogMessage("AccountLevelUpData missing.", Color.red);
        }
    }
    
    void SerializeData(String text)
	{
	    StringReader sr = new StringReader(text);

	    while(true)
	    {
	      String line = sr.ReadLine();
	      if(line == null) break;

	      String[] parts = line.Split(Separator);

	      // A line without a separator, such as a blank one, splits into a single part and is
	      // skipped. A row whose first two fields are 5 and 1200 stores level 5 with experience
	      // 1200. Parse throws on non-numeric text, and on a level above 65535.
	      if(parts.Length > 1)
	      {
	        int index = 0;
	        AccountLevelUpData levelupData = new AccountLevelUpData();
	        levelupData.mLevel = UInt16.Parse(parts[index++]);
	        levelupData.mExperience = UInt32.Parse(parts[index++]);
	        AddData(levelupData);
	      }
	    }
	
	    sr.Close();
	}

  	public static UInt32 GetExperience(UInt16 level)
    {
        AccountLevelUpData data = null;
        // An unknown level yields 0, the same value as a level stored with zero experience.
        if(mDataList.TryGetValue(level, out data)) return data.mExperience;
        return 0;
    }

    protected void AddData(AccountLevelUpData data) 
	{
		// When levels repeat, the later row replaces the earlier one after the warning.
		if(mDataList.ContainsKey(data.mLevel)) 
		{
			Debug.LogWarning("An AccountLevelUpData data with the same kind " + data.mLevel + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mLevel] = data;
	}

  

}
