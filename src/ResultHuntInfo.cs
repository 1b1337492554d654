/*
 * Builds hidden hunt record rows from a template, then reveals them one by one while reporting a
 * running score total to the result screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResultHuntInfo : MonoBehaviour {
  public GameObject RecordTemplete;
  public float LineInterval;
  private List<ResultHuntRecord> mItems = new List<ResultHuntRecord>();

  /// <summary>
  /// The template serves as the first row and clones follow it. Every row is hidden and kept in
  /// mItems for StateDisplay. An empty list hides the template, and nothing is revealed.
  /// </summary>
  public void SetInfo(List<DataStructure.HuntRecord> records) {
    int index = 0;

    if (records.Count == 0) {
      RecordTemplete.gameObject.SetActive(false);
    }

    foreach (DataStructure.HuntRecord record in records) {
      ResultHuntRecord item;
      if (index == 0) {
        item = RecordTemplete.GetComponent<ResultHuntRecord>();
      } else {
        item = (Instantiate(RecordTemplete) as GameObject).GetComponent<ResultHuntRecord>();
        GameUtility.SetParent(item.transform, RecordTemplete.transform.parent);
      }
      item.transform.localPosition = new Vector3(0.0f, index * LineInterval, 0.0f);
      item.SetRecord(record);
      item.gameObject.SetActive(false);
      mItems.Add(item);

      ++index;
    }
  }

  /// <summary>
  /// Each row is shifted 400 units left, then slides back into place and fades in over 0.5 s; the
  /// 0.4 s wait lets consecutive rows overlap. The running total grows per row, e.g. rows scoring
  /// 30 and 50 send 30 and then 80.
  /// </summary>
  public IEnumerable StateDisplay(Result result) {
    gameObject.SetActive(true);
    int totalScore = 0;
    foreach (ResultHuntRecord item in mItems) {
      item.gameObject.SetActive(true);
      item.transform.localPosition += new Vector3(-400.0f, 0.0f, 0.0f);
      item.GetComponent<UIRect>().alpha = 0.0f;
      TweenPosition.Begin(item.gameObject, 0.5f, item.transform.localPosition - new Vector3(-400.0f, 0.0f, 0.0f)).method = UITweener.Method.EaseIn;
      TweenAlpha.Begin(item.gameObject, 0.5f, 1.0f);
      totalScore += item.GetScore();
      result.SetHuntTitleScore(totalScore);

      yield return UtilityStates.Delay(0.4f);
    }
  }
}
