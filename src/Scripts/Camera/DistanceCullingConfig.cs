/*
 * A ScriptableObject asset, created from the asset menu, that holds culling distances per category
 * and whether LOD bias is used.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DistanceCullingConfig", menuName = "Distance Culling/New Distance Culling Config")]
public class DistanceCullingConfig : ScriptableObject {
    /// <summary>
    /// Each Range only bounds the Inspector slider; values assigned from code are not clamped.
    /// </summary>
    [SerializeField, Range(0f, 800f)]
    public float enemyCullingDistance = 300f;
    
    [SerializeField, Range(0f, 500f)]
    public float projectileCullingDistance = 250f;
    
    /// <summary>
    /// Distances for layers 25 through 31, whose defaults rise from 30 to 800 as the layer number
    /// grows.
    /// </summary>
    [SerializeField, Range(0f, 100f)]
    public float layer25CullingDistance = 30f;

    [SerializeField, Range(0f, 200f)]
    public float layer26CullingDistance = 70f;

    [SerializeField, Range(0f, 300f)]
    public float layer27CullingDistance = 180f;

    [SerializeField, Range(0f, 500f)]
    public float layer28CullingDistance = 250f;

    [SerializeField, Range(0f, 800f)]
    public float layer29CullingDistance = 450f;

    [SerializeField, Range(0f, 900f)]
    public float layer30CullingDistance = 600f;

    [SerializeField, Range(0f, 1200f)]
    public float layer31CullingDistance = 800f;

    [SerializeField]
    public bool useLodBias = true;
}
