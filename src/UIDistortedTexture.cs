/*
 * Draws the texture as a grid of quads whose UV coordinates are shifted sideways by Perlin noise
 * that scrolls over time, so the image wobbles while the quad outline stays fixed. OnUpdate
 * advances a noise phase each frame and marks the widget changed so its geometry is refilled.
 * OnFill then rebuilds every cell using that phase.
 */
using UnityEngine;

/// <summary>
/// Simple distortion script -- distorts the UI texture's UVs at runtime, resulting in a nicer effect
/// than vertex-based distortion as it doesn't affect the shape, just the texture.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/NGUI Distorted Texture")]
public class UIDistortedTexture : UITexture
{
    [SerializeField]
    [HideInInspector]
    float mSpeed = 1f;

    [SerializeField]
    [HideInInspector]
    int mSegmentsH = 2;

    [SerializeField]
    [HideInInspector]
    int mSegmentsV = 2;

    [SerializeField]
    [HideInInspector]
    float mDistortionTop = 0.5f;

    [HideInInspector]
    [SerializeField] 
    float mDistortionBottom = 0.5f;

    [SerializeField]
    [HideInInspector]
	float mBend = 0.5f;

    float mDelta = 0f;

    protected override void OnUpdate()
    {
        // Scaling by mSpeed sets how fast the noise scrolls; a speed of 0 freezes the distortion.
        mDelta += Time.deltaTime * mSpeed;
        MarkAsChanged();
        base.OnUpdate();
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        Color c = color;
        c.a = finalAlpha;
        Color32 col32 = c;

        Vector4 v = drawingDimensions;

        for (int y = 0; y < mSegmentsV; ++y)
        {
            // v0 and v1 are the row's bounds as fractions of the grid height. With mSegmentsV = 2,
            // row 0 spans 0 to 0.5. A count of 0 or less emits no geometry.
            float v0 = (float)(y) / mSegmentsV;
            float v1 = (float)(y + 1) / mSegmentsV;

            // This blends linearly from mDistortionBottom at v = 0 to mDistortionTop at v = 1.
            float dist0 = (mDistortionTop - mDistortionBottom) * v0 + mDistortionBottom;
            float dist1 = (mDistortionTop - mDistortionBottom) * v1 + mDistortionBottom;

            for (int x = 0; x < mSegmentsH; ++x)
            {
                float u0 = (float)(x) / mSegmentsH;
                float u1 = (float)(x + 1) / mSegmentsH;

                // v2 and u2 hold the cell's left, bottom, right and top edges, in drawing space
                // and in uvRect space respectively.
                Vector4 v2 = new Vector4((v.z - v.x) * u0 + v.x,
                                         (v.w - v.y) * v0 + v.y,
                                         (v.z - v.x) * u1 + v.x,
                                         (v.w - v.y) * v1 + v.y);

                Vector4 u2 = new Vector4((uvRect.xMax - uvRect.xMin) * u0 + uvRect.xMin,
                                         (uvRect.yMax - uvRect.yMin) * v0 + uvRect.yMin,
                                         (uvRect.xMax - uvRect.xMin) * u1 + uvRect.xMin,
                                         (uvRect.yMax - uvRect.yMin) * v1 + uvRect.yMin);

                // The corners go bottom-left, top-left, top-right, bottom-right, and the UVs and
                // colours below follow the same order.
                verts.Add(new Vector3(v2.x, v2.y));
                verts.Add(new Vector3(v2.x, v2.w));
                verts.Add(new Vector3(v2.z, v2.w));
                verts.Add(new Vector3(v2.z, v2.y));

                // Neighbouring cells sample at the same grid fractions where they meet, so shared
                // corners get identical offsets and no seams open.
                uvs.Add(new Vector2(u2.x + dist0 * Sample(u0 + mDelta, v0), u2.y));
                uvs.Add(new Vector2(u2.x + dist1 * Sample(u0 + mDelta, v1), u2.w));
                uvs.Add(new Vector2(u2.z + dist1 * Sample(u1 + mDelta, v1), u2.w));
                uvs.Add(new Vector2(u2.z + dist0 * Sample(u1 + mDelta, v0), u2.y));

                cols.Add(col32);
                cols.Add(col32);
                cols.Add(col32);
                cols.Add(col32);
            }
        }
    }

	float Sample (float x, float y)
	{
		// Subtracting mBend centres the offset near zero. With a noise value of 0.7, the default
		// bend of 0.5 and a distortion of 0.5, U shifts by 0.1.
		return Mathf.PerlinNoise(x, y) - mBend;
	}
}
