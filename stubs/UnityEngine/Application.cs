// Stand-in for the Unity engine's Application (level loading and quitting; the rest is in another part).
namespace UnityEngine
{
    public static partial class Application
    {
        public static void LoadLevel(string name)
        {
            Engine.QueueLoad(name, false);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.QueueLoad(name, false);
        }

        public static void LoadLevelAdditive(string name)
        {
            Engine.QueueLoad(name, true);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return Engine.QueueLoad(name, true);
        }

        public static void Quit()
        {
            Engine.Running = false;
        }
    }
}
