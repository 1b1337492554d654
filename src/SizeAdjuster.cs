/*
 * Sizes an NGUI UIRoot from a design width, at Start and also every frame when runOnlyOnce is
 * false. With no child camera or an orthographic one it sets the manual height; a perspective
 * camera is moved back along z instead.
 */
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
public class SizeAdjuster : MonoBehaviour
{
	public int mManualWidth = 2048;
	public bool runOnlyOnce = true;
	
	private void Start()
	{
		AdjustSize();
	}

	private void Update()
	{
		if(!runOnlyOnce)
		{
			AdjustSize();
		}
	}	
		
	private void AdjustSize()
	{
		Camera cam = GetComponentInChildren<Camera>();
		if(cam == null || cam.isOrthoGraphic)
		{
			AdjustSize2D();
		}
		else
		{
			AdjustSize3D(cam);
		}
	}	
	
	private void AdjustSize2D()
	{
		UIRoot root = gameObject.GetComponent<UIRoot>();
		root.scalingStyle = UIRoot.Scaling.FixedSizeOnMobiles;
		// Design width over the long screen side, times the short side: 2048 on 1920x1080 gives
		// 1152 in either orientation.
		root.manualHeight = (int)((float)mManualWidth / (float)Mathf.Max(Screen.width, Screen.height) * Mathf.Min(Screen.height, Screen.width));
	}		
	
	private void AdjustSize3D(Camera camera)
	{
				float distance = (float)mManualWidth / (float)Screen.width * Screen.height * 0.5f * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad);
		camera.transform.localPosition = new Vector3(0, 0, -distance);
	}
}
