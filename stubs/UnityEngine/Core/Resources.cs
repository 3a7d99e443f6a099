// Stand-in for the Unity engine: Resources, reading the Resources folder beside the running assembly.
// <path>.json/.txt/.bytes make a TextAsset, <path>.prefab a prefab (UnityStandIn.Prefabs), <path>.asset a
// ScriptableObject's or an animator controller's fields as JSON (an object reference given as a string is the Resources path of the object); art is a blank placeholder named after the path, given the fields
// its <path>.asset holds, if any (a material's shader); a GameObject with no prefab file is a blank placeholder object.
using System;
using System.Collections.Generic;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };

        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void Reset() { loaded.Clear(); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            if (loaded.TryGetValue((path, type), out Object cached) && cached != null) return cached;
            Object asset = Find(path, type);
            if (asset != null) loaded[(path, type)] = asset;
            return asset;
        }

        static string File(string path, string extension)
        {
            string file = Path.Combine(Folder, path + extension);
            return System.IO.File.Exists(file) ? file : null;
        }

        static Object Find(string path, Type type)
        {
            string name = Path.GetFileName(path);
            string prefab = File(path, ".prefab");
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject root = prefab != null ? Prefabs.Build(name, System.IO.File.ReadAllLines(prefab)) : null;
                if (typeof(Component).IsAssignableFrom(type)) return root?.GetComponent(type);
                if (root != null || type == typeof(GameObject)) return root ?? new GameObject(name, Engine.PrefabScene);
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
                foreach (string extension in TextExtensions)
                {
                    string file = File(path, extension);
                    if (file != null) return new TextAsset(System.IO.File.ReadAllBytes(file)) { name = name };
                }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(RuntimeAnimatorController).IsAssignableFrom(type))
            {
                string file = File(path, ".asset");
                if (file == null) return null;
                Object asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(file), asset);
                return asset;
            }
            if (type == typeof(Object)) return new GameObject(name, Engine.PrefabScene);
            if (type == typeof(TextAsset) || type.IsAbstract) return null;
            Object art = (Object)Activator.CreateInstance(type, true);
            art.name = name;
            string fields = File(path, ".asset");
            if (fields != null) JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(fields), art);
            return art;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(loaded))
                if (ReferenceEquals(pair.Value, assetToUnload)) loaded.Remove(pair.Key);
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
