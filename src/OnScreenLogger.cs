/*
 * Shows short-lived text messages on screen, in the Windows editor only. Each message gets its own
 * GUIText object. Inserting a message moves all earlier ones up one line, and Update fades
 * messages out and destroys them once their lifetime ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnScreenLogger : SingletonMonoBehavior<OnScreenLogger>
{
	private class Log
	{
		public GUIText mLog;
		public float mTime;
		public Log(GUIText log, float time)
		{
			mLog = log;
			mTime = time;
		}
	}

	public void LogMessage(string text, Color color){
		// on screen logging is shown in the editor only
		if (Application.platform != RuntimePlatform.WindowsEditor ) {
			return;
		}

		GUIText messageText = InsertLog();
		messageText.text = text;
		messageText.color = color;
	}


	private const int DebugLayer = 10;
	private const int LogWidth = 300;
	private const int LogHeight = 24;
	
	private List<Log> mLogs = new List<Log>();
	
	private const int MarginBottom = 100;
	private const int MarginLeft = 100;
	private const float LogLifetime = 5f;
	private const float LogStartFadingTime = 4f;
	
	private const int LogFontSize = 18;
	
	
	void Start() {
		transform.position = GameUtility.Abyss;
	}
	
	void Update() {
		List<Log> newList = new List<Log>();
		
		float deltaTime = Time.deltaTime;
		
		foreach (Log el in mLogs) {
			el.mTime += deltaTime;
			if (el.mTime > LogLifetime) {
				newList.Add(el);
			} else if (el.mTime > LogStartFadingTime) {
				Color elColor = el.mLog.color;
				// Fading runs over the last second of the lifetime: at 4.5 seconds the alpha is
				// 0.5.
				elColor.a = 1f - (el.mTime - LogStartFadingTime)/(LogLifetime - LogStartFadingTime);
				el.mLog.color = elColor;
			}
		}
		
		// Expired logs are collected first because mLogs cannot change during the loop above.
		foreach (Log el in newList) {
			Destroy(el.mLog.gameObject);
			mLogs.Remove(el);
		}
		
	}
	
	private GUIText InsertLog() {
		foreach (Log el in mLogs) {
			Vector3 elPos = el.mLog.transform.position; 
			// Positions are in viewport units, so the 24-pixel line height is divided by the
			// screen height.
			elPos.y += (float)(LogHeight)/UnityEngine.Screen.height;
			el.mLog.transform.position = elPos;
		}
		
		GameObject newLog = new GameObject("Log", typeof(GUIText));
		
		GUIText text = newLog.GetComponent<GUIText>();
		text.gameObject.layer = 11;
		text.fontSize = LogFontSize;
		text.gameObject.hideFlags = HideFlags.DontSave;
		// Log objects survive scene loads and are removed only by Update.
		DontDestroyOnLoad(text.gameObject);
		
		mLogs.Add(new Log(text, 0f));
		
		Vector2 pos = new Vector2(MarginLeft, MarginBottom);
		text.transform.position = new Vector3((float)pos.x/Screen.width, (float)pos.y/Screen.height);
		return text;
	}
}
