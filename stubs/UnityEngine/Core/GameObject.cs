// Stand-in for UnityEngine's GameObject, Component, Behaviour and MonoBehaviour: components, hierarchy
// activation with Awake/OnEnable/OnDisable, messages found by reflection, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal static bool s_assetMode;
        internal static int s_deferDepth;
        internal static readonly List<GameObject> s_deferred = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal readonly bool _isAsset;
        internal SceneData _scene;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            _isAsset = s_assetMode;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (!_isAsset)
            {
                s_live.Add(this);
                _scene = SceneManager.SceneForNewObject;
            }
        }

        public GameObject gameObject => this;

        public Transform transform => _transform;

        /// <summary>
        /// Any integer is accepted here, unlike Unity, which only takes layers 0 to 31 and logs an
        /// error for anything else.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => _tag;
            // Any string is stored here, unlike Unity, which rejects a tag that is not defined in
            // the tag manager and throws an error instead of setting it.
            set => _tag = value;
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !_destroyed && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);

        public Scene scene => _isAsset ? default : new Scene(_transform.root.gameObject._scene);

        public bool CompareTag(string tag) => _tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            RefreshActivation();
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in s_live)
            {
                if (go._destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go._transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t._parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t._parent == null))
                {
                    return go;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentRaw(componentType);
            if (c is Behaviour b)
            {
                b.RefreshState();
            }
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in req._types)
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(_transform))
                {
                    ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                }
                return _transform;
            }
            // Components are added even when the type carries DisallowMultipleComponent and one is
            // already present, unlike Unity, which refuses the second one and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb && !_isAsset)
            {
                EngineLoop.s_behaviours.Add(mb);
            }
            return c;
        }

        private void ReplaceTransform(Transform t)
        {
            Transform old = _transform;
            t._gameObject = this;
            t._localPosition = old._localPosition;
            t._localRotation = old._localRotation;
            t._localScale = old._localScale;
            t._parent = old._parent;
            t._children.AddRange(old._children);
            foreach (Transform child in t._children)
            {
                child._parent = t;
            }
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = t;
            }
            _components[_components.IndexOf(old)] = t;
            _transform = t;
            old._destroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b && b._live)
            {
                b._live = false;
                (b as MonoBehaviour)?.SendMsg("OnDisable");
            }
            if (c is MonoBehaviour mb)
            {
                EngineLoop.StopCoroutinesOf(mb);
                if (mb._awoken)
                {
                    mb.SendMsg("OnDestroy");
                }
                EngineLoop.s_behaviours.Remove(mb);
            }
            _components.Remove(c);
            c._destroyed = true;
        }

        internal void DestroyHierarchy()
        {
            List<GameObject> all = Subtree(true).ToList();
            if (_transform._parent != null)
            {
                _transform._parent._children.Remove(_transform);
                _transform._parent = null;
            }
            foreach (GameObject go in all)
            {
                foreach (Behaviour b in go._components.OfType<Behaviour>().ToArray())
                {
                    if (b._live)
                    {
                        b._live = false;
                        (b as MonoBehaviour)?.SendMsg("OnDisable");
                    }
                    if (b is MonoBehaviour mb)
                    {
                        EngineLoop.StopCoroutinesOf(mb);
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb._awoken)
                    {
                        mb.SendMsg("OnDestroy");
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go._components)
                {
                    c._destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        EngineLoop.s_behaviours.Remove(mb);
                    }
                }
                go._destroyed = true;
                s_live.Remove(go);
            }
        }

        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (Transform child in _transform._children.ToArray())
            {
                foreach (GameObject go in child.gameObject.Subtree(includeInactive))
                {
                    yield return go;
                }
            }
        }

        internal void RefreshActivation()
        {
            if (_isAsset)
            {
                return;
            }
            if (s_deferDepth > 0)
            {
                s_deferred.Add(this);
                return;
            }
            foreach (GameObject go in Subtree(true).ToList())
            {
                foreach (Behaviour b in go._components.OfType<Behaviour>().ToArray())
                {
                    b.RefreshState();
                }
            }
        }

        // Holds back Awake/OnEnable until the outermost scope ends, as a scene load or Instantiate does.
        internal static IDisposable DeferActivation()
        {
            s_deferDepth++;
            return new DeferScope();
        }

        private sealed class DeferScope : IDisposable
        {
            public void Dispose()
            {
                if (--s_deferDepth > 0)
                {
                    return;
                }
                while (s_deferred.Count > 0)
                {
                    GameObject go = s_deferred[0];
                    s_deferred.RemoveAt(0);
                    if (!go._destroyed)
                    {
                        go.RefreshActivation();
                    }
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        // As Unity does, the object's own components are found even while it is inactive.
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponent<T>() is T self && self != null ? self : GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Subtree(includeInactive).SelectMany(go => go._components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Every MonoBehaviour on the object is tried whether or not the object is active in
            // the hierarchy, unlike Unity, which does not deliver messages to inactive objects.
            foreach (MonoBehaviour mb in _components.OfType<MonoBehaviour>().ToArray())
            {
                received |= mb.SendMsg(methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject._transform;

        public override string name
        {
            get => _gameObject?.name;
            set => _gameObject.name = value;
        }

        public string tag
        {
            get => _gameObject.tag;
            set => _gameObject.tag = value;
        }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);

        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            _gameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _live;
        internal bool _awoken;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    RefreshState();
                }
            }
        }

        public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject.activeInHierarchy;

        internal void RefreshState()
        {
            if (_destroyed || _gameObject._isAsset)
            {
                return;
            }
            if (GameObject.s_deferDepth > 0)
            {
                GameObject.s_deferred.Add(_gameObject);
                return;
            }
            bool active = _gameObject.activeInHierarchy;
            var mb = this as MonoBehaviour;
            if (active && !_awoken)
            {
                _awoken = true;
                mb?.SendMsg("Awake");
                if (_destroyed)
                {
                    return;
                }
            }
            bool shouldLive = active && _enabled;
            if (shouldLive && !_live)
            {
                _live = true;
                mb?.SendMsg("OnEnable");
            }
            else if (!shouldLive && _live)
            {
                _live = false;
                mb?.SendMsg("OnDisable");
            }
            if (!active && mb != null)
            {
                EngineLoop.StopCoroutinesOf(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool _started;

        internal static MethodInfo FindMessage(Type type, string name, int maxParameters)
        {
            if (!s_messages.TryGetValue((type, name + maxParameters), out MethodInfo found))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= maxParameters && !m.IsGenericMethodDefinition)
                        .OrderByDescending(m => m.GetParameters().Length)
                        .FirstOrDefault();
                }
                s_messages[(type, name + maxParameters)] = found;
            }
            return found;
        }

        internal bool SendMsg(string name) => SendMsg(name, null, 0);

        internal bool SendMsg(string name, object arg) => SendMsg(name, arg, 1);

        private bool SendMsg(string name, object arg, int maxParameters)
        {
            MethodInfo m = FindMessage(GetType(), name, maxParameters);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutineNamed(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMessage(GetType(), methodName, 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutineNamed(routine, methodName);
        }

        private Coroutine StartCoroutineNamed(IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            EngineLoop.StartCoroutine(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(c => c._owner == this && c._root == routine);

        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(c => c._owner == this && c._methodName == methodName);

        public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);
    }
}
