// Stand-in for UnityEngine's AudioSource, AudioClip, AudioListener and the audio mixer: nothing is
// heard, but clips, volumes, play state and playback time (in unscaled time) are kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// AudioSource computes playback time on each read from unscaled time, pitch and a start stamp,
    /// and pauses by freezing that stamp. isPlaying turns itself off once a non-looping clip has
    /// run past its length.
    /// </summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private bool _paused;
        private float _startOffset;
        private float _startStamp;
        private float _pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        private static float Now => Time.unscaledTime;

        private float Elapsed => ((_paused ? _pausedAt : Now) - _startStamp) * pitch;

        public float time
        {
            get
            {
                if (!_playing)
                {
                    return _startOffset;
                }
                float t = _startOffset + Elapsed;
                float length = clip != null ? clip.length : 0f;
                if (length <= 0f)
                {
                    return t;
                }
                return loop ? t % length : Mathf.Min(t, length);
            }
            set
            {
                _startOffset = value;
                _startStamp = Now;
                _pausedAt = Now;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused)
                {
                    return false;
                }
                float length = clip != null ? clip.length : 0f;
                if (!loop && length > 0f && _startOffset + Elapsed >= length)
                {
                    _playing = false;
                    _startOffset = 0f;
                    return false;
                }
                return true;
            }
        }

        public void Play()
        {
            if (_playing)
            {
                _startOffset = 0f;
            }
            _playing = true;
            _paused = false;
            _startStamp = Now;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _startOffset = 0f;
        }

        public void Pause()
        {
            if (!_paused)
            {
                _paused = true;
                _pausedAt = Now;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                float pausedFor = Now - _pausedAt;
                _startStamp += pausedFor;
                _paused = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!_snapshots.TryGetValue(name, out AudioMixerSnapshot snapshot))
            {
                snapshot = new AudioMixerSnapshot(this) { name = name };
                _snapshots[name] = snapshot;
            }
            return snapshot;
        }

        /// <summary>
        /// Unity returns false when no parameter of that name is exposed; this stub stores any name
        /// and always returns true.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; }

        internal AudioMixerSnapshot(AudioMixer mixer)
        {
            audioMixer = mixer;
        }

        /// <summary>
        /// Switches at once and ignores timeToReach, where Unity blends over that time.
        /// </summary>
        public void TransitionTo(float timeToReach) => audioMixer.currentSnapshot = this;
    }
}
