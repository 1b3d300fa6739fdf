/*
 * Process-wide singleton registry of damageables and enemies, bucketed by type in dictionaries.
 * Both dictionaries start null, so Reset must run before any Register or Get call. Register calls
 * append without checking for duplicates. The per-type getters return the stored lists themselves,
 * or null for a type never registered. GetAllEnemies builds a new flattened list that skips
 * destroyed and inactive entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectManager
{
    /// <summary>
    /// Created once by the static initializer; the private constructor stops any other instance
    /// being made.
    /// </summary>
    private static readonly ObjectManager _instance = new ObjectManager();
    public Dictionary<BaseDamageable.DamageableType, List<BaseDamageable>> damageableObjects;
    public Dictionary<Enemy.Type, List<Enemy>> enemyObjects;

    private ObjectManager()
    {

    }

    public static ObjectManager Instance { get { return _instance; } }

    /// <summary>
    /// Clears existing dictionaries instead of replacing them. Lists handed out earlier stay as
    /// they were but are no longer registered.
    /// </summary>
    public void Reset()
    {
        if(damageableObjects != null)
        {
            damageableObjects.Clear();
        }
        else
        {
            damageableObjects = new Dictionary<BaseDamageable.DamageableType, List<BaseDamageable>>();
        }

        if (enemyObjects != null)
        {
            enemyObjects.Clear();
        }
        else
        {
            enemyObjects = new Dictionary<Enemy.Type, List<Enemy>>();
        }
    }

    public void RegisterDamageable(BaseDamageable newDamageable)
    {
        // Registering the same object twice adds it twice.
        if (damageableObjects.ContainsKey(newDamageable.GetDamageableType()))
        {
            damageableObjects[newDamageable.GetDamageableType()].Add(newDamageable);
        }
        else
        {
            List<BaseDamageable> newList = new List<BaseDamageable>();
            newList.Add(newDamageable);
            damageableObjects.Add(newDamageable.GetDamageableType(), newList);
        }
    }

    public void RegisterEnemy(Enemy newEnemy)
    {
        if (enemyObjects.ContainsKey(newEnemy.GetEnemyType()))
        {
            enemyObjects[newEnemy.GetEnemyType()].Add(newEnemy);
        }
        else
        {
            List<Enemy> newList = new List<Enemy>();
            newList.Add(newEnemy);
            enemyObjects.Add(newEnemy.GetEnemyType(), newList);
        }
    }

    /// <summary>
    /// Builds a new list merging each requested type. An empty array gives an empty list, and a
    /// type listed twice has its objects added twice.
    /// </summary>
    public List<BaseDamageable> GetDamageablesOfType(BaseDamageable.DamageableType[] newTypes)
    {
        List<BaseDamageable> damageables = new List<BaseDamageable>();
        for (int i = 0; i < newTypes.Length; ++i)
        {
            List<BaseDamageable> typeDamageables = GetDamageblesOfType(newTypes[i]);
            if (typeDamageables != null && typeDamageables.Count > 0)
            {
                damageables.AddRange(typeDamageables);
            }
        }
        return damageables;
    }

    public List<BaseDamageable> GetDamageblesOfType(BaseDamageable.DamageableType newType)
    {

        if (damageableObjects.ContainsKey(newType))
        {
            // Returns the registry's own list, so callers that modify it change the registry.
            return damageableObjects[newType];
        }
        else
        {
            return null;
        }
    }

    public List<Enemy> GetEnemiesOfType(Enemy.Type newType)
    {

        if (enemyObjects.ContainsKey(newType))
        {
            return enemyObjects[newType];
        }
        else
        {
            return null;
        }
    }

    public List<Enemy> GetAllEnemies(bool onlyAlive)
    {
        List<Enemy> allEnemies = new List<Enemy>();
        foreach(KeyValuePair<Enemy.Type, List<Enemy>> kvp in enemyObjects)
        {
            for(int i=0; i < kvp.Value.Count; ++i)
            {
                if (onlyAlive)
                {
                    // Unity's null check also filters out enemies destroyed while still
                    // registered; inactive objects are skipped too.
                    if(kvp.Value[i] != null && kvp.Value[i].gameObject.activeInHierarchy && kvp.Value[i].GetIsAlive())
                    {
                        allEnemies.Add(kvp.Value[i]);
                    }
                }
                else
                {
                    // Without onlyAlive, dead enemies are kept but destroyed or inactive ones are
                    // still skipped.
                    if (kvp.Value[i] != null && kvp.Value[i].gameObject.activeInHierarchy)
                    {
                        allEnemies.Add(kvp.Value[i]);
                    }
                }
            }
        }
        return allEnemies;
    }
}
