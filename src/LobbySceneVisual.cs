/*
 * Scrolls the lobby background layers for a parallax effect. Leaderboard sets the static offset
 * each frame, and Update moves each layer's UV x by that offset times the layer's coefficient over
 * 2048, wrapped by % 1. For example, offset 1024 with coefficient 0.5 gives -0.25.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LobbySceneLayer
{
    public UITexture mTexture;
    public float mCoff;
}

public class LobbySceneVisual : MonoBehaviour
{
    public List<LobbySceneLayer> mLayers = new List<LobbySceneLayer>();

    public static void SetOffset(float value)
    {
        mOffset = value;
    }

    void Update()
    {
        SetTexureOffset(mOffset);
    }

    private void SetTexureOffset(float value)
    {
        foreach (LobbySceneLayer layer in mLayers)
        {
            Rect rect = layer.mTexture.uvRect;
            rect.x = -((value * layer.mCoff) / 2048f) % 1f;
            layer.mTexture.uvRect = rect;
        }
    }

    private static float mOffset = 0.0f;
}
