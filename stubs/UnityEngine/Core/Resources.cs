// Stand-in for Unity's UnityEngine.Resources and TextAsset. Assets come from Application.dataPath/Resources/:
// any file loads as a TextAsset (name = file name without extension); a ScriptableObject type loads from a
// .json file with JsonUtility's rules, where a field referencing another asset may hold that asset's
// Resources path as a string, and an asset loaded as an abstract type names its class in "m_Script" (as
// Unity's asset files name their script). A component type loads from a registered prefab's GameObject.
// Register(path, obj) is host API (not Unity's) for in-memory prefabs and objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static void Register(string path, Object obj) => s_Registered[Normalize(path)] = obj;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            path = Normalize(path);
            if (s_Registered.TryGetValue(path, out Object obj))
            {
                if (obj is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    obj = go.GetComponent(type);
                }
                if (type.IsInstanceOfType(obj))
                {
                    return obj;
                }
            }
            string key = path + "|" + type.FullName;
            if (s_Loaded.TryGetValue(key, out obj))
            {
                return obj;
            }
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"))
                : null;
            return file == null ? null : FromFile(file, type, key);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Normalize(path);
            var found = new List<T>();
            foreach (KeyValuePair<string, Object> pair in s_Registered)
            {
                if (pair.Value is T t && (path == "" || pair.Key.StartsWith(path + "/")))
                {
                    found.Add(t);
                }
            }
            string dir = Path.Combine(Application.dataPath, "Resources", path);
            if (Directory.Exists(dir))
            {
                string root = Path.Combine(Application.dataPath, "Resources");
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                    if (Load(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length), typeof(T)) is T t && !found.Contains(t))
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }

        static Object FromFile(string file, Type type, string key)
        {
            Object obj;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                string json = File.ReadAllText(file);
                if (type.IsAbstract)
                {
                    string script = (string)Newtonsoft.Json.Linq.JObject.Parse(json)["m_Script"];
                    type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.Name == script && type.IsAssignableFrom(t) && !t.IsAbstract);
                    if (type == null)
                    {
                        return null;
                    }
                }
                obj = ScriptableObject.CreateInstance(type);
                obj.name = Path.GetFileNameWithoutExtension(file);
                s_Loaded[key] = obj;
                JsonUtility.Read(json, type, obj, JsonUtility.s_AssetSettings);
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                // Any extension becomes a TextAsset here, while Unity makes TextAssets only from
                // text-type files such as .txt, .json, .bytes or .csv and imports images or audio
                // as their own asset types.
                obj = new TextAsset(File.ReadAllBytes(file));
            }
            else
            {
                return null;
            }
            obj.name = Path.GetFileNameWithoutExtension(file);
            s_Loaded[key] = obj;
            return obj;
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        internal static void Reset()
        {
            s_Registered.Clear();
            s_Loaded.Clear();
        }
    }
}
