/*
 * Exposes the most recently awakened T through the static Instance field.
 */
using UnityEngine;

public class SingletonMonoBehavior<T> : MonoBehaviour where T : SingletonMonoBehavior<T>, new()
{
    public static T Instance = null;

    protected void Awake()
    {
        SingletonMonoBehavior<T>.Instance = this as T;
    }
}
