/*
 * Every Interval seconds of summed frame time, restarts the UIButtonRumble on the same object with
 * SetRumbling(InitialSpeed, InitialValue).
 */
using UnityEngine;

public class ContinuousRumbling : MonoBehaviour {
	public float Interval;
	public float InitialValue;
	public float InitialSpeed;

	private UIButtonRumble mRumbler;
	private float mTimer;

	void Start () {
		mRumbler = GetComponent<UIButtonRumble> ();
	}
	
	void Update () {
		mTimer += Time.deltaTime;
		if (mTimer>Interval) {
			mTimer = 0;
			mRumbler.SetRumbling(InitialSpeed, InitialValue);
		}
	}

}
