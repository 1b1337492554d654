/*
 * Shows the district reward explanation popup. Because Update runs only while the object is
 * active, the layout is built on the first frame after it first opens. That build fills in the
 * description, clones SpanTemplate into one column per rank span of the first reward entry, and
 * then writes each reward rank's ingot, mount and coin values. Opening and closing use scale
 * tweens, and Update deactivates the object once the closing tween has finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardExplanation : MonoBehaviour
{
    public UILabel[] IngotRewards;
    public UILabel[] MountRewards;
    public UILabel Description;
    public UIWidget SpanTemplate;
    public float SpanTotalWidth;

    private bool mInitialized = false;
    private TweenScale mClosing = null;
    
    void Update()
    {
        // The closing tween disables itself when done, and that is the moment the popup is
        // switched off.
        if (mClosing != null && !mClosing.enabled)
        {
            mClosing = null;
            gameObject.SetActive(false);
        }

        if (!mInitialized)
        {
            mInitialized = true;

            Description.text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_DISTRICT_EXPLANATION);

            List<DistrictRewardDataManager.RewardData> data = DistrictRewardDataManager.GetDataList();

            List<UIWidget> spans = new List<UIWidget>();
            spans.Add(SpanTemplate);

            // Example: SpanTotalWidth 600 and 3 spans give a width of 200. The first clone sits
            // 300 right of the template's left edge, and each further clone 200 beyond that. The
            // template keeps its own position and width.
            float width = SpanTotalWidth / data[0].mNumSpans;
            float curPos = (SpanTemplate.transform.localPosition.x - SpanTemplate.width * 0.5f) + width * 0.5f;
            // Needs at least one data entry. The column count comes from data[0], so every entry
            // is expected to have no more spans than it.
            for (int i = 1; i < data[0].mNumSpans; ++i)
            {
                curPos += width;

                GameObject spanObject = Instantiate(SpanTemplate.gameObject) as GameObject;
                GameUtility.SetParent(spanObject.transform, SpanTemplate.transform.parent);

                Vector3 position = spanObject.transform.localPosition;
                position.x = curPos;
                spanObject.transform.localPosition = position;

                UIWidget span = spanObject.GetComponent<UIWidget>();
                span.width = (int)width;
                span.transform.FindChild("Title").GetComponent<UILabel>().text = data[0].mSpans[i].mLower.ToString() + " ~ " + data[0].mSpans[i].mHigher.ToString() + "名";

                spans.Add(span);
            }

            SpanTemplate.transform.FindChild("Title").GetComponent<UILabel>().text = data[0].mSpans[0].mLower.ToString() + " ~ " + data[0].mSpans[0].mHigher.ToString() + "名";
            
            for (int i = 0; i < data.Count; ++i)
            {
                // Rank 3 maps to row 0 and rank 1 to row 2. The same index selects IngotRewards,
                // MountRewards and the child labels named Amount0, Amount1 and so on.
                int index = 3 - data[i].mRank;
                
                IngotRewards[index].text = data[i].mFirstPlaceSpecial.ToString();
                // A positive costume value shows the range from 1 to mCostumeOrder. Otherwise a
                // fixed text is shown.
                MountRewards[index].text = (data[i].mCostume > 0 ? "1 ~ " + data[i].mCostumeOrder.ToString() + "名" : "无");

                for (int j = 0; j < data[i].mNumSpans; ++j)
                {
                    spans[j].transform.FindChild("Amount" + index).GetComponent<UILabel>().text = data[i].mSpans[j].mCoin.ToString();
                }
            }
        }
    }

    public void OnButtonEntrance()
    {
        // The entrance button toggles: it closes the popup if it is open, and otherwise opens it
        // growing from zero scale over 0.3 s.
        if (gameObject.activeSelf)
            OnButtonClose();
        else
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            TweenScale.Begin(gameObject, 0.3f, Vector3.one);
        }
    }

    public void OnButtonClose()
    {
        mClosing = TweenScale.Begin(gameObject, 0.3f, Vector3.zero);
    }
}
