/*
 * Loads the TextData string table keyed by kind. Other managers turn the text ids in their rows
 * into strings through the static GetData. RaiseLoaded is called at the end of SerializeData,
 * after every line has been added.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DataStructure;

public class TextDataManager : DataManager
{
	protected static Dictionary<ushort,TextData> mDataList = new Dictionary<ushort,TextData>();
	
	void Start()
	{
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("TextData", "TextData") as TextAsset;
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
				TextData data = new TextData();
				data.mKind = ushort.Parse(section[idx++]);
				// Only the second field is kept; any further fields on the line are dropped.
				data.mText = section[idx++];
				AddData(data);
			}
		}
		reader.Close();

		RaiseLoaded();
	}

	/// <summary>
	/// Returns the string itself, or null for an unknown id.
	/// </summary>
	public static string GetData(ushort kind)
	{
		TextData data = null;
		if( mDataList.TryGetValue(kind, out data) )
		{
			return data.mText;
		}
		return null;
	}

	public static Dictionary<ushort, TextData> GetDataList()
	{
		return mDataList;
	}
	
	protected void AddData(TextData data)
	{
		// A repeated id is logged, and the later text replaces the earlier one.
		if( mDataList.ContainsKey(data.mKind) )
		{
			Debug.LogWarning("A Text data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
	}
}
