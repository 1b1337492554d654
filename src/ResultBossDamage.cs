/*
 * Fills one damage row with an integer percentage of the total, e.g. 250 of 1000 shows 25%; a zero
 * total shows 0%.
 */
using UnityEngine;

public class ResultBossDamage : MonoBehaviour {
  public UILabel Name;
  public UILabel Damage;

  public void SetDamage(DataStructure.BossDamage damage, uint totalDamage) {
    Name.text = damage.mName;
    Damage.text = damage.mDamage.ToString() + " (" + (totalDamage == 0 ? 0 : (damage.mDamage * 100 / totalDamage)) + "%)";
  }
}
