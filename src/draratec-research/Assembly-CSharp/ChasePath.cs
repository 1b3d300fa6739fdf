/*
 * Describes one leg of a chase. It holds a spline sampled by a parameter t from 0 to 1, a wait
 * point whose radius the player must reach, and the run and wait durations the chaser reads.
 */
using UnityEngine;
using BezierSolution;

public class ChasePath : MonoBehaviour
{
    public BezierSpline spline;
    public bool splineIsReversed;
    public float waitPositionRadius = 10;
    public float chasePathTime = 5;
    public float chaseWaitTime = 5;
    public Transform waitPosition;

    public Vector3 GetPositionAtParam(float t)
    {
        // When reversed, t = 0.2 samples the spline at 0.8.
        return spline.GetPoint(splineIsReversed ? 1f - t : t);
    }

    public Vector3 GetDirectionAtParam(float t)
    {
        return spline.GetTangent(splineIsReversed ? 1f - t : t);
    }

    public Vector3 GetWaitPosition()
    {
        return waitPosition.position;
    }

    public bool GetIsPositionWithinWaitRadius(Vector3 pos)
    {
        return Vector3.Distance(pos, waitPosition.position) <= waitPositionRadius;
    }

    private void OnDrawGizmos()
    {
        if (waitPosition != null)
        {
            Gizmos.DrawWireSphere(waitPosition.position, waitPositionRadius);
        }
    }
}
