// Stand-in for NGUI's rectangles, widgets, panels, draw calls, atlases and UIRoot: they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public float relative;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    public float finalAlpha
    {
        get { return alpha; }
    }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;
    public UIDrawCall drawCall;

    public override float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    /// <summary>
    /// The widget's rectangle around its centre: left, bottom, right, top.
    /// </summary>
    public Vector4 drawingDimensions
    {
        get { return new Vector4(-width * 0.5f, -height * 0.5f, width * 0.5f, height * 0.5f); }
    }

    public void MarkAsChanged()
    {
    }

    protected virtual void OnUpdate()
    {
    }

    /// <summary>
    /// Where a widget would give its geometry; nothing is drawn, so nothing calls it.
    /// </summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
    public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIAtlas : MonoBehaviour
{
}

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        None,
        SoftClip,
    }

    public Material baseMaterial;
    public Material dynamicMaterial;
}

public class UIPanel : UIRect
{
    public int depth;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    /// <summary>
    /// Centre x, y and size z, w of the clip rectangle in the panel's space.
    /// </summary>
    public Vector4 baseClipRegion;
    /// <summary>
    /// How far the clip rectangle has been moved, the opposite of the panel's scrolled offset.
    /// </summary>
    public Vector2 clipOffset;
    public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

    [SerializeField] float mAlpha = 1f;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value; }
    }

    public float width
    {
        get { return baseClipRegion.z; }
    }
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        PixelPerfect,
        FixedSize,
        FixedSizeOnMobiles,
    }

    /// <summary>
    /// Every enabled root, in the order they were enabled.
    /// </summary>
    public static List<UIRoot> list = new List<UIRoot>();

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }
}
