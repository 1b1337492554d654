using UnityEngine;

/// <summary>
/// Attaching this script below a UIDraggableCamera automatically centers the camera on the closest child of the scroll parent.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Center Draggable Camera on Child")]
public class UICamCenterOnChild : MonoBehaviour
{
	/// <summary>
	/// The strength of the spring used to apply the motion to the camera
	/// </summary>
	public float springStrength = 8f;

	/// <summary>
	/// Must drag this distance horizontally or vertically to go to the next page. Less than that will just center on the current page.
	/// </summary>
	public float nextPageThreshold = 0.0f;

	/// <summary>
	/// Parent transform that contains the objects to center on
	/// </summary>
	public Transform ScrollParent;

	/// <summary>
	/// When done centering against a child, the OnFinished delegate is called
	/// </summary>
	public SpringPosition.OnFinished onFinished;

	UIDraggableCamera mDraggableCamera;
	GameObject mCenteredObject;

	/// <summary>
	/// Object that's currently centered.
	/// </summary>

	public GameObject centeredObject { get { return mCenteredObject; } }

	/// <summary>
	/// Center the camera on the closest child when enabled.
	/// </summary>

	void OnEnable () { Recenter(); }

	/// <summary>
	/// Automatically find the target on drag finish.
	/// </summary>

	void OnDragFinished () { if (enabled) Recenter(); }

	/// <summary>
	/// Keep the page threshold non-negative.
	/// </summary>
	void OnValidate ()
	{
		nextPageThreshold = Mathf.Abs(nextPageThreshold);
	}
	/// <summary>
	/// Center the draggable camera on the closest child using a spring.
	/// </summary>

	public void Recenter ()
	{
		if (mDraggableCamera == null)
		{
			mDraggableCamera = NGUITools.FindInParents<UIDraggableCamera>(gameObject);

			if (mDraggableCamera == null)
			{
				Debug.LogWarning(GetType() + " requires " + typeof(UIDraggableCamera) + " on a parent object in order to work", this);
				enabled = false;
				return;
			}
			// Assigned only on first lookup because the camera is cached afterwards; this replaces
			// any handler already set on the camera.
			mDraggableCamera.onDragFinished = OnDragFinished;
		}

		// Figure out the new momentum and where the drag would have ended up without the spring effect
		Vector3 pos = new Vector3(mDraggableCamera.currentMomentum.x, mDraggableCamera.currentMomentum.y, 0.0f) * (mDraggableCamera.momentumAmount * 0.1f);
		// The end point is projected from the current momentum, scaled by a tenth of
		// momentumAmount.
		Vector3 worldDragEndPosition = transform.TransformPoint(pos);
		// Momentum is zeroed once it has been used for the projected end point.
		mDraggableCamera.currentMomentum = Vector2.zero;

		float min = float.MaxValue;
		Transform closest = null;
		
		Transform t = ScrollParent;

		// Determine the closest child
		int index = 0;
		for (int i = 0, imax = t.childCount; i < imax; ++i) 
		{
			Transform child = t.GetChild(i);
			// Squared distance is enough for picking the nearest child, so no square root is
			// needed.
			float sqrDist = Vector3.SqrMagnitude(child.position-worldDragEndPosition);
			
			// Strict comparison keeps the earlier child on ties.
			if (sqrDist < min) {
				min = sqrDist;
				closest = child;
				index = i;
			}
		}
		// If we've dragged a certain amount, force the object to the next/previous one, ignoring what's closest
		if( nextPageThreshold > 0 &&
			UICamera.currentTouch != null &&
			mCenteredObject != null && 
			mCenteredObject.transform == t.GetChild(index) )
		{
			Vector2 totalDelta = UICamera.currentTouch.totalDelta;
			float totalDrag = 0;
			// A zero y scale means the camera drags horizontally only, so only the x drag counts.
			if (mDraggableCamera.scale.y == 0) {
				totalDrag = totalDelta.x;
			} else if (mDraggableCamera.scale.x == 0) {
				totalDrag = totalDelta.y;
			} else {
				// On both axes the drag's length counts, signed by its larger component.
				totalDrag = totalDelta.magnitude * Mathf.Sign(totalDelta.x + totalDelta.y);
			}

			// A positive drag goes to the previous child and a negative one to the next. At either
			// end the nearest child stays. With threshold 50 and an x drag of 80, the previous
			// child is chosen.
			if( totalDrag > nextPageThreshold) {
				if( index > 0)
				closest = t.GetChild(index-1);
			} else if( totalDrag < -nextPageThreshold) {
				if (index < t.childCount-1)
				closest = t.GetChild(index+1);
			}
		}
		CenterOn(closest);
	}

	/// <summary>
	/// Center the specified target on the panel.
	/// </summary>

	void CenterOn (Transform target)
	{
		// An empty scroll parent gives a null target, which clears the centered object.
		if (target != null && mDraggableCamera != null)
		{			
			mCenteredObject = target.gameObject;
			SpringPosition sp = SpringPosition.Begin(mDraggableCamera.gameObject, target.position, springStrength);
			sp.onFinished = onFinished;

			sp.ignoreTimeScale = true;
			// target.position is in world coordinates.
			sp.worldSpace = true;
		}
		else mCenteredObject = null;
	}
}
