/*
 * Enemies move over a graph of these waypoints, with each node listing its outgoing paths and
 * recording at most one occupying enemy that callers set with RegisterOccupant and clear with
 * LeaveNode. EnemyWaypointPath describes one directed edge: a target node, the spline followed, a
 * facing curve, a loop flag and timing and easing overrides. In the editor, every gizmo draw reads
 * the ID and color of the parent EnemyWaypointSet, so labels follow the set the node currently
 * sits under.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyWaypoint : MonoBehaviour
{
    public List<EnemyWaypointPath> exitPaths = new List<EnemyWaypointPath>();

    /// <summary>
    /// Only one enemy is held; RegisterOccupant overwrites it without checking HasOccupant, so
    /// callers wanting exclusive nodes must check first.
    /// </summary>
    private Enemy occupant;
    
    private string parentWaypointSet = "";
    private Color waypointSetColor = Color.white;

    public float enemyAlertDistanceOverride = -1;
    
    public void LeaveNode()
    {
        occupant = null;
    }

    public bool HasOccupant()
    {
        return occupant != null;
    }

    public void RegisterOccupant(Enemy newEnemy)
    {
        occupant = newEnemy;
    }

    private void OnDrawGizmos()
    {
        //Change color accordingly
        SetWaypointSet(transform.parent.GetComponent<EnemyWaypointSet>());
        if (parentWaypointSet != "") { Utils.DrawText(GUI.skin, "[" + parentWaypointSet + "]", transform.position + Vector3.up * 1.6f, waypointSetColor); }

        Utils.DrawText(GUI.skin, "Waypoint", transform.position + Vector3.up, Color.black);
        Gizmos.color = waypointSetColor;
        Gizmos.DrawSphere(transform.position, .333f);
    }

    private void OnDrawGizmosSelected()
    {
        // The default of -1 draws nothing; any value of 0 or more is drawn as a wire radius in
        // whatever Gizmos color was last set.
        if (enemyAlertDistanceOverride >= 0)
        {
            Gizmos.DrawWireSphere(transform.position, enemyAlertDistanceOverride);
        }
    }

    private void OnValidate()
    {
        //Assign a name
        gameObject.name = "Enemy_Waypoint";
    }

    public void SetWaypointSet(EnemyWaypointSet set)
    {
        if (set != null)
        {
            parentWaypointSet = set.waypointSetID;
            waypointSetColor = set.editorSetColor;
        }
        else
        {
            // A null set clears the label and falls back to white.
            parentWaypointSet = "";
            waypointSetColor = Color.white;
        }
    }

    /// <summary>
    /// Linear scan that returns the first path whose destination matches, or null if none does; a
    /// second path to the same node is never returned here.
    /// </summary>
    public EnemyWaypointPath GetExitPath(EnemyWaypoint destination)
    {
        for (int i = 0; i < exitPaths.Count; i++)
        {
            if (exitPaths[i].destination == destination)
            {
                return exitPaths[i];
            }
        }

        return null;
    }
}

[System.Serializable]
public class EnemyWaypointPath
{
    public EnemyWaypoint destination;
    public BezierSolution.BezierSpline spline;
    [Tooltip("At 0, don't face velocity. At 1, face it. It's binary BTW")] public AnimationCurve turnToFaceVelocityCurve;
    public bool isLoop;

    public float travelTimeOverride = -1;
    public TorvaBexEasing.EaseType easeTypeOverride = TorvaBexEasing.EaseType.EaseInOutQuad;

    public bool IsSplineSetup()
    {
        return spline != null && destination != null;
    }

    /// <summary>
    /// True only when a destination exists but no spline yet, so it and IsSplineSetup are never
    /// both true.
    /// </summary>
    public bool CanCreateSpline()
    {
        return destination != null && spline == null;
    }
}
