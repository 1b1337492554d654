/*
 * Shows one shared popup with one or two buttons; each button runs a caller callback with its own
 * data object, or hides the popup when no callback was given. The static Show methods load and
 * instantiate the prefab on first use, keep it in Instance, and pass the texts, callbacks and
 * layout to the private Show. That method reactivates the object and scales the frame in from
 * zero. Instance is cleared when the object is destroyed, so the next call creates a new one.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour 
{
	public GameObject Frame;
	public UILabel Content;
	public UILabel Title;
	
	public UIButtonRumble ButtonOK;
	public UIButtonRumble ButtonCancel;
	
	public UILabel ButtonOKLabel;
	public UILabel ButtonCancelLabel;

	public delegate void VoidDelegate(object data);
	
	VoidDelegate mCallbackOK;
	VoidDelegate mCallbackCancel;
	
	object mDataOK;
	object mDataCancel;
	
	static MessageBox Instance = null;
	
	
	void Start()
	{
		// Start runs once per instance, so the button handlers are attached a single time even
		// though the box is shown many times.
		ButtonOK.onClick.Add(new EventDelegate(OnButtonOK));
		ButtonCancel.onClick.Add(new EventDelegate(OnButtonCancel));		
	}
	
	void OnDestroy()
	{
		Instance = null;
	}
	
	void OnButtonOK()
	{
		// A given callback replaces the default hide, so the box stays open unless the callback
		// calls Hide.
		if(mCallbackOK != null)
		{
			mCallbackOK(mDataOK);
		}
		else
		{
			Hide();
		}
	}
	
	void OnButtonCancel()
	{
		if(mCallbackCancel != null)
		{
			mCallbackCancel(mDataCancel);
		}
		else
		{
			Hide();
		}
	}
	
	void Show(string content, string buttonTitle0, string buttonTitle1, VoidDelegate callbackOK, object dataOK, VoidDelegate callbackCancel, object dataCancel, bool oneButton)
	{
		// The one-button layout centres OK at x 0 and hides Cancel. The two-button layout mirrors
		// OK opposite Cancel, for example Cancel at x 150 puts OK at x -150.
		if(oneButton)
		{
			Vector3 pos = ButtonOK.transform.localPosition;
			
			pos.x = 0;
			
			ButtonOK.transform.localPosition = pos;
			
			ButtonCancel.gameObject.SetActive(false);
		}
		else
		{
			Vector3 pos = ButtonOK.transform.localPosition;
			
			pos.x = -ButtonCancel.transform.localPosition.x;
			
			ButtonOK.transform.localPosition = pos;
			
			ButtonCancel.gameObject.SetActive(true);
		}
		
		Content.text = content;
		Title.text = "提示";
		
		// Callbacks and data are overwritten on every call, so a null argument drops the handler
		// left by the previous box.
		mCallbackOK = callbackOK;
		mCallbackCancel = callbackCancel;
		
		mDataOK = dataOK;
		mDataCancel = dataCancel;
		
		ButtonOKLabel.text = buttonTitle0;
		ButtonCancelLabel.text = buttonTitle1;
		
		gameObject.SetActive(true);
		
		// Starting from zero scale makes the frame grow in over 0.1 seconds each time the box is
		// shown.
		Frame.transform.localScale = Vector3.zero;
		
		TweenScale.Begin(Frame, 0.1f, Vector3.one);
	}
	
	
	
	//------------------------------------------------------------------------
	//Layout1 - 一个按钮的弹出框
	//------------------------------------------------------------------------
	public static void ShowLayout1(string content, VoidDelegate callbackOK = null, object dataOK = null)
	{
		if(Instance == null)
		{
			Instance = (Instantiate(Resources.Load("Objects/UI/MessageBox")) as GameObject).GetComponent<MessageBox>();
		}
		
		Instance.Show(content, "确定", string.Empty, callbackOK, dataOK, null, null, true);
	}
	
	//------------------------------------------------------------------------
	//Layout2 - 两个按钮的弹出框
	//------------------------------------------------------------------------
	public static void ShowLayout2(string content, VoidDelegate callbackOK, object dataOK = null, VoidDelegate callbackCancel = null, object dataCancel = null)
	{
		if(Instance == null)
		{
			Instance = (Instantiate(Resources.Load("Objects/UI/MessageBox")) as GameObject).GetComponent<MessageBox>();
		}
		
		Instance.Show(content, "确定", "取消", callbackOK, dataOK, callbackCancel, dataCancel, false);
	}
	
	
	
	
	//------------------------------------------------------------------------
	//Layout1 - 一个按钮的弹出框
	//------------------------------------------------------------------------
	public static void ShowLayout1WithButtonTitle(string content, string buttonTitle, VoidDelegate callbackOK = null, object dataOK = null)
	{
		if(Instance == null)
		{
			Instance = (Instantiate(Resources.Load("Objects/UI/MessageBox")) as GameObject).GetComponent<MessageBox>();
		}
		
		Instance.Show(content, buttonTitle, string.Empty, callbackOK, dataOK, null, null, true);
	}
	
	//------------------------------------------------------------------------
	//Layout2 - 两个按钮的弹出框
	//------------------------------------------------------------------------
	public static void ShowLayout2WithButtonTitle(string content, string buttonTitle0, string buttonTitle1, VoidDelegate callbackOK = null, object dataOK = null, VoidDelegate callbackCancel = null, object dataCancel = null)
	{
		if(Instance == null)
		{
			Instance = (Instantiate(Resources.Load("Objects/UI/MessageBox")) as GameObject).GetComponent<MessageBox>();
		}
		
		Instance.Show(content, buttonTitle0, buttonTitle1, callbackOK, dataOK, callbackCancel, dataCancel, false);
	}
	
	
	
	
	
	
	
	public static bool Visible()
	{
		// False before the first Show, after Hide, or after the instance is destroyed.
		return Instance != null && Instance.gameObject.activeSelf;
	}
	
	public static void Hide()
	{
		// Hide only deactivates the object, keeping the instance and its callbacks for reuse.
		if(Instance != null)
		{
			Instance.gameObject.SetActive(false);
		}
	}
}
