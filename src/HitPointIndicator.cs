/*
 * Base for life displays: subclasses set maximum and current life, and may show a name.
 */
using UnityEngine;

public abstract class HitPointIndicator : MonoBehaviour
{
    public abstract void SetMaxLife(uint maxLife);
    public abstract void SetLife(uint life);

    public virtual void SetName(string name) { }
}
