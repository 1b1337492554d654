using UnityEngine;

public class ResultHuntRecord : MonoBehaviour {
  public UILabel Name;
  public UILabel Amount;
  public UILabel SingleScore;
  public UILabel TotalScore;
  /// <summary>
  /// Stays 0 when the monster kind has no data, because SetRecord then leaves it unchanged.
  /// </summary>
  private int mScore = 0;

  public void SetRecord(DataStructure.HuntRecord record) {
    DataStructure.MonsterData mdata = MonsterDataManager.GetData(record.mMonsterKind);
    if (mdata != null) {
      Name.text = mdata.mName;
      Amount.text = record.mMonsterKills.ToString();
		SingleScore.text = "x" + record.mSingleScore.ToString();
		TotalScore.text = (record.mSingleScore * record.mMonsterKills).ToString();
      // Score is kills times single score: 12 kills at x5 gives 60.
      mScore = (int)record.mMonsterKills * record.mSingleScore;
    }
  }

  public int GetScore() {
    return mScore;
  }
}
