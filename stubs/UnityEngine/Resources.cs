// Stand-in for the Unity engine: Resources.Load, TextAsset and ScriptableObject (text from Resources/ beside the program; art is a blank placeholder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        // Assets handed out so far (or put in place by EngineHost.AddResource), by path and type.
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var known) && known && type.IsInstanceOfType(known)) return known;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var text = ReadText(path);
                if (text != null) return text;
                if (type == typeof(TextAsset)) return null;
            }
            // Unity's Resources.Load returns null when no asset exists at the path. This stub
            // instead builds and caches a placeholder: an empty prefab GameObject for Object or
            // GameObject, otherwise a new instance of the type, named after the file.
            Object asset;
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                asset = EngineHost.MakePrefab(new GameObject(Path.GetFileName(path)));
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
            }
            assets[path] = asset;
            return asset;
        }

        static TextAsset ReadText(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset { name = Path.GetFileName(path), text = Encoding.UTF8.GetString(File.ReadAllBytes(file)) };
        }

        internal static void Clear() { assets.Clear(); }
    }
}
