// The game's pool of reusable instances (projectiles, particles): Spawn reuses a despawned
// instance of the same prefab or makes a new one, Despawn deactivates it for later reuse.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
    /// <summary>
    /// Per-prefab stacks of inactive instances, reused last-in first-out.
    /// </summary>
    static readonly Dictionary<GameObject, Stack<GameObject>> _available = new Dictionary<GameObject, Stack<GameObject>>();
    /// <summary>
    /// Maps every instance the pool has created to its prefab. Entries are never removed here.
    /// </summary>
    static readonly Dictionary<GameObject, GameObject> _prefabOfInstance = new Dictionary<GameObject, GameObject>();

    public static void Preload(GameObject prefab, int count)
    {
        Stack<GameObject> stack = GetStack(prefab);
        // Drops instances destroyed elsewhere before counting, so they are neither counted nor
        // handed out.
        RemoveDestroyed(stack);
        // Tops the stack up to count rather than adding count: with 3 waiting and count 5, it
        // creates 2.
        while (stack.Count < count)
        {
            // Preloaded instances take the prefab's own pose and are deactivated at once.
            GameObject instance = Create(prefab, prefab.transform.position, prefab.transform.rotation);
            instance.SetActive(false);
            stack.Push(instance);
        }
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Stack<GameObject> stack = GetStack(prefab);
        RemoveDestroyed(stack);
        if (stack.Count == 0)
        {
            // A fresh instance is not pushed; it joins the stack only when despawned.
            return Create(prefab, position, rotation);
        }
        GameObject instance = stack.Pop();
        instance.transform.position = position;
        instance.transform.rotation = rotation;
        instance.SetActive(true);
        return instance;
    }

    public static void Despawn(GameObject instance)
    {
        if (!_prefabOfInstance.TryGetValue(instance, out GameObject prefab))
        {
            // Objects the pool did not create are destroyed instead of pooled.
            Object.Destroy(instance);
            return;
        }
        // An instance that is already inactive is skipped, so a second Despawn does not push it
        // twice.
        if (!instance.activeSelf)
        {
            return;
        }
        instance.SetActive(false);
        GetStack(prefab).Push(instance);
    }

    static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject instance = Object.Instantiate(prefab, position, rotation);
        _prefabOfInstance[instance] = prefab;
        return instance;
    }

    static Stack<GameObject> GetStack(GameObject prefab)
    {
        if (!_available.TryGetValue(prefab, out Stack<GameObject> stack))
        {
            stack = new Stack<GameObject>();
            _available[prefab] = stack;
        }
        return stack;
    }

    static void RemoveDestroyed(Stack<GameObject> stack)
    {
        if (stack.Count == 0)
        {
            return;
        }
        List<GameObject> alive = new List<GameObject>(stack);
        // Unity's == null is true for destroyed objects, which is what this removes.
        alive.RemoveAll(instance => instance == null);
        if (alive.Count == stack.Count)
        {
            return;
        }
        stack.Clear();
        // The list was filled top-first from the stack, so pushing from its end back restores the
        // same order.
        for (int i = alive.Count - 1; i >= 0; i--)
        {
            stack.Push(alive[i]);
        }
    }
}
