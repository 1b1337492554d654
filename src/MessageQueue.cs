/*
 * Shows queued notifications one at a time in a panel that slides in and out. Static Enqueue
 * methods add to a shared queue even when no instance exists. The instance's Update waits out a
 * timer, then takes the next message, slides it on screen, sets the text and buttons, and keeps it
 * for its linger time. After that it slides the panel off and waits 0.5 s before the next message.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageQueue : MonoBehaviour
{
    private class Message
    {
        public Message(float lingerTime,
                       string content,
                       string buttonTextConfirm,
                       VoidDelegate callbackConfirm,
                       object dataConfirm,
                       string buttonTextCancel,
                       VoidDelegate callbackCancel,
                       object dataCancel)
        {
            mLingerTime = lingerTime;
            mContent = content;

            mButtonTextConfirm = buttonTextConfirm;
            mCallbackConfirm = callbackConfirm;
            mDataConfirm = dataConfirm;

            mButtonTextCancel = buttonTextCancel;
            mCallbackCancel = callbackCancel;
            mDataCancel = dataCancel;
        }

        public float mLingerTime;
        public string mContent;

        public string mButtonTextConfirm;
        public string mButtonTextCancel;

        public VoidDelegate mCallbackConfirm;
        public VoidDelegate mCallbackCancel;

        public object mDataConfirm;
        public object mDataCancel;
    }

    public delegate void VoidDelegate(object data);

    private const float StartDelay = 2.0f;

    public Vector3 OnScreen;
    public Vector3 OffScreen;
    public UILabel Content;
    public UILabel ButtonConfirm;
    public UILabel ButtonCancel;

    private Message mCurrentProcessing = null;
    /// <summary>
    /// The queue is static, so messages queued with no instance wait until one runs Update.
    /// </summary>
    private static Queue<Message> mMessages = new Queue<Message>();
    /// <summary>
    /// Starting at StartDelay holds back the first message for 2 s.
    /// </summary>
    private float mTimer = StartDelay;

    void Update()
    {
        // The timer counts down while it is at or above zero. Once it goes negative it stops, and
        // the component is idle and ready. A message whose time runs out slides off and starts a
        // 0.5 s gap.
        if (mTimer > -0.0001f)
        {
            mTimer -= Time.deltaTime;
            if (mTimer < 0.0f && mCurrentProcessing != null)
            {
                RumblePosition rumbling = GetComponent<RumblePosition>();
                rumbling.Trigger(OffScreen, Vector3.zero);
                mTimer = 0.5f;
                mCurrentProcessing = null;
            }
        }

        // A new message starts only once the timer is negative, that is after the start delay, a
        // gap or the current linger time.
        if (mMessages.Count > 0.0f && mTimer < 0.0f)
        {
            mCurrentProcessing = mMessages.Dequeue();

            RumblePosition rumbling = GetComponent<RumblePosition>();
            rumbling.Trigger(OnScreen, Vector3.zero);
            mTimer = mCurrentProcessing.mLingerTime;

            Content.text = mCurrentProcessing.mContent;

            // Empty button text hides that button. Layout0 hides both buttons and Layout1 hides
            // cancel.
            if (mCurrentProcessing.mButtonTextConfirm.Length > 0)
            {
                ButtonConfirm.gameObject.SetActive(true);
                ButtonConfirm.text = mCurrentProcessing.mButtonTextConfirm;
            }
            else
            {
                ButtonConfirm.gameObject.SetActive(false);
            }

            if (mCurrentProcessing.mButtonTextCancel.Length > 0)
            {
                ButtonCancel.gameObject.SetActive(true);
                ButtonCancel.text = mCurrentProcessing.mButtonTextCancel;
            }
            else
            {
                ButtonCancel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// OK runs the callback but leaves the message on screen until its timer expires.
    /// </summary>
    public void OnButtonOK(object data)
    {
        if (mCurrentProcessing != null && mCurrentProcessing.mCallbackConfirm != null)
            mCurrentProcessing.mCallbackConfirm((mCurrentProcessing == null ? null : mCurrentProcessing.mDataConfirm));
    }

    /// <summary>
    /// Cancel always slides the panel off and starts the 0.5 s gap, even if no message is showing.
    /// </summary>
    public void OnButtonCancel(object data)
    {
        if (mCurrentProcessing != null && mCurrentProcessing.mCallbackCancel != null)
            mCurrentProcessing.mCallbackCancel((mCurrentProcessing == null ? null : mCurrentProcessing.mDataCancel));
        
        RumblePosition rumbling = GetComponent<RumblePosition>();
        rumbling.Trigger(OffScreen, Vector3.zero);
        mTimer = 0.5f;
        mCurrentProcessing = null;
    }

    public static void EnqueueLayout0(float lingerTime, string content)
    {
        mMessages.Enqueue(new Message(lingerTime,
                                      content,
                                      string.Empty, null, null,
                                      string.Empty, null, null));
    }

    public static void EnqueueLayout1(float lingerTime, string content, string buttonText, VoidDelegate callback, object data)
    {
        mMessages.Enqueue(new Message(lingerTime,
                                      content,
                                      buttonText, callback, data,
                                      string.Empty, null, null));
    }

    public static void EnqueueLayout2(float lingerTime, string content,
                                      string buttonTextConfirm, string buttonTextCancel,
                                      VoidDelegate callbackConfirm, object dataConfirm = null,
                                      VoidDelegate callbackCancel = null, object dataCancel = null)
    {
        mMessages.Enqueue(new Message(lingerTime,
                                      content,
                                      buttonTextConfirm, callbackConfirm, dataConfirm,
                                      buttonTextCancel, callbackCancel, dataCancel));
    }
}
