// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents holding runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added at run time, which Instantiate leaves behind as Unity does; the persistent ones
        // (set in the scene) are copied to the clone and re-pointed to its objects.
        [NonSerialized]
        private List<Delegate> _listeners = new List<Delegate>();
        private readonly List<Delegate> _persistent = new List<Delegate>();

        internal void AddPersistent(Delegate call)
        {
            _persistent.Add(call);
        }

        protected void AddDelegate(Delegate call)
        {
            if (call != null)
            {
                _listeners.Add(call);
            }
        }

        protected void RemoveDelegate(Delegate call)
        {
            // Only the first matching listener is removed, so a delegate added twice is still
            // called once, whereas Unity's RemoveListener takes out every match.
            int index = _listeners.FindIndex(d => d.Equals(call));
            if (index >= 0)
            {
                _listeners.RemoveAt(index);
            }
        }

        protected Delegate[] Snapshot()
        {
            List<Delegate> all = new List<Delegate>(_persistent);
            all.AddRange(_listeners);
            return all.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: a listener set in the scene (persistent), as the scene
    // content in the start wires it.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }
    }
}
