// Stand-in for NGUI's input side: UICamera's touch state, the event receivers and the controls that keep a value.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stand-in reads no device: whoever delivers a press or drag sets current and currentTouch.
/// </summary>
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
        public Vector2 totalDelta;
    }

    public static UICamera current;
    public static MouseOrTouch currentTouch;

    /// <summary>
    /// A press makes the touch's current object the pressed one, which later gets the release.
    /// </summary>
    public void ProcessTouch(bool pressed, bool unpressed)
    {
        if (pressed)
        {
            currentTouch.pressed = currentTouch.current;
        }
        if (unpressed)
        {
            currentTouch.pressed = null;
        }
    }
}

public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// Turns the OnClick and OnPress messages into its EventDelegate lists.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnPress(bool pressed)
    {
        Run(pressed ? onPress : onRelease);
    }

    void OnClick()
    {
        Run(onClick);
    }

    void Run(List<EventDelegate> list)
    {
        UIEventTrigger before = current;
        current = this;
        EventDelegate.Execute(list);
        current = before;
    }
}

/// <summary>
/// Turns the OnClick, OnPress, OnSelect and OnDrag messages into delegates that get this object.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public VoidDelegate onClick;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public VectorDelegate onDrag;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }

    void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }

    void OnPress(bool pressed)
    {
        if (onPress != null) onPress(gameObject, pressed);
    }

    void OnSelect(bool selected)
    {
        if (onSelect != null) onSelect(gameObject, selected);
    }

    void OnDrag(Vector2 delta)
    {
        if (onDrag != null) onDrag(gameObject, delta);
    }
}

/// <summary>
/// A clicked toggle turns on (in a group) or flips (alone). Turning one of a group on turns the
/// others of the group off first; each change runs the toggle's onChange with current set to it.
/// </summary>
public class UIToggle : UIWidgetContainer
{
    static List<UIToggle> sEnabled = new List<UIToggle>();

    public static UIToggle current;

    /// <summary>
    /// Toggles with the same non-zero group are exclusive.
    /// </summary>
    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value)
            {
                return;
            }
            if (value && group != 0)
            {
                foreach (UIToggle other in sEnabled.ToArray())
                {
                    if (other != this && other.group == group)
                    {
                        other.value = false;
                    }
                }
            }
            mIsActive = value;
            UIToggle before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    void OnEnable()
    {
        sEnabled.Add(this);
    }

    void OnDisable()
    {
        sEnabled.Remove(this);
    }

    void OnClick()
    {
        if (enabled)
        {
            value = group != 0 || !value;
        }
    }
}

/// <summary>
/// Typing is setting value; the label, if set, shows it.
/// </summary>
public class UIInput : UIWidgetContainer
{
    public UILabel label;

    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            if (label != null)
            {
                label.text = mValue;
            }
        }
    }
}

/// <summary>
/// Choosing is setting value; a change runs onChange with current set to this list.
/// </summary>
public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value)
            {
                return;
            }
            mSelectedItem = value;
            UIPopupList before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }
}

/// <summary>
/// Dragging is setting value (0 to 1); a change runs onChange with current set to this bar.
/// </summary>
public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;

    public UIWidget backgroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] float mValue;

    public float value
    {
        get { return mValue; }
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (mValue == clamped)
            {
                return;
            }
            mValue = clamped;
            UIProgressBar before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    /// <summary>
    /// Would redraw the bar for its value; nothing is drawn.
    /// </summary>
    public void ForceUpdate()
    {
    }
}

public class UIScrollBar : UIProgressBar
{
}
