/*
 * Builds a table of attribute display records from a text asset, shared by the whole class and
 * keyed by attribute kind. Start lists TextDataManager as a dependency and then hooks Initialize
 * to OnDataReady. Load clears the table and parses the asset. Each row's two text ids are turned
 * into strings through TextDataManager.GetData during parsing, so the text data has to be loaded
 * first.
 */
using System; 
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using DataStructure;

public class AttributeDataManager : DataManager
{
	protected static Dictionary<UInt16, AttributeData> mDataList = new Dictionary<UInt16, AttributeData>();
	
	void Start () 
	{
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
    {
        mDataList.Clear();
        
        UnityEngine.TextAsset textAsset = AssetLoader.Load("AttributeData", "AttributeData") as TextAsset;

        SerializeData(textAsset.text);
    }

	void SerializeData(String text)
	{
		StringReader sr = new StringReader(text);
		
		while(true)
		{
			String line = sr.ReadLine();
			if(line == null) break;
			
			String[] parts = line.Split(Separator);
			
			if(parts.Length > 1)
			{
				int index = 0;
				AttributeData data = new AttributeData();
				UInt16 levelupText, infoText;
				data.mKind = UInt16.Parse(parts[index++]);
				// A hide column of 0 sets the flag to true and any other number sets it to false.
				// For example, fields 3, 0, 1, 100, 101 give kind 3, level-up text hidden, info
				// text shown, and descriptions taken from text ids 100 and 101.
				data.mLevelupHide = UInt16.Parse(parts[index++]) == 0;
				data.mInfoHide = UInt16.Parse(parts[index++]) == 0;
				levelupText = UInt16.Parse(parts[index++]);
				infoText = UInt16.Parse(parts[index++]);
				data.mLevelupDesc = TextDataManager.GetData(levelupText);
				data.mInfoDesc = TextDataManager.GetData(infoText);
				AddData(data);
			}
		}
		
		sr.Close();
	}


  public static AttributeData GetData(UInt16 kind)
  {
    AttributeData data = null;
    if(mDataList.TryGetValue(kind, out data)) return data;
    return null;
  }
  
  /// <summary>
  /// Returns the live dictionary, not a copy, so any change a caller makes alters the shared table.
  /// </summary>
  public static Dictionary<UInt16, AttributeData> GetDataList() {
    return mDataList;
  }

  protected void AddData(AttributeData data) 
	{
		// When kinds repeat, the later row overwrites the earlier one after the warning.
		if(mDataList.ContainsKey(data.mKind)) 
		{
			Debug.LogWarning("A Attribute data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
	}

}
