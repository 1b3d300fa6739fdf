using System.Collections.Generic;
using UnityEngine;

/*EnemyWave governs one "set" of enemies that the player fights in an encounter.
A single EnemyWave can contain multiple subsets of enemies with different spawning behaviors. We've moved
EnemySpawners to be child components because some EnemyWaves can have tens of enemy spawners (read: hornet lair).
*/
public class EnemyWave : MonoBehaviour
{
    /// <summary>
    /// Used here only to build this object's name in OnValidate.
    /// </summary>
    public string waveID = "";

    /// <summary>
    /// Incremented by RegisterEnemy and decremented by OnEnemyDead, so it only counts enemies with
    /// countInEnemyTotal.
    /// </summary>
    private int enemiesRemaining; // This is the number of enemies the wave still has to fight (ie, enemies that are alive)

    private List<EnemySpawner> _enemySpawner;
    private List<ObjectSpawner> _objectSpawner;
    private List<CardPickupSpawner> _cardSpawner;
    private List<EnemyWaveSpecificObject> _waveSpecificObjects;

    /// <summary>
    /// True while the enemy is alive, false once it dies. Entries are never removed, so a dead
    /// enemy stays a key.
    /// </summary>
    private Dictionary<Enemy, bool> enemyDict = new Dictionary<Enemy, bool>(); //this is used to hold a record of all enemies that "count" for this wave. This is NOT all enemies in the wave.
    
    /// <summary>
    /// SpawnWave, GetHasCrystalSpawner and DespawnWave read the cached fields directly, so these
    /// lists must be built before any of them runs.
    /// </summary>
    private void Start()
    {
        //First, let's grab a list of the child spawner components
        GetSpawners();
        GetObjectSpawners();
        GetCardSpawners();
        // This call also runs Setup on each wave-specific object, which hides its holder until the
        // wave spawns.
        GetWaveSpecificObjects();
    }

    #region SpawnerMethods
    
    /// <summary>
    /// This method has two purposes.
    /// 1) Often we need a list of all spawners in an encounter so we can flex their positions (a la EncounterOmni). So we can just grab the list here.
    /// 2) We need a list of all spawners so that when the encounter spawns they all spawn at ONCE in the spawn() method. And each wave has its own list so they all spawn at the same time rather than randomly.
    /// </summary>
    /// <returns></returns>
    public List<EnemySpawner> GetSpawners()
    {
        // Built once and then cached. Spawners added or activated later are not picked up, and
        // only direct children are searched.
        if (_enemySpawner == null)
        {
            _enemySpawner = new List<EnemySpawner>();
            //iterate over all child objects (spawners)
            for (int i = 0; i < transform.childCount; ++i)
            {
                //Make sure the child object actually has an EnemySpawner component
                EnemySpawner es = transform.GetChild(i).GetComponent<EnemySpawner>();
                // A child that is inactive at the moment of the first call stays excluded for the
                // life of this wave.
                if (es && transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _enemySpawner.Add(es);
                }
            }
        }

        return _enemySpawner;
    }

    /// <summary>
    /// Return object spawners for this wave
    /// </summary>
    /// <returns></returns>
    public List<ObjectSpawner> GetObjectSpawners()
    {
        if (_objectSpawner == null)
        {
            _objectSpawner = new List<ObjectSpawner>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                ObjectSpawner spawner = transform.GetChild(i).GetComponent<ObjectSpawner>();
                if (spawner && transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _objectSpawner.Add(spawner);
                }
            }
        }

        return _objectSpawner;
    }

    /// <summary>
    /// Return card pickup spawners for this wave
    /// </summary>
    /// <returns></returns>
    public List<CardPickupSpawner> GetCardSpawners()
    {
        if (_cardSpawner == null)
        {
            _cardSpawner = new List<CardPickupSpawner>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                CardPickupSpawner cardSpawner = transform.GetChild(i).GetComponent<CardPickupSpawner>();
                if (cardSpawner && transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _cardSpawner.Add(cardSpawner);
                }
            }
        }

        return _cardSpawner;
    }
    
    /// <summary>
    /// Return all EnemyWaveSpecificObjects (holders of objects and enemies that allow for them to be easily spawned/despawned as part of the enemy wave)
    /// </summary>
    /// <returns></returns>
    public List<EnemyWaveSpecificObject> GetWaveSpecificObjects()
    {
        if (_waveSpecificObjects == null)
        {
            _waveSpecificObjects = new List<EnemyWaveSpecificObject>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                EnemyWaveSpecificObject spawner = transform.GetChild(i).GetComponent<EnemyWaveSpecificObject>();
                if (spawner && transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    _waveSpecificObjects.Add(spawner);
                    // Runs only while the list is first built, so each object is hidden at most
                    // once from here.
                    spawner.Setup();
                }
            }
        }
        
        return _waveSpecificObjects;
    }

    /// <summary>
    /// Iterate through spawners and determine if this wave is allowed to drop crystals
    /// </summary>
    /// <returns></returns>
    public bool GetHasCrystalSpawner()
    {
        // Reads the cached field, so it relies on GetCardSpawners having already run.
        for (int i = 0; i < _cardSpawner.Count; ++i)
        {
            CardPickupSpawner curSpawner = _cardSpawner[i];
            if (curSpawner.holderType == CardPickupSpawner.Type.Crystal || 
                curSpawner.holderType == CardPickupSpawner.Type.Crystal_Large ||
                curSpawner.holderType == CardPickupSpawner.Type.Crystal_Forcefield ||
                curSpawner.holderType == CardPickupSpawner.Type.Crystal_Explosive ||
                curSpawner.holderType == CardPickupSpawner.Type.Crystal_Explosive_Shell)
            {
                return true;
            }
        }
        
        return false;
    }

    #endregion

    #region SpawnMethods
    /// <summary>
    /// This is the main method that fires when a player triggers an encounter. All spawners will be sequentially fired with slight delays between each object.
    /// </summary>
    /// <param name="waypointDict"></param>
    /// <param name="delay"></param>
    public void SpawnWave(Dictionary<string, EnemyWaypointSet> waypointDict = null, float delay = 0)
    {
        // Always spawn wave-specific objects
        for (int i = 0; i < _waveSpecificObjects.Count; i++)
        {
            // Each later entry gets a delay 0.025 s shorter. With delay 1, index 4 gets 0.9. The
            // Spawn method shown below ignores its delay and shows the holder at once.
            _waveSpecificObjects[i].Spawn(delay - (i * .025f));
        }
        
        //we must first iterate through all spawners
        for (int i = 0; i < _enemySpawner.Count; ++i)
        {
            /*Check to see if the enemies are going to be spawned by a boss, in which case the boss controls this. Currently we don't call
            this unless the player has the pico weapon, but if we add additional ways to access the wave we could do it here.
            */
            if (_enemySpawner[i].spawnedByBossWeaponWave == EnemySpawner.BossWeaponWave.None)
            {
                GameObject go;
                // Only a positive delay takes the delayed path. Zero or negative spawns
                // immediately.
                if (delay > 0)
                {
                    //Instance the thing the spawner says it should, after a bit of delay to keep things from slamming into existence all at once. (We're spawning one thing -> another every .5 seconds instead)
                    go = _enemySpawner[i].SpawnDelay(delay - (i * .025f));
                }
                else
                {
                    go = _enemySpawner[i].Spawn();
                }
            
                Enemy e = go.GetComponentInChildren<Enemy>();
                if (go)//Make sure the object it instanced actually exists (sanity check)
                {
                    //Check to see if it's a jumper enemy.
                    EnemyJumper ej = go.GetComponent<EnemyJumper>();
                    if (ej)
                    {
                        // waypointDict defaults to null when the caller gives none, and it is
                        // passed on unchanged.
                        ej.SetNodeNetwork(_enemySpawner[i].GetWaypoints(waypointDict));
                    }

                    EnemyBoss eb = go.GetComponent<EnemyBoss>();
                    if (eb)
                    {
                        eb.SetNodeNetwork(_enemySpawner[i].GetWaypoints(waypointDict));
                    }

                    // Enemies without countInEnemyTotal still spawn but never affect
                    // enemiesRemaining or GetHasActiveEnemies.
                    if (e != null && e.countInEnemyTotal)
                    {
                        e.SetEnemyWave(this);
                        RegisterEnemy(e);
                    }
                }
            }
        }

        // Uses the same 0.025 s stagger as the enemy spawners, but only when delay is positive.
        for (int i = 0; i < _objectSpawner.Count; ++i)
        {
            if (delay > 0)
            {
                _objectSpawner[i].Spawn(delay - (i * .025f));
            }
            else
            {
                _objectSpawner[i].Spawn();
            }
        }

        for (int i = 0; i < _cardSpawner.Count; ++i)
        {
            // Card spawners always get the staggered value, even when delay is 0. With delay 0,
            // index 2 gets -0.05.
            _cardSpawner[i].SpawnCard(delay - (i * .025f));
        }
    }

    #endregion

    #region DespawnMethods and Enemy tagging
    /// <summary>
    /// Whenever an enemy spawns, they fire this method. We can then keep track of all the enemies in the wave and fire off the "end of wave" signal later.
    /// </summary>
    /// <param name="e"></param>
    public void RegisterEnemy(Enemy e)
    {
        // Re-registering an enemy that is already known resets its flag, but the counter below
        // still increments, so that enemy is counted twice.
        if (enemyDict.ContainsKey(e))
        {
            enemyDict[e] = true;
        }
        else
        {
            enemyDict.Add(e, true);
        }

        enemiesRemaining++;
    }

    /// <summary>
    /// Fires each time an enemy dies and triggers their OnWaveEnemyDead
    /// </summary>
    /// <param name="e"></param>
    public void OnEnemyDead(Enemy e)
    {
        // This means the player killed an enemy we weren't counting, so we don't need to decrement enemies-left for this wave
        if (enemyDict.ContainsKey(e) == false) { return; }
        
        // The key is kept so that ContainsEnemy still reports the enemy after its death.
        enemyDict[e] = false;
        enemiesRemaining--;
    }
    
    public bool GetHasActiveEnemies()
    {
        // Also false for a wave that registered no counted enemies, so such a wave reads as
        // cleared straight away.
        return enemiesRemaining > 0;
    }

    public int GetEnemiesRemaining()
    {
        return enemiesRemaining;
    }
    
    /// <summary>
    /// Checks whether or not this body is in this wave.
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public bool ContainsEnemy(Enemy e)
    {
        // True for dead enemies too, because entries are never removed.
        return enemyDict.ContainsKey(e);
    }
    #endregion

    private void OnValidate()
    {
        // A wave on the same GameObject as an EnemyEncounter keeps its name, so the encounter's
        // name is not overwritten.
        if (GetComponent<EnemyEncounter>() == null) { name = "EnemyWave_" + waveID; }
    }

    /// <summary>
    /// Despawn all things specific to this wave
    /// </summary>
    public void DespawnWave()
    {
        // Only wave-specific objects are touched. Spawned enemies, objects and cards are left as
        // they are.
        for (int i = 0; i < _waveSpecificObjects.Count; ++i)
        {
            _waveSpecificObjects[i].Despawn();
        }
    }
}

/// <summary>
/// Groups together objects and enemies that are specific to an enemy wave (so they can be easily toggled, and if you want them to despawn, etc.)
/// </summary>
public class EnemyWaveSpecificObject : MonoBehaviour
{
    public string id = "";
  
    /// <summary>
    /// Within this holder object (should automatically setup), will toggle objects on/off
    /// </summary>
    public GameObject holder;
    
    [Tooltip("If unchecked, these objects will never despawn")]
    public bool despawnAtEndOfWave = true;

    public GameObject Holder => holder;

    /// <summary>
    /// Set by Spawn and cleared by Despawn. It lets Setup skip hiding a holder that is already
    /// showing.
    /// </summary>
    private bool _spawned;
    
    /// <summary>
    /// Moves every current child under the holder, then places the holder under this object.
    /// </summary>
    public void EditorSetup()
    {
        gameObject.name = "Wave_Specific_Object_" + id;
        if (holder == null)
        {
            holder = new GameObject("Holder");
        }

        if (transform.childCount > 0)
        {
            // The children are snapshotted first, because reparenting during iteration would shift
            // childCount and the child indices.
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                children.Add(transform.GetChild(i));
            }

            for (int i = 0; i < children.Count; ++i)
            {
                children[i].SetParent(holder.transform);
            }
        }
        
        // The holder is parented last, so a newly created holder is not part of the loop above.
        holder.transform.SetParent(transform);
    }

    /// <summary>
    /// First setup call (editor and wave-spawning in code)
    /// </summary>
    public void Setup()
    {
        if (_spawned)
        {
            return;
        }
        
        // Hidden until the wave spawns.
        holder.SetActive(false);
    }

    /// <summary>
    /// Called when a wave spawns
    /// </summary>
    /// <param name="delay"></param>
    public void Spawn(float delay = 0)
    {
        // The delay parameter is not used, so the holder activates immediately.
        _spawned = true;
        holder.SetActive(true);
    }

    /// <summary>
    /// Called when a wave despawns
    /// </summary>
    /// <param name="delay"></param>
    public void Despawn(float delay = 0)
    {
        // When despawning is off, the holder stays active and _spawned stays true, so a later
        // Setup leaves it visible.
        if (despawnAtEndOfWave == false)
        {
            return;
        }

        _spawned = false;
        holder.SetActive(false);
    }

    private void OnValidate()
    {
        gameObject.name = "Wave_Specific_Object_" + id;
    }
}
