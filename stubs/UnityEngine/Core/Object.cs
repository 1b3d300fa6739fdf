// Stand-in for UnityEngine.Object: identity, Unity's null semantics, Destroy at the end of the frame,
// FindObjectOfType(s) over live objects and Instantiate (hierarchy clone with references re-pointed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        internal static readonly List<(Object obj, float time)> s_pendingDestroy = new List<(Object, float)>();

        private readonly int _instanceId = ++s_nextId;
        private string _name = "";
        internal bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDead(this);

        public override int GetHashCode() => _instanceId;

        internal static bool IsDead(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aDead = IsDead(a);
            bool bDead = IsDead(b);
            if (aDead || bDead)
            {
                return aDead && bDead;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsDead(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsDead(obj))
            {
                return;
            }
            s_pendingDestroy.Add((obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Given a child object, this moves its root, and so the whole hierarchy, to the
                // DontDestroyOnLoad scene; Unity instead leaves a non-root GameObject in place and
                // logs a warning that DontDestroyOnLoad only works for root objects.
                go.transform.root.gameObject._scene = SceneManagement.SceneManager.DontDestroyScene;
            }
        }

        internal static void ProcessPendingDestroys()
        {
            float now = Time.time;
            var due = s_pendingDestroy.Where(p => p.time <= now).ToList();
            s_pendingDestroy.RemoveAll(p => p.time <= now);
            foreach (var p in due)
            {
                DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsDead(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }
            else if (obj is Transform tr)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                // Other objects, such as ScriptableObjects, are only flagged as destroyed here;
                // Unity also sends OnDisable and OnDestroy to a ScriptableObject when it is
                // destroyed.
                obj._destroyed = true;
            }
        }

        /// <summary>
        /// Unlike Unity, whose generic form requires T to derive from Object, any T is accepted
        /// here, so an interface type also finds matching GameObjects and components.
        /// </summary>
        public static T FindObjectOfType<T>()
        {
            foreach (object o in FindLive(typeof(T)))
            {
                return (T)o;
            }
            return default;
        }

        public static T[] FindObjectsOfType<T>() => FindLive(typeof(T)).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type) => FindLive(type).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type) => FindLive(type).ToArray();

        private static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject go in GameObject.s_live.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, (position, rotation));
        }

        public static Object Instantiate(Object original) => Clone(original, null, false, null);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            return Clone(original, parent, worldPositionStays, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, (position, rotation));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, false, (position, rotation));
        }

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (IsDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy._destroyed = false;
                typeof(Object).GetField(nameof(_instanceId), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, ++s_nextId);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    so.SendAwakeAndEnable();
                }
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            GameObject cloneRoot;
            using (GameObject.DeferActivation())
            {
                cloneRoot = CloneTree(sourceGo, map, pairs);
                foreach (var (src, dst) in pairs)
                {
                    CopyFields(src, dst, map, false);
                }
                cloneRoot.name = sourceGo.name + "(Clone)";
                Transform t = cloneRoot.transform;
                if (pose.HasValue)
                {
                    if (parent != null)
                    {
                        t.SetParent(parent, false);
                    }
                    t.position = pose.Value.pos;
                    t.rotation = pose.Value.rot;
                }
                else if (parent != null)
                {
                    t.SetParent(parent, worldPositionStays);
                }
                cloneRoot.RefreshActivation();
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name);
            dst._activeSelf = src._activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            foreach (Component c in src._components)
            {
                Component copy;
                if (c is Transform)
                {
                    if (c is RectTransform)
                    {
                        dst.AddComponent(typeof(RectTransform));
                    }
                    copy = dst.transform;
                    dst.transform.localPosition = src.transform.localPosition;
                    dst.transform.localRotation = src.transform.localRotation;
                    dst.transform.localScale = src.transform.localScale;
                }
                else
                {
                    copy = dst.AddComponentRaw(c.GetType());
                }
                if (c is Behaviour b)
                {
                    ((Behaviour)copy)._enabled = b._enabled;
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform._children)
            {
                Transform childCopy = CloneTree(child.gameObject, map, pairs).transform;
                childCopy._parent = dst.transform;
                dst.transform._children.Add(childCopy);
            }
            return dst;
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] AllFields(Type type)
        {
            if (!s_fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields = list.ToArray();
                s_fieldCache[type] = fields;
            }
            return fields;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static bool IsEngineBookkeeping(FieldInfo f)
        {
            Type d = f.DeclaringType;
            return d == typeof(Component) || d == typeof(Behaviour) || d == typeof(MonoBehaviour) || d == typeof(Transform) || d == typeof(RectTransform);
        }

        // Fields of engine types keep their whole state; game fields copy what Unity would serialize.
        private static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
        {
            foreach (FieldInfo f in AllFields(src.GetType()))
            {
                if (f.IsStatic || IsEngineBookkeeping(f))
                {
                    continue;
                }
                bool engineField = allFields || f.DeclaringType.Assembly == typeof(Object).Assembly;
                if (!engineField && (!IsSerialized(f) || !IsSerializableType(f.FieldType)))
                {
                    continue;
                }
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
            {
                return false;
            }
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array arr:
                    var newArr = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++)
                    {
                        newArr.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                    }
                    return newArr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, depth + 1));
                    }
                    return newList;
            }
            Type type = value.GetType();
            if (value is Delegate call && call.Target is Object target && map.TryGetValue(target, out object clone))
            {
                return Delegate.CreateDelegate(type, clone, call.Method);
            }
            if (type.IsPrimitive || type.IsEnum || depth > 8 || typeof(Delegate).IsAssignableFrom(type))
            {
                return value;
            }
            if (value is ICollection && type.Namespace.StartsWith("System"))
            {
                return Activator.CreateInstance(type, value);
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) || type.IsValueType)
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo f in AllFields(type))
                {
                    if (!f.IsStatic)
                    {
                        f.SetValue(copy, f.IsNotSerialized && value is UnityEngine.Events.UnityEventBase ? Activator.CreateInstance(f.FieldType) : CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
                return copy;
            }
            return value;
        }
    }
}
