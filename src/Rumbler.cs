/*
 * Scalar damped spring: SetRumbling sets the target and starting speed, and a subclass calls
 * UpdateRumble each frame until it settles.
 */
using UnityEngine;

public class Rumbler : MonoBehaviour {
	private const float MinTime = 1f;

	protected bool mRumbling;
	protected float mValue;
	protected float mSpeed;
	protected float mDefaultValue;
	protected float mTimer;

	void OnDisable()
	{
		mRumbling = false;
	}
	protected void UpdateRumble(float valueSpring, float velocitySpring, float threshold)
	{
		float timeslice = Time.deltaTime;
		if (timeslice>0.031f) timeslice = 0.031f;
		
		mTimer += timeslice;

		float springForce = -valueSpring * (mValue - mDefaultValue) - velocitySpring * mSpeed;
		mValue += timeslice * mSpeed + springForce * timeslice * timeslice * 0.5f;
		mSpeed += springForce * timeslice;
		// Settling needs more than MinTime, one second, of summed clamped steps plus a value
		// within threshold of the target; speed is not checked.
		if (mTimer>MinTime && Mathf.Abs(mValue - mDefaultValue) < threshold)
		{
			mRumbling = false;
			mValue = mDefaultValue;
		}
	}
	
	public void SetRumbling(float defaultValue, float speed)
	{
		mDefaultValue = defaultValue;
		mSpeed = speed;
		mRumbling = true;
		mTimer = 0;
	}
}
