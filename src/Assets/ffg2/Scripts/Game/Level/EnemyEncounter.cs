/*
 * Drives a level's enemy encounter. Start collects waves and waypoint sets from child objects,
 * keys the sets by ID and puts loose child waypoints into an automatic DEFAULT set; Setup later
 * starts either the boss routine, when _boss is set, or the single-wave routine, so it relies on
 * Start having filled waves and waypointDict. The routines spawn waves with the waypoint
 * dictionary, push the remaining count to the level gate and the UI demon counter, and react to
 * the level type; extraction levels block on a flag set by OnCollectExtractionItem.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyEncounter : MonoBehaviour
{
    public const string WAYPOINTSET_DEFAULT_ID = "DEFAULT";
    private const float WAVE_SPAWN_DELAY = 2.25f;           // The delay between each wave spawning
    private const float EXTRACTION_SPAWN_DELAY = 0.45f;     // The delay between each wave spawning in the Extraction level

    /// <summary>
    /// Order matters: SingleWaveRoutine spawns only index 0, and WaveRoutine walks the list in
    /// order.
    /// </summary>
    private List<EnemyWave> waves = new List<EnemyWave>();
    private Dictionary<string, EnemyWaypointSet> waypointDict = new Dictionary<string, EnemyWaypointSet>();

    public EnemySpawner _boss;
    private bool _hasExtractionItem;

    public Dictionary<string, EnemyWaypointSet> WaypointDict { get { return waypointDict; } }

    void Start()
    {
        RM.enemyEncounter = this;
        // Collected before the AddComponent below, so an auto-created wave on this object is not
        // listed twice; GetComponentsInChildren includes this object's own components.
        EnemyWave[] wavesToAdd = gameObject.GetComponentsInChildren<EnemyWave>();
        // Only direct children are checked; the first active spawner whose first valid type is not
        // bossBasic adds one wave on this object at index 0, ahead of all child waves, and break
        // keeps it to one.
        for (int i = 0; i < transform.childCount; ++i)
        {
            EnemySpawner spawnerMaybe = transform.GetChild(i).GetComponent<EnemySpawner>();
            if(spawnerMaybe != null && spawnerMaybe.gameObject.activeInHierarchy)
            {
                if(spawnerMaybe.validTypes[0] != Enemy.Type.bossBasic)
                {
                    waves.Add(gameObject.AddComponent<EnemyWave>());
                    break;
                }
            }
        }
        for (int i = 0; i < wavesToAdd.Length; ++i)
        {
            waves.Add(wavesToAdd[i]);
        }
        EnemyWaypointSet[] waypoints = gameObject.GetComponentsInChildren<EnemyWaypointSet>();
        for (int i = 0; i < waypoints.Length; ++i)
        {
            // DEFAULT is reserved for the automatic set of loose waypoints built below.
            if (waypoints[i].waypointSetID == WAYPOINTSET_DEFAULT_ID)
                Debug.LogError("You cannot create a WaypointSet with the ID 'DEFAULT'. To place Waypoints in the DEFAULT set, leave them loose inside the top level of Enemy Encounter and they will be automatically added.");
            else
            {
                // With duplicate IDs the first set is kept and later ones only logged, yet every
                // non-DEFAULT set still gets Init.
                if (waypointDict.ContainsKey(waypoints[i].waypointSetID))
                    Debug.LogError("There are more than one WaypointSets with the same ID: " + waypoints[i].waypointSetID);
                else
                    waypointDict.Add(waypoints[i].waypointSetID, waypoints[i]);
                waypoints[i].Init();
            }
        }

        // Now look for a loose waypoints in the encounter:
        EnemyWaypointSet defaultSet = null;
        // Only active direct-child waypoints count; the DEFAULT set is created on this object the
        // first time one is found.
        for (int i = 0; i < transform.childCount; ++i)
        {
            EnemyWaypoint wp = transform.GetChild(i).GetComponent<EnemyWaypoint>();
            if (wp != null && wp.gameObject.activeInHierarchy)
            {
                if (defaultSet == null)
                {
                    defaultSet = gameObject.AddComponent<EnemyWaypointSet>();
                    defaultSet.waypointSetID = WAYPOINTSET_DEFAULT_ID;
                }
                defaultSet.waypoints.Add(wp);
            }
        }
        // Added only when at least one loose waypoint exists; no key clash is possible because
        // named DEFAULT sets were rejected above.
        if (defaultSet != null)
            waypointDict.Add(defaultSet.waypointSetID, defaultSet);
    }

    /// <summary>
    /// WaveRoutine is not started here; only the boss or single-wave routine runs.
    /// </summary>
    public void Setup()
    {
        if(_boss != null)
        {
            StartCoroutine(BossRoutine());
        }
        else
        {
            StartCoroutine(SingleWaveRoutine());
        }

        // Refresh the UI Indicators:
        RM.ui.SetupBeamIndicators();
        RM.ui.SetupShockerIndicators();
    }

    /// <summary>
    /// gatePostText is appended on the gate, as WaveRoutine does with "\nWave"; the UI counter gets
    /// only the number.
    /// </summary>
    public void UpdateEnemyCounters(int count, string gatePostText = "")
    {
        LevelGate gate = LevelGate.Instance;
        if (gate != null)
        {
            gate.SetCounter(count, gatePostText);
        }

        if (RM.ui)
        {
            RM.ui.UpdateDemonCounter(count);
        }
    }

    /// <summary>
    /// Linear search returning the first wave with a matching ID, or null.
    /// </summary>
    public EnemyWave GetEnemyWave(string waveID)
    {
        for (int i = 0; i < waves.Count; ++i)
        {
            if (waves[i].waveID == waveID)
                return waves[i];
        }
        return null;
    }

    /// <summary>
    /// Returns null and logs an error when the ID is unknown.
    /// </summary>
    public EnemyWave SpawnWave(string waveID, float delay = 0.0f)
    {
        EnemyWave wave = GetEnemyWave(waveID);
        if(wave)
        {
            wave.SpawnWave(waypointDict, delay);
        }
        else
        {
            Debug.LogError("Couldn't find Wave with ID " + waveID);
        }
        return wave;
    }

    /// <summary>
    /// No bounds check, so an index outside waves throws ArgumentOutOfRangeException.
    /// </summary>
    public EnemyWave SpawnWave(int waveIndex)
    {
        waves[waveIndex].SpawnWave(waypointDict);
        return waves[waveIndex];
    }

    /// <summary>
    /// Returns null without logging when the ID is unknown.
    /// </summary>
    public EnemyWave DespawnWave(string waveID, float delay = 0.0f)
    {
        EnemyWave wave = GetEnemyWave(waveID);
        if (wave == null)
            return null;
        wave.DespawnWave();
        return wave;
    }

    /// <summary>
    /// Bosses are skipped; other enemies lose their card drop unless dropCards is true, then die
    /// with an Unknown damage source.
    /// </summary>
    public void DestroyActiveEnemies(bool dropCards = false)
    {
        List<Enemy> enemies = ObjectManager.Instance.GetAllEnemies(true);
        for(int i = 0; i < enemies.Count; ++i)
        {
            if (enemies[i].GetEnemyType() == Enemy.Type.bossBasic)
                continue;
            if(!dropCards)
                enemies[i].dropsCard = null;
            enemies[i].Die(BaseDamageable.DamageSource.Unknown);
        }
    }

    /// <summary>
    /// Behaviour depends on the level type; only Level and Level_Punishment wait for wave 0 to be
    /// cleared.
    /// </summary>
    public IEnumerator SingleWaveRoutine()
    {
        // Spawn wave 0
        LevelData.LevelType type = Singleton<Game>.Instance.GetCurrentLevel().type;

        if(waves.Count > 0)
        {
            if (type == LevelData.LevelType.Level)
            {
                waves[0].SpawnWave(waypointDict);
                // The counter is refreshed every frame while the wave lives, then forced to 0.
                while (waves[0].GetHasActiveEnemies())
                {
                    UpdateEnemyCounters(waves[0].GetEnemiesRemaining());
                    yield return null;
                }
                UpdateEnemyCounters(0);
            }
            else if (type == LevelData.LevelType.Level_Exploration)
            {
                // Exploration spawns wave 0 and shows 0 at once without waiting for kills.
                waves[0].SpawnWave(waypointDict);
                UpdateEnemyCounters(0);
            }
            else if (type == LevelData.LevelType.Level_Chase)
            {
                waves[0].SpawnWave(waypointDict);
                UpdateEnemyCounters(0);

                // Start Chase Sequence:
                if (GetComponent<ChaseController>())
                {
                    GetComponent<ChaseController>().DoChaseRoutine();
                }
                else
                {
                    Debug.LogWarning("Missing Chase Controller!");
                }
            }
            else if (type == LevelData.LevelType.Level_Punishment)
            {
                // Punishment hides the gate and wins the level only after wave 0 is fully cleared.
                LevelGate gate = LevelGate.Instance;
                if (gate != null)
                {
                    gate.Hide();
                }
                waves[0].SpawnWave(waypointDict);
                while (waves[0].GetHasActiveEnemies())
                {
                    UpdateEnemyCounters(waves[0].GetEnemiesRemaining());
                    yield return null;
                }
                Singleton<Game>.Instance.OnLevelWin();
            }
            else if (type == LevelData.LevelType.Level_Extraction)
            {
                LevelGate gate = LevelGate.Instance;
                
                if (gate != null)
                {
                    // Extraction locks the gate and spawns wave 0 only after the extraction item
                    // is collected.
                    gate.SetUnlocked(false);
                }
                while (!_hasExtractionItem)
                    yield return null;
                waves[0].SpawnWave(waypointDict, EnemyEncounter.EXTRACTION_SPAWN_DELAY);
                UpdateEnemyCounters(0);
            }
        }
        else
        {
            // With no waves, after one frame the counter shows 0 and the gate is unlocked.
            yield return null;
            UpdateEnemyCounters(0);
            LevelGate gate = LevelGate.Instance;
            if (gate != null)
            {
                gate.SetUnlocked(true);
            }
        }
    }

    /// <summary>
    /// Waves spawn one at a time: the first at once, each later one after WAVE_SPAWN_DELAY, and the
    /// next only after the previous has no active enemies.
    /// </summary>
    public IEnumerator WaveRoutine()
    {
        LevelData.LevelType type = Singleton<Game>.Instance.GetCurrentLevel().type;
        if (type == LevelData.LevelType.Level)
        {
            UpdateEnemyCounters(waves.Count, "\nWave");
            for (int i = 0; i < waves.Count; i++)
            {
                if(LevelGate.Instance != null)
                    UpdateEnemyCounters(waves.Count - i, "\nWave");

                float timeToWait = EnemyEncounter.WAVE_SPAWN_DELAY;
                if (i == 0)
                    timeToWait = 0.0f;

                waves[i].SpawnWave(waypointDict, timeToWait);
                // Waits the same delay passed to SpawnWave, so the active-enemy check below starts
                // once the delayed spawn is due.
                yield return new WaitForSeconds(timeToWait);

                while (waves[i].GetHasActiveEnemies())
                {
                    yield return null;
                }
            }
            UpdateEnemyCounters(0);
            Debug.Log("Done with waves");
        }
        else if (type == LevelData.LevelType.Level_Punishment)
        {
            LevelGate gate = LevelGate.Instance;
            if (gate != null)
            {
                gate.Hide();
            }

            for (int i = 0; i < waves.Count; i++)
            {

                float timeToWait = EnemyEncounter.WAVE_SPAWN_DELAY;
                if (i == 0)
                    timeToWait = 0.0f;

                waves[i].SpawnWave(waypointDict, timeToWait);
                yield return new WaitForSeconds(timeToWait);

                while (waves[i].GetHasActiveEnemies())
                {
                    yield return null;
                }
            }
            Singleton<Game>.Instance.OnLevelWin();
        }
        else if (type == LevelData.LevelType.Level_Extraction)
        {
            LevelGate gate = LevelGate.Instance;
            if (gate != null)
            {
                gate.SetUnlocked(false);
            }

            for (int i = 0; i < waves.Count; i++)
            {
                // Extraction levels space their waves by 0.45 s instead of 2.25 s.
                float timeToWait = EnemyEncounter.EXTRACTION_SPAWN_DELAY;
                if (i == 0)
                    timeToWait = 0.0f;

                waves[i].SpawnWave(waypointDict, timeToWait);
                yield return new WaitForSeconds(timeToWait);

                // Wave 0 is not waited out here; the routine instead waits for the extraction
                // item, then shows 0. If the item is already held, wave 0 is waited out like the
                // rest.
                if (i == 0 && !_hasExtractionItem)
                {
                    while(!_hasExtractionItem)
                    {
                        yield return null;
                    }
                    UpdateEnemyCounters(0);
                }
                else
                {
                    while (waves[i].GetHasActiveEnemies())
                    {
                        yield return null;
                    }
                }
            }
        }
    }

    
    /// <summary>
    /// Polls the boss every frame and starts BossDieRoutine once it is no longer alive.
    /// </summary>
    IEnumerator BossStatusCheck(EnemyBoss boss)
    {
        while(boss.GetIsAlive())
        {
            yield return null;
        }
        StopCoroutine(BossRoutine());
        StartCoroutine(BossDieRoutine());
    }

    public IEnumerator BossRoutine()
    {
        // The as cast yields null when the spawned Enemy is not an EnemyBoss.
        EnemyBoss boss = _boss.Spawn().GetComponent<Enemy>() as EnemyBoss;

        // Start the boss tunnel
        RM.bossEncounter.PlayEncounter(boss);

        // The boss fight shows no enemy count.
        UpdateEnemyCounters(0);
        yield return null;
    }

    private IEnumerator BossDieRoutine()
    {
        yield return null;
    }

    /// <summary>
    /// Sets the flag both extraction branches poll each frame.
    /// </summary>
    public void OnCollectExtractionItem()
    {
        _hasExtractionItem = true;
    }

    /// <summary>
    /// Renames the object whenever it is edited in the inspector.
    /// </summary>
    void OnValidate()
    {
        gameObject.name = "Enemy Encounter";
    }
}
