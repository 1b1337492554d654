/*
 * Shows a score on a progress bar with a star at each milestone, the last milestone being the
 * full-star score. SetScore records the target and queues a state that counts the shown score
 * toward it over ScoreChangeDuration, run by the state machine from Update. Every shown value goes
 * through SetCurrentScore, which refreshes the bar, text, star positions and star highlights.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class MilestoneMeter : MonoBehaviour
{
    public UIProgressBar ProgressBar;
    public GameObject StarTemplate;
    public UILabel ScoreText;
    public float ScoreChangeDuration = 0.5f;

    private float mTotaWidth;
    private short mFullStarScore;
    private short mCurrentScore;
    private short mScore;
    
    private StateMachine mStateMachine = new StateMachine();
    private List<short> mMilestones = new List<short>();
    private List<GameObject> mStars = new List<GameObject>();

    private void Update()
    {
        mStateMachine.Update();
    }
    
    public void Initialize(List<short> milestones)
    {
        mTotaWidth = ProgressBar.backgroundWidget.width;
        mFullStarScore = milestones[milestones.Count - 1];
        mMilestones = milestones;
        for (int i = 0; i < mMilestones.Count; ++i) {
            // The template itself becomes the first star; the others are copies placed under the
            // same parent.
            GameObject star = StarTemplate.gameObject;
            if (i > 0) {
                star = (Instantiate(StarTemplate.gameObject) as GameObject);
                GameUtility.SetParent(star.transform, StarTemplate.transform.parent);
            }
            Vector3 positionStar = star.transform.localPosition;
            // Milestones 100, 200 and 300 on a 600-wide bar give x of -100, 100 and 300.
            positionStar.x = (float)mMilestones[i] / mFullStarScore * mTotaWidth - mTotaWidth * 0.5f;
            star.transform.localPosition = positionStar;
            mStars.Add(star);
        }
        SetCurrentScore(0);
    }

    public void SetScore(short score)
    {
        mScore = score;
        mStateMachine.PushState(StateRefreshing(score));
    }

    public short GetScore()
    {
        return mScore;
    }

    public Vector3 GetScorePosition(short score)
    {
        // Maps a score to x on the full-star scale, offset by the meter's and the bar's local
        // positions.
        Vector3 position = base.transform.localPosition + ProgressBar.transform.localPosition
            + new Vector3(mTotaWidth * score / mFullStarScore - mTotaWidth * 0.5f, 0f, 0f);
        return position;
    }

    private IEnumerable StateRefreshing(short score)
    {
        short scoreBeg = mCurrentScore;
        float time = 0f;
        while (time < ScoreChangeDuration) {
            time += Time.deltaTime;
            float t = time / ScoreChangeDuration;
            if (t > 1f) {
                t = 1f;
            }
            // Linear count-up: from 0 to 300 with duration 0.5, at 0.25 s the text shows 150.
            int shownScore = scoreBeg + (int)((score - scoreBeg) * t);
            SetCurrentScore((short)shownScore);
            yield return StateMachine.InnerState.OnUpdate;
        }
        // mCurrentScore changes only here, so a later refresh starts from the last finished
        // target, not from a value shown mid-count.
        mCurrentScore = score;
        yield return StateMachine.InnerState.OnExit;
    }

    private void SetCurrentScore(short score)
    {
        // Past the full-star score the bar stays full and the stars are squeezed in proportion to
        // the new score, so the score itself becomes the right-hand end; below it the stars stand
        // at their milestones.
        if (score < mFullStarScore) {
            ProgressBar.value = (float)score / mFullStarScore;
            ScoreText.text = score.ToString() + " / " + mFullStarScore.ToString();
        } else {
            ProgressBar.value = 1f;
            ScoreText.text = score.ToString() + " / " + score.ToString();
        }
        for (int i = 0; i < mStars.Count; ++i) {
            Vector3 localPosition = mStars[i].transform.localPosition;
            // Score 400, full-star 300 and width 600 put the 300 star at 300/400*600 - 300 = 150.
            localPosition.x = (float)mMilestones[i] / Mathf.Max(score, mFullStarScore) * mTotaWidth - mTotaWidth * 0.5f;
            mStars[i].transform.localPosition = localPosition;
        }
        for (int i = 0; i < mStars.Count; ++i) {
            // A star's first child is shown once the score reaches that milestone.
            mStars[i].transform.GetChild(0).gameObject.SetActive(score >= mMilestones[i]);
        }
    }
}
