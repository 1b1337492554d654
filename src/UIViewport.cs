[UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
[UnityEngine.AddComponentMenu("NGUI/UI/Viewport Camera")]
[UnityEngine.ExecuteInEditMode]
public class UIViewport : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Reference to the source camera that will be used.
	/// </summary>

	public UnityEngine.Camera sourceCamera;

	/// <summary>
	/// Top-left corner of the viewport. Allows for offsets.
	/// </summary>

	public UnityEngine.Transform topLeft;

	/// <summary>
	/// Bottom-right corner of the viewport. Allows for offsets.
	/// </summary>

	public UnityEngine.Transform bottomRight;

	/// <summary>
	/// Orthographic size the camera would have if the viewport filled the whole screen height. It
	/// is scaled by the rect height, so fullSize 1 with a rect height of 0.5 gives 0.5.
	/// </summary>
	public float fullSize = 1f;

	private UnityEngine.Camera mCam;

	void Start()
	{
		mCam = camera;

		if (sourceCamera == null) sourceCamera = UnityEngine.Camera.main;
	}

	void LateUpdate()
	{
		if (topLeft != null && bottomRight != null)
		{
			// Screen points have their origin at the bottom left, so tl.y is larger than br.y and
			// the rect's y comes from the bottom-right corner.
			UnityEngine.Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			UnityEngine.Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			// Calculate the viewport rect using the specified camera
			UnityEngine.Rect rect = new UnityEngine.Rect(tl.x / UnityEngine.Screen.width, br.y / UnityEngine.Screen.height,
				(br.x - tl.x) / UnityEngine.Screen.width, (tl.y - br.y) / UnityEngine.Screen.height);

			float size = fullSize * rect.height;

			// Assign only on change, so the values are not written every frame.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
