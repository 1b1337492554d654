/*
 * Runs its onFinished delegates once mDuration seconds have passed, in scaled or real time as
 * chosen, then removes this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeEvent : MonoBehaviour
{
	public float mDuration;
	public bool mIgnoreTimeScale = false;
	bool mStarted;
	float mElapsed;
	bool mFinished = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>
	/// Calling Update from Start counts the first frame's delta as well.
	/// </summary>
	void Start () { Update(); }

	void Update ()
	{
		if (mFinished) return;

		if (!mStarted) { mStarted = true; }

		float delta = mIgnoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        mElapsed += delta;
		
		if (mElapsed > mDuration)
		{
			EventDelegate.Execute(onFinished);
			// Deactivate itself
			mFinished = true;
            Destroy(this);
		}
	}
}
