/*
 * Loads the scene named in Blackboard.NextLevel asynchronously, shows its progress as a
 * percentage, and holds activation until MinInterval seconds have passed.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	// vars defined in prefab
	public UILabel  Percentage;
	public float    MinInterval;
	
	AsyncOperation  mAsync;
	float mCountdown;
	
	void Start () {
		if (Blackboard.Instance != null){
			mAsync = Application.LoadLevelAsync (Blackboard.Instance.NextLevel);
			mCountdown = MinInterval;
			
			if (mCountdown > 0f)
			{
				mAsync.allowSceneActivation = false;
			}
			else
			{
				mAsync.allowSceneActivation = true;
			}
    	}
		
		
    }

	void Update () {
		float progress = mAsync.progress;
		
		const float uprBound = 0.9f;
		// Progress stops at 0.9 while activation is held, so it is rescaled: 0.45 shows as 50%.
		progress *= 1/uprBound;
		
		progress = Mathf.Clamp01(progress);
		
		progress *= 100;
		
		if (Percentage != null){
			Percentage.text = ((int)progress).ToString() + "%";
		}
		
		mCountdown -= Time.deltaTime;
		if (mCountdown < 0f)
		{
			mAsync.allowSceneActivation = true;
		}
    }
}
