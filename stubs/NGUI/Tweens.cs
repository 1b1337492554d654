// Stand-in for NGUI's tweens (UITweener and TweenPosition/Scale/Rotation/Alpha/Color), UIPlayTween and UISpriteAnimation.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its factor from 0 to 1 over duration (after delay) each Update and applies the eased
/// value. A Once tween that reaches its end disables itself and runs onFinished with current set
/// to it; Loop starts over, PingPong turns around.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
        EaseIn,
        EaseOut,
        BounceIn,
        BounceOut,
    }

    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mDelayLeft;
    float mFactor;
    float mDirection = 1f;

    /// <summary>
    /// Gets the tween of type T on the object (adding one if missing) and restarts it forward as a
    /// Once tween of the given duration; the caller sets from and to.
    /// </summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.enabled = true;
        return comp;
    }

    void Update()
    {
        float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            return;
        }

        mFactor += (duration > 0f ? 1f / duration : 1000f) * mDirection * delta;
        if (style == Style.Loop && mFactor > 1f)
        {
            mFactor -= Mathf.FloorToInt(mFactor);
        }
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor > 1f ? 2f - mFactor : -mFactor);
            mDirection = -mDirection;
        }

        if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
        {
            val = 1f - Mathf.Cos(val * Mathf.PI * 0.5f);
        }
        else if (method == Method.EaseOut)
        {
            val = Mathf.Sin(val * Mathf.PI * 0.5f);
        }
        OnUpdate(val, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>
    /// Back to the start of the current direction (from when forward, to when reversed), delay
    /// included, and applied at once.
    /// </summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = go.transform.localPosition;
        comp.to = pos;
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = Vector3.Lerp(from, to, factor);
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        return comp;
    }
}

/// <summary>
/// from and to are Euler angles.
/// </summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = Begin<TweenRotation>(go, duration);
        comp.from = go.transform.localRotation.eulerAngles;
        comp.to = rot.eulerAngles;
        return comp;
    }
}

/// <summary>
/// Tweens the alpha of the widget or panel (UIRect) on the same object.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
        {
            rect.alpha = Mathf.Lerp(from, to, factor);
        }
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        UIRect rect = go.GetComponent<UIRect>();
        comp.from = rect != null ? rect.alpha : 1f;
        comp.to = alpha;
        return comp;
    }
}

/// <summary>
/// Tweens the colour of the widget on the same object.
/// </summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = Color.Lerp(from, to, factor);
        }
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        UIWidget widget = go.GetComponent<UIWidget>();
        comp.from = widget != null ? widget.color : Color.white;
        comp.to = color;
        return comp;
    }
}

/// <summary>
/// Play starts the tweens of tweenGroup on tweenTarget (this object if unset; with
/// includeChildren also below it) and runs onFinished once all of them have stopped.
/// </summary>
public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup;
    public bool includeChildren;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    List<UITweener> mPlaying = new List<UITweener>();

    public void Play(bool forward)
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
        mPlaying.Clear();
        foreach (UITweener tween in tweens)
        {
            if (tween.tweenGroup == tweenGroup)
            {
                tween.Play(forward);
                mPlaying.Add(tween);
            }
        }
    }

    void Update()
    {
        if (mPlaying.Count == 0)
        {
            return;
        }
        foreach (UITweener tween in mPlaying)
        {
            if (tween != null && tween.enabled)
            {
                return;
            }
        }
        mPlaying.Clear();
        EventDelegate.Execute(onFinished);
    }
}

/// <summary>
/// Draws no frames: it plays for length seconds (a short default when length is 0), then, unless
/// it loops with no length, stops and runs onFinished with current set to it. Reset plays it again.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
    const float DefaultLength = 0.5f;

    public static UISpriteAnimation current;

    public string namePrefix = "";
    public bool loop = true;
    public float length;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mActive = true;
    float mTime;

    public bool isPlaying
    {
        get { return mActive; }
    }

    public void Reset()
    {
        mActive = true;
        mTime = 0f;
    }

    void Update()
    {
        if (!mActive || (loop && length <= 0f))
        {
            return;
        }
        mTime += RealTime.deltaTime;
        if (mTime < (length > 0f ? length : DefaultLength))
        {
            return;
        }
        mActive = false;
        UISpriteAnimation before = current;
        current = this;
        EventDelegate.Execute(onFinished);
        current = before;
    }
}
