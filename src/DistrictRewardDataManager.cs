/*
 * Parses rank reward rows, each holding a variable number of coin spans, from the
 * DistrictRewardData asset into a static list. A missing or non-text asset leaves the list empty.
 * GetData finds a row by a linear scan on rank.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class DistrictRewardDataManager : DataManager {
	public DistrictRewardDataManager()
	{}
	protected static List<RewardData> mDataList = new List<RewardData>();
	
	public class RewardData {
		public ushort mRank;		
		public ushort mFirstPlaceSpecial;		
		public ushort mCostume;
		public ushort mCostumeOrder;
		
		public ushort mNumSpans;
		public List<Span> mSpans = new List<Span>();
		public class Span {
			public ushort mLower;
			public ushort mHigher;
			public ushort mCoin;
		}
	}
	
	private void Start() {
		GetComponent<TextFileLoader>().OnDataReady += Initialize;
	}

	protected override void Load() {
		mDataList.Clear();
		TextAsset ta = AssetLoader.Load("DistrictRewardData", "DistrictRewardData") as TextAsset;
		if(ta != null) {
			SerializeData(ta.text);
		}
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
					RewardData data = new RewardData();
					data.mRank	= ushort.Parse(fields[idx++]);
					data.mFirstPlaceSpecial	= ushort.Parse(fields[idx++]);
					data.mCostume	= ushort.Parse(fields[idx++]);
					data.mCostumeOrder	= ushort.Parse(fields[idx++]);
					// Five fixed columns are followed by mNumSpans triples of lower, higher and
					// coin; for example "3 0 12 1 2 1 10 500 11 20 300" gives rank 3 with two
					// spans, 1–10 for 500 and 11–20 for 300.
					data.mNumSpans = ushort.Parse(fields[idx++]);
					for(int s = 0;s < data.mNumSpans; s++) {
						RewardData.Span span = new RewardData.Span();
						span.mLower	= ushort.Parse(fields[idx++]);
						span.mHigher = ushort.Parse(fields[idx++]);
						span.mCoin = ushort.Parse(fields[idx++]);
						data.mSpans.Add(span);
					}
					
					// Rows are appended without a duplicate check, so for a repeated rank GetData
					// returns the first one.
					mDataList.Add(data);
				}
				
	    }
	    reader.Close();
	}
	
	public static List<RewardData> GetDataList() {
		return mDataList;
	}
	
	public static RewardData GetData(ushort rank) {
		foreach(RewardData reward in mDataList) {
			if(reward.mRank == rank) {
				return reward;
			}
		}
		return null;
	}
} 
