// Stand-in for NGUI's layout helpers: grid, scroll view, centring, draggable camera and the springs that move them.
using UnityEngine;

/// <summary>
/// Reposition lays the active children out in cells, row by row (Horizontal) or column by column
/// (Vertical), maxPerLine to a line (0: one line).
/// </summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public void Reposition()
    {
        int along = 0;
        int across = 0;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            float z = child.localPosition.z;
            if (arrangement == Arrangement.Horizontal)
            {
                child.localPosition = new Vector3(cellWidth * along, -cellHeight * across, z);
            }
            else
            {
                child.localPosition = new Vector3(cellWidth * across, -cellHeight * along, z);
            }
            if (++along >= maxPerLine && maxPerLine > 0)
            {
                along = 0;
                ++across;
            }
        }
    }
}

/// <summary>
/// Sits on a clipped UIPanel; scrolling moves the panel and shifts its clipOffset the other way.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public bool canMoveHorizontally = true;
    public bool canMoveVertically = true;

    /// <summary>
    /// Undoes any scrolling: the panel goes back by its clipOffset.
    /// </summary>
    public void ResetPosition()
    {
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            transform.localPosition = transform.localPosition + new Vector3(panel.clipOffset.x, panel.clipOffset.y, 0f);
            panel.clipOffset = Vector2.zero;
        }
    }

    public void UpdateScrollbars(bool recalculateBounds)
    {
    }
}

/// <summary>
/// Scrolls the panel above it so that a child sits in the middle of the clip region.
/// </summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;

    public void CenterOn(Transform target)
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null || target == null)
        {
            return;
        }
        Vector3 inPanel = panel.cachedTransform.InverseTransformPoint(target.position);
        Vector3 shift = new Vector3(inPanel.x - panel.baseClipRegion.x - panel.clipOffset.x, inPanel.y - panel.baseClipRegion.y - panel.clipOffset.y, 0f);
        SpringPanel.Begin(panel.cachedGameObject, panel.cachedTransform.localPosition - shift, springStrength);
    }
}

/// <summary>
/// Keeps the values a centring script reads; the stand-in does not drag it.
/// </summary>
public class UIDraggableCamera : MonoBehaviour
{
    public delegate void OnDragFinished();

    public Vector2 scale = Vector2.one;
    public float momentumAmount = 35f;
    public Vector2 currentMomentum = Vector2.zero;
    public OnDragFinished onDragFinished;
}

/// <summary>
/// Moves its object to the target on its next Update, then calls onFinished and disables itself.
/// </summary>
public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public bool worldSpace;
    public bool ignoreTimeScale;
    public OnFinished onFinished;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPosition>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        if (worldSpace)
        {
            transform.position = target;
        }
        else
        {
            transform.localPosition = target;
        }
        enabled = false;
        if (onFinished != null)
        {
            onFinished();
        }
    }
}

/// <summary>
/// Moves its panel to the target on its next Update, shifting clipOffset the other way so the clip
/// region stays where it was, then disables itself.
/// </summary>
public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 before = transform.localPosition;
        transform.localPosition = target;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.clipOffset = panel.clipOffset - new Vector2(target.x - before.x, target.y - before.y);
        }
        enabled = false;
    }
}
