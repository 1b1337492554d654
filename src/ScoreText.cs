/*
 * Shows a signed score popup whose base scale grows with the score; it bounces larger, then
 * shrinks and fades before destroying itself. GetScore spawns the prefab under a parent, 70 units
 * below the given point. Initialize must set mSize before the states use it.
 */
using UnityEngine;
using System.Collections;

public class ScoreText : MonoBehaviour
{
    #region Variable
    public UILabel Label;

    public float MinSize = 0.5f;
    public float MaxSize = 1f;

    public int MinSizeScore = 20;
    public int MaxSizeScore = 120;

    public float EnlargeTime = 0.8f;
    public float EnlargeSize = 1.2f;

    public float FadeTime = 1f;
    public float FadeSize = 0.6f;

    public float FadeAlpha = 0.1f;
    
    private StateMachine mStateMachine = new StateMachine();

    private float mSize = 1;

    #endregion

    // Update is called once per frame
    void Update()
    {
        mStateMachine.Update();
    }

    public void Initialize(int score)
    {
        if (score <= MinSizeScore)
        {
            mSize = MinSize;
        }
        else if (score >= MaxSizeScore)
        {
            mSize = MaxSize;
        }
        else
        {
            // Linear between the two scores: with the defaults, 70 gives 0.5 + 0.5 × 50 / 100 =
            // 0.75; 20 or less gives 0.5, and 120 or more gives 1.
            mSize = MinSize + (MaxSize - MinSize) * (score - MinSizeScore) / (MaxSizeScore - MinSizeScore);
        }

        // The sign is added by hand: 5 shows "+5", -5 shows "-5", and 0 shows "+0".
        Label.text = (score < 0 ? "-" : "+") + Mathf.Abs(score).ToString();        

        mStateMachine.PushState(StateEnlarge());
        mStateMachine.PushState(StateFade());
        mStateMachine.PushState(StateDestroying());
    }

    private IEnumerable StateEnlarge()
    {
        // The scale is set when this state starts, after Initialize has computed mSize.
        transform.localScale = new Vector3(mSize, mSize, 1);

        TweenScale.Begin(gameObject, EnlargeTime, new Vector3(mSize * EnlargeSize, mSize * EnlargeSize, 1)).
            method = UITweener.Method.BounceIn;

        yield return UtilityStates.Delay(EnlargeTime);
    }

    private IEnumerable StateFade()
    {
        // Shrinks to FadeSize of the base scale, 0.45 for a 0.75 base, while alpha eases to 0.1
        // over the same time.
        TweenScale.Begin(gameObject, FadeTime, new Vector3(mSize * FadeSize, mSize * FadeSize, 1)).
            method = UITweener.Method.EaseOut;

        TweenAlpha.Begin(gameObject, FadeTime, FadeAlpha).
            method = UITweener.Method.EaseOut;

        yield return UtilityStates.Delay(FadeTime);
    }

    private IEnumerable StateDestroying()
    {
        Destroy(gameObject);
        yield return StateMachine.InnerState.OnExit;
    }


    #region Interface
    public static void GetScore(int totalScore, Transform parent, Vector3 startPos)
    {
        GameObject go = Instantiate(Resources.Load("Objects/Game/Environment/ScoreText")) as GameObject;
        ScoreText st = go.GetComponent<ScoreText>();

        GameUtility.SetParent(st.transform, parent);
        st.transform.localPosition = startPos + new Vector3(0, -70f, 0);

        st.Initialize(totalScore);
    }

    #endregion
}
