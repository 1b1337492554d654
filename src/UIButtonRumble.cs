using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attaching this script to a button will cause it to wobble on a spring when pressed.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Rumble")]
[ExecuteInEditMode]
public class UIButtonRumble : UIWidgetContainer
{
	static public UIButtonRumble current = null;

	public enum Style
	{
		Rotation,
		Scale,
	}

	public GameObject tweenTarget;
	public Style style;
	public float initialSpeed = 360f;
	public float valueSpring = 1080f;
	public float velocitySpring = 20f;
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public bool isEnabled = true;

	const float MaxTime = 1f;

	bool mRumbling = false;
	float mValue = 0f;
	float mSpeed = 0f;
	float mDefaultValue = 0f;
	float mThreshold = 0f;
	float mTimer = 0f;

	/// <summary>
	/// Cache the tween target and the resting value.
	/// </summary>

	void Start ()
	{
#if UNITY_EDITOR
		if (!Application.isPlaying) return;
#endif
		if (tweenTarget == null)
			tweenTarget = gameObject;
		mValue = mDefaultValue = (style == Style.Rotation) ? 0.0f : 1f;
	}

	void OnDisable ()
	{
		mRumbling = false;
		Transform target = (tweenTarget != null) ? tweenTarget.transform : transform;
		if (style == Style.Rotation) target.localRotation = Quaternion.identity;
		else target.localScale = Vector3.one;
	}

	void OnClick ()
	{
		if (isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}

	/// <summary>
	/// Update the tweened value.
	/// </summary>

	void Update ()
	{
		if (mRumbling)
		{
			float delta = Time.deltaTime;
			if (delta > 0.031f) delta = 0.031f;

			mTimer += delta;
			float accel = valueSpring * -(mValue - mDefaultValue) - velocitySpring * mSpeed;
			mValue += delta * mSpeed + (accel * delta * delta * .5f);
			mSpeed += accel * delta;

			if (mTimer > MaxTime && Mathf.Abs(mValue - mDefaultValue) < mThreshold)
			{
				mRumbling = false;
				mValue = mDefaultValue;
			}

			if (style == Style.Rotation)
			{
				Vector3 rot = tweenTarget.transform.localEulerAngles;
				rot.z = mValue;
				tweenTarget.transform.localEulerAngles = rot;
			}
			else
			{
				tweenTarget.transform.localScale = new Vector3(mValue, mValue, 1f);
			}
		}
	}

	void TriggerRumbling (float multiplier)
	{

		mRumbling = true;
		mValue = mDefaultValue = (style == Style.Rotation) ? 0.0f : 1f;
		mThreshold = (style == Style.Rotation) ? 3f : 0.01f;
		mSpeed = initialSpeed * multiplier;
		mTimer = 0f;
	}

	public void SetRumbling (float defaultValue, float speed)
	{
		mDefaultValue = defaultValue;
		mThreshold = (style == Style.Rotation) ? 3f : 0.01f;
		mSpeed = speed;
		mRumbling = true;
		mTimer = 0f;
	}

	void OnPress (bool isPressed)
	{
		if (isEnabled && (isPressed || !mRumbling)) TriggerRumbling(isPressed ? 1f : -1f);
	}
}
