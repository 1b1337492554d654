/*
 * Declares the motion and release delegates and a gesture interface giving positions, an offset
 * and a release event.
 */
using UnityEngine;

public delegate void MotionHandler(Vector3 deltaSpeed);
public delegate void GestureReleaseHandler();

public interface Gesture
{
    event GestureReleaseHandler GestureRelease;

    Vector2 Position { get; }

    Vector2 DeltaPosition { get; }

    Vector2 Offset { get; }
}
