// Stand-in for the Unity engine's Input: nothing is pressed unless the start sets it.
// Scheme: the start calls the stand-in-only setters between frames. A key press (SetKeyDown) or a
// mouse button change (SetMouseButton) is stamped with the next frame (Time.frameCount + 1), and
// GetKeyDown / GetMouseButtonDown / GetMouseButtonUp are true only while Time.frameCount equals that
// stamp, i.e. during exactly the next frame. Held buttons, axes, mouse position, touches and
// acceleration keep the last value set.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Dictionary<KeyCode, int> sKeyDownFrames = new Dictionary<KeyCode, int>();
        private static Dictionary<string, float> sAxes = new Dictionary<string, float>();
        private static bool[] sMouseHeld = new bool[3];
        private static int[] sMouseDownFrames = { -1, -1, -1 };
        private static int[] sMouseUpFrames = { -1, -1, -1 };
        private static Vector3 sMousePosition = Vector3.zero;
        private static Touch[] sTouches = new Touch[0];
        private static Vector3 sAcceleration = Vector3.zero;

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            return sKeyDownFrames.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return sAxes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool GetMouseButton(int button) { return sMouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return sMouseDownFrames[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return sMouseUpFrames[button] == Time.frameCount; }

        public static Vector3 mousePosition { get { return sMousePosition; } }
        public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
        public static Vector3 acceleration { get { return sAcceleration; } }

        // Stand-in only: the key counts as pressed down during the next frame.
        public static void SetKeyDown(KeyCode key)
        {
            sKeyDownFrames[key] = Time.frameCount + 1;
        }

        // Stand-in only: the axis keeps this value until set again.
        public static void SetAxis(string axisName, float value)
        {
            sAxes[axisName] = value;
        }

        // Stand-in only: press or release a mouse button; Down/Up report it during the next frame.
        public static void SetMouseButton(int button, bool pressed)
        {
            if (sMouseHeld[button] == pressed)
            {
                return;
            }
            sMouseHeld[button] = pressed;
            if (pressed)
            {
                sMouseDownFrames[button] = Time.frameCount + 1;
            }
            else
            {
                sMouseUpFrames[button] = Time.frameCount + 1;
            }
        }

        // Stand-in only: screen pixels, origin bottom left.
        public static void SetMousePosition(Vector3 position)
        {
            sMousePosition = position;
        }

        // Stand-in only: the touches reported every frame until set again.
        public static void SetTouches(params Touch[] current)
        {
            sTouches = current ?? new Touch[0];
        }

        // Stand-in only.
        public static void SetAcceleration(Vector3 value)
        {
            sAcceleration = value;
        }

        // Stand-in only: nothing pressed, for a fresh engine state.
        public static void Reset()
        {
            sKeyDownFrames.Clear();
            sAxes.Clear();
            sMouseHeld = new bool[3];
            sMouseDownFrames = new int[] { -1, -1, -1 };
            sMouseUpFrames = new int[] { -1, -1, -1 };
            sMousePosition = Vector3.zero;
            sTouches = new Touch[0];
            sAcceleration = Vector3.zero;
        }
    }
}
