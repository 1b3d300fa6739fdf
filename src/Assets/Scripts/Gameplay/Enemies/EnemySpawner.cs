/*
 * Places one enemy in the level and controls when and how it appears. On Awake it builds an
 * inactive copy of the enemy from the first entry of validTypes, along with a hidden progress bar.
 * For a jumper, it first creates a single-waypoint set keyed by this object's instance ID. Spawn
 * activates that copy, or a fresh one on every later call, then positions and configures it by
 * enemy type. SpawnDelay hides the copy again and runs a coroutine that counts the progress bar
 * down before revealing it, unless CancelSpawnRoutine sets the cancel flag first. The rest draws
 * editor gizmos showing the type, its range and the wave number.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    // Instance variables
    public bool isStatic = true;
    /// <summary>
    /// Spawning, the type checks and the editor label use only index 0; GetRandomType picks among
    /// all entries.
    /// </summary>
    public Enemy.Type[] validTypes;                     // Set in Editor
    public Transform followTransformOnSpawn;            // Set in Editor
    public bool overrideForcefieldRadius;               // Set in Editor
    public float forcefieldRadiusOverride = EnemyForcefield.RADIUS_DEFAULT;            // Set in Editor
    public EnemyTripwire.TripwireType tripwireType;     // Set in Editor
    public bool tripwireIsDynamic;                      // Set in Editor

    [Tooltip("Overrides LOD group transition distances on Switch")]
    public LODGroup SwitchTripWireOverrideLodGroup;                  // Set in Editor

    [Tooltip("If this property is true, this enemy will only be spawned by the demon spawner boss weapon")]
    public BossWeaponWave spawnedByBossWeaponWave;      // Set in Editor
    private GameObject _enemyObj;
    private Enemy _enemy;
    private ProgressBar _spawnProgressBar;

    private const string PROGRESS_BAR_PATH = "WorldProgressBar";
    /// <summary>
    /// Loaded from Resources on first use and shared by every spawner afterwards.
    /// </summary>
    public static GameObject progressBarObject;
    public static GameObject ProgressBar
    {
        get
        {
            if (progressBarObject)
            {
                return progressBarObject;
            }
            else
            {
                progressBarObject = Resources.Load<GameObject>(PROGRESS_BAR_PATH);
                return progressBarObject;
            }
        }
    }

    /// <summary>
    /// Set by the first Spawn; after that, each Spawn builds a new instance instead of reusing the
    /// prepared one.
    /// </summary>
    bool _hasSpawnedEnemy = false;

    public enum BossWeaponWave
    {
        None,
        EveryWave,
        Wave_A,
        Wave_B
    }

    public bool HasSpawnedEnemy
    {
        get { return _hasSpawnedEnemy; }
    }

    EnemyManager _enemyManager;
    /// <summary>
    /// Prefers the globally registered manager. Otherwise it finds one in the scene and calls Setup
    /// on it before first use, then caches it for later calls.
    /// </summary>
    private EnemyManager EnemyManagerScript
    {
        get
        {
            if (_enemyManager == null)
            {
                if (RM.enemyManager)
                {
                    _enemyManager = RM.enemyManager;
                }
                else
                {
                    _enemyManager = FindObjectOfType<EnemyManager>();
                    if (_enemyManager)
                    {
                        _enemyManager.Setup();
                    }
                }
            }
            return _enemyManager;
        }
    }

    private void Awake()
    {
        // Without a manager there is no prefab source, so no enemy or progress bar is created.
        if (EnemyManagerScript != null)
        {
            // Setup Jumper
            if (validTypes[0] == Enemy.Type.jumper)
            {
                // The instance ID is unique per object while the scene runs, so each jumper
                // spawner gets its own waypoint set ID, replacing the "DEFAULT" value.
                string guid = this.GetInstanceID().ToString();   
                EnemyWaypointSet _s = gameObject.AddComponent<EnemyWaypointSet>();
                _s.waypointSetID = guid;
                waypointSetID = guid;

                // Create Temp Waypoint
                GameObject tmpWaypoint = new GameObject("Waypoint");
                tmpWaypoint.transform.SetParent(transform);
                tmpWaypoint.transform.localPosition = Vector3.zero;
                tmpWaypoint.AddComponent<EnemyWaypoint>();
            }

            InstantiateEnemy();
            SetupProgressBar();
        }
    }

    public Enemy GetSpawnedEnemy()
    {
        return _hasSpawnedEnemy ? _enemy : null;
    }

    private void InstantiateEnemy()
    {
        _enemyObj = Instantiate(EnemyManagerScript.GetEnemy(validTypes[0]));
        _enemy = _enemyObj.GetComponentInChildren<Enemy>();
        // Kept inactive until Spawn or the end of the delayed spawn.
        _enemyObj.SetActive(false);

        if (followTransformOnSpawn)
        {
            FollowSpring fs = _enemyObj.AddComponent<FollowSpring>();
            fs.transformToFollow = followTransformOnSpawn;
            fs.followRotation = true;
        }
    }

    private void SetupProgressBar()
    {
        GameObject go = Instantiate(ProgressBar);
        _spawnProgressBar = go.GetComponent<ProgressBar>();
        _spawnProgressBar.SetParent(transform);
        _spawnProgressBar.SetBarText(_enemy._enemyType.ToString());
        // Floats the bar 2 units above the enemy's position at the time it is created.
        _spawnProgressBar.SetPosition(_enemy.transform.position + Vector3.up * 2.0f);
        _spawnProgressBar.SetBarVisibility(false);
    }

    public EnemyWaypoint[] GetWaypoints(Dictionary<string, EnemyWaypointSet> waypointDict)
    {
        List<EnemyWaypoint> waypoints = new List<EnemyWaypoint>();

        // An unknown ID logs an error and leaves the list empty, so the method then returns null.
        if (waypointDict.ContainsKey(waypointSetID))
        {
            // Uses the set's own list; the ToArray call below returns a separate array.
            waypoints = waypointDict[waypointSetID].waypoints;
        }
        else
        {
            Debug.LogError(name + " Could not find a matching WaypointSet: " + waypointSetID + ". Check to make sure there is a WaypointSet for this ID, and that you typed the ID correctly.");
        }

        if (waypoints.Count > 0)
        {
            return waypoints.ToArray();
        }
        else
        {
            Debug.LogError("See above");
            return null;
        }
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public Enemy.Type GetRandomType()
    {
        // The integer form of Random.Range excludes its upper bound: with 3 types, the index is 0,
        // 1 or 2.
        int randomIndex = Random.Range(0, validTypes.Length);
        return validTypes[randomIndex];
    }

    public GameObject Spawn()
    {
        if (_enemyObj == null || _hasSpawnedEnemy)
        {
            InstantiateEnemy();
        }

        _enemyObj.SetActive(true);
        // Moves the enemy out from under the spawner into the spawner's parent, so it no longer
        // moves with the spawner.
        _enemyObj.transform.SetParent(transform.parent);
        _enemyObj.transform.position = GetPosition();

        if (_enemy._enemyType == Enemy.Type.tripwire)
        {
            _enemyObj.transform.rotation = transform.rotation;
            EnemyTripwire _t = _enemy.GetComponent<EnemyTripwire>();
            _t.SetTripwireType(tripwireType);
            _t.SetDynamic(tripwireIsDynamic);
        }
        else if ((_enemy._enemyType == Enemy.Type.mimic) || (_enemy._enemyType == Enemy.Type.ringer) || (_enemy._enemyType == Enemy.Type.shocker))
        {
            _enemyObj.transform.rotation = transform.rotation;
            _enemy.PlaceOnGround();
        }
        // UFO
        else if (_enemy._enemyType == Enemy.Type.ufo)
        {
            _enemyObj.transform.rotation = transform.rotation;
        }
        else
        {
            if (_enemy != null)
            {
                _enemy.PlaceOnGround();
            }
        }

        _enemy.IsStatic = isStatic;

        if (_enemy._enemyType == Enemy.Type.forcefield)
        {
            // A value of -1 is passed when no override is set.
            _enemy.GetComponent<EnemyForcefield>().SetRadiusOverride(overrideForcefieldRadius ? forcefieldRadiusOverride : -1.0f);
        }

        _hasSpawnedEnemy = true;
        return _enemyObj;
    }

    public GameObject SpawnDelay(float delay)
    {
        // Cleared on each call, so a cancel from an earlier delayed spawn does not stop this one.
        _cancelSpawnRoutine = false;
        // Spawn runs first and activates the enemy; the coroutine immediately deactivates it again
        // for the countdown.
        StartCoroutine(SpawnRoutine(Spawn(), delay));
        return _enemyObj;
    }

    bool _cancelSpawnRoutine;
    IEnumerator SpawnRoutine(GameObject enemy, float delay)
    {
        enemy.SetActive(false);
        RM.exploder.SpawnIntro(enemy.transform.position, delay);
        _spawnProgressBar.SetBarVisibility(true, false);

        bool _hasPlayedEnemyTeleportParticles = false;

        float timer = 0;
        while (timer <= delay)
        {
            // The bar drains from full to empty: with a delay of 2, it shows 1 at the start and
            // 0.5 after one second.
            _spawnProgressBar.SetBarValue(1-(timer / delay), true);
            yield return null;
            timer += 1 * Time.deltaTime;

            // Fires once, in the last 0.55 seconds: with a delay of 2, on the first frame after
            // the timer passes 1.45.
            if (!_hasPlayedEnemyTeleportParticles && timer > (delay - 0.55f))
            {
                RM.exploder.Spawn(enemy.transform.position);
                _hasPlayedEnemyTeleportParticles = true;
            }

            if (_cancelSpawnRoutine)
            {
                _spawnProgressBar.SetBarValue(0, true);
                _spawnProgressBar.SetBarVisibility(false, false);
                // A cancelled spawn hides the bar and leaves the enemy inactive.
                yield break;
            }
        }
        _spawnProgressBar.SetBarValue(0, true);
        _spawnProgressBar.SetBarVisibility(false, false);

        enemy.SetActive(true);
    }

    public void CancelSpawnRoutine()
    {
        _cancelSpawnRoutine = true;
    }

    public bool EnemyIsForcefield()
    {
        return validTypes.Length > 0 && validTypes[0] == Enemy.Type.forcefield;
    }

    public bool EnemyIsTripwire()
    {
        return validTypes.Length > 0 && validTypes[0] == Enemy.Type.tripwire;
    }

    private void OnDrawGizmos()
    {
        if (followTransformOnSpawn)
        {
            Gizmos.DrawLine(transform.position, followTransformOnSpawn.position);
        }

        Utils.DrawText(GUI.skin, validTypes != null && validTypes.Length > 0 ? validTypes[0].ToString() : "No Enemy", transform.position + Vector3.up, Color.white, 0, 0f);

        // Waypoints
        if (waypointSetID != "" && waypointSetID != "DEFAULT")
        {
            EnemyWaypointSet[] sets = FindObjectOfType<EnemyEncounter>().GetComponentsInChildren<EnemyWaypointSet>();
            for (int i = 0; i < sets.Length; i++)
            {
                if (sets[i].waypointSetID == waypointSetID)
                {
                    Gizmos.color = sets[i].editorSetColor;
                    break;
                }
            }
        }

        Gizmos.DrawCube(transform.position, new Vector3(0.5f, 1, 0.5f));

        if (validTypes != null && validTypes.Length > 0)
        {
            // Shows the shock radius and one arrow per shock direction from ShockWeapon. A green
            // arrow marks the spawner's right axis.
            if (validTypes[0] == Enemy.Type.shocker || validTypes[0] == Enemy.Type.shockerAndForcefield)
            {
                // Shock Radius
                Utils.DrawCircle(transform.position, 14f);

                // Rings
                Vector3[] shockDirs = new Vector3[ShockWeapon.NUM_SIDES];
                ShockWeapon.GetShockDirections(transform, shockDirs);
                for (int i = 0; i < shockDirs.Length; i++)
                {
                    Utils.DrawArrowRay(transform.position, shockDirs[i] * 15f, 1, 20);
                }

                Gizmos.color = Color.green;
                Utils.DrawArrowRay(transform.position + Vector3.up * 0.5f, transform.right * 15f, 1.0f, 20);
            }

            if (validTypes[0] == Enemy.Type.forcefield || validTypes[0] == Enemy.Type.shockerAndForcefield)
            {
                Utils.DrawCircle(transform.position, overrideForcefieldRadius ? forcefieldRadiusOverride : EnemyForcefield.RADIUS_DEFAULT);
            }

            if (validTypes[0] == Enemy.Type.tripwire)
            {
                RaycastHit hit;
                // Trip line
                if (Physics.Raycast(transform.position, transform.forward, out hit, 300f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore))
                {
                    Gizmos.DrawLine(transform.position, hit.point);
                }
                else
                {
                    Gizmos.DrawRay(transform.position, transform.forward * 300);
                }
                if (tripwireType == EnemyTripwire.TripwireType.Prime)
                {
                    Gizmos.color = Color.yellow;
                }
                else if (tripwireType == EnemyTripwire.TripwireType.Boss)
                {
                    Gizmos.color = Color.green;
                }
                
                Color d = Gizmos.color;
                d.a = 0.85f;
                Gizmos.color = d;
                // Later cubes are drawn in the spawner's local space, so they follow its rotation
                // and scale.
                Gizmos.matrix = transform.localToWorldMatrix;
                if (tripwireType == EnemyTripwire.TripwireType.Standard)
                    Gizmos.DrawCube(Vector3.zero, new Vector3(1.65f, 1.65f, 4.0f));
                else
                    Gizmos.DrawCube(Vector3.zero, new Vector3(1.65f, 1.65f, 4.0f) * EnemyTripwire.BIG_TRIPWIRE_SCALE);
            }

            if (validTypes[0] == Enemy.Type.mimic)
            {
                Color d = Gizmos.color;
                d.a = 0.5f;
                Gizmos.color = d;
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawCube(Vector3.up * 1.25f, new Vector3(3.5f, 2.5f, 2.5f));
                Gizmos.DrawCube(new Vector3(0, 1.25f, 1), new Vector3(0.5f, 0.5f, 0.5f));
            }

            if (validTypes[0] == Enemy.Type.ringer)
            {
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.DrawWireSphere(Vector3.up * 2f, 2);
            }

            if (validTypes[0] == Enemy.Type.ufo)
            {
                Gizmos.DrawRay(transform.position, transform.forward * 300);
            }
        }

        // Also show wave
        if (transform.parent != null && transform.parent.parent != null && transform.parent.parent.gameObject.GetComponent<EnemyEncounter>())
        {
            int waveNumber = 0;
            for (int i = 0, c = transform.parent.parent.childCount; i < c; i++)
            {
                if (transform.parent.parent.GetChild(i).GetComponent<EnemyWave>())
                {
                    waveNumber++;

                    if (transform.parent.parent.GetChild(i) == transform.parent)
                    {
                        DrawWaveGizmos(waveNumber);
                    }
                }
            }
        }
    }

    public void DrawWaveGizmos(int wave)
    {
        Utils.DrawText(GUI.skin, "Wave " + wave, transform.position + Vector3.up * 2, Utils.IntToColor(wave), 0, 0f);

        Gizmos.color = Utils.IntToColor(wave);
        Gizmos.DrawWireCube(transform.position, new Vector3(0.5f, 1, 0.5f));
    }

    void OnValidate()
    {
        // Renames the object after its first enemy type whenever the inspector values change.
        if (validTypes.Length > 0)
        {
            name = "Enemy_" + validTypes[0].ToString();
        }
    }

    [HideInInspector]
    public string waypointSetID = "DEFAULT";

}
