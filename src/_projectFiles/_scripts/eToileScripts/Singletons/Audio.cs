/*
 * Central audio singleton over ClockStone's AudioController. Initialize runs once: it creates a
 * persistent object carrying AudioListenerController, picks the non-additional AudioController as
 * master, and applies category volumes from saved preferences. It then binds voiceover controllers
 * for the global scope, the hub and each default-type mission. PlayMusic and the stop methods
 * record the current track's position in _musicPlaybackData before switching, so a later
 * PlayFromLastTimestamp call can resume that track. AudioControllerData links one scope to its
 * controller by GameObject name.
 */
using System.Collections.Generic;
using UnityEngine;

public class Audio : Singleton<Audio>
{
	/// <summary>
	/// PlayFromLastTimestamp and PlayFromStartIfNotAlreadyPlaying both return the current music
	/// object unchanged if that track is already playing.
	/// </summary>
	public enum AudioMusicPlaybackMode
	{
		PlayFromStart = 0,
		PlayFromLastTimestamp = 10,
		PlayFromStartIfNotAlreadyPlaying = 20,
	}
	
	public event System.Action<float, bool> OnChangeVoiceoverVolume;

	private AudioController _masterAudioController;
	public AudioController MasterAudioController
	{
		get { return _masterAudioController; }
	}

	private AudioControllerData _globalVoiceoverAudioController;
	private AudioControllerData _hubVoiceoverAudioController;
	
	private List<AudioControllerData> _missionAudioControllers;
	
	private bool _initialized;

	private ClockStone.AudioObject _lastPlayedMusicObject;

	private Dictionary<string, AudioMusicPlaybackData> _musicPlaybackData = new Dictionary<string, AudioMusicPlaybackData>();

	protected Audio()
	{
	}

	public void Initialize()
	{
		if (_initialized)
			return;

		_initialized = true;

        GameObject goAudioListener = new GameObject("AudioListener");
        goAudioListener.AddComponent<AudioListenerController>();
        Object.DontDestroyOnLoad(goAudioListener);

		AudioController[] controllers = Object.FindObjectsOfType<AudioController>();

		for (int i = 0; i < controllers.Length; ++i)
		{
			if (!controllers[i].isAdditionalAudioController)
			{
				// Each category volume is its preference times the master volume, e.g. volSFX 0.5
				// and volMaster 0.8 give 0.4; VO uses the SFX preference.
				AudioController.SetCategoryVolume("SFX", GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster);
	            AudioController.SetCategoryVolume("VO", GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster);
				AudioController.SetCategoryVolume("MUSIC", GameDataManager.prefs.volMusic * GameDataManager.prefs.volMaster);

				// If several non-additional controllers exist, the last one found becomes master;
				// its parent GameObject is kept across scene loads, so the controller must have a
				// parent.
				_masterAudioController = controllers[i];
				Object.DontDestroyOnLoad(_masterAudioController.gameObject.transform.parent.gameObject);
			}
		}

        InitializeGlobalVoiceoverAudioController(controllers);
        InitializeHubVoiceoverAudioController(controllers);
		InitializeMissionAudioControllerData(controllers);

		RefreshVoiceoverVolume();
	}

	/// <summary>
	/// Raises OnChangeVoiceoverVolume, which each loaded AudioControllerData subscribes to, with
	/// mute set to false, then sets the VO category to the same product.
	/// </summary>
	public void RefreshVoiceoverVolume()
	{
		if (OnChangeVoiceoverVolume != null)
			OnChangeVoiceoverVolume(GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster, false);

        AudioController.SetCategoryVolume("VO", GameDataManager.prefs.volSFX * GameDataManager.prefs.volMaster);
    }

	public void OnLoadMission(string missionID)
	{
	}

	private void InitializeMissionAudioControllerData(AudioController[] controllers)
	{
		_missionAudioControllers = new List<AudioControllerData>();

		GameData gameData = Singleton<Game>.Instance.GetGameData();
		
		for (int i = 0; i < gameData.campaigns.Count; ++i)
		{
			for (int j = 0; j < gameData.campaigns[i].missionData.Count; ++j)
			{
				// Only Default-type missions get a voiceover controller entry, and each entry is
				// kept in the list even when no matching controller is found.
				if (gameData.campaigns[i].missionData[j].missionType == MissionType.Default)
				{
					AudioControllerData audioControllerData = new AudioControllerData(gameData.campaigns[i].missionData[j].missionID);
					_missionAudioControllers.Add(audioControllerData);
					audioControllerData.Load(controllers, false);
				}
			}
		}
	}

    private void InitializeGlobalVoiceoverAudioController(AudioController[] controllers)
    {
        _globalVoiceoverAudioController = new AudioControllerData("Global");
        _globalVoiceoverAudioController.Load(controllers, true);
    }

    private void InitializeHubVoiceoverAudioController(AudioController[] controllers)
    {
        _hubVoiceoverAudioController = new AudioControllerData("Hub");
        _hubVoiceoverAudioController.Load(controllers, true);
    }
    
	private AudioControllerData GetMissionAudioControllerData(string missionID)
	{
		for (int i = 0; i < _missionAudioControllers.Count; ++i)
		{
			if (_missionAudioControllers[i].ID == missionID)
			{
				return _missionAudioControllers[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Matches by GameObject name and returns the first hit, or null when nothing matches.
	/// </summary>
	public AudioController FindAudioController(AudioController[] controllers, string resourceID, bool persistent)
	{
		for (int i = 0; i < controllers.Length; ++i)
		{
			if (controllers[i].gameObject.name == resourceID)
			{
				return controllers[i];
			}
		}

		return null;
	}

	public void DestroyAudioController(AudioController ac)
    {
        Object.Destroy(ac.gameObject);
	}

	public ClockStone.AudioObject PlayMusic(string musicID, AudioMusicPlaybackMode audioMusicPlaybackMode)
	{
		return PlayMusic(musicID, 1.0f, 0.0f, audioMusicPlaybackMode);
	}

    public ClockStone.AudioObject PlayMusic(string musicID, float volume = 1.0f, float delay = 0f, AudioMusicPlaybackMode audioMusicPlaybackMode = AudioMusicPlaybackMode.PlayFromStart)
	{
		// Recorded first so the outgoing track's position is saved before the track is replaced.
		// Example: track A plays to 42.5 seconds, then PlayMusic for B stores 42.5 under A, and a
		// later PlayFromLastTimestamp call for A starts there.
		RecordMusicPlaybackData();
		
		float startTimestamp = 0f;

		if (audioMusicPlaybackMode == AudioMusicPlaybackMode.PlayFromLastTimestamp)
		{
			ClockStone.AudioObject currentMusic = AudioController.GetCurrentMusic();

			if (currentMusic != null && currentMusic.audioID == musicID && currentMusic.IsPlaying())
				return currentMusic;

			if (_musicPlaybackData.ContainsKey(musicID))
			{
				startTimestamp = _musicPlaybackData[musicID].lastTimestamp;
			}
			else
			{
				// A track with no recorded position starts at 0 and gets an entry now.
				_musicPlaybackData.Add(musicID, new AudioMusicPlaybackData(0f));
			}
		}
		else if (audioMusicPlaybackMode == AudioMusicPlaybackMode.PlayFromStartIfNotAlreadyPlaying)
		{
			ClockStone.AudioObject currentMusic = AudioController.GetCurrentMusic();

			if (currentMusic != null && currentMusic.audioID == musicID && currentMusic.IsPlaying())
				return currentMusic;
		}
		
		_lastPlayedMusicObject = AudioController.PlayMusic(musicID, volume, delay, startTimestamp);

		return _lastPlayedMusicObject;
	}

	public void StopMusic(float fadeTime = 0.0f)
	{
		RecordMusicPlaybackData();
		
		AudioController.StopMusic(fadeTime);

		_lastPlayedMusicObject = null;
	}

	/// <summary>
	/// Stores AudioObject.audioTime of the current music under its audio ID, overwriting any
	/// earlier value.
	/// </summary>
	public void RecordMusicPlaybackData()
	{
		ClockStone.AudioObject currentMusic = AudioController.GetCurrentMusic();
		
		if (currentMusic != null)
		{
			float timestamp = currentMusic.audioTime;

			if (_musicPlaybackData.ContainsKey(currentMusic.audioID))
			{
				_musicPlaybackData[currentMusic.audioID].lastTimestamp = timestamp;
			}
			else
			{
				_musicPlaybackData.Add(currentMusic.audioID, new AudioMusicPlaybackData(timestamp));
			}
		}
	}
	
	public void StopAll(float fadeTime = 0.0f)
    {
		RecordMusicPlaybackData();
		AudioController.StopAll(fadeTime);
    }

    /// <summary>
    /// Stops only the SFX category; MUSIC and VO are not stopped here.
    /// </summary>
    public void StopAllExceptMusic(float fadeTime = 0.0f)
    {
        AudioController.StopCategory("SFX", fadeTime);
    }
}

/// <summary>
/// Voiceover controller binding for one scope ID; resourceID is the GameObject name searched for,
/// e.g. "Global" gives AudioController_Voiceover_Global.
/// </summary>
public class AudioControllerData
{
	public string ID;
	private string resourceID;
	public AudioController audioControllerRef;
	public bool isLoaded;
	
	public AudioControllerData(string newID)
	{
		ID = newID;
		resourceID = "AudioController_Voiceover_" + newID;
		isLoaded = false;
	}

	/// <summary>
	/// When no controller matches, isLoaded stays false so a later Load can retry; on success
	/// SetVolume is subscribed to voiceover volume changes and the volume is refreshed at once.
	/// </summary>
	public void Load(AudioController[] controllers, bool isPersistent)
	{
		if (isLoaded)
			return;

		if (audioControllerRef == null)
		{
			audioControllerRef = Singleton<Audio>.Instance.FindAudioController(controllers, resourceID, isPersistent);
			if (audioControllerRef == null)
				return;
			Singleton<Audio>.Instance.OnChangeVoiceoverVolume += SetVolume;
			Singleton<Audio>.Instance.RefreshVoiceoverVolume();
		}
		else
		{
			Debug.LogError("Tried loading AudioController " + ID + " but we already had an existing reference");
		}
		
		isLoaded = true;
	}
	
	public void SetVolume(float volume, bool mute)
	{
		if (isLoaded)
		{
			audioControllerRef.Volume = 1.0f;
			audioControllerRef.soundMuted = mute;
		}
	}

	/// <summary>
	/// Unsubscribes from volume changes and destroys the controller's GameObject.
	/// </summary>
	public void Unload()
	{
		if (!isLoaded)
			return;

		if (audioControllerRef != null)
		{
			Singleton<Audio>.Instance.OnChangeVoiceoverVolume -= SetVolume;
			Singleton<Audio>.Instance.DestroyAudioController(audioControllerRef);
		}
		
		isLoaded = false;
	}
}

public class AudioMusicPlaybackData
{
	/// <summary>
	/// Playback position taken from AudioObject.audioTime and used as the start time when the track
	/// is resumed.
	/// </summary>
	public float lastTimestamp = -1.0f;

	public AudioMusicPlaybackData(float timestamp)
	{
		lastTimestamp = timestamp;
	}
}
