// The game's shared helpers: time unit conversions and formatting, noise and shake offsets,
// gizmo drawing, UI instantiation and a small preload cache for objects loaded from Resources.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Gathers static helpers that share no state except the preload cache. Time values travel as long
/// microseconds; the converters move them between units by integer division or rounding, and
/// LongToTime turns them into clock strings. PreloadFromResources fills a per-path queue of
/// inactive instances, CreateObjectFromResources takes from that queue before loading a new copy,
/// and ClearPreloadedObjectsFromResources destroys whatever is still queued. The remaining helpers
/// produce random and noise offsets, draw gizmo shapes, reorder children, and instantiate UI.
/// </summary>
public static class Utils
{
    public const float ONE_MILLION = 1000000f;

    /// <summary>
    /// Keyed by Resources path; each queue holds inactive instances waiting to be handed out, and
    /// an instance leaves the cache once it is taken.
    /// </summary>
    static readonly Dictionary<string, Queue<GameObject>> _preloaded = new Dictionary<string, Queue<GameObject>>();

    /// <summary>
    /// IntToColor cycles through these eight entries.
    /// </summary>
    static readonly Color[] _colors =
    {
        new Color(1f, 0.2f, 0.2f), new Color(0.2f, 1f, 0.2f), new Color(0.3f, 0.5f, 1f), new Color(1f, 1f, 0.2f),
        new Color(0.2f, 1f, 1f), new Color(1f, 0.3f, 1f), new Color(1f, 0.6f, 0.1f), new Color(0.6f, 0.3f, 1f)
    };

    public static long ConvertCentisecondsToMicroseconds(long centiseconds)
    {
        return centiseconds * 10000L;
    }

    public static long ConvertMicrosecondsToCentiseconds(long microseconds)
    {
        // Integer division truncates toward zero, so 19999 µs gives 1 cs and -19999 µs gives -1
        // cs.
        return microseconds / 10000L;
    }

    public static long ConvertMicrosecondsToMilliseconds(long microseconds)
    {
        return microseconds / 1000L;
    }

    public static float ConvertMicrosecondsToSeconds_Float(long microseconds)
    {
        // Dividing by a double keeps precision for large longs before narrowing to float.
        return (float)(microseconds / (double)ONE_MILLION);
    }

    public static long ConvertMillisecondsToCentiseconds(long milliseconds)
    {
        return milliseconds / 10L;
    }

    public static long ConvertMillisecondsToMicroseconds(long milliseconds)
    {
        return milliseconds * 1000L;
    }

    public static long ConvertSeconds_FloatToCentiseconds(float seconds)
    {
        // Math.Round uses round-half-to-even by default: 0.125 s becomes 12.5 and then 12 cs, and
        // 0.135 s becomes 14.
        return (long)System.Math.Round(seconds * 100.0);
    }

    public static long ConvertSeconds_FloatToMicroseconds(float seconds)
    {
        return (long)System.Math.Round(seconds * 1000000.0);
    }

    public static int ConvertSeconds_FloatToMilliseconds(float seconds)
    {
        return (int)System.Math.Round(seconds * 1000.0);
    }

    public static long ConvertSecondsToMicroseconds(int seconds)
    {
        // The long literal widens the product, so seconds are not limited by int overflow.
        return seconds * 1000000L;
    }

    public static long ConvertSecondsToMilliseconds(int seconds)
    {
        return seconds * 1000L;
    }

    /// <summary>
    /// Fisher–Yates: walking down from the end, each slot swaps with a random index at or below it
    /// (Random.Range's int max is exclusive, hence i + 1), so every order is equally likely.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    // The format's ':' groups pick the units (s, m:ss or h:mm:ss), the zeros of the first group its
    // minimum width and the digits after '.' the shown fraction of a second; values are truncated.
    public static string LongToTime(this long microseconds, string format = "#0:00:00")
    {
        string sign = microseconds < 0 ? "-" : "";
        long time = System.Math.Abs(microseconds);
        int dot = format.IndexOf('.');
        string wholePart = dot >= 0 ? format.Substring(0, dot) : format;
        int fractionDigits = dot >= 0 ? format.Length - dot - 1 : 0;
        string[] groups = wholePart.Split(':');

        // Fractions below a second are dropped here and handled separately through fractionDigits.
        long totalSeconds = time / 1000000L;
        long[] values;
        // With three groups the first value is whole hours; with two it is whole minutes, so 3723
        // s under "0:00" prints as "62:03".
        if (groups.Length >= 3)
        {
            values = new long[] { totalSeconds / 3600, totalSeconds / 60 % 60, totalSeconds % 60 };
        }
        else if (groups.Length == 2)
        {
            values = new long[] { totalSeconds / 60, totalSeconds % 60 };
        }
        else
        {
            values = new long[] { totalSeconds };
        }

        System.Text.StringBuilder result = new System.Text.StringBuilder(sign);
        for (int i = 0; i < values.Length; i++)
        {
            // The first group's width is the number of '0's in it ("#0" gives 1, "00" gives 2,
            // none gives 1). Later groups are always two digits, and the first is never cut, so
            // values wider than its width print in full.
            int width = i == 0 ? Mathf.Max(1, groups[0].Split('0').Length - 1) : 2;
            if (i > 0)
            {
                result.Append(':');
            }
            result.Append(values[i].ToString().PadLeft(width, '0'));
        }
        if (fractionDigits > 0)
        {
            long fraction = time % 1000000L;
            // Keeps the leading fractionDigits of the six microsecond digits: "0:00.00" on
            // 83456789 µs gives 456789, then 45, then "1:23.45".
            for (int i = fractionDigits; i < 6; i++)
            {
                fraction /= 10;
            }
            result.Append('.').Append(fraction.ToString().PadLeft(fractionDigits, '0'));
        }
        return result.ToString();
    }

    public static Color IntToColor(int value)
    {
        // Taking the absolute value first keeps the index non-negative: -9 and 9 both map to index
        // 1.
        return _colors[Mathf.Abs(value) % _colors.Length];
    }

    public static Vector3 AddNoiseOnAngle(float min, float max)
    {
        return new Vector3(Random.Range(min, max), Random.Range(min, max), Random.Range(min, max));
    }

    public static void ArrayShiftRight<T>(T[] array, int count)
    {
        // Moves elements count places toward the end, dropping the last count. The first count
        // slots keep their old values, and a count at or above the length changes nothing.
        for (int i = array.Length - 1; i >= count; i--)
        {
            array[i] = array[i - count];
        }
    }

    public static Vector3 GetPerlinNoiseVector3(float time, float seed = 0f)
    {
        // Remaps the roughly 0..1 Perlin samples to roughly -1..1 per axis.
        return GetPerlinNoiseVector3Abs(time, seed) * 2f - Vector3.one;
    }

    public static Vector3 GetPerlinNoiseVector3Abs(float time, float seed)
    {
        // Each axis samples the noise at its own shifted point so the three components differ.
        return new Vector3(
            Mathf.PerlinNoise(time, seed),
            Mathf.PerlinNoise(time + 31.7f, seed + 17.3f),
            Mathf.PerlinNoise(time + 67.1f, seed + 43.9f));
    }

    public static int GetRandomSignInt()
    {
        return Random.value < 0.5f ? -1 : 1;
    }

    public static int GetRandomSignInt(int seed)
    {
        // A fresh generator seeded the same way gives the same sign for the same seed within a
        // run.
        return new System.Random(seed).Next(2) == 0 ? -1 : 1;
    }

    public static Vector3 GetShakeOffsetPosition(Vector3 origin, float distance, float frequency, float amount = 1f, float seed = 0f)
    {
        // Each axis moves by at most about distance * amount from origin and varies smoothly with
        // game time scaled by frequency.
        return origin + GetPerlinNoiseVector3(Time.time * frequency, seed) * (distance * amount);
    }

    public static Vector3 GetSineOffsetPosition(Vector3 origin, Vector3 axis, float distance, float speed, float amount, float seed)
    {
        return origin + axis * (Mathf.Sin(Time.time * speed + seed) * distance * amount);
    }

    // A world-space label is an editor aid: there is nothing to draw it on outside the editor.
    public static void DrawText(object skin, string text, Vector3 position, Color? color = null, int fontSize = 0, float yOffset = 0f)
    {
    }

    public static void DrawCircle(Vector3 center, float radius)
    {
        const int segments = 32;
        Vector3 previous = center + new Vector3(radius, 0f, 0f);
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * Mathf.PI * 2f / segments;
            Vector3 next = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }

    public static void DrawArrowRay(Vector3 position, Vector3 direction, float arrowWidth = 0.25f, float arrowHeadAngle = 20f)
    {
        Gizmos.DrawRay(position, direction);
        // Quaternion.LookRotation needs a non-zero direction, so a zero vector gets only the
        // degenerate shaft.
        if (direction == Vector3.zero)
        {
            return;
        }
        Quaternion look = Quaternion.LookRotation(direction);
        // Both head strokes start at the tip and point back along the shaft, swung arrowHeadAngle
        // degrees to either side about the look frame's up axis.
        Vector3 right = look * Quaternion.Euler(0f, 180f + arrowHeadAngle, 0f) * Vector3.forward;
        Vector3 left = look * Quaternion.Euler(0f, 180f - arrowHeadAngle, 0f) * Vector3.forward;
        Gizmos.DrawRay(position + direction, right * arrowWidth);
        Gizmos.DrawRay(position + direction, left * arrowWidth);
    }

    public static void DrawArrowLine(Vector3 from, Vector3 to, float arrowWidth, float arrowHeadAngle)
    {
        DrawArrowRay(from, to - from, arrowWidth, arrowHeadAngle);
    }

    public static void SortHeirarchy(Transform parent)
    {
        // Children are copied out first because moving siblings while indexing them would skip or
        // repeat some.
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i));
        }
        children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        foreach (Transform child in children)
        {
            // Sending each child to the end in sorted order leaves the children in ordinal name
            // order, so "B" comes before "a".
            child.SetAsLastSibling();
        }
    }

    public static void DeselectClickedButton(GameObject button)
    {
        // Only clears the selection when this exact object holds it; other selections are left
        // alone.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == button)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public static GameObject InstantiateUI(GameObject template, string name, Transform parent)
    {
        GameObject instance = Object.Instantiate(template);
        // Passing false keeps the template's local layout under the new parent instead of
        // preserving world position.
        instance.transform.SetParent(parent, false);
        instance.name = name;
        // The copy is activated, so an inactive template still yields a visible instance.
        instance.SetActive(true);
        return instance;
    }

    public static void PreloadFromResources(string path, int count)
    {
        if (!_preloaded.TryGetValue(path, out Queue<GameObject> queue))
        {
            queue = new Queue<GameObject>();
            _preloaded[path] = queue;
        }
        GameObject prefab = Resources.Load<GameObject>(path);
        // Tops the queue up to count rather than adding count more. A missing prefab leaves an
        // empty queue registered.
        while (prefab != null && queue.Count < count)
        {
            GameObject instance = Object.Instantiate(prefab);
            instance.SetActive(false);
            queue.Enqueue(instance);
        }
    }

    public static GameObject CreateObjectFromResources(string path, string name, Transform parent = null)
    {
        GameObject instance = null;
        if (_preloaded.TryGetValue(path, out Queue<GameObject> queue))
        {
            // Skips queued instances that have been destroyed since preloading, which Unity's
            // equality reports as null.
            while (instance == null && queue.Count > 0)
            {
                instance = queue.Dequeue();
            }
        }
        if (instance == null)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("Missing resource: " + path);
                return null;
            }
            instance = Object.Instantiate(prefab);
        }
        instance.name = name;
        if (parent != null)
        {
            // Uses the one-argument SetParent, which keeps the world position.
            instance.transform.SetParent(parent);
        }
        instance.SetActive(true);
        return instance;
    }

    public static void ClearPreloadedObjectsFromResources()
    {
        foreach (Queue<GameObject> queue in _preloaded.Values)
        {
            foreach (GameObject instance in queue)
            {
                if (instance != null)
                {
                    // Only instances still in the queues are destroyed; those already handed out
                    // are untouched.
                    Object.Destroy(instance);
                }
            }
        }
        _preloaded.Clear();
    }
}
