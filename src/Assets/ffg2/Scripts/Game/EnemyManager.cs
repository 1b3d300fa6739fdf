/*
 * Registry of enemy template objects keyed by Enemy.Type that survives scene loads. Setup runs its
 * body once, from Awake or an explicit call: it publishes itself as RM.enemyManager, fills the
 * dictionary from the inspector fields, builds a combined shocker-and-forcefield group from fresh
 * copies of those two templates linked to each other, and then deactivates every template.
 * GetEnemy hands back the stored object itself, not a copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyManager : MonoBehaviour
{
    public GameObject rollerBall;
    public GameObject jock;
    public GameObject angel;
    public GameObject frog;
    public GameObject guardian;
    public GameObject barnacle;
    public GameObject balloon;
    public GameObject ringer;
    public GameObject boxer;
    public GameObject bossBasic;
    public GameObject mimic;
    public GameObject shocker;
    public GameObject tripwire;
    public GameObject forcefield;
    private GameObject shockerAndForcefield;
    public GameObject demonBall;
    public GameObject ufo;

    /// <summary>
    /// Note Enemy.Type.jumper maps to the angel field.
    /// </summary>
    private Dictionary<Enemy.Type, GameObject> _enemyDict;
    private bool _setup;

    void Awake()
    {
        Setup();
    }

    public void Setup()
    {
        // Runs on every call, outside the guard below.
        DontDestroyOnLoad(gameObject);
        if (!_setup)
        {
            // Dictionary.Add throws on a duplicate key, so this flag is what keeps a second Setup
            // call from throwing.
            _setup = true;

            RM.enemyManager = this;
            _enemyDict = new Dictionary<Enemy.Type, GameObject>();
            _enemyDict.Add(Enemy.Type.roller, rollerBall);
            _enemyDict.Add(Enemy.Type.jock, jock);
            _enemyDict.Add(Enemy.Type.jumper, angel);
            _enemyDict.Add(Enemy.Type.frog, frog);
            _enemyDict.Add(Enemy.Type.guardian, guardian);
            _enemyDict.Add(Enemy.Type.barnacle, barnacle);
            _enemyDict.Add(Enemy.Type.balloon, balloon);
            _enemyDict.Add(Enemy.Type.ringer, ringer);
            _enemyDict.Add(Enemy.Type.boxer, boxer);
            _enemyDict.Add(Enemy.Type.bossBasic, bossBasic);
            _enemyDict.Add(Enemy.Type.mimic, mimic);
            _enemyDict.Add(Enemy.Type.shocker, shocker);
            _enemyDict.Add(Enemy.Type.tripwire, tripwire);
            _enemyDict.Add(Enemy.Type.forcefield, forcefield);
            _enemyDict.Add(Enemy.Type.demonBall, demonBall);
            _enemyDict.Add(Enemy.Type.ufo, ufo);

            // Built at runtime from new instances rather than a template field; both instances
            // come from still-active templates, since deactivation happens below.
            shockerAndForcefield = new GameObject("ShockerForcefield");
            shockerAndForcefield.transform.SetParent(transform);
            shockerAndForcefield.transform.position = shocker.transform.position;
            GameObject shock = Instantiate(shocker);
            GameObject field = Instantiate(forcefield);
            Enemy shockEnemy = shock.GetComponent<Enemy>();
            Enemy fieldEnemy = field.GetComponent<Enemy>();
            // Each enemy is registered as the other's dependency, so the pair is linked both ways.
            shockEnemy.SetEnemyDependency(fieldEnemy);
            fieldEnemy.SetEnemyDependency(shockEnemy);
            
            shock.transform.parent = shockerAndForcefield.transform;
            shock.transform.localPosition = Vector3.zero;
            field.transform.parent = shockerAndForcefield.transform;
            // The forcefield sits 2.75 units above the shocker inside the group.
            field.transform.localPosition = Vector3.zero + Vector3.up * 2.75f;

            _enemyDict.Add(Enemy.Type.shockerAndForcefield, shockerAndForcefield);

            rollerBall.SetActive(false);
            jock.SetActive(false);
            angel.SetActive(false);
            frog.SetActive(false);
            guardian.SetActive(false);
            barnacle.SetActive(false);
            balloon.SetActive(false);
            ringer.SetActive(false);
            boxer.SetActive(false);
            bossBasic.SetActive(false);
            mimic.SetActive(false);
            shocker.SetActive(false);
            tripwire.SetActive(false);
            forcefield.SetActive(false);
            // Deactivating the group also hides the shocker and forcefield instances parented
            // under it.
            shockerAndForcefield.SetActive(false);
            demonBall.SetActive(false);
            ufo.SetActive(false);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unregistered type, and before Setup the dictionary is
    /// still null.
    /// </summary>
    public GameObject GetEnemy(Enemy.Type type)
    {
        return _enemyDict[type];
    }
}
