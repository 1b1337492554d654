/*
 * Loads the SceneData text asset into a static table keyed by kind once TextFileLoader reports its
 * bundles ready. Each line is split on Separator into kind, name, resource name and three colour
 * components. The static lookups return rows, and GetResourceName builds a scene resource path
 * from a row.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DataStructure;

public class SceneDataManager : DataManager
{
	protected static Dictionary<ushort,SceneData> mDataList = new Dictionary<ushort,SceneData>();
	
	void Start()
	{
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();
	    TextAsset ta = AssetLoader.Load("SceneData", "SceneData") as TextAsset;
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
			// Lines with fewer than two fields are skipped; a row must hold at least six fields.
			if( section.Length>1 )
			{
				int idx = 0;
				SceneData data = new SceneData();
				data.mKind = ushort.Parse(section[idx++]);
				data.mName = section[idx++];
				data.mResourceName = section[idx++];
				ushort r = ushort.Parse(section[idx++]);
				ushort g = ushort.Parse(section[idx++]);
				ushort b = ushort.Parse(section[idx++]);
				// Components given as 0–255 are scaled into 0–1; e.g. 255, 128, 0 gives (1, about
				// 0.502, 0).
				data.mBackground = new Color(r/255.0f, g/255.0f, b/255.0f);
				AddData(data);
			}
		}
		reader.Close();
	}

	public static SceneData GetData(ushort kind)
	{
		SceneData data = null;
		if( mDataList.TryGetValue(kind, out data) )
		{
			return data;
		}
		return null;
	}

	public static Dictionary<ushort, SceneData> GetDataList()
	{
		return mDataList;
	}
	protected void AddData(SceneData data)
	{
		// A repeated kind is logged, and the later row replaces the earlier one.
		if( mDataList.ContainsKey(data.mKind) )
		{
			Debug.LogWarning("A Scene data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
	}

	/// <summary>
	/// The kind must be in the table, since the row is read without a null check; e.g. resource
	/// name "01" gives "Objects/Scenes/Scene01".
	/// </summary>
	public string GetResourceName(ushort kind)
	{
		SceneData info= GetData(kind);
		string res = "Objects/Scenes/Scene" + info.mResourceName;

		return res;
	}
}
