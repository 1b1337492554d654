using UnityEngine;

/// <summary>
/// Very simple sample script that generates a gradient. This gradient is suitable for backgrounds and can be applied to widgets.
/// </summary>

[ExecuteInEditMode]
public class UIGradientTexture : UITexture
{
    public Color mGradientTop;
    public Color mGradientBottom;

    /// <summary>
    /// One quad with a colour per corner; the GPU blends them into a gradient.
    /// </summary>
    public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        Vector4 dr = drawingDimensions;

        verts.Add(new Vector3(dr.x, dr.y));
        verts.Add(new Vector3(dr.x, dr.w));
        verts.Add(new Vector3(dr.z, dr.w));
        verts.Add(new Vector3(dr.z, dr.y));

        uvs.Add(new Vector2(uvRect.xMin, uvRect.yMin));
        uvs.Add(new Vector2(uvRect.xMin, uvRect.yMax));
        uvs.Add(new Vector2(uvRect.xMax, uvRect.yMax));
        uvs.Add(new Vector2(uvRect.xMax, uvRect.yMin));

        // Colours follow the vertex order above: y edge (bottom), w edge (top), w edge, y edge.
        cols.Add((Color32)mGradientBottom);
        cols.Add((Color32)mGradientTop);
        cols.Add((Color32)mGradientTop);
        cols.Add((Color32)mGradientBottom);
    }
}
