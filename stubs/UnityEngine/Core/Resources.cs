// Stand-in for UnityEngine's Resources, ScriptableObject and TextAsset. Assets are files under Resources.Root:
// <path>.json for ScriptableObjects and prefabs in their plainest form, any other file as a TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.SendAwakeAndEnable();
            return so;
        }

        internal void SendAwakeAndEnable()
        {
            foreach (string message in new[] { "Awake", "OnEnable" })
            {
                for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null)
                    {
                        m.Invoke(this, null);
                        break;
                    }
                }
            }
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text => new StreamReader(new MemoryStream(_bytes), true).ReadToEnd();

        public byte[] bytes => _bytes;

        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            bool wantsComponent = typeof(Component).IsAssignableFrom(type);
            string key = type == typeof(TextAsset) ? path + "|text" : path;
            if (!s_cache.TryGetValue(key, out Object asset))
            {
                asset = ReadAsset(path, type);
                if (asset != null)
                {
                    s_cache[key] = asset;
                }
            }
            if (asset is GameObject go && wantsComponent)
            {
                return go.GetComponent(type);
            }
            if (asset != null && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            // Unlike Unity, which returns null when no asset exists at the path, a request for
            // another engine Object type from this assembly (not a GameObject, Component,
            // ScriptableObject or TextAsset) with no matching file still gets a blank object named
            // after the last path segment, cached per path and type so repeat loads return the
            // same one.
            if (IsArt(type))
            {
                key = path + "|" + type.FullName;
                if (!s_cache.TryGetValue(key, out asset))
                {
                    asset = Blank(type, Path.GetFileName(path));
                    s_cache[key] = asset;
                }
                return asset;
            }
            return null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            IEnumerable<GameObject> gameObjects = GameObject.s_live.Concat(s_cache.Values.OfType<GameObject>().SelectMany(g => g.Subtree(true)));
            IEnumerable<Object> all = gameObjects.SelectMany(g => new Object[] { g }.Concat(g._components))
                .Concat(s_cache.Values.Where(o => !(o is GameObject)));
            return all.Where(o => !o._destroyed && type.IsInstanceOfType(o)).Distinct().ToArray();
        }

        internal static void ClearCache() => s_cache.Clear();

        private static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly && t != typeof(Object) && t != typeof(GameObject)
                && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && t != typeof(TextAsset);
        }

        internal static Type Concrete(Type t)
        {
            if (!t.IsAbstract)
            {
                return t;
            }
            return t.Assembly.GetTypes().Where(x => !x.IsAbstract && !x.ContainsGenericParameters && t.IsAssignableFrom(x))
                .OrderBy(x => x.Name, StringComparer.Ordinal).FirstOrDefault() ?? t;
        }

        internal static Object Blank(Type t, string name)
        {
            Type c = Concrete(t);
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(c))
            {
                o = ScriptableObject.CreateInstance(c);
            }
            else
            {
                try
                {
                    o = (Object)Activator.CreateInstance(c, true);
                }
                catch (MissingMethodException)
                {
                    o = (Object)RuntimeHelpers.GetUninitializedObject(c);
                }
            }
            o.name = name;
            return o;
        }

        private static Object ReadAsset(string path, Type type)
        {
            string file = Path.Combine(Root, path + ".json");
            // A .json file is parsed as a serialized asset or prefab unless a TextAsset is asked
            // for, whereas in Unity a .json file under Resources is imported as a TextAsset.
            if (type != typeof(TextAsset) && File.Exists(file))
            {
                JObject json = JObject.Parse(File.ReadAllText(file));
                Type assetType = json["$type"] != null ? FindType((string)json["$type"]) : type;
                bool isPrefab = assetType == typeof(GameObject) || typeof(Component).IsAssignableFrom(assetType)
                    || (assetType == typeof(Object) && (json["components"] != null || json["children"] != null));
                if (isPrefab)
                {
                    return BuildPrefab(json, Path.GetFileName(path));
                }
                Object asset = Blank(assetType, Path.GetFileName(path));
                s_cache[path] = asset;
                Populate(asset, json, null);
                (asset as ScriptableObject)?.SendAwakeAndEnable();
                return asset;
            }
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!type.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir))
            {
                return null;
            }
            string other = Directory.GetFiles(dir, Path.GetFileName(path) + ".*")
                .OrderBy(f => f.EndsWith(".json") ? 1 : 0).FirstOrDefault();
            return other == null ? null : new TextAsset(File.ReadAllBytes(other)) { name = Path.GetFileName(path) };
        }

        internal static Type FindType(string name)
        {
            if (!s_types.TryGetValue(name, out Type found))
            {
                found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.FullName == name) ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => t.Name == name && typeof(Object).IsAssignableFrom(t))
                    ?? throw new InvalidDataException("Unknown asset type '" + name + "'.");
                s_types[name] = found;
            }
            return found;
        }

        private static GameObject BuildPrefab(JObject json, string defaultName)
        {
            bool previous = GameObject.s_assetMode;
            GameObject.s_assetMode = true;
            try
            {
                var pending = new List<(Component, JObject)>();
                GameObject root = BuildNode(json, null, pending, defaultName);
                foreach (var (component, data) in pending)
                {
                    Populate(component, data, root);
                }
                return root;
            }
            finally
            {
                GameObject.s_assetMode = previous;
            }
        }

        private static GameObject BuildNode(JObject json, GameObject parent, List<(Component, JObject)> pending, string defaultName)
        {
            var go = new GameObject((string)json["name"] ?? defaultName);
            go._activeSelf = (bool?)json["active"] ?? true;
            go.layer = (int?)json["layer"] ?? 0;
            go.tag = (string)json["tag"] ?? "Untagged";
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            foreach (JObject c in json["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                pending.Add((go.AddComponentRaw(FindType((string)c["$type"])), c));
            }
            foreach (JObject child in json["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                BuildNode(child, go, pending, "GameObject");
            }
            return go;
        }

        // Fills fields by name (public and [SerializeField], or a former name); engine types also take settable properties.
        private static void Populate(object target, JObject json, GameObject prefabRoot)
        {
            Type type = target.GetType();
            foreach (JProperty prop in json.Properties())
            {
                if (prop.Name.StartsWith("$"))
                {
                    continue;
                }
                FieldInfo field = Object.AllFields(type).FirstOrDefault(f => (Object.IsSerialized(f) || f.DeclaringType.Assembly == typeof(Object).Assembly && !f.IsStatic) && (f.Name == prop.Name
                    || f.GetCustomAttributes<FormerlySerializedAsAttribute>().Any(a => a.oldName == prop.Name)));
                if (field != null)
                {
                    field.SetValue(target, ReadValue(prop.Value, field.FieldType, prefabRoot));
                    continue;
                }
                PropertyInfo property = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && property.CanWrite && property.DeclaringType.Assembly == typeof(Object).Assembly)
                {
                    property.SetValue(target, ReadValue(prop.Value, property.PropertyType, prefabRoot));
                }
            }
            // as with Unity's serializer, a serialized string, array or list that the asset leaves out reads back
            // empty, not null
            foreach (FieldInfo field in Object.AllFields(type).Where(f => Object.IsSerialized(f) && f.GetValue(target) == null))
            {
                Type t = field.FieldType;
                bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
                if (t == typeof(string) || t.IsArray || list)
                {
                    field.SetValue(target, t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
                }
            }
        }

        private static object ReadValue(JToken token, Type type, GameObject prefabRoot)
        {
            if (token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (token is JObject inline)
                {
                    if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                    {
                        GameObject go = BuildPrefab(inline, "GameObject");
                        return type == typeof(GameObject) ? go : go.GetComponent(type);
                    }
                    Object asset = Blank(inline["$type"] != null ? FindType((string)inline["$type"]) : type, "");
                    Populate(asset, inline, prefabRoot);
                    (asset as ScriptableObject)?.SendAwakeAndEnable();
                    return asset;
                }
                string reference = (string)token;
                if (prefabRoot != null && (reference == "." || reference.StartsWith("./")))
                {
                    Transform t = reference == "." ? prefabRoot.transform : prefabRoot.transform.Find(reference.Substring(2));
                    return t == null ? null : type == typeof(GameObject) ? t.gameObject : (object)t.gameObject.GetComponent(type);
                }
                return Load(reference, type);
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
            }
            if (type.IsArray && token is JArray items)
            {
                Type element = type.GetElementType();
                var array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ReadValue(items[i], element, prefabRoot), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && token is JArray listItems)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in listItems)
                {
                    list.Add(ReadValue(item, type.GetGenericArguments()[0], prefabRoot));
                }
                return list;
            }
            if (token is JObject obj && !type.IsPrimitive && type.Namespace?.StartsWith("System") != true)
            {
                object value;
                try
                {
                    value = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    value = RuntimeHelpers.GetUninitializedObject(type);
                }
                Populate(value, obj, prefabRoot);
                return value;
            }
            return token.ToObject(type);
        }
    }
}
