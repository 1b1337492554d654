/*
 * Fills the boss result panel with a rating sprite and one damage row per entry, each row showing
 * its share of the summed damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResultBossInfo : MonoBehaviour {
  public UISprite Rating;
  public UISprite RatingPlus;
  public GameObject DamageTemplete;
  public float LineInterval;

  public void SetInfo(DataStructure.BossResult result, List<DataStructure.BossDamage> damages) {
    // A rating above 3 uses the rank-3 sprite and keeps RatingPlus visible, e.g. rating 5 shows
    // rank 3 with the plus.
    Rating.spriteName = "UIBattle_Rank_" + Mathf.Clamp((int)result.mRating, 0, 3);
    if (result.mRating < 4) {
      RatingPlus.gameObject.SetActive(false);
    }

    uint totalDamage = 0;
    foreach (DataStructure.BossDamage damage in damages) {
      totalDamage += damage.mDamage;
    }

    if (damages.Count == 0) {
      DamageTemplete.gameObject.SetActive(false);
    }

    // The template itself becomes the first row; later rows are clones under the same parent,
    // stacked on y at index times LineInterval.
    int index = 0;
    foreach (DataStructure.BossDamage damage in damages) {
      ResultBossDamage item;
      if (index == 0) {
        item = DamageTemplete.GetComponent<ResultBossDamage>();
      } else {
        item = (Instantiate(DamageTemplete) as GameObject).GetComponent<ResultBossDamage>();
        GameUtility.SetParent(item.transform, DamageTemplete.transform.parent);
      }
      item.transform.localPosition = new Vector3(0.0f, index * LineInterval, 0.0f);
      item.SetDamage(damage, totalDamage);
      ++index;
    }
  }
}
