/*
 * Plays music, ambience or sound effects while the player is inside this object's trigger
 * colliders, and controls what they do once the player leaves. Start waits one frame, then Setup
 * starts each entry's audio at volume zero and applies its leave behavior. Trigger callbacks are
 * ignored until Setup has finished. On entry the saved volume is restored and the audio is
 * unpaused or faded in. On stay, audio that is missing or paused is started again. On exit, only
 * entries set to Pause are paused. Music entries are skipped while level rush runs in shuffle
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using ClockStone;

public class AudioRegion : MonoBehaviour
{
	[Serializable]
	public class AudioInfo
	{
		public enum Type
		{
			Music,
			Ambience,
			SFX
		}

		public enum OnLeaveRegionBehavior
		{
			Continue = 0,
			Pause = 10
		}

		public Type _type;
		public string _audioID;
		private AudioObject _audioObject;

		private float _volumeDefault = 1f;
		private bool _audible = true;

		public OnLeaveRegionBehavior _onLeaveRegionBehavior;

		/// <summary>
		/// Music is not started when firstTime is true, so region music only starts when the player
		/// first enters. For Music and Ambience, an empty ID stops what is playing instead of
		/// starting a sound.
		/// </summary>
		public void Init(bool firstTime)
		{
			if (_type == Type.Music)
			{
				if (!firstTime)
				{
					if (_audioID == "")
					{
						Audio.Instance.StopMusic(FADE_TIME);
					}
					else
					{
						_audioObject = Audio.Instance.PlayMusic(_audioID, 1f, 0f, Audio.AudioMusicPlaybackMode.PlayFromStart);
					}
				}
			}
			else if (_type == Type.Ambience)
			{
				if (_audioID == "")
				{
					AudioController.StopAmbienceSound(FADE_TIME);
				}
				else
				{
					_audioObject = AudioController.PlayAmbienceSound(_audioID);
				}
			}
			else if (_type == Type.SFX)
			{
				 if (_audioID != "")
				{
					 _audioObject = AudioController.Play(_audioID);
				}
			}
			// Remembers the volume the sound started with, then silences it. OnEnterRegion
			// restores that value, so the sound is only heard inside the region.
			if (_audioObject != null)
			{
				_volumeDefault = _audioObject.volume;
				_audioObject.volume = 0f;
			}
		}

		public void SetAudible(bool audible)
		{
			// The leave behavior runs before the flag is cleared. While the flag is false, the
			// enter and stay handlers do nothing, so the audio stays as it was left.
			if (!audible)
			{
				this.OnLeaveRegion();
			}
			_audible = audible;
		}

		/// <summary>
		/// The saved volume is set first. A paused sound is unpaused with a fade, and a silent or
		/// fading-out sound is faded in. Otherwise the sound just keeps playing at the restored
		/// volume.
		/// </summary>
		public void OnEnterRegion()
		{
			if (_audible)
			{
				if (_audioObject != null)
				{
					_audioObject.volume = _volumeDefault;
					if (_audioObject.IsPaused(true))
					{
						_audioObject.Unpause(FADE_TIME);
						return;
					}
					if (_audioObject.volumeTotal <= 0 || _audioObject.isFadingOut)
					{
						_audioObject.FadeIn(FADE_TIME);
						return;
					}
				}
				else
				{
					// Creates the audio lazily, then recurses once to apply the enter logic. If
					// Init produced nothing, for example with an empty ID, nothing more happens.
					Init(false);
					if(_audioObject != null)
						OnEnterRegion();
				}
			}
		}

		/// <summary>
		/// Covers a player who is already inside when the audio was never created, or when it was
		/// paused, for example after SetAudible(true).
		/// </summary>
		public void OnStayRegion()
		{
			if (_audioObject == null && _audible)
			{
				Init(false);
				OnEnterRegion();
				return;
			}
			if (_audioObject != null)
			{
				if (_audible && _audioObject.IsPaused(true))
				{
					OnEnterRegion();
					return;
				}
			}
		}

		public void OnLeaveRegion()
		{
			if (_audioObject != null)
			{
				switch(_onLeaveRegionBehavior)
				{
				case OnLeaveRegionBehavior.Pause:
					_audioObject.Pause(FADE_TIME);
					break;
				// Continue leaves the sound playing at its current volume.
				case OnLeaveRegionBehavior.Continue:
				default:
					break;
				}
			}
		}
	}

	public static Transform audioRegionHolder;

	public AudioInfo[] audioInfo;

	private const float FADE_TIME = 0.85f;

	private bool _setup;

	private void Start()
	{
		StartCoroutine(Setup());
	}

	private IEnumerator Setup () {
		// Waits one frame before any audio is started.
		yield return null;
		for (int i=0;i<audioInfo.Length;i++) {
			audioInfo[i].Init(true);
			audioInfo[i].OnLeaveRegion();
		}
		_setup = true;
		yield break;
	}

	void OnTriggerEnter(Collider other)
	{
		if (!_setup)
		{
			return;
		}
		if (other.CompareTag("Player"))
		{
			for (int i=0;i<audioInfo.Length;i++) {
				// An entry is handled unless level rush is active with shuffle mode on and the
				// entry is Music.
				if ((!LevelRush.IsLevelRush () || !LevelRush.GetShuffleMode ()) || audioInfo [i]._type != AudioInfo.Type.Music)
				audioInfo [i].OnEnterRegion ();
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		if (!_setup)
		{
			return;
		}
		if (other.CompareTag("Player"))
		{
			for (int i=0;i<audioInfo.Length;i++) {
				if ((!LevelRush.IsLevelRush () || !LevelRush.GetShuffleMode ()) || audioInfo [i]._type != AudioInfo.Type.Music)
				audioInfo [i].OnStayRegion ();
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (!_setup)
		{
			return;
		}
		if (other.CompareTag("Player"))
		{
			for (int i=0;i<audioInfo.Length;i++) {
				if ((!LevelRush.IsLevelRush () || !LevelRush.GetShuffleMode ()) || audioInfo [i]._type != AudioInfo.Type.Music)
				audioInfo [i].OnLeaveRegion ();
			}
			Debug.Log("Player left region");
		}
	}

	public void SetAudible(bool audible)
	{
		for (int i=0;i<audioInfo.Length;i++)
			audioInfo[i].SetAudible(audible);
	}

	/// <summary>
	/// Runs in the editor. It makes every collider a trigger, puts the object on the OnlyPlayer
	/// layer, and names it from its audio IDs. For example, IDs "a" and "b" give "AudioRegion_a_b".
	/// </summary>
	public void OnValidate()
	{
		Collider[] componentsInChildren = gameObject.GetComponentsInChildren<Collider>();
		foreach (Collider collider in componentsInChildren)
			collider.isTrigger = true;
		Collider component = gameObject.GetComponent<Collider>();
		if (component != null)
			component.isTrigger = true;
		gameObject.SetLayer(LayerMask.NameToLayer("OnlyPlayer"));

		string name = "AudioRegion";
		for (int i=0;i<audioInfo.Length;i++) {
			name += "_" + audioInfo[i]._audioID;
		}
		gameObject.name = name;

		// Parents this region under a shared holder object, which is found by name or created when
		// it is not cached.
		if (audioRegionHolder != null)
		{
			transform.SetParent(audioRegionHolder);
		}
		else if(GameObject.Find("AudioRegions"))
		{
			audioRegionHolder = GameObject.Find("AudioRegions").transform;
		}
		else
		{
			GameObject gameObject = new GameObject("AudioRegions");
			audioRegionHolder = gameObject.transform;
			transform.SetParent(audioRegionHolder);
		}
	}

	void OnDrawGizmos ()
	{
		 // Draws the region's generated name at its position in the scene view.
		 Utils.DrawText (GUI.skin, name, transform.position);
	}
}
