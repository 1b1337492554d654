/*
 * Drives local scale with the Rumbler3 spring, using much smaller settle thresholds; Trigger
 * starts from the current scale.
 */
using UnityEngine;

public class RumbleScale : Rumbler3 {
	private const float ValueThreshold = 0.005f;
	private const float VelocityThreshold = 0.01f;
	
	void Update () 
	{
		if (mRumbling) 
		{
			UpdateRumble(ValueSpring, VelocitySpring, ValueThreshold, VelocityThreshold);
			transform.localScale = mValue;
		}
	}
	public void Trigger(Vector3 value, Vector3 velocity)
	{
		mValue = transform.localScale;
		SetRumbling(value, velocity);
	}
}
