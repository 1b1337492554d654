using UnityEngine;

/// <summary>
/// Hides the widget when it faces away from the main camera.
/// </summary>
public class DisableBackFacing : MonoBehaviour {
	private UIWidget mWidget;
	// Use this for initialization
	void Start () {
		mWidget = GetComponent<UIWidget> ();
	}
	
	// Update is called once per frame
	void Update () {
		if (mWidget!=null && Camera.main!=null) {
			float dot = Vector3.Dot(Camera.main.transform.forward, transform.forward);
			// A dot of exactly zero changes nothing, so an edge-on widget keeps its last state.
			if (dot<0 && mWidget.enabled) {
				mWidget.enabled = false;
			}
			else if (dot>0 && !mWidget.enabled) {
				mWidget.enabled = true;
			}
		}
	}
}
