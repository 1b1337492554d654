/*
 * Each frame, blits the setup's offscreen camera texture to the output through a material built
 * from its shader, passing the current lighting vector.
 */
using UnityEngine;

public class GamePostProcess : MonoBehaviour
{
    public GamePostProcessSetup Setup;
    private Material mMaterial;

    private void Start()
    {
        mMaterial = new Material(Setup.PostProcessShader);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture target)
    {
        mMaterial.SetVector("_LightingParams", Setup.Lighting);
        Graphics.Blit(Setup.CameraTexture, target, mMaterial);
    }
}
