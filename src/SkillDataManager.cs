/*
 * Loads the SkillData text asset into a static table keyed by kind. Name and description are
 * looked up by text id from TextDataManager's table while parsing, and Start adds that manager to
 * the inherited Dependencies list. Each row holds nine leading fields and four custom values. Two
 * helpers build new dictionaries with only the arrow rows or only the combat-item rows.
 */
using UnityEngine;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using DataStructure;

public class SkillDataManager : DataManager
{
    public enum Type
    {
        CombatItem = 1,
        Arrow = 2,
    }
    /// <summary>
    /// Values 1–4 are combat-item kinds and 5–8 are arrow kinds.
    /// </summary>
    public enum SubType
    {
        // Combat item
        Food = 1,
        Mirror = 2,
        Shower = 3,
        Ship = 4,
        // arrow
        IceArrow = 5,
        PoisonArrow = 6,
        FIreArrow = 7,
        ShakeArrow = 8,
    }
	protected static Dictionary<ushort,SkillData> mDataList = new Dictionary<ushort,SkillData>();

	void Start()
	{
		Dependencies.Add(GetComponent<TextDataManager>());
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load()
	{
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("SkillData", "SkillData") as TextAsset;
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
				SkillData data = new SkillData();
				data.mKind = ushort.Parse(section[idx++]);
				ushort textid = ushort.Parse(section[idx++]);
				// An id missing from the text table gives a null name here; the same holds for the
				// description.
				data.mName = TextDataManager.GetData(textid);
				ushort desctextid = ushort.Parse(section[idx++]);
                data.mDesc = TextDataManager.GetData(desctextid);
				data.mResourceName = section[idx++];
				data.mRequestLevel = ushort.Parse(section[idx++]);
                data.mType = ushort.Parse(section[idx++]);
				data.mSubTypes = ushort.Parse(section[idx++]);
				data.mMaxAmount = ushort.Parse(section[idx++]);
				// Parsed with the invariant culture, so "1.5" reads the same on any device locale.
				data.mCoolDown = float.Parse(section[idx++], CultureInfo.InvariantCulture);
				// Four custom values follow, so a full row has 13 fields.
				for(int i=0; i<4; ++i )
				{
					data.mCustomData[i] = ushort.Parse(section[idx++]);
				}
				AddData(data);
			}
		}
		reader.Close();
	}

	public static SkillData GetData(ushort kind)
	{
		SkillData data = null;
		if( mDataList.TryGetValue(kind, out data) )
		{
			return data;
		}
		return null;
	}

	public static Dictionary<ushort, SkillData> GetDataList()
	{
		return mDataList;
	}
	
	protected void AddData(SkillData data)
	{
		// A repeated kind is logged, and the later row replaces the earlier one.
		if( mDataList.ContainsKey(data.mKind) )
		{
			Debug.LogWarning("A Skill data with the same kind " + data.mKind + " already exists, will overwrite it with the new value.");
		}
		
		mDataList[data.mKind] = data;
    }

    /// <summary>
    /// 获取type为箭的data列表；
    /// </summary>
    /// <returns></returns>
    public static Dictionary<ushort, SkillData> GetArrowDataList()
    {
        // Returns a new dictionary of rows with mType 2, so callers can change it without touching
        // the shared table.
        Dictionary<ushort, SkillData> arrows = new Dictionary<ushort, SkillData>();
        foreach (KeyValuePair<ushort, SkillData> ite in mDataList)
        {
            if (ite.Value.mType == (int)Type.Arrow)
                arrows[ite.Key] = ite.Value;

        }
        return arrows;
    }
    public static Dictionary<ushort, SkillData> GetCombatGoodsDataList()
    {
        // Same as the arrow list, but for rows with mType 1.
        Dictionary<ushort, SkillData> combatItems = new Dictionary<ushort, SkillData>();
        foreach (KeyValuePair<ushort, SkillData> ite in mDataList)
        {
            if (ite.Value.mType == (int)Type.CombatItem)
                combatItems[ite.Key] = ite.Value;

        }
        return combatItems;
    }
}
