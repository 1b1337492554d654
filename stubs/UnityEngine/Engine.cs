// Stand-in only, not a Unity API: the player loop that the start and the tests drive (scenes, prefabs, frames, lifecycle messages).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        internal static Dictionary<string, Func<GameObject>> sPrefabs = new Dictionary<string, Func<GameObject>>();
        internal static Dictionary<string, Object> sAssets = new Dictionary<string, Object>();
        internal static List<GameObject> sObjects = new List<GameObject>();
        internal static List<Behaviour> sBehaviours = new List<Behaviour>();
        static List<Object> sDestroyQueue = new List<Object>();
        static List<AsyncOperation> sLoads = new List<AsyncOperation>();
        static List<Behaviour> sDeferred = new List<Behaviour>();
        static Dictionary<Type, Dictionary<string, MethodInfo[]>> sMethods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
        static int sBuildDepth;
        internal static int sAssetDepth;
        internal static GameObject sConstructing;

        public static void RegisterScene(string name, Action build)
        {
            sScenes[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            sPrefabs[path] = build;
        }

        public static bool Running { get; internal set; } = true;

        public static IEnumerable<GameObject> AllObjects
        {
            get { return sObjects.ToArray(); }
        }

        // One frame: Start for behaviours not yet started, Update, LateUpdate, then destroys and level loads.
        // Behaviours added during the frame join from the next frame on.
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Behaviour[] frame = sBehaviours.ToArray();
            foreach (Behaviour b in frame)
            {
                if (b.mLive && !b.mStarted)
                {
                    b.mStarted = true;
                    Call(b, "Start");
                }
            }
            // Each frame sends only Start, Update and LateUpdate. Step never sends FixedUpdate or
            // OnGUI, which Unity's loop also calls.
            foreach (Behaviour b in frame)
            {
                if (b.mLive && b.mStarted)
                {
                    Call(b, "Update");
                }
            }
            foreach (Behaviour b in frame)
            {
                if (b.mLive && b.mStarted)
                {
                    Call(b, "LateUpdate");
                }
            }
            FlushDestroyed();
            foreach (AsyncOperation op in sLoads.ToArray())
            {
                if (op.allowSceneActivation)
                {
                    sLoads.Remove(op);
                    Load(op);
                    FlushDestroyed();
                }
            }
        }

        public static void Reset()
        {
            sBuildDepth = 0;
            sAssetDepth = 0;
            foreach (GameObject go in sObjects.ToArray())
            {
                if (ReferenceEquals(go.transform.mParent, null))
                {
                    DestroyNow(go);
                }
            }
            Input.Reset();
            sScenes.Clear();
            sPrefabs.Clear();
            sAssets.Clear();
            sObjects.Clear();
            sBehaviours.Clear();
            sDestroyQueue.Clear();
            sLoads.Clear();
            sDeferred.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Running = true;
        }

        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation();
            op.mLevel = name;
            op.mAdditive = additive;
            // Progress is 0.9 at once, and the level is built whole at the end of the next Step
            // that finds allowSceneActivation set. Unity instead raises progress bit by bit while
            // it loads in the background.
            op.progress = 0.9f;
            sLoads.Add(op);
            return op;
        }

        static void Load(AsyncOperation op)
        {
            Action build;
            if (!sScenes.TryGetValue(op.mLevel, out build))
            {
                Console.Error.WriteLine("Level '" + op.mLevel + "' couldn't be loaded because it is not registered.");
                return;
            }
            if (!op.mAdditive)
            {
                foreach (GameObject go in sObjects.ToArray())
                {
                    if (ReferenceEquals(go.transform.mParent, null) && !go.mDontDestroy)
                    {
                        DestroyNow(go);
                    }
                }
            }
            BeginBuild();
            try
            {
                build();
            }
            finally
            {
                EndBuild();
            }
            op.progress = 1f;
            op.isDone = true;
        }

        // While a scene builder or Instantiate fills in objects, Awake and OnEnable wait until it is done,
        // as Unity calls them only after an object's values are loaded.
        internal static void BeginBuild()
        {
            sBuildDepth++;
        }

        internal static void EndBuild()
        {
            if (--sBuildDepth > 0)
            {
                return;
            }
            Behaviour[] deferred = sDeferred.ToArray();
            sDeferred.Clear();
            foreach (Behaviour b in deferred)
            {
                b.mDeferred = false;
                Refresh(b);
            }
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its enabled flag and its object's activity.
        internal static void Refresh(Behaviour b)
        {
            GameObject go = b.mGameObject;
            if (go == null || go.mAsset || b.mDying || go.mDying || b.mDestroyed)
            {
                return;
            }
            if (sBuildDepth > 0)
            {
                if (!b.mDeferred)
                {
                    b.mDeferred = true;
                    sDeferred.Add(b);
                }
                return;
            }
            if (!go.activeInHierarchy)
            {
                if (b.mLive)
                {
                    b.mLive = false;
                    Call(b, "OnDisable");
                }
                return;
            }
            if (!b.mAwoken)
            {
                b.mAwoken = true;
                Call(b, "Awake");
                if (b.mDying || b.mDestroyed || !go.activeInHierarchy)
                {
                    return;
                }
            }
            if (b.mEnabled != b.mLive)
            {
                b.mLive = b.mEnabled;
                Call(b, b.mLive ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    Refresh(b);
                }
            }
            foreach (Transform child in go.transform.mChildren.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!sDestroyQueue.Contains(obj))
            {
                sDestroyQueue.Add(obj);
            }
        }

        static void FlushDestroyed()
        {
            while (sDestroyQueue.Count > 0)
            {
                Object obj = sDestroyQueue[0];
                sDestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // OnDisable for what is live, then OnDestroy for what was awoken, then the objects are gone.
        internal static void DestroyNow(Object obj)
        {
            if (obj.mDestroyed || obj.mDying)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            // A Transform is skipped without a word, where Unity refuses with an error that tells
            // the caller to destroy the game object instead.
            if (component is Transform)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            List<Component> parts = new List<Component>();
            if (go != null)
            {
                Gather(go, tree, parts);
            }
            else if (component != null)
            {
                parts.Add(component);
            }
            obj.mDying = true;
            foreach (GameObject g in tree)
            {
                g.mDying = true;
            }
            foreach (Component c in parts)
            {
                c.mDying = true;
                Behaviour b = c as Behaviour;
                if (b != null && b.mLive)
                {
                    b.mLive = false;
                    Call(b, "OnDisable");
                }
            }
            foreach (Component c in parts)
            {
                Behaviour b = c as Behaviour;
                if (b != null && b.mAwoken)
                {
                    Call(b, "OnDestroy");
                }
            }
            if (go != null)
            {
                go.transform.Attach(null);
            }
            else if (component != null && component.mGameObject != null)
            {
                component.mGameObject.mComponents.Remove(component);
            }
            foreach (GameObject g in tree)
            {
                g.mDestroyed = true;
                sObjects.Remove(g);
            }
            foreach (Component c in parts)
            {
                c.mDestroyed = true;
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    sBehaviours.Remove(b);
                }
            }
            obj.mDestroyed = true;
        }

        static void Gather(GameObject go, List<GameObject> tree, List<Component> parts)
        {
            tree.Add(go);
            parts.AddRange(go.mComponents);
            foreach (Transform child in go.transform.mChildren)
            {
                Gather(child.gameObject, tree, parts);
            }
        }

        // Messages are found by name on the behaviour's class and its bases, private ones included.
        static MethodInfo[] Methods(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!sMethods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                sMethods[type] = byName;
            }
            MethodInfo[] methods;
            if (!byName.TryGetValue(name, out methods))
            {
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                        {
                            found.Add(m);
                        }
                    }
                }
                methods = found.ToArray();
                byName[name] = methods;
            }
            return methods;
        }

        static void Call(Behaviour b, string name)
        {
            foreach (MethodInfo m in Methods(b.GetType(), name))
            {
                if (m.GetParameters().Length == 0)
                {
                    // The return value is dropped, so a Start written as an IEnumerator only has
                    // its enumerator made and its body never runs, unlike Unity, which runs it as
                    // a coroutine.
                    Invoke(m, b, null);
                    return;
                }
            }
        }

        static void Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException.ToString());
            }
        }

        // Calls the named method on every MonoBehaviour of an active object, with the value if it takes one.
        internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.mDestroyed)
                    {
                        continue;
                    }
                    MethodInfo chosen = null;
                    foreach (MethodInfo m in Methods(c.GetType(), name))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
                        {
                            chosen = m;
                            break;
                        }
                        if (chosen == null && (ps.Length == 0 || value == null))
                        {
                            chosen = m;
                        }
                    }
                    if (chosen != null)
                    {
                        received = true;
                        Invoke(chosen, c, chosen.GetParameters().Length == 0 ? null : new object[] { value });
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Console.Error.WriteLine("SendMessage " + name + " has no receiver!");
            }
        }
    }
}
