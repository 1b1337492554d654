/*
 * Drives a loading bar once a button calls TriggerProgressionBar, then loads LevelName. On first
 * launch it also shows a waiting note, tracked by a PlayerPrefs flag.
 */
using UnityEngine;

public class LevelSelector : MonoBehaviour {
	public string 	   LevelName;
	public Object      Level;
	public TextFileLoader TextLoader;
	public UILabel  WaitExplanation;
	public UIWidget ProgressionMeter;
	
	private bool mStarted = false;
	private bool mLeft = false;
	private float mProgression = 0.2f;
	private float mTargetProgression = 0.2f;

	void Start () {
		int firstTimer = PlayerPrefs.GetInt("first_timer", 0);
		if (firstTimer == 0){ // first timer
			WaitExplanation.gameObject.SetActive(true);
			PlayerPrefs.SetInt("first_timer", 1);
		} 
		TextLoader.OnDataReady += OnTextReady;
	}

	// Update is called once per frame
	void Update () {
		if (mStarted){
	
			float bundleProgression = RemoteData.Instance.GetProgression();
			
			// 0.2 means textfile has been done, the rest contribute to 0.8
			float newTarget = 0.2f + bundleProgression*0.8f;
			// The target never decreases. A bundle progress of 0.5 gives a target of 0.6, which
			// the bar reaches from 0.2 in 0.8 seconds at 0.5 per second.
			mTargetProgression = (mTargetProgression > newTarget ? mTargetProgression : newTarget);
			
			// fake it.
			mProgression += Time.deltaTime*0.5f;
			if (mProgression > mTargetProgression){
				mProgression = mTargetProgression;
			}
			
			if (mProgression > 1f && !mLeft){
				Application.LoadLevel(LevelName);
				mLeft = true;
			}
			
			// update widget
			ProgressionMeter.rightAnchor.relative = mProgression;
		}
	}
	
	void OnTextReady(){
		// A target of 1.01 lets the bar pass 1, which triggers the level load; mLeft makes that
		// load happen only once.
		mTargetProgression = 1.01f;
	}
	
	// called by ui button.
	public void TriggerProgressionBar(){
		mStarted = true;
	}
}
