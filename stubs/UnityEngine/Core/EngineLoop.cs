// Stand-in for Unity's player loop, Time and the coroutine scheduler with its yield instructions.
// EngineLoop is the stand-in's own entry point: the host and the tests step frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_deltaTime;
        internal static float s_time;
        internal static float s_levelLoadTime;

        public static float deltaTime => EngineLoop.s_inFixed ? fixedDeltaTime : s_deltaTime;

        public static float time => EngineLoop.s_inFixed ? fixedTime : s_time;

        /// <summary>
        /// In this stub unscaledDeltaTime, unscaledTime and realtimeSinceStartup change only in
        /// EngineLoop.Step, by exactly FrameTime each frame, unlike Unity, where they follow the
        /// real clock; realtimeSinceStartup in particular keeps counting between and within frames
        /// in Unity but stays fixed here until the next Step.
        /// </summary>
        public static float unscaledDeltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }

        public static float fixedTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; internal set; }

        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;

        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f)
                {
                    _until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < _until)
                {
                    return true;
                }
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _waitFrame;
        internal float _waitUntil;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            _owner = owner;
            _root = root;
            _methodName = methodName;
            _stack.Push(root);
        }

        internal void Stop() => _done = true;
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            _completed?.Invoke(this);
        }
    }

    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static Action PhysicsStep;
        internal static bool s_inFrame;
        internal static bool s_inFixed;
        private static double s_fixedAccumulator;

        public static float FrameTime { get; set; } = 1f / 60f;

        public static bool QuitRequested { get; internal set; }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Step()
        {
            s_inFrame = true;
            try
            {
                float dt = FrameTime;
                Time.unscaledDeltaTime = dt;
                Time.s_deltaTime = dt * Time.timeScale;
                Time.s_time += Time.s_deltaTime;
                Time.unscaledTime += dt;
                Time.realtimeSinceStartup += dt;
                Time.frameCount++;

                RunStarts();
                s_fixedAccumulator += Time.s_deltaTime;
                // This catch-up loop runs as many fixed steps as the accumulator allows, with no
                // cap, unlike Unity, which clamps a frame's time to Time.maximumDeltaTime and so
                // bounds how many FixedUpdate steps one long frame can trigger.
                while (Time.fixedDeltaTime > 0f && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6)
                {
                    s_fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime += Time.fixedDeltaTime;
                    s_inFixed = true;
                    try
                    {
                        SendToStarted("FixedUpdate");
                        PhysicsStep?.Invoke();
                        RunCoroutines(c => c._wait is WaitForFixedUpdate);
                    }
                    finally
                    {
                        s_inFixed = false;
                    }
                }
                RunStarts();
                SendToStarted("Update");
                RunCoroutines(UpdateReady);
                Animator.UpdateAnimators();
                SendToStarted("LateUpdate");
                RunCoroutines(c => c._wait is WaitForEndOfFrame);
                Object.ProcessPendingDestroys();
                SceneManager.ProcessPending();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._live && !mb._started && !mb._destroyed)
                {
                    mb._started = true;
                    mb.SendMsg("Start");
                }
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._live && mb._started && !mb._destroyed)
                {
                    mb.SendMsg(message);
                }
            }
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb._live && !mb._destroyed)
                {
                    mb.SendMsg(message, arg);
                }
            }
        }

        private static bool UpdateReady(Coroutine c)
        {
            switch (c._wait)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case WaitForSeconds _:
                    return Time.frameCount > c._waitFrame && Time.s_time >= c._waitUntil;
                case Coroutine other:
                    return other._done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > c._waitFrame;
            }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            s_coroutines.Add(co);
            Advance(co);
        }

        private static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (!co._done && ready(co))
                {
                    Advance(co);
                }
            }
            s_coroutines.RemoveAll(c => c._done);
        }

        private static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (Object.IsDead(co._owner))
                {
                    co._done = true;
                    return;
                }
                IEnumerator top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    return;
                }
                if (co._done)
                {
                    return;
                }
                if (!moved)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._wait = current;
                co._waitFrame = Time.frameCount;
                if (current is WaitForSeconds w)
                {
                    co._waitUntil = Time.s_time + w._seconds;
                }
                return;
            }
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_coroutines)
            {
                if (match(co))
                {
                    co._done = true;
                }
            }
        }

        internal static void StopCoroutinesOf(MonoBehaviour owner) => StopCoroutines(c => c._owner == owner);

        public static void Reset()
        {
            // Objects that an OnDestroy creates (a singleton looked up again) are destroyed in the next pass.
            for (int pass = 0; pass < 5 && GameObject.s_live.Count > 0; pass++)
            {
                foreach (GameObject go in GameObject.s_live.Where(g => g.transform.parent == null).ToList())
                {
                    Object.DestroyNow(go);
                }
            }
            GameObject.s_live.Clear();
            Object.s_pendingDestroy.Clear();
            s_coroutines.Clear();
            s_behaviours.Clear();
            SceneManager.ResetScenes();
            Resources.ClearCache();
            Time.s_deltaTime = 0f;
            Time.s_time = 0f;
            Time.s_levelLoadTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.unscaledTime = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.fixedTime = 0f;
            Time.fixedDeltaTime = 0.02f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            s_fixedAccumulator = 0;
            QuitRequested = false;
        }

        // Fills the still-null serialized fields of engine types with blank objects, as a scene would have supplied them.
        public static void FillBlanks(GameObject root)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                foreach (FieldInfo f in Object.AllFields(c.GetType()))
                {
                    if (!Object.IsSerialized(f) || f.GetValue(c) != null)
                    {
                        continue;
                    }
                    Type t = f.FieldType;
                    if (t.IsArray && IsEngineObject(t.GetElementType()))
                    {
                        f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsEngineObject(t.GetGenericArguments()[0]))
                    {
                        f.SetValue(c, Activator.CreateInstance(t));
                    }
                    else if (IsEngineObject(t))
                    {
                        f.SetValue(c, MakeBlank(t, f.Name, c.transform));
                    }
                }
            }
        }

        private static bool IsEngineObject(Type t) => typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly;

        private static Object MakeBlank(Type t, string name, Transform owner)
        {
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
            {
                return Resources.Blank(t, name);
            }
            var go = new GameObject(name);
            if (owner is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.transform.SetParent(owner, false);
            return t == typeof(GameObject) ? go : go.AddComponent(Resources.Concrete(t));
        }
    }
}
