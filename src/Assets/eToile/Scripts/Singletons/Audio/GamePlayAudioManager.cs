/*
 * Keeps a static registry of gameplay sounds and culls each one by its distance to the player. It
 * also silences all of them while Time.timeScale is near zero. Unregistering is deferred: the set
 * drops the instance at once, and the list entry is removed during the next UpdateDistance pass.
 * UpdateTime runs distance culling first, then applies mute changes only when the paused state
 * flips.
 */
using System.Collections.Generic;
using ClockStone;
using UnityEngine;
using UnityEngine.Audio;

// This manager disables audio sources that are too far from the player
// and takes care of muting the audio when the player enters pause mode.
public static class GameplayAudioManager
{
	public interface IGameplayAudioInstance
	{
		AudioObject AudioObject { get; }
		float TargetVolume { get; }
	}

	/// <summary>
	/// The set answers membership checks, the second set holds pending removals, and the list gives
	/// indexed iteration for culling.
	/// </summary>
	static HashSet<IGameplayAudioInstance> s_audioInstances = new HashSet<IGameplayAudioInstance>();
	static HashSet<IGameplayAudioInstance> s_audioInstancesToRemove = new HashSet<IGameplayAudioInstance>();
	static List<IGameplayAudioInstance> s_audioInstancesList = new List<IGameplayAudioInstance>();

	static bool s_muted = false;

	static public void RegisterGameplayAudioInstance (IGameplayAudioInstance instance)
	{
		if(!s_audioInstances.Contains(instance) )
		{
			s_audioInstances.Add(instance);
			s_audioInstancesList.Add(instance);
		}

		// Applied even when the instance was already registered, so registering again refreshes
		// its volume.
		instance.AudioObject.volume = s_muted ? 0 : instance.TargetVolume;
	}

	/// <summary>
	/// Unregister the given audio instance so that it is not managed anymore.
	/// </summary>
	static public void UnregisterGameplayAudioInstance (IGameplayAudioInstance instance)
	{
		if(s_audioInstances.Contains(instance) )
		{
			s_audioInstancesToRemove.Add(instance);
			s_audioInstances.Remove(instance);
		}
	}

	static public void UpdateTime()
	{
		UpdateDistance();

		float timeScale = Time.timeScale;
		// A time scale within ±0.001 counts as paused.
		bool muted = timeScale < 0.001f && timeScale > -0.001f;
		if(muted != s_muted)
		{
			s_muted = muted;
			if(muted)
			{
				foreach (IGameplayAudioInstance instance in s_audioInstancesList)
				{
					AudioObject audio = instance.AudioObject;
					if(audio != null)
						audio.volume = 0;
				}
			}
			else
			{
				foreach (IGameplayAudioInstance instance in s_audioInstancesList)
				{
					AudioObject audio = instance.AudioObject;
					if(audio != null)
						audio.volume = instance.TargetVolume;
				}
			}
		}
	}

	static public void UpdateDistance()
	{
		Vector3 playerPos = RM.playerPosition;
		int audioInstanceCount = s_audioInstancesList.Count;
		for (int i = 0; i < audioInstanceCount; ++i)
		{
			IGameplayAudioInstance instance = s_audioInstancesList[i];
			if(!s_audioInstancesToRemove.Contains(instance) )
			{
				AudioObject audio = instance.AudioObject; 
				if (audio != null)
				{
					// The culling radius is 1.5 times the source's maxDistance, squared to compare
					// with sqrMagnitude. For example, maxDistance 20 gives a radius of 30 and a
					// threshold of 900.
					double playerRadiusSqr = audio.primaryAudioSource.maxDistance * 1.5;
					playerRadiusSqr = playerRadiusSqr * playerRadiusSqr;
					bool enabled = (playerPos - audio.transform.position).sqrMagnitude < playerRadiusSqr;
					// Only writes the enabled state when it changes.
					if (audio.enabled != enabled)
					{
						audio.primaryAudioSource.enabled = enabled;
						audio.enabled = enabled;
					}
				}
			}
			else
			{
				// Swap-remove: the last entry moves into slot i and i is decremented, so the moved
				// entry is checked next. List order is not preserved.
				s_audioInstancesList[i--] = s_audioInstancesList[--audioInstanceCount];
				s_audioInstancesList.RemoveAt(audioInstanceCount);
			}
		}
		s_audioInstancesToRemove.Clear();

		AudioObjectSplineMover.UpdateAudio();
	}
	
	/// <summary>
	/// Returns null when the game is not initialized or the ID is empty. startVolume is written
	/// only when a sound is returned. A positive overrideRadius replaces maxDistance, which also
	/// sets the culling radius. The result is not registered here.
	/// </summary>
	static public AudioObject SpawnGameplayAudioObject (string ambientSFX, Transform parentTransform, float overrideRadius, ref float startVolume)
	{
		AudioObject audio = null;

		if(Game.Instance.Initialized)
		{
			if(!string.IsNullOrEmpty(ambientSFX))
			{
				audio = AudioController.Play(ambientSFX, parentTransform.position, parentTransform);
				if(audio)
				{
					startVolume = audio.volume;
					
					if(overrideRadius > 0)
						audio.primaryAudioSource.maxDistance = overrideRadius;
				}
			}
		}

		return audio;
	}
}
