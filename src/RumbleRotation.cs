/*
 * Drives local Euler angles with the Rumbler3 spring; Trigger sets the rest angles and velocity,
 * starting from whatever mValue already holds.
 */
using UnityEngine;

public class RumbleRotation : Rumbler3 {
	private const float ValueThreshold = 5;
	private const float VelocityThreshold = 5;

	void Update () 
	{
		if (mRumbling) 
		{
			UpdateRumble(ValueSpring, VelocitySpring, ValueThreshold, VelocityThreshold);
			transform.localEulerAngles = mValue;
		}
	}
	public void Trigger(Vector3 value, Vector3 velocity)
	{
		SetRumbling(value, velocity);
	}
}
