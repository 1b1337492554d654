/*
 * Shows a text box that slides in from the left and can hide itself after a delay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class GameDialogue : MonoBehaviour
{
    public UISprite Background;
    public UILabel Text;

    private StateMachine mStateMachine = new StateMachine();

    void Update()
    {
        mStateMachine.Update();
    }

    /// <summary>
    /// With a length of 0 or less the box stays until Hide is called. Each call restarts the slide
    /// from the off-screen point.
    /// </summary>
    public void Show(string text, Single length = 0)
    {
        Background.gameObject.SetActive(true);
        Text.text = text;
        Background.transform.localPosition = new Vector3(-1530, -430, 0);
        TweenPosition.Begin(Background.gameObject, 0.3f, new Vector3(-350, -310, 0));
        // A new Show drops an earlier call's pending hide; a timed call pushes its own.
        mStateMachine.Clear();
        if (length > 0)
        {
            mStateMachine.PushState(StateShow(length));
        }
    }

    public void Hide()
    {
        Background.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits length seconds, then hides.
    /// </summary>
    IEnumerable StateShow(Single length)
    {
        yield return UtilityStates.Delay(length);
        Hide();
    }
}
