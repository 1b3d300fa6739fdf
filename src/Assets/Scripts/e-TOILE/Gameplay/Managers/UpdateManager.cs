/*
 * Dispatches per-frame, late and fixed-step callbacks to subscribed objects from the singleton's
 * own Unity Update, LateUpdate and FixedUpdate. Each phase keeps a list that sets call order, a
 * hash set that mirrors it for fast membership checks, and pending add and remove sets.
 * Subscriptions made while a phase is dispatching, and every unsubscription, are queued and
 * applied at the start of that phase's next run, so a list is never changed during its own
 * iteration. The static methods at the end route all calls through UpdateManager.Instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UpdateManager : Singleton<UpdateManager>
{
    #region Fields
    
    /// <summary>
    /// Call order is subscription order. Each list must match its hash set below, and the two are
    /// only ever changed together.
    /// </summary>
    List<IManagedUpdateBehaviour> _updateBehaviours = new List<IManagedUpdateBehaviour>();
    List<IManagedLateUpdateBehaviour> _lateUpdateBehaviours = new List<IManagedLateUpdateBehaviour>();
    List<IManagedFixedUpdateBehaviour> _fixedUpdateBehaviours = new List<IManagedFixedUpdateBehaviour>();

    HashSet<IManagedUpdateBehaviour> _updateBehaviourHashSet = new HashSet<IManagedUpdateBehaviour>();
    HashSet<IManagedLateUpdateBehaviour> _lateUpdateBehaviourHashSet = new HashSet<IManagedLateUpdateBehaviour>();
    HashSet<IManagedFixedUpdateBehaviour> _fixedUpdateBehaviourHashSet = new HashSet<IManagedFixedUpdateBehaviour>();

    /// <summary>
    /// Pending removals, applied at the start of the next run of the matching phase; unsubscribing
    /// never removes from a list directly.
    /// </summary>
    HashSet<IManagedUpdateBehaviour> _updateBehavioursToRemoveHashSet = new HashSet<IManagedUpdateBehaviour>();
    HashSet<IManagedLateUpdateBehaviour> _lateUpdateBehavioursToRemoveHashSet = new HashSet<IManagedLateUpdateBehaviour>();
    HashSet<IManagedFixedUpdateBehaviour> _fixedUpdateBehavioursToRemoveHashSet = new HashSet<IManagedFixedUpdateBehaviour>();

    /// <summary>
    /// Pending additions, used only while the matching phase is dispatching.
    /// </summary>
    HashSet<IManagedUpdateBehaviour> _updateBehavioursToAddHashSet = new HashSet<IManagedUpdateBehaviour>();
    HashSet<IManagedLateUpdateBehaviour> _lateUpdateBehavioursToAddHashSet = new HashSet<IManagedLateUpdateBehaviour>();
    HashSet<IManagedFixedUpdateBehaviour> _fixedUpdateBehavioursToAddHashSet = new HashSet<IManagedFixedUpdateBehaviour>();

    /// <summary>
    /// True for the whole body of the matching phase method, which is exactly when new
    /// subscriptions must be queued.
    /// </summary>
    bool _updateActive;
    bool _lateUpdateActive;
    bool _fixedUpdateActive;
    #endregion
    
    #region Private API
    /// <summary>
    /// Ignores null. Outside dispatch, the behaviour is added at once unless it is already present,
    /// so subscribing twice still gives one call per frame. Inside dispatch, it is queued instead.
    /// </summary>
    void SubscribeToUpdate_Internal(IManagedUpdateBehaviour behaviour)
    {
        if(behaviour == null) return;

        if(_updateActive) {
            _updateBehavioursToAddHashSet.Add(behaviour);
        } else {
            if(!_updateBehaviourHashSet.Contains(behaviour)) {
                _updateBehaviours.Add(behaviour);
                _updateBehaviourHashSet.Add(behaviour);
            }
        }
        
        // Cancels a pending removal, so unsubscribing and then resubscribing in the same frame
        // leaves the behaviour subscribed.
        if(_updateBehavioursToRemoveHashSet.Contains(behaviour)) {
            _updateBehavioursToRemoveHashSet.Remove(behaviour);
        }
    }

    void SubscribeToLateUpdate_Internal(IManagedLateUpdateBehaviour behaviour)
    {
        if(behaviour == null) return;

        if(_lateUpdateActive) {
            _lateUpdateBehavioursToAddHashSet.Add(behaviour);
        } else {
            if(!_lateUpdateBehaviourHashSet.Contains(behaviour)) {
                _lateUpdateBehaviours.Add(behaviour);
                _lateUpdateBehaviourHashSet.Add(behaviour);
            }
        }
        
        if(_lateUpdateBehavioursToRemoveHashSet.Contains(behaviour)) {
            _lateUpdateBehavioursToRemoveHashSet.Remove(behaviour);
        }
    }

    void SubscribeToFixedUpdate_Internal(IManagedFixedUpdateBehaviour behaviour)
    {
        if(behaviour == null) return;

        if(_fixedUpdateActive) {
            _fixedUpdateBehavioursToAddHashSet.Add(behaviour);
        } else {
            if(!_fixedUpdateBehaviourHashSet.Contains(behaviour)) {
                _fixedUpdateBehaviours.Add(behaviour);
                _fixedUpdateBehaviourHashSet.Add(behaviour);
            }
        }
        
        if(_fixedUpdateBehavioursToRemoveHashSet.Contains(behaviour)) {
            _fixedUpdateBehavioursToRemoveHashSet.Remove(behaviour);
        }
    }

    /// <summary>
    /// Queues a removal only if the behaviour is in the list, and drops any queued addition, so
    /// subscribing and then unsubscribing during dispatch adds nothing. The removal takes effect at
    /// the start of the next run. If the behaviour is unsubscribed from inside this frame's loop
    /// and comes later in the list, it is still called this frame.
    /// </summary>
    void UnsubscribeFromUpdate_Internal(IManagedUpdateBehaviour behaviour)
    {
        if(_updateBehaviourHashSet.Contains(behaviour)) {
            _updateBehavioursToRemoveHashSet.Add(behaviour);
        }
        if(_updateBehavioursToAddHashSet.Contains(behaviour)) {
            _updateBehavioursToAddHashSet.Remove(behaviour);
        }
    }

    void UnsubscribeFromLateUpdate_Internal(IManagedLateUpdateBehaviour behaviour)
    {
        if(_lateUpdateBehaviourHashSet.Contains(behaviour)) {
            _lateUpdateBehavioursToRemoveHashSet.Add(behaviour);
        }
        if(_lateUpdateBehavioursToAddHashSet.Contains(behaviour)) {
            _lateUpdateBehavioursToAddHashSet.Remove(behaviour);
        }
    }

    void UnsubscribeFromFixedUpdate_Internal(IManagedFixedUpdateBehaviour behaviour)
    {
        if(_fixedUpdateBehaviourHashSet.Contains(behaviour)) {
            _fixedUpdateBehavioursToRemoveHashSet.Add(behaviour);
        }
        if(_fixedUpdateBehavioursToAddHashSet.Contains(behaviour)) {
            _fixedUpdateBehavioursToAddHashSet.Remove(behaviour);
        }
    }

    /// <summary>
    /// Applies queued additions, then queued removals, then calls OnUpdate on each listed
    /// behaviour. Subscribing cancels a queued removal and unsubscribing cancels a queued addition,
    /// so no behaviour is ever queued for both.
    /// </summary>
    void Update()
    {
        // Set before the queues are applied and kept through dispatch, so subscriptions made
        // inside OnUpdate go to the pending set. Adding to a List while a foreach runs over it
        // throws InvalidOperationException.
        _updateActive = true;
        foreach(var behaviour in _updateBehavioursToAddHashSet)
        {
            if(!_updateBehaviourHashSet.Contains(behaviour)) {
                _updateBehaviours.Add(behaviour);
                _updateBehaviourHashSet.Add(behaviour);
            }
        }
        _updateBehavioursToAddHashSet.Clear();

        foreach(var item in _updateBehavioursToRemoveHashSet)
        {
            // List.Remove scans linearly, so the cost grows with the number of subscribers.
            _updateBehaviours.Remove(item);
            _updateBehaviourHashSet.Remove(item);
        }
        _updateBehavioursToRemoveHashSet.Clear();

        // Read once, so every behaviour gets the same frame delta.
        float deltaTime = Time.deltaTime;
        foreach (var item in _updateBehaviours)
        {
            item.OnUpdate(deltaTime);
        }
        _updateActive = false;
    }

    /// <summary>
    /// Same queue-then-dispatch order as Update, with no time value passed.
    /// </summary>
    void LateUpdate()
    {
        _lateUpdateActive = true;
        foreach(var behaviour in _lateUpdateBehavioursToAddHashSet)
        {
            if(!_lateUpdateBehaviourHashSet.Contains(behaviour)) {
                _lateUpdateBehaviours.Add(behaviour);
                _lateUpdateBehaviourHashSet.Add(behaviour);
            }
        }
        _lateUpdateBehavioursToAddHashSet.Clear();

        foreach(var item in _lateUpdateBehavioursToRemoveHashSet)
        {
            _lateUpdateBehaviours.Remove(item);
            _lateUpdateBehaviourHashSet.Remove(item);
        }
        _lateUpdateBehavioursToRemoveHashSet.Clear();

        foreach (var item in _lateUpdateBehaviours)
        {
            item.OnLateUpdate();
        }
        _lateUpdateActive = false;
    }

    void FixedUpdate()
    {
        _fixedUpdateActive = true;
        foreach(var behaviour in _fixedUpdateBehavioursToAddHashSet)
        {
            if(!_fixedUpdateBehaviourHashSet.Contains(behaviour)) {
                _fixedUpdateBehaviours.Add(behaviour);
                _fixedUpdateBehaviourHashSet.Add(behaviour);
            }
        }
        _fixedUpdateBehavioursToAddHashSet.Clear();

        foreach(var item in _fixedUpdateBehavioursToRemoveHashSet)
        {
            _fixedUpdateBehaviours.Remove(item);
            _fixedUpdateBehaviourHashSet.Remove(item);
        }
        _fixedUpdateBehavioursToRemoveHashSet.Clear();

        // Uses the fixed timestep, so every behaviour gets the same physics step length.
        float deltaTime = Time.fixedDeltaTime;
        foreach (var item in _fixedUpdateBehaviours)
        {
            item.OnFixedUpdate(deltaTime);
        }
        _fixedUpdateActive = false;
    }
    #endregion
    
    #region Public API
    /// <summary>
    /// These public static methods only forward to the singleton's private methods, so all the
    /// queuing rules above apply to them.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubscribeToUpdate(IManagedUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.SubscribeToUpdate_Internal(behaviour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubscribeToLateUpdate(IManagedLateUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.SubscribeToLateUpdate_Internal(behaviour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SubscribeToFixedUpdate(IManagedFixedUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.SubscribeToFixedUpdate_Internal(behaviour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void UnsubscribeFromUpdate(IManagedUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.UnsubscribeFromUpdate_Internal(behaviour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void UnsubscribeFromLateUpdate(IManagedLateUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.UnsubscribeFromLateUpdate_Internal(behaviour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void UnsubscribeFromFixedUpdate(IManagedFixedUpdateBehaviour behaviour)
    {
        UpdateManager.Instance.UnsubscribeFromFixedUpdate_Internal(behaviour);
    }
    #endregion
}
