using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class DistrictRewardDataManager : DataManager {
	public DistrictRewardDataManager()
	{}
	/// <summary>
	/// Rows are kept in file order as a list, not keyed, so duplicate ranks are all kept.
	/// </summary>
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
		// A missing asset leaves the list empty and raises no error.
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
	                
				string[] array = line.Split(Separator);
				if(array.Length > 1) {
					int idx = 0;
					RewardData ptr = new RewardData();
					ptr.mRank	= ushort.Parse(array[idx++]);
					ptr.mFirstPlaceSpecial	= ushort.Parse(array[idx++]);
					ptr.mCostume	= ushort.Parse(array[idx++]);
					ptr.mCostumeOrder	= ushort.Parse(array[idx++]);
					// The span count sets how many triples of lower, higher and coin follow, so a
					// row needs 5 + 3 * count fields.
					ptr.mNumSpans = ushort.Parse(array[idx++]);
					for(int s = 0;s < ptr.mNumSpans; s++) {
						RewardData.Span sptr = new RewardData.Span();
						sptr.mLower	= ushort.Parse(array[idx++]);
						sptr.mHigher = ushort.Parse(array[idx++]);
						sptr.mCoin = ushort.Parse(array[idx++]);
						ptr.mSpans.Add(sptr);
					}
					
					mDataList.Add(ptr);
				}
				
	    }
	    reader.Close();
	}
	
	public static List<RewardData> GetDataList() {
		return mDataList;
	}
	
	public static RewardData GetData(ushort rank) {
		// Linear search; with duplicate ranks the first row in file order is returned, and null
		// when none matches.
		foreach(RewardData reward in mDataList) {
			if(reward.mRank == rank) {
				return reward;
			}
		}
		return null;
	}
} 
