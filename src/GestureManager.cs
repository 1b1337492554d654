/*
 * Tracks pointer gestures and device tilt each frame. In the Windows editor the left mouse button
 * drives a single gesture. Elsewhere, touches are matched to existing gestures by finger id,
 * unmatched gestures are released and removed, and leftover touches start new gestures. New
 * gestures also enter an unassigned set that consumers read and prune with MarkAssignedGesture.
 * Accelerometer readings are compared with a moving-average resting position, and bursts beyond a
 * threshold are summed and reported through OnMotion.
 */
using System.Collections.Generic;

using UnityEngine;

public class GestureManager : SingletonMonoBehavior<GestureManager>
{
	private class GestureImp : Gesture
	{
		public GestureImp()
		{
		}
		
		public void RaiseGestureRelease()
		{
			if (GestureRelease != null)
			{
				GestureRelease();
			}
		}

		public event GestureReleaseHandler GestureRelease;

		public Vector2 Position
		{
			get
			{
				return mPosition;
			}
		}

		
		public Vector2 DeltaPosition
		{
			get
			{
				return mDeltaPosition;
			}
		}

		public Vector2 Offset
		{
			get
			{
				return mOffset;
			}
		}
		
		public bool mAssigned = false;
		public Vector2 mPosition = new Vector2(0, 0);
		public Vector2 mDeltaPosition = new Vector2(0, 0);
		public Vector2 mOffset = new Vector2(0, 0);
		/// <summary>
		/// -1 marks a gesture not yet bound to a finger; the mouse gesture uses 0.
		/// </summary>
		public int mFingerId = -1;
	}

	private LinkedList<GestureImp> mGestures = new LinkedList<GestureImp>();
	/// <summary>
	/// Gestures that no consumer has claimed; an entry leaves on MarkAssignedGesture or when its
	/// gesture ends.
	/// </summary>
	private HashSet<Gesture> mUnassignedGestures = new HashSet<Gesture>();

	public event MotionHandler OnMotion;


	public float AccelAbnormalThreshold = 1.0f;

	/// <summary>
	/// The resting position is the mean of the last 10 calm readings, kept as a running sum with
	/// each sample weighted 0.1.
	/// </summary>
	private const int SampleCount = 10;
	private const float SampleWeight = 0.1f;
	private Vector3[] mRestingPositionSamples = new Vector3[SampleCount];
	private int mRestingPositionSamplePointer = 0;
	private Vector3 mRestingPosition;
	public Vector3 RestingPosition
	{
		get
		{
			return mRestingPosition;
		}
	}

	private bool mAccelerating = false;

	private Vector3 mAcceleratedSpeed = Vector3.zero;

	private bool mMouseDown = false;

	void Start ()
	{
		transform.position = GameUtility.Abyss;

		InitializeAccelerometer();
	}

	void Update ()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			UpdateMouseGesture();
		} else {
			LinkedList<Touch> touches = new LinkedList<Touch>(Input.touches);
			UpdateExistingGestures(touches);
			CollectNewGestures(touches);
		}

		UpdateAccelerometer();
	}

	public HashSet<Gesture> GetUnassignedGestures()
	{
		return mUnassignedGestures;
	}

	public void MarkAssignedGesture(Gesture gesture)
	{
		mUnassignedGestures.Remove(gesture);
	}

	private void UpdateMouseGesture()
	{
		LinkedListNode<GestureImp> firstNode = mGestures.First;
		if (Input.GetMouseButtonDown(0))
		{
			GestureImp newImp = new GestureImp();
			newImp.mPosition = Input.mousePosition;
			newImp.mDeltaPosition = Vector2.zero;
			newImp.mFingerId = 0;

			// SmartParticles.DoTrace receives a gesture only when it starts while no other gesture
			// is active.
			if (mGestures.Count == 0)
			{
				SmartParticles.DoTrace(newImp);
			}
			mGestures.AddLast(newImp);
			mUnassignedGestures.Add(newImp);
			mMouseDown = true;
		} else if (Input.GetMouseButtonUp(0) && firstNode != null) {
			firstNode.Value.RaiseGestureRelease();
			mUnassignedGestures.Remove(firstNode.Value);
			mGestures.Remove(firstNode);
			mMouseDown = false;
		} else if (mMouseDown) {
			// mOffset accumulates the per-frame movement, so it holds the total drag since the
			// press.
			firstNode.Value.mDeltaPosition = new Vector2(Input.mousePosition.x - firstNode.Value.mPosition.x, Input.mousePosition.y - firstNode.Value.mPosition.y);
			firstNode.Value.mPosition = Input.mousePosition;
			firstNode.Value.mOffset += firstNode.Value.mDeltaPosition;
			// When the button is found up without a button-up event, all gestures are dropped
			// without raising a release.
			if (!Input.GetMouseButton(0)){
				mUnassignedGestures.Clear();
				mGestures.Clear();
				mMouseDown = false;
			}
		}
	}

	private void UpdateExistingGestures(LinkedList<Touch> touches)
	{
		List<GestureImp> cut_off = new List<GestureImp>();
		foreach (GestureImp el in mGestures)
		{
			bool foundInTouches = false;
			foreach(Touch et in touches)
			{
				if (el.mFingerId == et.fingerId)
				{
					foundInTouches = true;
					el.mPosition = et.position;
					el.mDeltaPosition = et.deltaPosition;
					el.mOffset += el.mDeltaPosition;
					// Removing the matched touch leaves only unmatched touches for
					// CollectNewGestures; the break leaves the loop before enumeration continues
					// over the changed list.
					touches.Remove(et);
					break;
				}
			}
			
			if (!foundInTouches)
			{
				cut_off.Add(el);
			}
		}
		
		// Removal is deferred to this loop because mGestures cannot change while it is being
		// enumerated above.
		foreach(GestureImp el in cut_off)
		{
			el.RaiseGestureRelease();
			mGestures.Remove(el);
			mUnassignedGestures.Remove(el);
		}
	}
	
	private int CollectNewGestures(LinkedList<Touch> touches)
	{
		foreach(Touch et in touches)
		{
			GestureImp newGesture = new GestureImp();
			
			newGesture.mPosition = et.position;
			newGesture.mDeltaPosition = et.deltaPosition;
			newGesture.mFingerId = et.fingerId;
			
			if (mGestures.Count == 0)
			{
				SmartParticles.DoTrace(newGesture);
			}
			mGestures.AddLast(newGesture);
			mUnassignedGestures.Add(newGesture);
		}
		
		return touches.Count;
	}
	
	private void InitializeAccelerometer()
	{
		mRestingPosition = Input.acceleration;
		for (int i = 0; i < SampleCount; ++i)
		{
			mRestingPositionSamples[i] = mRestingPosition;
		}
	}



	private void UpdateAccelerometer()
	{
		Vector3 acceleration = Input.acceleration;
		
		Vector3 deltaPosition = acceleration - mRestingPosition;
		
		// The squared magnitude is compared, so the default threshold of 1.0 means a deviation
		// longer than 1.
		if (deltaPosition.sqrMagnitude > AccelAbnormalThreshold)
		{
			if (mAccelerating)
			{
				// A reversal of direction ends one motion: the sum so far is reported and a new
				// sum starts from this frame.
				if (Vector3.Dot(deltaPosition, mAcceleratedSpeed) < 0)
				{
					RaiseMotion(mAcceleratedSpeed);
					mAcceleratedSpeed = deltaPosition*Time.deltaTime;
				} else {
					mAcceleratedSpeed += deltaPosition*Time.deltaTime;
				}
			} else {
				mAccelerating = true;
				mAcceleratedSpeed = deltaPosition*Time.deltaTime;
			}
			
		} else {
			if (mAccelerating)
			{
				mAccelerating = false;
				RaiseMotion(mAcceleratedSpeed);
			}
			
			// Ring update: the slot now under the pointer holds the oldest sample, and its share
			// is swapped for the new reading. With ten samples of z -1 and a new reading of z
			// -0.9, the resting z becomes -0.99.
			++mRestingPositionSamplePointer;
			mRestingPositionSamplePointer %= SampleCount;
			mRestingPosition -= SampleWeight * mRestingPositionSamples[mRestingPositionSamplePointer];
			mRestingPosition += acceleration * SampleWeight;
			mRestingPositionSamples[mRestingPositionSamplePointer] = acceleration;
		}
	}
	
	private void RaiseMotion(Vector3 deltaSpeed)
	{
		if (OnMotion != null)
		{
			OnMotion(deltaSpeed);
		}
	}
}
