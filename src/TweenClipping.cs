using UnityEngine;

/// <summary>
/// Tweens the baseClipRegion of the UIPanel on the same object, e.g. widening it so a window
/// appears to unroll.
/// </summary>
[AddComponentMenu("NGUI/Tween/Tween Clipping")]
public class TweenClipping : UITweener
{
    public Vector4 from;
    public Vector4 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.baseClipRegion = Vector4.Lerp(from, to, factor);
        }
    }

    /// <summary>
    /// Starts from the panel's current clip region, so callers set the starting region just
    /// before.
    /// </summary>
    public static TweenClipping Begin(GameObject go, float duration, Vector4 clip)
    {
        TweenClipping comp = Begin<TweenClipping>(go, duration);
        UIPanel panel = go.GetComponent<UIPanel>();
        comp.from = panel != null ? panel.baseClipRegion : clip;
        comp.to = clip;
        return comp;
    }
}
