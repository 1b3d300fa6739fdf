/*
 * Draws a normal sample by the Box-Muller transform, centered on the middle of the range. Sigma is
 * set so that half the range equals the z-score of the chosen confidence level. The result is then
 * clamped into the range.
 */
using UnityEngine;

// Random numbers drawn from a normal distribution that covers a range with a given confidence.
public static class RandomFromDistribution
{
    public enum ConfidenceLevel_e
    {
        _60pcts,
        _80pcts,
        _90pcts,
        _95pcts,
        _98pcts,
        _99pcts
    }

    private static readonly float[] _zScores = { 0.8416f, 1.2816f, 1.6449f, 1.96f, 2.3263f, 2.5758f };

    public static float RandomRangeNormalDistribution(float min, float max, ConfidenceLevel_e confidence)
    {
        float mean = (min + max) * 0.5f;
        // For example, min 0 and max 10 at _95pcts gives mean 5 and sigma 5 / 1.96, about 2.55, so
        // about 95% of draws land inside before the clamp.
        float sigma = (max - min) * 0.5f / _zScores[(int)confidence];
        // u1 is kept above zero so that Log never receives 0.
        float u1 = Mathf.Max(1e-7f, 1f - Random.Range(0f, 1f));
        float u2 = Random.Range(0f, 1f);
        float z = (float)(System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Cos(2.0 * System.Math.PI * u2));
        return Mathf.Clamp(mean + z * sigma, Mathf.Min(min, max), Mathf.Max(min, max));
    }
}
