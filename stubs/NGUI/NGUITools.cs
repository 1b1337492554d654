// Stand-in for NGUI's helpers NGUITools, Localization, RealTime and BetterList: only what the game calls.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Nothing is heard in the stand-in, so no AudioSource is made.
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip)
    {
        return null;
    }

    public static void SetActive(GameObject go, bool state)
    {
        go.SetActive(state);
    }

    /// <summary>
    /// The component on the object itself or on its nearest parent that has one.
    /// </summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }
}

public static class Localization
{
    public static string[] knownLanguages;

    public static string language;
}

public static class RealTime
{
    /// <summary>
    /// Frame time that ignores Time.timeScale.
    /// </summary>
    public static float deltaTime
    {
        get { return Time.unscaledDeltaTime; }
    }
}

public class BetterList<T>
{
    List<T> mItems = new List<T>();

    public int size
    {
        get { return mItems.Count; }
    }

    public void Add(T item)
    {
        mItems.Add(item);
    }
}
