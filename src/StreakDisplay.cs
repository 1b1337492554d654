/*
 * Shows a win streak kept in static fields that SetStreak updates from anywhere. Each Update
 * compares the streak with this instance's last shown value and rebuilds the text and layout when
 * it changed. A negative streak is shown by its absolute value, with the resume button, the break
 * sprite and a wider background. A streak of zero hides the frame. While the frame is shown, the
 * time left to the deadline is drawn, and once the server time passes the deadline the streak is
 * reset to 0.
 */
using UnityEngine;
using System;

public class StreakDisplay : MonoBehaviour
{
	public RumbleRotation Rumbler;
	public UISprite Background;
	public UILabel Streak;
	public UISprite StreakBreak;
	public UILabel Deadline;
	public UIButtonRumble ButtonResume;
	public GameObject Frame;

	float mRotation;
	float mTimer;

	/// <summary>
	/// Starts at int.MaxValue so the first Update always sees a difference and sets up the display.
	/// </summary>
	int mCurrentStreak = int.MaxValue;

	static short mStreak;
	static long mDeadline;

	void Update()
	{
		if (mTimer > 0)
		{
			mTimer -= Time.deltaTime;
			if (mTimer < 0)
			{
				mRotation = 0;
				Rumbler.Trigger(new Vector3(mRotation, 0, 0), new Vector3(360f, 0, 0));
			}
		}

		if (mCurrentStreak != mStreak)
		{
			if (mStreak == 0 && mCurrentStreak != 0)
			{
				Frame.SetActive(false);
				Background.gameObject.SetActive(false);
			}
			else if (mStreak != 0 && mCurrentStreak == 0)
			{
				Frame.SetActive(true);
				Background.gameObject.SetActive(true);
			}

			mCurrentStreak = mStreak;
			Streak.text = (Math.Abs(mCurrentStreak)).ToString() + "连胜";
			if (mCurrentStreak < 0)
			{
				ButtonResume.gameObject.SetActive(true);
				StreakBreak.gameObject.SetActive(true);
				Background.width = 400;
			}
			else
			{
				ButtonResume.gameObject.SetActive(false);
				StreakBreak.gameObject.SetActive(false);
				Background.width = 230;
			}
		}
		
		if (Frame.activeSelf)
		{
			TimeSpan deltaSecs = new TimeSpan((mDeadline - Timer.GetServerTime()) * TimeSpan.TicksPerSecond);
			if (deltaSecs < TimeSpan.Zero)
				mStreak = 0;
			Deadline.text = deltaSecs.ToString();
		}
	}

	public void Flip()
	{
		mRotation += 180;
		mRotation %= 360;
		Rumbler.Trigger(new Vector3(mRotation, 0, 0), Vector3.zero);
	}

	public static void SetStreak(short streak, long deadline = 0)
	{
		mStreak = streak;
		
		// A deadline of 0 keeps the deadline set earlier.
		if (deadline != 0)
			mDeadline = deadline;
	}

	public static short GetStreak()
	{
		return mStreak;
	}
}
