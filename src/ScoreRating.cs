/*
 * Shows a rating word for a score, coloured by tier; it scales in, drifts up while fading out,
 * then destroys itself. Scoring loads the prefab, parents it and calls Initialize, which picks the
 * tier and pushes the enter, fade and destroy states.
 */
using UnityEngine;
using System.Collections;

public class ScoreRating : MonoBehaviour
{
    #region Define
    private enum Rating
    {
        Miss,
        Poor,
        Normal,
        Good,
        Great,
        Excellent,
        Count,
    }
    #endregion

    #region Variable
    /// <summary>
    /// Index into Rating and RatingColor; it stays 0, which is Miss, when no bound matches, as for
    /// a negative score.
    /// </summary>
    private int mRating;

    /// <summary>
    /// Lower bound of each tier in Rating order, ascending; both arrays need one entry per tier
    /// before Count.
    /// </summary>
    int[] RatingBound = { 0, 1, 30, 60, 100, 200 };

    Color[] RatingColor = { new Color(0.78039217f, 0.78039217f, 0.78039217f),
                            new Color(0.8156863f, 0.8745098f, 0.2509804f),
                            new Color(0.36078432f, 0.36862746f, 0.9490196f),
                            new Color(0.31764707f, 0.22745098f, 0.44313726f),
                            new Color(0.61960787f, 0.31764707f, 0.37254903f),
                            new Color(0.44705883f, 0.31764707f, 0.61960787f)
                      };

    Vector3 FadeDirection = new Vector3(0, 180, 0);

    private StateMachine mStateMachine = new StateMachine();
    #endregion

    #region Operation
    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();
    }

    public void Initialize(int score)
    {
        // Keeps the last bound met, which is the highest because the bounds ascend: 45 passes 0, 1
        // and 30, giving Normal; 0 gives Miss and 250 gives Excellent.
        for (int i = 0; i < (int)Rating.Count; i++)
        {
            if (score >= RatingBound[i])
            {
                mRating = i;
            }
        }

        UILabel rating_label = GetComponent<UILabel>();
        // The enum name itself is the displayed text.
        rating_label.text = ((Rating)mRating).ToString();
        rating_label.color = RatingColor[mRating];

        mStateMachine.PushState(StateEnter());
        mStateMachine.PushState(StateFade());
        mStateMachine.PushState(StateDestory());
    }
    #endregion

    #region Coroutine
    IEnumerable StateEnter()
    {
        transform.localScale = new Vector3(1.5f, 1.5f, 1);

        TweenScale enter_tween = TweenScale.Begin(gameObject, 0.25f, Vector3.one);
        enter_tween.method = UITweener.Method.EaseIn;

        // Waits 0.3 seconds, slightly longer than the 0.25-second scale tween.
        yield return UtilityStates.Delay(0.3f);
    }

    IEnumerable StateFade()
    {
        TweenPosition fade_tween = TweenPosition.Begin(gameObject, 1f, transform.localPosition + FadeDirection );
        fade_tween.method = UITweener.Method.EaseOut;

        TweenAlpha alpha_tween = TweenAlpha.Begin(gameObject, 0.4f, 0);
        // Alpha starts falling 0.6 seconds in and reaches 0 at 1 second, as the 180-unit upward
        // move ends.
        alpha_tween.delay = 0.6f;

        yield return UtilityStates.Delay(1f);
    }

    IEnumerable StateDestory()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }
    #endregion

    #region Interface
    public static void Scoring(int score, Transform parent)
    {
        GameObject go = Instantiate(Resources.Load("Objects/Game/Environment/ScoreRating")) as GameObject;
        
        ScoreRating rating = go.GetComponent<ScoreRating>();

        GameUtility.SetParent(rating.transform, parent);
        rating.Initialize(score);
    }
    #endregion
}
