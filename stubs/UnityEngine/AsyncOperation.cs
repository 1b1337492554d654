// Stand-in for the Unity engine's AsyncOperation: a pending level load, held at 0.9 while activation is not allowed.
namespace UnityEngine
{
    public class AsyncOperation
    {
        internal string mLevel;
        internal bool mAdditive;

        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;
    }
}
