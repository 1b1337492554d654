/*
 * Plays an intro splash, then shows the first page. Start finds the Background and Splash
 * children, shows only the splash, and pushes the Splash state onto a state machine that Update
 * advances. That state drops the image from 500 units above with a bounce, waits, then swaps to
 * the first page and starts the level selector's progression bar. OnPress loads the StarterLevel
 * scene.
 */
using UnityEngine;
using System.Collections;

public class StartLevel : MonoBehaviour 
{
	//==========================================================
	// 外部可访问变量
	//==========================================================
	public LevelSelector mLevelSelector;
	
	Transform mFirstPage;
	Transform mSplash;
	
	Transform mSplashImage;
	//==========================================================
	// 内部变量
	//==========================================================
	StateMachine mStateMachine = new StateMachine();
	
	// Use this for initialization
	void Start () 
	{
		mFirstPage = transform.Find("Background");
		mSplash = transform.Find("Splash");
		
		mSplashImage = mSplash.Find("SplashImage");
		
		mFirstPage.gameObject.SetActive(false);
		mSplash.gameObject.SetActive(true);
		
		mStateMachine.PushState(Splash());
	}
	
	// Update is called once per frame
	void Update () 
	{
		mStateMachine.Update();
	}
	
	IEnumerable Splash()
	{
		mSplashImage.localPosition = new Vector3(0f, 500f, 0f);
		TweenPosition.Begin(mSplashImage.gameObject, 1.2f, Vector3.zero);
		mSplashImage.gameObject.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
		
		// 0.04 × 32 × 2 = 2.56 seconds, longer than the 1.2-second drop.
		yield return UtilityStates.Delay(0.04f * 32f * 2f);
		
		mSplash.gameObject.SetActive(false);
		mFirstPage.gameObject.SetActive(true);
		
		mLevelSelector.TriggerProgressionBar();
	}
	
	public void OnPress()
	{
		Application.LoadLevel("StarterLevel");
	}
}
