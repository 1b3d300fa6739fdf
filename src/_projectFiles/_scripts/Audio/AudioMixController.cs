/*
 * Switches the master audio mixer between named snapshots. The mixer and its five snapshots are
 * loaded lazily on the first TransitionToSnapshot call, or on an explicit Initialize.
 * TransitionToSnapshot then maps the enum to a cached snapshot, fades to it over the given
 * duration and remembers it as the last assigned one. Callers pass the paired _IN and _OUT
 * constants as the durations.
 */
using UnityEngine.Audio;
using UnityEngine;

public class AudioMixController : Singleton<AudioMixController>
{
    #region Members
    /// <summary>
    /// Loaded with Resources.Load, so the mixer asset must sit under a Resources folder with
    /// exactly this name.
    /// </summary>
    private const string AUDIO_MIXER_PATH = "AudioMixer_Master";
    private AudioMixer m_audioMixer = null;
    #endregion

    #region Snapshots
    /// <summary>
    /// Transition durations are in seconds, as passed to AudioMixerSnapshot.TransitionTo; a value
    /// of 0, as for killscreen entry, switches at once.
    /// </summary>
    public const float SNAPSHOT_TRANSITION_DEFAULT = 0.05f;
    private AudioMixerSnapshot m_snapshotDefault = null;

    public const float SNAPSHOT_TRANSITION_PAUSE_IN = 0.1f;
    public const float SNAPSHOT_TRANSITION_PAUSE_OUT = 0.1f;
    private AudioMixerSnapshot m_snapshotPause = null;

    public const float SNAPSHOT_TRANSITION_KILLSCREEN_IN = 0f;
    public const float SNAPSHOT_TRANSITION_KILLSCREEN_OUT = 0.1f;
    private AudioMixerSnapshot m_snapshotKillscreen = null;

    public const float SNAPSHOT_TRANSITION_CUTSCENE_IN = 0.0f;
    public const float SNAPSHOT_TRANSITION_CUTSCENE_OUT = 0.0f;
    private AudioMixerSnapshot m_snapshotCutscene = null;

    public const float SNAPSHOT_TRANSITION_RESULTS_ANIMATION_IN = 0.1f;
    public const float SNAPSHOT_TRANSITION_RESULTS_ANIMATION_OUT = 3f;
    private AudioMixerSnapshot m_snapshotResults_Animation = null;

    private AudioMixerSnapshot m_lastAssignedSnapshot = null;
    #endregion
    
    public enum Snapshot
    {
        /// <summary>
        /// Resolves to whichever snapshot TransitionToSnapshot applied last, which is Default until
        /// the first transition, so transitioning to it re-applies the current mix with a new
        /// duration.
        /// </summary>
        LastAssignedState = -10,

        Default = 00,

        Pause = 10,

        Killscreen = 20,

        Cutscene = 30,

        Results_Animation = 40,
    }

    private bool m_initialized = false;

    protected AudioMixController()
    {
    }

    /// <summary>
    /// Guarded so repeat calls do nothing; snapshot lookups use the names in the mixer asset, and a
    /// name the asset lacks leaves that field null.
    /// </summary>
    public void Initialize()
    {
        if (m_initialized)
            return;

        m_initialized = true;

        m_audioMixer = Resources.Load<AudioMixer>(AUDIO_MIXER_PATH);

        m_snapshotDefault = m_audioMixer.FindSnapshot("Default");
        m_snapshotPause = m_audioMixer.FindSnapshot("Pause");
        m_snapshotKillscreen = m_audioMixer.FindSnapshot("Killscreen");
        m_snapshotCutscene = m_audioMixer.FindSnapshot("Cutscene");
        m_snapshotResults_Animation = m_audioMixer.FindSnapshot("Results_Animation");

        m_lastAssignedSnapshot = m_snapshotDefault;
    }

    public void TransitionToSnapshot(Snapshot snapshot, float transitionDuration)
    {
        Initialize();

        AudioMixerSnapshot snapshotAudioMixer = GetSnapshot(snapshot);
        snapshotAudioMixer.TransitionTo(transitionDuration);

        m_lastAssignedSnapshot = snapshotAudioMixer;
    }

    private AudioMixerSnapshot GetSnapshot(Snapshot snapshotEnum)
    {
        switch (snapshotEnum)
        {
            case Snapshot.Default: return m_snapshotDefault; 
            case Snapshot.Pause: return m_snapshotPause;

            case Snapshot.Killscreen: return m_snapshotKillscreen;

            case Snapshot.Cutscene: return m_snapshotCutscene;

            case Snapshot.Results_Animation: return m_snapshotResults_Animation;

            case Snapshot.LastAssignedState: return m_lastAssignedSnapshot;
        }
        return null;
    }
}
