// Stand-in for UnityEngine.Resources (Unity engine): no asset files here, so Load gives a blank placeholder of the asked type (cached per path), LoadAll gives none; FindObjectsOfTypeAll lists live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Load keeps each placeholder in a static cache keyed by type name and path until ClearCache,
    /// or until the cached object reads as null. A type that no branch can build gives null, which
    /// is not cached.
    /// </summary>
    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        // Non-generic Load: the game only reads textures this way, so the placeholder is a blank Texture2D.
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null)
            {
                return null;
            }
            string key = systemTypeInstance.FullName + "|" + path;
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset) && asset != null)
            {
                return asset;
            }
            asset = CreatePlaceholder(path, systemTypeInstance);
            if ((object)asset != null)
            {
                s_Loaded[key] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<Object> found = Runtime.FindAllObjects(typeof(T));
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Runtime.FindAllObjects(type).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing and keeps the Load cache, unlike Unity, which frees assets that
            // nothing references.
            return new AsyncOperation();
        }

        internal static void ClearCache()
        {
            s_Loaded.Clear();
        }

        private static Object CreatePlaceholder(string path, Type type)
        {
            string assetName = path;
            int slash = path.LastIndexOf('/');
            if (slash >= 0)
            {
                assetName = path.Substring(slash + 1);
            }
            Object asset = null;
            if (type == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
            }
            else if (type.IsAssignableFrom(typeof(Texture2D)))
            {
                asset = new Texture2D(1, 1);
            }
            else if (type == typeof(GameObject))
            {
                asset = EngineHost.CreatePrefab(assetName);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = EngineHost.CreatePrefab(assetName);
                Component component = prefab.AddComponent(type);
                if ((object)component == null)
                {
                    Runtime.DestroyNow(prefab);
                    return null;
                }
                return component;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract)
                {
                    return null;
                }
                asset = ScriptableObject.CreateInstance(type);
            }
            else if (type == typeof(Material))
            {
                asset = new Material((Shader)null);
            }
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                try
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            if ((object)asset != null)
            {
                asset.name = assetName;
            }
            return asset;
        }
    }
}
