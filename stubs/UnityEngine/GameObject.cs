// Stand-in for the Unity engine's GameObject: active state, layer, components and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal List<Component> mComponents = new List<Component>();
        internal bool mActive = true;
        internal bool mAsset;
        internal bool mDontDestroy;
        Transform mTransform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            mName = name;
            mAsset = Engine.sAssetDepth > 0;
            mTransform = (Transform)AddComponentOfType(typeof(Transform));
            if (!mAsset)
            {
                Engine.sObjects.Add(this);
            }
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponentOfType(t);
            }
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity accepts only 0 to 31 and
        /// reports an error for other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return mActive; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = mTransform.mParent;
                return mActive && (ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (mActive == value)
            {
                return;
            }
            mActive = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponentOfType(typeof(T));
        }

        internal Component AddComponentOfType(Type type)
        {
            GameObject previous = Engine.sConstructing;
            Engine.sConstructing = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                Engine.sConstructing = previous;
            }
            c.mGameObject = this;
            mComponents.Add(c);
            Behaviour b = c as Behaviour;
            if (b != null && !mAsset)
            {
                Engine.sBehaviours.Add(b);
                Engine.Refresh(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<Component> found = new List<Component>();
            Collect(typeof(T), true, false, found);
            return ToArray<T>(found);
        }

        public T GetComponentInChildren<T>()
        {
            List<Component> found = new List<Component>();
            Collect(typeof(T), activeInHierarchy, true, found);
            return found.Count > 0 ? (T)(object)found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return ToArray<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            Collect(type, includeInactive || activeInHierarchy, true, found, includeInactive);
            return found.ToArray();
        }

        // Depth-first over this object (and its children when deep), skipping inactive objects unless asked.
        void Collect(Type type, bool visit, bool deep, List<Component> found, bool includeInactive = false)
        {
            if (!visit)
            {
                return;
            }
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    found.Add(c);
                }
            }
            if (deep)
            {
                foreach (Transform child in mTransform.mChildren)
                {
                    child.gameObject.Collect(type, includeInactive || child.gameObject.mActive, true, found, includeInactive);
                }
            }
        }

        static T[] ToArray<T>(ICollection<Component> found)
        {
            T[] result = new T[found.Count];
            int i = 0;
            foreach (Component c in found)
            {
                result[i++] = (T)(object)c;
            }
            return result;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.SendMessage(this, methodName, value, options);
        }
    }
}
