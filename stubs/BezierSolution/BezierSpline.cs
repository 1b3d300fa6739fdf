// Stand-in for Bezier Solution's BezierSpline: a chain of cubic Bezier segments through world-space points, each with
// its preceding and following control points; t runs from 0 to 1 over the whole spline, one equal share a segment.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
    /// <summary>
    /// BezierPoint here is a plain serializable class with a constructor and position fields,
    /// unlike Bezier Solution, where each point is a MonoBehaviour on a child object of the spline.
    /// </summary>
    [System.Serializable]
    public class BezierPoint
    {
        public Vector3 position;
        public Vector3 precedingControlPointPosition;
        public Vector3 followingControlPointPosition;

        public BezierPoint(Vector3 position, Vector3 precedingControlPointPosition, Vector3 followingControlPointPosition)
        {
            this.position = position;
            this.precedingControlPointPosition = precedingControlPointPosition;
            this.followingControlPointPosition = followingControlPointPosition;
        }
    }

    public class BezierSpline : MonoBehaviour
    {
        public bool loop;
        public List<BezierPoint> points = new List<BezierPoint>();

        public int Count => points.Count;
        public BezierPoint this[int index] => points[index];
        public float length => GetLengthApproximately(0f, 1f);

        public Vector3 GetPoint(float normalizedT)
        {
            if (points.Count == 0)
            {
                return transform.position;
            }
            if (points.Count == 1)
            {
                return points[0].position;
            }
            float t = Locate(normalizedT, out BezierPoint start, out BezierPoint end);
            float u = 1f - t;
            return start.position * (u * u * u) + start.followingControlPointPosition * (3f * u * u * t)
                + end.precedingControlPointPosition * (3f * u * t * t) + end.position * (t * t * t);
        }

        public Vector3 GetTangent(float normalizedT)
        {
            if (points.Count < 2)
            {
                return Vector3.zero;
            }
            float t = Locate(normalizedT, out BezierPoint start, out BezierPoint end);
            float u = 1f - t;
            Vector3 derivative = (start.followingControlPointPosition - start.position) * (3f * u * u)
                + (end.precedingControlPointPosition - start.followingControlPointPosition) * (6f * u * t)
                + (end.position - end.precedingControlPointPosition) * (3f * t * t);
            return derivative * Segments();
        }

        public float GetLengthApproximately(float startNormalizedT, float endNormalizedT, float accuracy = 50f)
        {
            int steps = Mathf.Max(1, Mathf.CeilToInt(accuracy * Mathf.Max(1, Segments()) * Mathf.Abs(endNormalizedT - startNormalizedT)));
            float total = 0f;
            Vector3 previous = GetPoint(startNormalizedT);
            for (int i = 1; i <= steps; i++)
            {
                Vector3 next = GetPoint(Mathf.Lerp(startNormalizedT, endNormalizedT, i / (float)steps));
                total += Vector3.Distance(previous, next);
                previous = next;
            }
            return total;
        }

        private int Segments()
        {
            return loop ? points.Count : points.Count - 1;
        }

        private float Locate(float normalizedT, out BezierPoint start, out BezierPoint end)
        {
            int segments = Segments();
            float t = loop ? normalizedT - Mathf.Floor(normalizedT) : Mathf.Clamp01(normalizedT);
            float scaled = t * segments;
            int index = Mathf.Min(Mathf.FloorToInt(scaled), segments - 1);
            start = points[index];
            end = points[(index + 1) % points.Count];
            return scaled - index;
        }
    }
}
