/*
 * Fills a PvP result panel from a result record, then reveals it piece by piece as an iterator
 * that a state machine steps through. SetInfo must run before StateDisplay, because StateDisplay
 * reads the hit-rate label back as the target number for its count-up. StateDisplay first hides
 * every widget and slides the outline in. It then pops in each hit count in turn, asking the
 * Result to loot coins at that label after each one. Finally it counts the hit rate up from zero
 * and fades in the rating behind a star effect.
 */
using UnityEngine;
using System.Collections;

public class ResultPVPInfo : MonoBehaviour
{
    public UISprite Rating;
    public UISprite RatingPlus;
    public UILabel HitRate;
    public Transform Outline;
    public UILabel NumHitPersonHead;
    public UILabel NumHitPersonBody;
    public UILabel NumHitMountHead;
    public UILabel NumHitMountBody;
    public UILabel NumMiss;

    private bool mFront = true;
    private StateMachine mStateMachine = new StateMachine();

    void Update()
    {
        mStateMachine.Update();
    }

    public void SetInfo(DataStructure.PVPResult result)
    {
        // The rating is clamped into sprite range 0–3, so a rating of 5 shows sprite 3. Ratings of
        // 4 or more also keep the plus sprite visible.
        Rating.spriteName = "UIBattle_Rank_" + (Mathf.Clamp((int)result.mRating, 0, 3));
        if(result.mRating < 4)
        {
            RatingPlus.gameObject.SetActive(false);
        }

        if(result.mNumShots == 0)
        {
            HitRate.text = "0%";
        }
        else
        {
            // Integer division truncates, so 7 hits out of 9 shots gives 700 / 9 = 77 and shows
            // "77%". The zero-shot branch above avoids dividing by zero.
            HitRate.text = ((result.mNumMountBodyShots + result.mNumMountHeadShots + result.mNumPersonBodyShots + result.mNumPersonHeadShots) * 100 / result.mNumShots).ToString("N0") + "%";
        }

        NumHitPersonHead.text = result.mNumPersonHeadShots.ToString();
        NumHitPersonBody.text = result.mNumPersonBodyShots.ToString();
        NumHitMountHead.text = result.mNumMountHeadShots.ToString();
        NumHitMountBody.text = result.mNumMountBodyShots.ToString();
        // Misses are the shots that were none of the four hit kinds. For example, 10 shots with 3
        // + 2 + 1 + 0 hits gives 4 misses.
        NumMiss.text = (result.mNumShots - result.mNumPersonHeadShots - result.mNumPersonBodyShots - result.mNumMountHeadShots - result.mNumMountBodyShots).ToString();
    }

    public IEnumerable StateDisplay(Result result)
    {
        // Every widget starts hidden so that the steps below alone decide the order of reveal.
        NumHitPersonHead.gameObject.SetActive(false);
        NumHitPersonBody.gameObject.SetActive(false);
        NumHitMountHead.gameObject.SetActive(false);
        NumHitMountBody.gameObject.SetActive(false);
        NumMiss.gameObject.SetActive(false);
        HitRate.gameObject.SetActive(false);
        Rating.gameObject.SetActive(false);
        Outline.gameObject.SetActive(false);

        gameObject.SetActive(true);
        Outline.gameObject.SetActive(true);
        // The outline is moved 400 units left and tweened back to its original spot while fading
        // in, so it slides in from the left.
        Outline.localPosition -= new Vector3(400.0f, 0.0f, 0.0f);
        Outline.GetComponent<UIRect>().alpha = 0.0f;
        TweenPosition.Begin(Outline.gameObject, 0.5f, Outline.localPosition + new Vector3(400.0f, 0.0f, 0.0f));
        TweenAlpha.Begin(Outline.gameObject, 0.5f, 1.0f);
        yield return UtilityStates.Delay(0.5f);

        NumHitPersonHead.gameObject.SetActive(true);
        // The person-head count starts at triple scale and the later counts at double. Each one
        // bounces down to normal size over 0.5 s before coins are looted at its label.
        NumHitPersonHead.transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
        TweenScale.Begin(NumHitPersonHead.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.5f);
        result.LootCoin(NumHitPersonHead.transform);

        NumHitPersonBody.gameObject.SetActive(true);
        NumHitPersonBody.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        TweenScale.Begin(NumHitPersonBody.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.5f);
        result.LootCoin(NumHitPersonBody.transform);

        NumHitMountHead.gameObject.SetActive(true);
        NumHitMountHead.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        TweenScale.Begin(NumHitMountHead.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.5f);
        result.LootCoin(NumHitMountHead.transform);

        NumHitMountBody.gameObject.SetActive(true);
        NumHitMountBody.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        TweenScale.Begin(NumHitMountBody.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.5f);
        result.LootCoin(NumHitMountBody.transform);

        NumMiss.gameObject.SetActive(true);
        NumMiss.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);
        TweenScale.Begin(NumMiss.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.5f);

        HitRate.gameObject.SetActive(true);
        // The number is recovered by stripping the trailing "%" from the text that SetInfo wrote,
        // so "77%" gives 77.
        int hitRate = int.Parse(HitRate.text.Substring(0, HitRate.text.Length - 1));
        float time = Time.time;
        // This counts from 0 up to the hit rate over half a second, one step per frame. For a rate
        // of 77, about 38 or 39 shows at 0.25 s.
        while(Time.time < time + 0.5f)
        {
            float pecent = (Time.time - time) / 0.5f;
            HitRate.text = (hitRate * pecent).ToString("N0") + "%";
            yield return StateMachine.InnerState.OnUpdate;
        }
        // The loop stops before reaching the full fraction, so this line sets the exact final
        // value.
        HitRate.text = hitRate + "%";

        // The star effect starts at the rating's position just before the rating bounces down from
        // triple size and fades in.
        result.PlayStarEffect(Rating.transform);
        Rating.gameObject.SetActive(true);
        Rating.GetComponent<UIRect>().alpha = 0.0f;
        Rating.transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
        TweenScale.Begin(Rating.gameObject, 0.5f, Vector3.one).method = UITweener.Method.BounceIn;
        TweenAlpha.Begin(Rating.gameObject, 0.5f, 1.0f);
        yield return UtilityStates.Delay(0.5f);
    }
}
