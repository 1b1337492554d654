using UnityEngine;

/// <summary>
/// Camera image effect that blurs the picture outward from the screen centre. GameCamera adds it
/// to the match camera with its shader and values and leaves it disabled until it is switched on.
/// </summary>
public class RadialBlur : MonoBehaviour
{
    public Shader rbShader;
    public float blurStrength;
    public float radius;

    private Material mMaterial;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Made on first use, because the shader is assigned after the component is added.
        if (mMaterial == null)
        {
            mMaterial = new Material(rbShader);
        }

        mMaterial.SetFloat("_BlurStrength", blurStrength);
        mMaterial.SetFloat("_Radius", radius);
        Graphics.Blit(source, destination, mMaterial);
    }
}
