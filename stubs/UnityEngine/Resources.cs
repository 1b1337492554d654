// Stand-in for the Unity engine's Resources: registered prefab builders, else a blank placeholder asset named after the path.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            // Unity loads the first asset at the path, whatever its type; this stub treats a load
            // with no type as a GameObject load.
            return Load(path, typeof(GameObject));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Prefab(path, type);
                return type == typeof(Object) || type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            string key = path + "|" + type.FullName;
            Object asset;
            if (!Engine.sAssets.TryGetValue(key, out asset))
            {
                ConstructorInfo ctor = type.IsAbstract ? null : type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                asset = ctor == null ? null : (Object)ctor.Invoke(null);
                if (asset != null)
                {
                    asset.name = AssetName(path);
                }
                Engine.sAssets[key] = asset;
            }
            return asset;
        }

        /// <summary>
        /// Unity frees assets that are no longer referenced and returns an AsyncOperation; here
        /// every asset stays cached in Engine.sAssets.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        // The template is built once and kept as an asset: it never runs and is not part of a scene.
        static GameObject Prefab(string path, Type type)
        {
            bool registered = Engine.sPrefabs.ContainsKey(path);
            string key = registered ? path : path + "|" + type.FullName;
            Object asset;
            if (Engine.sAssets.TryGetValue(key, out asset) && asset != null)
            {
                return (GameObject)asset;
            }
            GameObject prefab;
            Engine.sAssetDepth++;
            try
            {
                if (registered)
                {
                    prefab = Engine.sPrefabs[path]();
                }
                else
                {
                    prefab = new GameObject(AssetName(path));
                    if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
                    {
                        prefab.AddComponentOfType(type);
                    }
                }
            }
            finally
            {
                Engine.sAssetDepth--;
            }
            Engine.sAssets[key] = prefab;
            return prefab;
        }

        static string AssetName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
