using UnityEngine;

public class Profiler : SingletonMonoBehavior<Profiler> {
	GUIText mFrametime;
	
	void Start() {
		// the frame counter is shown in the editor only
		if (Application.platform != RuntimePlatform.WindowsEditor ) {
			return;
		}

		this.transform.position = GameUtility.Abyss;
		
		mFrametime = (new GameObject("Frametime", typeof(GUIText))).GetComponent<GUIText>();
		mFrametime.gameObject.hideFlags = HideFlags.DontSave;
		mFrametime.transform.position = new Vector3(0f, 1f, 0f);
		mFrametime.gameObject.layer = 11;
		mFrametime.fontSize = 20;
		DontDestroyOnLoad(mFrametime.gameObject);
	}
	
	void Update() {
		// the frame counter is shown in the editor only
		if (Application.platform != RuntimePlatform.WindowsEditor ) {
			return;
		}

		// Shows the instantaneous frame rate, for example a deltaTime of 0.016 gives 63.
		mFrametime.text = (1f/Time.deltaTime).ToString("N0");
	
	}
}
