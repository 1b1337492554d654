/*
 * Shows hunt score and coin totals that count up to new targets with a pulse effect. SetScore and
 * SetCoin store the targets. AddScore and AddCoin then animate the shown numbers from their
 * current values to those targets over AnimLength seconds, each on its own state machine that is
 * updated every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class GameHuntBar : MonoBehaviour 
{
    public UILabel Score;
    public UILabel Coin;
    public UISprite EffectScore;
    public UISprite EffectCoin;
    public Transform CoinIcon;

    /// <summary>
    /// Targets; mCurrentScore and mCurrentCoin hold what the labels show during an animation.
    /// </summary>
    private Int16 mScore;
    private UInt32 mCoin;

    private Int16 mCurrentScore;
    private UInt32 mCurrentCoin;

    private StateMachine mCoinStateMachine = new StateMachine();
    private StateMachine mScoreStateMachine = new StateMachine();

    private static Single AnimLength = 1;

    void Update()
    {
        mCoinStateMachine.Update();
        mScoreStateMachine.Update();
    }

    public Int16 GetScore()
    {
        return mScore;
    }

    public void SetScore(Int16 score)
    {
        mScore = score;
    }

    public UInt32 GetCoin()
    {
        return mCoin;
    }

    public void SetCoin(UInt32 coin)
    {
        mCoin = coin;
    }

    public Vector3 GetScorePosition()
    {
        return transform.localPosition;
    }

    public Vector3 GetCoinPosition()
    {
        return transform.localPosition + CoinIcon.transform.localPosition;
    }

    /// <summary>
    /// Reads the target from mScore, so SetScore comes first. Clearing restarts the count from the
    /// value shown now.
    /// </summary>
    public void AddScore(Int32 score)
    {
        mScoreStateMachine.Clear();
        mScoreStateMachine.PushState(StateAddScore());
        PlayEffectScore();
    }

    /// <summary>
    /// Linear from begin to end: from 10 to 30, at half a second current is 20. The cast truncates,
    /// and the exact end is written after the loop.
    /// </summary>
    IEnumerable StateAddScore()
    {
        Single time = 0;
        Int32 begin = mCurrentScore;
        Int32 end = mScore;
        while (time < AnimLength)
        {
            Single current = begin + (time / AnimLength) * (end - begin);
            mCurrentScore = (Int16)current;
            Score.text = mCurrentScore.ToString();

            time += Time.deltaTime;
            yield return StateMachine.InnerState.OnUpdate;
        }
        mCurrentScore = (Int16)end;
        Score.text = end.ToString();
    }

    /// <summary>
    /// Resetting scale and alpha first lets a repeat call restart the pulse, which grows to 1.5 and
    /// fades out over 0.5 s.
    /// </summary>
    void PlayEffectScore()
    {
        EffectScore.gameObject.SetActive(true);
        EffectScore.transform.localScale = Vector3.one;
        EffectScore.alpha = 1;
        TweenScale.Begin(EffectScore.gameObject, 0.5f, new Vector3(1.5f, 1.5f, 1));
        TweenAlpha.Begin(EffectScore.gameObject, 0.5f, 0);
    }

    /// <summary>
    /// Works like AddScore, using the target set by SetCoin.
    /// </summary>
    public void AddCoin(Int32 coin)
    {
        mCoinStateMachine.Clear();
        mCoinStateMachine.PushState(StateAddCoin());
        PlayEffectCoin();
    }

    IEnumerable StateAddCoin()
    {
        Single time = 0;
        Int32 begin = (Int32)mCurrentCoin;
        Int32 end = (Int32)mCoin;
        while (time < AnimLength)
        {
            Single current = begin + (time / AnimLength) * (end - begin);
            mCurrentCoin = (UInt32)current;
            Coin.text = mCurrentCoin.ToString();

            time += Time.deltaTime;
            yield return StateMachine.InnerState.OnUpdate;
        }
        mCurrentCoin = (UInt32)end;
        Coin.text = end.ToString();
    }

    void PlayEffectCoin()
    {
        EffectCoin.gameObject.SetActive(true);
        EffectCoin.transform.localScale = Vector3.one;
        EffectCoin.alpha = 1;
        TweenScale.Begin(EffectCoin.gameObject, 0.5f, new Vector3(1.5f, 1.5f, 1));
        TweenAlpha.Begin(EffectCoin.gameObject, 0.5f, 0);
    }
}
