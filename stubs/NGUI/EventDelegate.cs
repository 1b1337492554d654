// Stand-in for NGUI's EventDelegate: a callback kept as target and method name, so a copied object calls its own copy.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    Callback mCallback;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        mCallback = call;
        mTarget = call.Target as MonoBehaviour;
        if (mTarget != null)
        {
            mMethodName = call.Method.Name;
        }
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>
    /// A delegate on a component is looked up again by name on the stored target, so one copied
    /// with its object calls the copy; the method may be private and take no arguments.
    /// </summary>
    public bool Execute()
    {
        if (mCallback == null && mTarget != null)
        {
            for (Type t = mTarget.GetType(); t != null && mCallback == null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && m.ReturnType == typeof(void))
                {
                    mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
                }
            }
        }
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    /// <summary>
    /// Runs every delegate in order; one-shot ones are removed after their call. The list may
    /// change while it runs.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                del.Execute();
                if (i >= list.Count)
                {
                    break;
                }
                if (list[i] != del)
                {
                    continue;
                }
                if (del.oneShot)
                {
                    list.RemoveAt(i);
                    continue;
                }
            }
            ++i;
        }
    }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        Add(list, new EventDelegate(callback), false);
    }

    public static void Add(List<EventDelegate> list, EventDelegate del, bool oneShot)
    {
        del.oneShot = oneShot;
        list.Add(del);
    }
}
