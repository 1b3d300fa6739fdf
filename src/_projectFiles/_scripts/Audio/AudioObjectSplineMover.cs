/*
 * Pools audio objects per audio ID and moves them along line segments, so each sound plays from
 * the point nearest the player. PrewarmAudioObjects creates the per-ID registries and paused,
 * disabled pool entries. Instances register themselves under their AudioID while enabled.
 * UpdateAudio gives each pooled object the nearest segment point that is still unclaimed and
 * pauses any object left without one. ReleaseAudioObjects destroys the pooled objects and empties
 * both registries.
 */
using System.Collections.Generic;
using ClockStone;
using UnityEngine;

public class AudioObjectSplineMover : MonoBehaviour
{
	/// <summary>
	/// Both are keyed by audio ID and created together in PrewarmAudioObjects, so a key present in
	/// one is present in the other.
	/// </summary>
	private static Dictionary<string, List<AudioObject>> s_audioObjects = new Dictionary<string, List<AudioObject>>();
	private static Dictionary<string, List<AudioObjectSplineMover>> s_audioSplines = new Dictionary<string, List<AudioObjectSplineMover>>();
	
	public Vector3 positionStart = Vector3.zero;
	public Vector3 positionEnd = Vector3.one * 20;

	private string m_audioID;
	public string AudioID
	{
		get
		{
			return m_audioID;
		}
		set
		{
			m_audioID = value;
			Register(value, this);
		}
	}

	/// <summary>
	/// Scratch lists shared by all IDs, cleared and refilled for each ID in UpdateAudio; they run
	/// in parallel, so index i in both describes the same segment.
	/// </summary>
	private static List<Vector3> s_positions = new List<Vector3>();
	private static List<float> s_distances = new List<float>();
	
	public static void PrewarmAudioObjects(string audioID, int count)
	{
		List<AudioObject> objects;
		if(!s_audioObjects.TryGetValue(audioID, out objects))
		{
			objects = new List<AudioObject>();
			s_audioObjects.Add(audioID, objects);
			s_audioSplines.Add(audioID, new List<AudioObjectSplineMover>());
		}

		// Adds at most one object per call; the object is started through AudioController.Play,
		// then paused and disabled until UpdateAudio claims it.
		if(objects.Count < count)
		{
			// init one sfx as a workhorse
			AudioObject ao = AudioController.Play(audioID);
			ao.primaryAudioSource.Pause();
			ao.enabled = false;
			objects.Add(ao);
		}
	}

	public static void ReleaseAudioObjects()
	{
		foreach(KeyValuePair<string, List<AudioObject>> pair in s_audioObjects)
		{
			foreach(var ao in pair.Value)
			{
				if(ao != null)
				{
					Destroy(ao);
				}
			}
		}
		s_audioObjects.Clear();
		s_audioSplines.Clear();
	}

	/// <summary>
	/// Expects PrewarmAudioObjects to have created the entry for this ID, since the indexer throws
	/// KeyNotFoundException for an unknown key; a duplicate instance is ignored.
	/// </summary>
	public static void Register(string audioID, AudioObjectSplineMover instance)
	{
		if(string.IsNullOrEmpty(audioID))
			return;
		
		if(!s_audioSplines[audioID].Contains(instance))
			s_audioSplines[audioID].Add(instance);
	}
	public static void Unregister(string audioID, AudioObjectSplineMover instance)
	{
		if(s_audioSplines.ContainsKey(audioID) && s_audioSplines[audioID].Contains(instance))
			s_audioSplines[audioID].Remove(instance);
	}

	// must be called manually after all spline changes for instances have taken place for the tick/frame
	//
	public static void UpdateAudio()
	{
		if (RM.mechController == null)
			return;

		Vector3 playerPosition = RM.drifter.headBob.GetWorldPositionUnmodified();
		foreach(KeyValuePair<string, List<AudioObject>> pair in s_audioObjects)
		{
			string audioID = pair.Key;
			List<AudioObject> objects = pair.Value;
			int objectCount = objects.Count;
			if(objectCount <= 0)
				continue;

			// get sfx positions (sq. distance for sorting performance)
			s_distances.Clear();
			s_positions.Clear();
			foreach(AudioObjectSplineMover spline in s_audioSplines[audioID])
			{
				Vector3 position = GetClosestPointOnFiniteLine(playerPosition, spline.positionStart, spline.positionEnd);
				float distanceSq = (playerPosition - position).sqrMagnitude;
				s_distances.Add(distanceSq);
				s_positions.Add(position);
			}

			// assign idle objects to spawned sfx
			int count = 0;
			while(count < objectCount)
			{
				AudioObject currentAO = objects[count];
				
				// A destroyed entry is swapped with the last one and removed without advancing
				// count, so the moved entry is examined next.
				if(currentAO == null)
				{
					objects[count] = objects[objectCount - 1];
					objects.RemoveAt(objectCount - 1);
					objectCount--;
					continue;
				}

				float minDistance = float.MaxValue;
				int minIndex = -1;
				for(int i = 0; i < s_distances.Count; i++)
				{
					if(s_distances[i] < minDistance)
					{
						minDistance = s_distances[i];
						minIndex = i;
					}
				}
				if(minIndex >= 0) // assign audio object to nearest spline position
				{
					if(!currentAO.enabled)
					{
						currentAO.primaryAudioSource.UnPause();
						currentAO.enabled = true;
					}
					
					currentAO.transform.position = s_positions[minIndex];

					// remove distances that were already used this update
					s_positions.RemoveAt(minIndex);
					s_distances.RemoveAt(minIndex);
				}
				else if(currentAO.enabled)
				{
					currentAO.primaryAudioSource.Pause();
					currentAO.enabled = false;
				}

				count++;
			}
		}
	}

	public void SetLinePositions(Vector3 newPositionStart, Vector3 newPositionEnd)
	{
		positionStart = newPositionStart;
		positionEnd = newPositionEnd;
	}
		
	void OnEnable()
	{
		Register(m_audioID, this);
	}
	private void OnDisable()
	{
		Unregister(m_audioID, this);
	}

	void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(positionStart, 0.2f);
        Gizmos.DrawWireSphere(positionEnd, 0.2f);
        Gizmos.DrawLine(positionStart, positionEnd);
    }

	/// <summary>
	/// Projects the point onto the segment and clamps the result to the segment's length: for start
	/// (0,0,0), end (10,0,0) and point (12,3,0), the dot product 12 clamps to 10, giving (10,0,0).
	/// A zero-length segment normalizes to a zero direction and returns line_start.
	/// </summary>
	public static Vector3 GetClosestPointOnFiniteLine(Vector3 point, Vector3 line_start, Vector3 line_end)
	{
		Vector3 line_direction = line_end - line_start;
		float line_length = line_direction.magnitude;
		line_direction.Normalize();
		float project_length = Mathf.Clamp(Vector3.Dot(point - line_start, line_direction), 0, line_length);
		return line_start + line_direction * project_length;
	}
}
