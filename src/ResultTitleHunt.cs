/*
 * Animates a hunt score counter and lights a star each time the displayed score passes the next
 * milestone. SetMilestones hides the stars and loads the thresholds. SetScore restarts the count
 * from the last shown score to the new one. Update advances two state machines: one runs the count
 * and the other runs star gains, so star animations play while counting continues. Milestones are
 * used in order, and mCurrentMilestone ensures each one fires at most once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ResultTitleHunt : MonoBehaviour
{
    public List<GameObject> StarList;
    public UILabel TocalScore;

    private int mScore;
    private int mCurrentScore;
    private int mMilestones;
    private int mCurrentMilestone;
    private float AnimLength = 0.3f;
    private StateMachine mStateMachine = new StateMachine();
    private StateMachine mStarStateMachine = new StateMachine();
    private List<int> mMilestoneScores = new List<int>();
    
    void Update()
    {
        mStateMachine.Update();
        mStarStateMachine.Update();
    }

    public void SetMilestones(short milestones, short[] milestoneScores)
    {
        foreach(GameObject go in StarList)
        {
            go.gameObject.SetActive(false);
        }
        mMilestones = milestones;
        // This shows the score stored so far, which is 0 if SetScore has not run yet.
        TocalScore.text = mScore.ToString();
        foreach (short score in milestoneScores)
        {
            // Thresholds are appended, not replaced, and are checked in the order given.
            mMilestoneScores.Add(score);
        }
    }

    public void SetScore(int score, Result result)
    {
        mScore = score;
        // Clearing drops any unfinished count. The new count starts from mCurrentScore where the
        // old one stopped, so the display never jumps back.
        mStateMachine.Clear();
        mStateMachine.PushState(StateScore(score, result));
    }

    IEnumerable StateScore(int score, Result result)
    {
        float time = 0;
        int begin = mCurrentScore;
        int end = mScore;
        while(time < AnimLength)
        {
            // This is linear interpolation over AnimLength (0.3 s). Counting from 100 to 400, the
            // value at 0.15 s is 250.
            float current = begin + (time / AnimLength) * (end - begin);
            mCurrentScore = (int)(current);
            CheckStarGet(mCurrentScore, result);
            TocalScore.text = mCurrentScore.ToString();
            time += Time.deltaTime;
            yield return StateMachine.InnerState.OnUpdate;
        }

        // The final check catches the end score, which the last loop frame may not have reached.
        CheckStarGet(end, result);
        TocalScore.text = end.ToString();
    }

    void CheckStarGet(int score, Result result)
    {
        if(mCurrentMilestone >= mMilestoneScores.Count)
        {
            return;
        }
        // At most one milestone fires per call. If one jump passes two milestones, the second
        // fires on the next frame or on the final check.
        if (score >= mMilestoneScores[mCurrentMilestone])
        {
            mStarStateMachine.PushState(StateStarGain(mCurrentMilestone, result));
            ++mCurrentMilestone;
        }
    }

    IEnumerable StateStarGain(int index, Result result)
    {
        if(index >= StarList.Count)
        {
            yield return StateMachine.InnerState.OnExit;
        }

        StarList[index].gameObject.SetActive(true);
        StarList[index].transform.localScale = new Vector3(2.0f, 2.0f, 0.0f);
        TweenScale.Begin(StarList[index].gameObject, 0.3f, Vector3.one).method = UITweener.Method.BounceIn;
        yield return UtilityStates.Delay(0.2f);
        // The star's first child switches on 0.2 s into the bounce, and then hunt points are
        // looted at that star.
        StarList[index].transform.GetChild(0).gameObject.SetActive(true);
        result.LootHuntPoint(StarList[index].transform);
    }
}
