/*
 * Mirrors chosen transforms by flipping the sign of one local-scale axis each, via
 * Utils.GetRandomSignInt. The seed is the sum of the object's integer-truncated position
 * components, so the same placement always gets the same seed.
 */
using UnityEngine;

public class EnemyRandomizeDirection : MonoBehaviour
{
    public enum Axis
    {
        X,
        Y,
        Z,
    }

    [System.Serializable]
    public struct Randomize
    {
        public Transform transform;
        public Axis axis;
    }

    private int seed;

    public Randomize[] randomTransforms;

    private void Start()
    {
        // Each component is truncated toward zero before summing: (1.7, -2.3, 5.9) gives 1 - 2 + 5
        // = 4.
        seed = (int)(transform.position.x) + (int)(transform.position.y) + (int)(transform.position.z);

        for (int i = 0; i < randomTransforms.Length; i++)
        {
            // Each entry flips exactly one axis, the one named in its axis field, and writes the
            // scale back.
            Vector3 orig = randomTransforms[i].transform.localScale;
            if (randomTransforms[i].axis == Axis.X)
            {
                orig.x *= Utils.GetRandomSignInt(seed);
            }
            if (randomTransforms[i].axis == Axis.Y)
            {
                orig.y *= Utils.GetRandomSignInt(seed);
            }
            if (randomTransforms[i].axis == Axis.Z)
            {
                orig.z *= Utils.GetRandomSignInt(seed);
            }
            randomTransforms[i].transform.localScale = orig;
        }
    }
}
