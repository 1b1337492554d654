// Stand-in for the Unity engine's Object: names, destruction with Unity's null semantics, and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        /// <summary>
        /// DontSave is 4 here, which is the value of Unity's DontSaveInEditor; Unity's DontSave is
        /// 52.
        /// </summary>
        DontSave = 4
    }

    public class Object
    {
        internal string mName;
        internal bool mDestroyed;
        internal bool mDying;

        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && c.mGameObject != null ? c.mGameObject.mName : mName;
            }
            set
            {
                Component c = this as Component;
                if (c != null && c.mGameObject != null)
                {
                    c.mGameObject.mName = value;
                }
                else
                {
                    mName = value;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        // A destroyed object prints as "null" (AssetLoader skips callbacks of destroyed targets by it).
        public override string ToString()
        {
            return mDestroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            // Equals is plain reference equality in this stub, so a destroyed object does not
            // equal null, while in Unity Equals(null) is true for a destroyed object, as == is.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset
            // unless it is true.
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Component c = target as Component;
            GameObject go = c != null ? c.gameObject : target as GameObject;
            if (go != null)
            {
                // Any object is flagged here, even one with a parent, while Unity applies
                // DontDestroyOnLoad only to root objects and warns otherwise.
                go.mDontDestroy = true;
            }
        }

        // Copies a GameObject tree (or a Component's tree, returning the matching component) the way
        // Unity does: serialized fields are copied and references into the copied tree are remapped.
        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject;
            Component component = original as Component;
            if (source == null && component == null)
            {
                // Any other Object is copied shallowly, so arrays, lists and nested objects stay
                // shared with the original, while Unity's Instantiate copies their serialized
                // data.
                Object copy = (Object)original.MemberwiseClone();
                copy.mName = original.mName + "(Clone)";
                return copy;
            }
            if (source == null)
            {
                source = component.gameObject;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Engine.BeginBuild();
            try
            {
                GameObject clone = CloneTree(source, null, map);
                clone.mName = source.mName + "(Clone)";
                clone.transform.mLocalPosition = source.transform.position;
                clone.transform.mLocalRotation = source.transform.WorldRotation;
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component && !(pair.Key is Transform))
                    {
                        CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                    }
                }
                return component != null ? map[component] : clone;
            }
            finally
            {
                Engine.EndBuild();
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.mName);
            go.mActive = source.mActive;
            go.layer = source.layer;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            Transform from = source.transform;
            Transform to = go.transform;
            map[from] = to;
            to.mLocalPosition = from.mLocalPosition;
            to.mLocalRotation = from.mLocalRotation;
            to.mLocalScale = from.mLocalScale;
            to.Attach(parent);
            foreach (Component c in source.mComponents.ToArray())
            {
                if (!(c is Transform))
                {
                    map[c] = go.AddComponentOfType(c.GetType());
                }
            }
            foreach (Transform child in from.mChildren.ToArray())
            {
                CloneTree(child.gameObject, to, map);
            }
            return go;
        }

        static readonly Assembly sEngineAssembly = typeof(Object).Assembly;

        // Engine types copy their whole state; game types copy what Unity serializes.
        static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            Behaviour behaviour = source as Behaviour;
            if (behaviour != null)
            {
                ((Behaviour)target).mEnabled = behaviour.mEnabled;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == sEngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), true));
                    if (!engine && !serialized)
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (IsSerializable(f.FieldType))
                    {
                        f.SetValue(target, CopyValue(value, f.FieldType, map, depth));
                    }
                    else if (engine)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            return IsElement(t);
        }

        static bool IsElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.Assembly == sEngineAssembly)
            {
                return t.IsValueType;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsArray && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array from = (Array)value;
                Array to = Array.CreateInstance(element, from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    to.SetValue(CopyValue(from.GetValue(i), element, map, depth), i);
                }
                return to;
            }
            if (type.IsGenericType)
            {
                Type element = type.GetGenericArguments()[0];
                IList to = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    to.Add(CopyValue(item, element, map, depth));
                }
                return to;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Assembly == sEngineAssembly)
            {
                return value;
            }
            // Unity stops serializing nested plain classes below this depth.
            if (depth >= 7)
            {
                return null;
            }
            object copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, type, map, depth + 1);
            return copy;
        }
    }
}
