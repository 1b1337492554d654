/*
 * Vector damped spring for the Rumble components: SetRumbling sets the rest value and velocity,
 * UpdateRumble integrates one step capped at 0.031 s, and settling snaps mValue to the rest value.
 */
using UnityEngine;

public class Rumbler3 : RumblerBase {
	protected bool mRumbling = false;
	protected Vector3 mValue = Vector3.zero;
	protected Vector3 mVelocity = Vector3.zero;
	protected Vector3 mRestingValue = Vector3.zero;

	void OnDisable()
	{
		mRumbling = false;
	}
	protected void UpdateRumble(float valueSpring, float velocitySpring, float valueThreshold, float velocityThreshold)
	{
		float timeslice = Time.deltaTime;
		if (timeslice>0.031f) timeslice = 0.031f;
		
		Vector3 springForce = -valueSpring * (mValue - mRestingValue) - velocitySpring * mVelocity;
		mValue += timeslice * mVelocity + springForce * timeslice * timeslice * 0.5f;
		mVelocity += springForce * timeslice;
		// Both thresholds compare squared lengths, so a threshold of 5 means a distance or speed
		// under about 2.24.
		if (Vector3.SqrMagnitude(mValue - mRestingValue)<valueThreshold && Vector3.SqrMagnitude(mVelocity)< velocityThreshold)
		{
			mRumbling = false;
			mValue = mRestingValue;
		}
	}
	
	public void SetRumbling(Vector3 defaultValue, Vector3 velocity)
	{
		mRestingValue = defaultValue;
		mVelocity = velocity;
		mRumbling = true;
	}
}
