/*
 * Keeps one persistent object across scene loads by destroying any earlier instance, and on Escape
 * shows a message box asking to confirm quitting the application.
 */
using UnityEngine;

public class StableLogicObject : MonoBehaviour {

	private static StableLogicObject mInstance = null;
	void Awake()
	{
		if (mInstance != null)
		{
			Destroy(mInstance.gameObject);
		}
		DontDestroyOnLoad(gameObject);
		mInstance = this;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            MessageBox.ShowLayout2("是否确定退出游戏?", OnConfirmQuit);
		}
	}

    private void OnConfirmQuit(object data)
    {
        Application.Quit();
    }
}
