/*
 * Spawns enemies for a boss attack, up to a cap, through spawners chosen from the boss's current
 * wave. Each attack alternates between two spawner groups. If no spawner in the wave is marked, it
 * falls back to the default spawner. Each spawned instance is tracked so that live enemies can be
 * counted, then registered with its wave and parented under it. WeaponStart must run before
 * StartAttack because it creates the tracking list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DemonSpawnerWeapon : EnemyWeapon
{
    public Enemy.Type enemyType = Enemy.Type.demonBall;
    public EnemySpawner enemySpawner;
    /// <summary>
    /// Passed to SpawnDelay for each spawner used in an attack.
    /// </summary>
    public float enemySpawnDelay = 1f;
    /// <summary>
    /// Compared with GetEnemyCount, which counts only tracked instances that still exist and are
    /// active.
    /// </summary>
    public int maxEnemiesAtOnce = 5;

    /// <summary>
    /// Entries are only added, so destroyed enemies stay here but count as zero.
    /// </summary>
    private List<GameObject> _spawnedEnemyList;
    private Vector3 _enemySpawnerStartLocation;

    private EnemyWave _currentWave;
    /// <summary>
    /// Holds 0 or 1. At 0 the EveryWave and Wave_A spawners are picked; at 1 the EveryWave and
    /// Wave_B spawners are picked.
    /// </summary>
    private int _currentWaveSpawnIndex;  // used when alternating spawn waves

    public override void WeaponStart()
    {
        _spawnedEnemyList = new List<GameObject>();
        _enemySpawnerStartLocation = enemySpawner.transform.position;
    }

    public override void WeaponUpdate()
    {
       
    }

    public override void StartAttack()
    {
        if (GetEnemyCount() < maxEnemiesAtOnce)
        {
            List<EnemySpawner> enemySpawnerToUse = new List<EnemySpawner>();

            // A new non-null wave resets the index to 0, so it begins with the Wave_A group. A
            // null lookup keeps the previous wave.
            EnemyWave _newEnemyWave = RM.enemyEncounter.GetEnemyWave(RM.bossEncounter.GetCurrentWave());
            if (_newEnemyWave != null && _newEnemyWave != _currentWave)
            {
                _currentWave = _newEnemyWave;
                _currentWaveSpawnIndex = 0;
            }

            bool isMarkedToSpawn = false;
            // With no wave the list is empty, so the default spawner is used below.
            List<EnemySpawner> waveSpawnerList = _currentWave != null ? _currentWave.GetSpawners() : new List<EnemySpawner>();
            for (int i = 0; i < waveSpawnerList.Count; i++)
            {
                // Spawners marked None are never chosen.
                if (waveSpawnerList[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.None)
                {
                    // dont spawn this
                }
                else
                {
                    if (_currentWaveSpawnIndex == 0)
                    {
                        if (waveSpawnerList[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.EveryWave ||
                            waveSpawnerList[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.Wave_A)
                        {
                            isMarkedToSpawn = true;
                            enemySpawnerToUse.Add(waveSpawnerList[i]);
                        }
                    }
                    if (_currentWaveSpawnIndex == 1)
                    {
                        if (waveSpawnerList[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.EveryWave ||
                            waveSpawnerList[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.Wave_B)
                        {
                            isMarkedToSpawn = true;
                            enemySpawnerToUse.Add(waveSpawnerList[i]);
                        }
                    }
                }
            }

            // Example: with spawners [Wave_A, Wave_B, EveryWave] at index 0, the Wave_A and
            // EveryWave spawners spawn and the index becomes 1. The next attack then uses Wave_B
            // and EveryWave.
            if (isMarkedToSpawn)
            {
                _currentWaveSpawnIndex += 1;
                if (_currentWaveSpawnIndex > 1)
                {
                    _currentWaveSpawnIndex = 0;
                }
            }
            else
            {
                // there are no spawners marked, so we spawn default
                enemySpawnerToUse.Add(enemySpawner);
                // The index flips here too, so the A/B alternation continues across fallback
                // attacks.
                _currentWaveSpawnIndex = (_currentWaveSpawnIndex + 1) % 2;
            }            

            SpawnEnemy(enemySpawnerToUse);
        }
    }

    private void SpawnEnemy(List<EnemySpawner> spawnerToUse)
    {
        for (int i = 0; i < spawnerToUse.Count; i++)
        {
            GameObject enemyInstance = spawnerToUse[i].SpawnDelay(enemySpawnDelay);
            Enemy enemyComponent = enemyInstance.GetComponent<Enemy>();

            _spawnedEnemyList.Add(enemyInstance);

            // Registering the enemy with the wave and giving it a back-reference lets the wave
            // track the enemy.
            if (_currentWave != null)
            {
                _currentWave.RegisterEnemy(enemyComponent);
                enemyComponent.SetEnemyWave(_currentWave);
                enemyInstance.transform.SetParent(_currentWave.transform);
            }
            else
            {
                // something went wrong, rather than error out, we add the enemy to enemy container
                enemyInstance.transform.SetParent(RM.enemyEncounter.transform);
                Debug.LogWarning("Couldn't find enemy wave for this enemy");
            }
        }
    }

    public override void StopAttack()
    {
        
    }

    private int GetEnemyCount()
    {
        int tmpVal = 0;
        for (int i = 0; i < _spawnedEnemyList.Count; i++)
        {
            // The null check skips objects that have been destroyed.
            tmpVal = tmpVal + ((_spawnedEnemyList[i] != null && _spawnedEnemyList[i].activeInHierarchy) ? 1 : 0);
        }
        return tmpVal;
    }
}
