/*
 * Animates a window falling from Top onto Bottom with bounces, or rising back above Top, through a
 * StateMachine ticked from Update so queued drops run one after another. DropIn's callback fires
 * on the first landing; DropOut's fires after the window leaves, and then the object is
 * deactivated. Initialize takes Bottom from the current local y.
 */
using UnityEngine;
using System.Collections;

public class WindowDropIn : MonoBehaviour {
	public delegate void DropInCallback();
	public float Top = 1500;
	public float Bottom = 0;
	public float InitialSpeed = -1000;
	public float Gravity = -20000;
	public float Restitution = 0.4f;
	public int NumStutters = 5;

	private float mSpeed;
	private float mAltitute;
	private StateMachine mStatemachine = new StateMachine();
	
	void Update () 
	{
		mStatemachine.Update();
	}

	public void Initialize()
	{
		Vector3 localPosition = transform.localPosition;
		Bottom = localPosition.y;
	}

	public void DropIn(DropInCallback callback)
	{
		// Queued behind any running drop, so calls run one after another; a queued drop starts
		// from Top when its turn comes.
		if (mStatemachine.Idle())
		{
			mAltitute = Top;
			Vector3 p = transform.localPosition;
			p.y = mAltitute;
			transform.localPosition = p;
		}

		mStatemachine.PushState(StateDropIn(callback));
	}

	public void DropOut(DropInCallback callback)
	{
		mStatemachine.PushState(StateDropOut(callback));
	}
	
	IEnumerable StateDropIn(DropInCallback callback)
	{
		// Each landing sets speed to minus Restitution times the impact speed, and the fall ends
		// on landing NumStutters + 1, so the default of 5 gives five rebounds.
		int numBouncing = 0;
		bool animating = true;
		mAltitute = Top;
		mSpeed = InitialSpeed;
		bool firstTime = true;
		while (animating)
		{
			float timeslice = Time.deltaTime;
			mAltitute += mSpeed * timeslice + Gravity*timeslice*timeslice*0.5f;
			mSpeed += Gravity * timeslice;
			if (mAltitute <= Bottom && mSpeed < 0) 
			{
				if (firstTime) 
				{
					if (callback!=null) 
					{
						callback();
					}
					firstTime = false;
				}
				mAltitute = Bottom;
				++numBouncing;
				if (numBouncing>NumStutters) 
				{
					animating = false;
				}
				else 
				{
					mSpeed = -mSpeed*Restitution;
				}
			}
			Vector3 position = transform.localPosition;
			position.y = mAltitute;
			transform.localPosition = position;
			yield return StateMachine.InnerState.OnUpdate;
		}
    }


	IEnumerable StateDropOut(DropInCallback callback)
	{
		bool animating = true;
		mSpeed = InitialSpeed;
		// The rise uses twice the magnitude of Gravity, pointing upward, and starts from
		// InitialSpeed; with the defaults, a speed of -1000 plus 40000 per second turns upward
		// after 0.025 s.
		float accel = -Gravity * 2;
		while (animating)
		{
			float timeslice = Time.deltaTime;
			mAltitute += mSpeed * timeslice + accel*timeslice*timeslice*0.5f;
			mSpeed += accel * timeslice;
			if (mAltitute  > Top) 
			{
				mAltitute = Top;
				animating = false;
			}
			Vector3 position = transform.localPosition;
			position.y = mAltitute;
			transform.localPosition = position;
			yield return StateMachine.InnerState.OnUpdate;
		}

		if (callback!=null) callback();

		gameObject.SetActive(false);
	}
}
