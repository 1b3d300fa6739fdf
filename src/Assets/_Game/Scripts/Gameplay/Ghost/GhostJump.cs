/*
 * Jump pad that only works in the editor. When the player's feet enter an oriented box built from
 * the start transform, it records a jump ability on the ghost recorder, launches the player toward
 * the end transform and then disables itself. Parabola gives the arc that the gizmo preview draws.
 */
using UnityEngine;

public class GhostJump : MonoBehaviour
{
    public Transform start;
    public Transform end;
    OBB m_startRegion;

    public float jumpHeight;
    public float jumpSpeedMult = 1f;

    bool m_active = true;
    private void Start()
    {
        // The start transform's scale is the full box size, so half of it gives the extents.
        m_startRegion = new OBB(start.position, start.rotation, start.localScale * 0.5f);
    }

    private void Update()
    {
        // In a built player this returns at once, so the pad never fires.
        if (!Application.isEditor)
            return;

        if (RM.drifter == null)
            return;

        if (m_active && OBB.Contains(RM.drifter.GetFeetPosition(), m_startRegion))
        {
            Debug.DrawLine(RM.drifter.GetFeetPosition(), RM.drifter.GetFeetPosition() + Vector3.up, Color.green, 100.0f);
            RM.ghostRecorder.RecordJumpAbility();
            RM.drifter.DoGhostJump(end.position, jumpHeight, jumpSpeedMult);
            // Disabling the object stops Update, so each pad fires once.
            gameObject.SetActive(false);
        }
    }

    public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        // The arc ends half a unit above the end point.
        end += Vector3.up * 0.5f;

        // f is 0 at x=0 and x=1 and peaks at height when x=0.5; with height 4 and t 0.25 it gives
        // -1 + 4 = 3 above the straight line.
        System.Func<float, float> f = x => -4 * height * x * x + 4 * height * x;
        var mid = Vector3.Lerp(start, end, t);
        return new Vector3(mid.x, f(t) + Mathf.Lerp(start.y, end.y, t), mid.z);
    }

    public void OnDrawGizmos()
    {
        if (start == null || end == null)
            return;

        OBB obb = new OBB(start.position, start.rotation, start.localScale * 0.5f);
        obb.DebugDraw(Color.red);

        Vector3 lastPos = start.position;
        float t = 0f;
        // Samples in steps of 0.03, and the clamp makes the last segment end exactly at t = 1.
        while (t <= 1f)
        {
            t += 0.03f;

            Vector3 nextPos = Parabola(start.position, end.position, jumpHeight, Mathf.Clamp01(t));

            Debug.DrawLine(lastPos, nextPos, Color.blue);
            Debug.DrawLine(lastPos, lastPos + Vector3.up, Color.white * t);

            lastPos = nextPos;
        }
    }
}
