/*
 * Describes an oriented box. A point is tested by projecting its offset from the center onto the
 * box's three rotated axes and comparing each projection with the matching half extent. The box's
 * twelve edges can also be drawn as debug lines.
 */
using UnityEngine;

// An oriented box: a center, a rotation and half extents along the rotated axes.
public class OBB
{
    public Vector3 center;
    public Quaternion rotation;
    public Vector3 halfExtents;

    public OBB(Vector3 center, Quaternion rotation, Vector3 halfExtents)
    {
        this.center = center;
        this.rotation = rotation;
        this.halfExtents = halfExtents;
    }

    public static bool Contains(Vector3 point, OBB box)
    {
        Vector3 d = point - box.center;
        // Abs on the half extents makes a negative extent act like its positive value. Points
        // exactly on a face count as inside.
        return Mathf.Abs(Vector3.Dot(d, box.rotation * Vector3.right)) <= Mathf.Abs(box.halfExtents.x)
            && Mathf.Abs(Vector3.Dot(d, box.rotation * Vector3.up)) <= Mathf.Abs(box.halfExtents.y)
            && Mathf.Abs(Vector3.Dot(d, box.rotation * Vector3.forward)) <= Mathf.Abs(box.halfExtents.z);
    }

    public void DebugDraw(Color color)
    {
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            // Bit 1 of i picks the x sign, bit 2 the y sign and bit 4 the z sign. For example, i =
            // 5 gives (+x, -y, +z).
            Vector3 local = new Vector3(
                (i & 1) == 0 ? -halfExtents.x : halfExtents.x,
                (i & 2) == 0 ? -halfExtents.y : halfExtents.y,
                (i & 4) == 0 ? -halfExtents.z : halfExtents.z);
            corners[i] = center + rotation * local;
        }
        for (int i = 0; i < 8; i++)
        {
            for (int bit = 1; bit < 8; bit <<= 1)
            {
                // Each edge joins two corners that differ in one bit. Drawing only from the corner
                // with that bit clear draws each of the 12 edges once.
                if ((i & bit) == 0)
                {
                    Debug.DrawLine(corners[i], corners[i | bit], color);
                }
            }
        }
    }
}
