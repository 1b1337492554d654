/*
 * Moves an enemy sideways between evenly spaced lanes centred on an offset, with occasional random
 * sidesteps. Start builds the lane positions, and SetOffset picks the nearest lane and a random
 * first delay. Update calls UpdateShift only while the encounter is riding and the owner is not
 * position-locked. Each shift tweens to a neighbouring lane with some jitter and schedules the
 * next move after travel plus stop time; Dodge and Shift can pull that schedule earlier.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyShift : MonoBehaviour
{
	public int SpaceNumber;
	public int SpaceDistance;
	public float ShiftSpeed;
	public float ShiftStopTime;
	public float DodgeValue;
	public float DodgeCoolDown;

	[SerializeField]
	[HideInInspector]
	private EnemyObject mOwner;

	[SerializeField]
	[HideInInspector]
	private float mNextDodgeTime;

	[HideInInspector]
	[SerializeField]
	private float mOffset = 0f;

	[HideInInspector]
	[SerializeField]
	private float mNextShiftTime = 0f;

	[SerializeField]
	[HideInInspector]
	private List<float> mShiftPoint = new List<float> ();

	[SerializeField]
	[HideInInspector]
	private bool mSpeeding = false;

	[SerializeField]
	[HideInInspector]
	private float mSpeedingSpeed = 0f;

	[SerializeField]
	[HideInInspector]
	private int mShiftIndex = -1;

	private static float RandomRangePct = 0.2f;

	void Start ()
	{
		mOwner = transform.parent.GetComponent<EnemyObject> ();

		// Lanes are centred on zero: SpaceNumber 3 with SpaceDistance 100 gives -100, 0 and 100.
		// They are built only here, so SetData after Start does not rebuild them.
		for (int i = 0; i < SpaceNumber; i++) {
			float x = -SpaceDistance * (SpaceNumber - 1) * 0.5f + i * SpaceDistance;
			mShiftPoint.Add (x);
		}
	}

	public void SetData (ushort spaceNumber, ushort spaceDistance, float shiftSpeed, float shiftStopTime, float dodge, float dodgeCoolDown)
	{
		SpaceNumber = spaceNumber;
		SpaceDistance = spaceDistance;
		ShiftSpeed = shiftSpeed;
		ShiftStopTime = shiftStopTime;
		DodgeValue = dodge;
		DodgeCoolDown = dodgeCoolDown;
	}

	public void SetOffset (float offset)
	{
		mOffset = offset;

		mShiftIndex = GetShiftIndexByPosition (transform.localPosition.x - mOffset);

		//以随机的初始延时开始第一个移动
		mNextShiftTime = Time.time + Random.Range (0, 2f);
	}

	public void SetSpeeding (bool value, float speed)
	{
		mSpeeding = value;
		// Turning speeding off keeps the last stored speed, which is unused until speeding is
		// turned on again.
		if (value) {
			mSpeedingSpeed = speed;
		} 
	}

	/// <summary>
	/// The nearest lane wins, and ties keep the lower index. With no lanes the result stays -1.
	/// </summary>
	int GetShiftIndexByPosition (float position)
	{
		int index = -1;
		float distance = 0f;
		for (int i = 0; i < SpaceNumber; i++) {
			var d = Mathf.Abs (mShiftPoint [i] - position);
			if (index == -1 || d < distance) {
				distance = d;
				index = i;
			}
		}
		return index;
	}

	void Update ()
	{
		if (mOwner.Target.GetState () == GameEnemy.EnemyState.ES_RIDING && !mOwner.LockPosition) {
			UpdateShift ();
		}
	}

	public void UpdateShift ()
	{
		if (Time.time < mNextShiftTime) {
			return;	
		}

		Transform owner = mOwner.transform;

		if (mShiftIndex == -1) {
			mShiftIndex = GetShiftIndexByPosition (owner.gameObject.transform.localPosition.x - mOffset);
		}

		// Edge lanes can only move inward (a single lane stays put); inner lanes step one lane left or
		// right at random.
		if (mShiftIndex == 0) {
			mShiftIndex = Mathf.Min (1, SpaceNumber - 1);
		} else if (mShiftIndex == SpaceNumber - 1) {
			mShiftIndex -= 1;
		} else {
			mShiftIndex += (Random.Range (-1f, 1f) > 0 ? 1 : -1);
		}

		// Example: a lane at 100 with offset 50 and SpaceDistance 100 gives a target between 130
		// and 170. The tween time is that distance divided by ShiftSpeed, or by mSpeedingSpeed
		// while speeding, when there is also no stop pause.
		float shiftX = mShiftPoint [mShiftIndex] + mOffset + Random.Range (-RandomRangePct, RandomRangePct) * SpaceDistance;
		float time = Mathf.Abs (shiftX - owner.gameObject.transform.localPosition.x) / (mSpeeding ? mSpeedingSpeed : ShiftSpeed);

		TweenPosition.Begin (owner.gameObject, time, new Vector3 (shiftX, owner.localPosition.y, owner.localPosition.z));

		mNextShiftTime = Time.time + (mSpeeding ? 0f : ShiftStopTime) + time;
	}

	public bool CheckDodge ()
	{
		return Time.time > mNextDodgeTime;
	}

	public void Dodge ()
	{
		// Start has not run while the spawner keeps this disabled (the monster still entering).
		if (mOwner == null) {
			mOwner = transform.parent.GetComponent<EnemyObject> ();
		}
		Transform owner = mOwner.transform;

		// The cooldown restarts on every call, whether or not the dodge happens.
		mNextDodgeTime = Time.time + DodgeCoolDown;

		// The chance in percent is DodgeValue divided by 55, so a DodgeValue of 550 gives 10
		// percent. The 200 unit sidestep ignores the lane points.
		if (Random.Range (0f, 100f) < DodgeValue / 55f) {
			float x = owner.gameObject.transform.localPosition.x + (Random.Range (-1f, 1f) > 0 ? 1 : -1) * 200f;
			float time = Mathf.Abs (x - owner.gameObject.transform.localPosition.x) / (mSpeeding ? mSpeedingSpeed : ShiftSpeed);
			TweenPosition.Begin (owner.gameObject, time, new Vector3 (x, owner.localPosition.y, owner.localPosition.z));
			// A dodge can only bring the pending shift forward, never delay it.
			if (Time.time + ShiftStopTime + time < mNextShiftTime) {
				mNextShiftTime = Time.time + (mSpeeding ? 0f : ShiftStopTime) + time;
			}
		}
	}

	public void Shift ()
	{
		// Makes the next UpdateShift move at once instead of waiting out the current pause.
		mNextShiftTime = Time.time;
	}
}
