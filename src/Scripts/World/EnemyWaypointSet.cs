using System.Collections.Generic;
using UnityEngine;

//Exactly what it sounds like. This lets us put together a pathdata with a series of one or more waypoints so that a single enemy can path along all the selected waypoints.
//the relevant scripts have been modified to listen for this when they generate their pathdata.
public class EnemyWaypointSet : MonoBehaviour
{
    public string waypointSetID = "";

    /// <summary>
    /// The child waypoints
    /// </summary>
    [HideInInspector] public List<EnemyWaypoint> waypoints = new List<EnemyWaypoint>();

    public Color editorSetColor = Color.white;

    /// <summary>
    /// Appends without clearing, so calling Init twice duplicates every waypoint. Inactive children
    /// are skipped by GetComponentsInChildren by default.
    /// </summary>
    public void Init()
    {
        //We need to go through all of the _waypoints assigned to this set and get the ones that are children of the node network gameobject.
        EnemyWaypoint[] potentialWaypoints = gameObject.GetComponentsInChildren<EnemyWaypoint>();
        for (int i = 0; i < potentialWaypoints.Length; i++)
        {
            waypoints.Add(potentialWaypoints[i]);
        }
    }

    private void OnValidate()
    {
        // Same naming rule as EnemyWave, so an EnemyEncounter's name is never overwritten.
        if (GetComponent<EnemyEncounter>() == null) { name = "EnemyWaypointSet_" + waypointSetID; }
    }

    public EnemyWaypoint GetRandomWaypoint()
    {
        // The integer Random.Range excludes its maximum, so this returns index 0 to Count-1. An
        // empty list throws.
        return waypoints[Random.Range(0, waypoints.Count)];
    }
}
