/*
 * Data model for recorded ghost runs. GhostFrame is one serializable sample of position, facing,
 * camera pitch and movement state, and GhostTrigger pairs a time with a frame and bullet data.
 * GhostSave holds the frame array along with the run length and level name. Evaluate turns a
 * playback time into an interpolated frame and carries a search index between calls, so forward
 * playback only scans from where the last call stopped. Frames and triggers both sort by time, and
 * the debug methods sample Evaluate or walk the raw frames to draw paths, facing lines and
 * grounded state.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GhostFrame : IComparable<GhostFrame>
{
    public enum GhostFrameTriggerType
    {
        None = 0,
        Jump,
        Fall,
        Land,
        FiredType = 10,  // This GF was the fire type event
        DiscardType = 1000,
        BulletHitType = 2000,
    }

    public int triggerEvent;
    public bool playShotAnimation;
    public float time;
    public Vector3 pos;
    public float angle;
    public float cameraPitch;

    public bool grounded;
    public bool stomping;
    public bool zipLining;

    public int bulletId = 0;

    public SerializableVector3 bulletHitPos;

    /// <summary>
    /// These indices are not saved; Interpolate copies the index of each source frame into the
    /// result's interpolatedAIndex and interpolatedBIndex.
    /// </summary>
    [NonSerialized]
    public int index;
    [NonSerialized]
    public int interpolatedAIndex;
    [NonSerialized]
    public int interpolatedBIndex;

    public void Init()
    {
    }

    public Vector3 GetPosition()
    {
        return pos;
    }

    /// <summary>
    /// Blends two frames. Time, position and pitch use a linear blend, and angle uses LerpAngle, so
    /// 350 to 10 at 0.5 gives 360 (the same direction as 0) rather than 180. grounded and zipLining
    /// need both frames to be true, and triggerEvent comes from a only. Fields not set here, such
    /// as stomping, bulletId and playShotAnimation, keep their defaults.
    /// </summary>
    public static GhostFrame Interpolate(GhostFrame a, GhostFrame b, float t)
    {
        GhostFrame res = new GhostFrame()
        {
            time = Mathf.Lerp(a.time, b.time, t),
            pos = Vector3.Lerp(a.pos, b.pos, t),
            angle = Mathf.LerpAngle(a.angle, b.angle, t),
            cameraPitch = Mathf.Lerp(a.cameraPitch, b.cameraPitch, t),
            grounded = b.grounded && a.grounded,  // only count a grounded frame if the previous frame is also grounded. Otherwise it gets weird (slopes)
            triggerEvent = a.triggerEvent,  //  only need the trigger event for the previous frame
            zipLining = a.zipLining && b.zipLining,
            interpolatedAIndex = a.index,
            interpolatedBIndex = b.index
        };

        return res;
    }


    /// <summary>
    /// A null frame sorts before any frame; otherwise frames are ordered by time.
    /// </summary>
    public int CompareTo(GhostFrame other)
    {
        if (other == null)
        {
            return 1;
        }

        return time.CompareTo(other.time);
    }
}

public class GhostTrigger : IComparable<GhostTrigger>
{
    public bool fired;
    public int type;
    public float time;
    public GhostFrame frame;
    public float bulletTravelLength;
    public Vector3 bulletHitPos;

    public int CompareTo(GhostTrigger other)
    {
        if (other == null)
        {
            return 1;
        }

        return time.CompareTo(other.time);
    }
}

[System.Serializable]
public class GhostSave 
{
    public int version = 1;

    public static int MAXGHOSTFRAMES = 47000;

    public GhostFrame[] frames;

    public float totalTime;

    public string levelName;
    public ulong saveId;

    /// <summary>
    /// startSearchIndex is both read and written. The scan starts there and leaves it at the first
    /// frame later than t, so calls with rising t stay cheap. A t earlier than that frame gives at
    /// most the frame just before it, because the search never goes backward.
    /// </summary>
    public GhostFrame Evaluate(float t, ref int startSearchIndex)
    {
        if (frames.Length == 0)
            return null;

        for (int i = startSearchIndex; i < frames.Length; i++)
        {
            startSearchIndex = i;
            if (frames[i].time > t)
            {
                // A t before the first frame returns a copy of frame 0 (blend weight 0).
                if (i == 0)
                    return GhostFrame.Interpolate(frames[0], frames[1], 0f);
                else if (i == frames.Length - 1)
                    return GhostFrame.Interpolate(frames[frames.Length - 2], frames[frames.Length - 1], 1f);
                else
                {
                    // With frames at 1.0 s and 1.2 s, a t of 1.05 gives a lerpT of 0.25.
                    float lerpT = Mathf.InverseLerp(frames[i - 1].time, frames[i].time, t);
                    return GhostFrame.Interpolate(frames[i - 1], frames[i], lerpT);
                }
            }
        }

        // When t is at or past every frame time, the stored last frame itself is returned, not a
        // copy.
        return frames[frames.Length - 1];
    }

    /// <summary>
    /// Returns the seconds from the frame at startSearchIndex to the first grounded frame at or
    /// after it: 0 if that frame is grounded, -10000 if no grounded frame follows.
    /// </summary>
    public float SecondsTillLanded(int startSearchIndex)
    {
        float t = frames[startSearchIndex].time;
        for (int i = startSearchIndex; i < frames.Length; i++)
        {
            if (frames[i].grounded)
            {
                return frames[i].time - t;
            }
        }

        return -10000f;
    }

    public void DEBUG_DRAWPATH(float begin = 0f, float end = -1f)
    {
        // Needs at least two frames and a nonzero run length.
        if (frames.Length < 2 || totalTime == 0f)
            return;

        // A negative end means draw the whole run.
        if (end < 0f) end = totalTime;

        float t = begin;
        int searchStart = 0;
        Vector3 lastp = Evaluate(t, ref searchStart).GetPosition();
        while (t < end)
        {
            // Steps of 0.1 s, clamped so the last sample lands exactly on end.
            t = Mathf.Clamp(t + .1f, begin, end);
            Vector3 nextp = Evaluate(t, ref searchStart).GetPosition();
            Debug.DrawLine(lastp, nextp, Evaluate(t, ref searchStart).grounded ? Color.red : Color.yellow);
            lastp = nextp;
        }
    }

    public void DEBUG_DRAWPATH_GIZMO(Vector3 pos, float begin = 0f, float end = -1f)
    {
        if (frames.Length < 2 || totalTime == 0f)
            return;

        if (end < 0f) end = totalTime;

        float t = begin;
        int searchStart = 0;
        float interval = .05f;
        // Every point is offset by pos, so the path is drawn relative to that origin.
        Vector3 lastp = Evaluate(t, ref searchStart).GetPosition() + pos;
        while (t < end)
        {
            t = Mathf.Clamp(t + interval, begin, end);
            Vector3 nextp = Evaluate(t, ref searchStart).GetPosition() + pos;
            Gizmos.color = Evaluate(t, ref searchStart).grounded ? Color.red : Color.yellow;
            Gizmos.DrawLine(lastp, nextp);
            lastp = nextp;
        }
    }

    public void DEBUG_DRAWPATHORI_GIZMO(Vector3 pos, float begin = 0f, float end = -1f)
    {
        if (frames.Length < 2 || totalTime == 0f)
            return;

        if (end < 0f) end = totalTime;

        float t = begin;
        int searchStart = 0;
        float interval = .05f;
        while (t < end)
        {
            t = Mathf.Clamp(t + interval, begin, end);
            GhostFrame frame = Evaluate(t, ref searchStart);
            Gizmos.color = Evaluate(t, ref searchStart).grounded ? Color.red : Color.yellow;
            // Draws a one-unit facing line, with yaw taken from angle and pitch from cameraPitch.
            Gizmos.DrawLine(frame.GetPosition(), frame.GetPosition() + Quaternion.Euler(frame.cameraPitch, frame.angle, 0f) * Vector3.forward);
        }
    }

    public void DEBUG_DRAWPOINTS_GIZMO()
    {
        if (frames.Length < 2)
            return;

        // Uses the raw frames with no interpolation: a one-unit vertical tick per frame, red when
        // the frame is grounded.
        for (int i = 0; i < frames.Length; i++)
        {
            Gizmos.color = frames[i].grounded ? Color.red : Color.yellow;
            Gizmos.DrawLine(frames[i].GetPosition(), frames[i].GetPosition() + Vector3.up);
        }
    }

    public void DEBUG_DRAWORI()
    {
        if (frames.Length < 2)
            return;

        for (int i = 0; i < frames.Length; i++)
        {
            Debug.DrawLine(frames[i].GetPosition(), frames[i].GetPosition() + Quaternion.Euler(frames[i].cameraPitch, frames[i].angle, 0f) * Vector3.forward, Color.blue);
        }
    }
}
