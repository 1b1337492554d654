/*
 * Drives local position with the Rumbler3 spring while rumbling; Trigger starts from the current
 * position toward the given rest value and velocity.
 */
using UnityEngine;

public class RumblePosition : Rumbler3 {
	private const float ValueThreshold = 5;
	private const float VelocityThreshold = 5;
	
	void Update () 
	{
		if (mRumbling) 
		{
			UpdateRumble(ValueSpring, VelocitySpring, ValueThreshold, VelocityThreshold);
			transform.localPosition = mValue;
		}
	}
	public void Trigger(Vector3 value, Vector3 velocity)
	{
		mValue = transform.localPosition;
		SetRumbling(value, velocity);
	}
}
