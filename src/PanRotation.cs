/*
 * Tilts the object each frame by projecting the gesture manager's RestingPosition onto two
 * configurable axes, and lets callers move its pivot while shifting its children back. Each
 * instance joins SceneVisual.Panners on Start and leaves it on destroy.
 */
using UnityEngine;

public class PanRotation : MonoBehaviour {
	private GestureManager mGestureManager;
	
	public Vector3 RestingYAxis = new Vector3(0, -0.8f, 0.6f);
	public Vector3 RestingXAxis = new Vector3(1, 0, 0);
	public float Multiplier;
	private Vector3 mPivot = Vector3.zero;

	public bool RelativePivot = false;

	void Start () 
	{
		mGestureManager = SingletonMonoBehavior<GestureManager>.Instance;
		SceneVisual.Panners.Add(this);
	}

	void OnDestroy()
	{
		SceneVisual.Panners.Remove(this);
	}
	
	void Update () 
	{
		Vector3 angles = Vector3.zero;
		angles.y = Vector3.Dot(mGestureManager.RestingPosition, RestingXAxis) * Multiplier;
		angles.x = Vector3.Dot(mGestureManager.RestingPosition, RestingYAxis) * Multiplier;
		transform.eulerAngles = angles;
	}

	public void SetPivot(Vector3 position)
	{
		// Shifts of length one or less are ignored; otherwise the object moves by delta and every
		// direct child moves by minus delta in its local space.
		Vector3 delta = mPivot - position;
		// Update the pivot child.
		if (delta.sqrMagnitude>1) 
		{
			transform.localPosition += delta;
			foreach (Transform child in transform) 
			{
				child.localPosition -= delta;
			}
			mPivot = position;
		}
	}
}
