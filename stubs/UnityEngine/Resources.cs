// Stand-in for UnityEngine.Resources: loads from a folder of the run (env ELRENEX_RESOURCES, else <data>/Resources):
// text and binary files as TextAsset, .png/.jpg as Texture2D (or Sprite), a ScriptableObject from a .json/.asset file of
// its fields; an asset the host registers under its resource path (as a built player holds its Resources folder) comes
// first; a prefab that is not there is a blank object, anything else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static string Root
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("ELRENEX_RESOURCES");
                return string.IsNullOrEmpty(env) ? Path.Combine(Application.Root, "Resources") : Path.GetFullPath(env);
            }
        }

        static IEnumerable<string> Files(string path, bool folder)
        {
            var root = Root;
            if (!Directory.Exists(root)) return Enumerable.Empty<string>();
            var full = Path.Combine(root, path ?? "");
            if (folder) return Directory.Exists(full) ? Directory.GetFiles(full).OrderBy(f => f) : Enumerable.Empty<string>();
            var dir = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name).OrderBy(f => f);
        }

        static Object LoadFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            Object o = null;
            if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var tex = new Texture2D(2, 2);
                if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
                o = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && (ext == ".json" || ext == ".asset"))
            {
                // a ScriptableObject asset is kept as a JSON file of its serialized fields
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                o = so;
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset(File.ReadAllBytes(file));
            if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }

        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

        /// <summary>The host's asset for a resource path (a prefab it builds), as the player's Resources folder holds it.</summary>
        public static void Register(string path, Object asset) => s_Registered[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
            => (s_Registered.TryGetValue(path ?? "", out var asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null)
               ?? Files(path, false).Select(f => LoadFile(f, systemTypeInstance)).FirstOrDefault(o => o != null)
               ?? (systemTypeInstance == typeof(GameObject) ? Placeholder(path) : null);

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
            => Files(path, true).Select(f => LoadFile(f, systemTypeInstance)).Where(o => o != null).ToArray();

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest req = null;
            req = new ResourceRequest(() => { req.m_Asset = Load(path, type); return true; });
            return req;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(() => true);
        public static void UnloadAsset(Object assetToUnload) { }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);

        /// <summary>A prefab (art) the run does not hold: a blank object kept across scenes, as a missing asset is.</summary>
        static GameObject Placeholder(string path)
        {
            var prefab = new GameObject(Path.GetFileName(path));
            Object.DontDestroyOnLoad(prefab);
            return prefab;
        }
    }
}
