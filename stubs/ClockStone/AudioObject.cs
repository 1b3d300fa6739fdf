// Stand-in for ClockStone Audio Toolkit's AudioObject: one playing audio item that keeps its playback time, volume,
// fades and pause state, and destroys itself when stopped or when its (stand-in) length has passed.
using System.Collections.Generic;
using UnityEngine;

namespace ClockStone
{
    /// <summary>
    /// Empty in this stub; ClockStone's RegisteredComponent registers each instance with the
    /// toolkit's component registry, while here only AudioObject keeps its own list of live
    /// objects.
    /// </summary>
    public class RegisteredComponent : MonoBehaviour
    {
    }

    public class AudioObject : RegisteredComponent
    {
        private static readonly List<AudioObject> _live = new List<AudioObject>();

        private float _length;
        private bool _loop;
        private float _volume = 1f;
        private float _time;
        private float _delay;
        private bool _paused;
        private bool _stopped;
        private float _fade = 1f;
        private float _fadeFrom;
        private float _fadeTo = 1f;
        private float _fadeDuration;
        private float _fadeElapsed;
        private bool _pauseAfterFadeOut;

        public string audioID { get; private set; }
        public string category { get; private set; }
        public AudioSource primaryAudioSource { get; private set; }
        public float pitch { get; set; } = 1f;
        public bool stopAfterFadeOut { get; set; }
        public float audioTime => _time;
        public bool isFadingOut => _fadeDuration > 0f && _fadeTo < _fadeFrom;
        public bool isFadingOutOrScheduled => isFadingOut;
        internal bool IsStopped => _stopped;

        public float volume
        {
            get => _volume;
            set
            {
                _volume = value;
                ApplyVolume();
            }
        }

        public float volumeTotal => _volume * _fade * AudioController.GetCategoryVolume(category) * AudioController.MasterVolume();

        internal static List<AudioObject> LiveObjects()
        {
            _live.RemoveAll(audio => audio == null || audio._stopped);
            return new List<AudioObject>(_live);
        }

        internal void Setup(string id, string categoryName, float length, bool loop, float startVolume, float delay, float startTime, AudioSource source)
        {
            audioID = id;
            category = categoryName;
            _length = length;
            _loop = loop;
            _volume = startVolume;
            _delay = Mathf.Max(0f, delay);
            _time = Mathf.Max(0f, startTime);
            primaryAudioSource = source;
            _live.Add(this);
            ApplyVolume();
        }

        public bool IsPlaying()
        {
            return !_stopped && !_paused;
        }

        public bool IsPaused(bool returnTrueIfStillFadingOut = true)
        {
            return !_stopped && (_paused || (returnTrueIfStillFadingOut && _pauseAfterFadeOut && isFadingOut));
        }

        public void Play(float delay = 0f)
        {
            if (_stopped)
            {
                return;
            }
            _time = 0f;
            _delay = Mathf.Max(0f, delay);
            _paused = false;
            _pauseAfterFadeOut = false;
            stopAfterFadeOut = false;
            _fadeDuration = 0f;
            _fade = 1f;
            ApplyVolume();
        }

        public void Stop()
        {
            Stop(0f);
        }

        public void Stop(float fadeOutLength)
        {
            if (_stopped)
            {
                return;
            }
            if (fadeOutLength <= 0f || _paused)
            {
                DestroyAudioObject();
                return;
            }
            stopAfterFadeOut = true;
            StartFade(0f, fadeOutLength);
        }

        public void FadeIn(float fadeInTime)
        {
            _fade = 0f;
            _pauseAfterFadeOut = false;
            stopAfterFadeOut = false;
            StartFade(1f, fadeInTime);
        }

        public void FadeOut(float fadeOutLength)
        {
            StartFade(0f, fadeOutLength);
        }

        public void Pause(float fadeOutTime = 0f)
        {
            if (_stopped || _paused)
            {
                return;
            }
            if (fadeOutTime <= 0f)
            {
                PauseNow();
                return;
            }
            _pauseAfterFadeOut = true;
            StartFade(0f, fadeOutTime);
        }

        public void Unpause(float fadeInTime = 0f)
        {
            if (_stopped)
            {
                return;
            }
            _paused = false;
            _pauseAfterFadeOut = false;
            if (primaryAudioSource != null)
            {
                primaryAudioSource.UnPause();
            }
            if (fadeInTime > 0f)
            {
                FadeIn(fadeInTime);
            }
            else
            {
                _fadeDuration = 0f;
                _fade = 1f;
                ApplyVolume();
            }
        }

        public void DestroyAudioObject()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            _live.Remove(this);
            Destroy(gameObject);
        }

        private void StartFade(float target, float duration)
        {
            if (duration <= 0f)
            {
                _fade = target;
                _fadeDuration = 0f;
                ApplyVolume();
                return;
            }
            _fadeFrom = _fade;
            _fadeTo = target;
            _fadeDuration = duration;
            _fadeElapsed = 0f;
        }

        private void PauseNow()
        {
            _paused = true;
            _pauseAfterFadeOut = false;
            if (primaryAudioSource != null)
            {
                primaryAudioSource.Pause();
            }
        }

        private void ApplyVolume()
        {
            if (primaryAudioSource != null)
            {
                primaryAudioSource.volume = volumeTotal;
            }
        }

        private void Update()
        {
            if (_stopped || _paused)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            if (_fadeDuration > 0f)
            {
                _fadeElapsed += deltaTime;
                float t = Mathf.Clamp01(_fadeElapsed / _fadeDuration);
                _fade = Mathf.Lerp(_fadeFrom, _fadeTo, t);
                if (t >= 1f)
                {
                    _fadeDuration = 0f;
                    if (_fadeTo <= 0f && stopAfterFadeOut)
                    {
                        DestroyAudioObject();
                        return;
                    }
                    if (_fadeTo <= 0f && _pauseAfterFadeOut)
                    {
                        PauseNow();
                        return;
                    }
                }
            }
            ApplyVolume();
            if (_delay > 0f)
            {
                _delay -= deltaTime;
                if (_delay > 0f)
                {
                    return;
                }
                deltaTime = -_delay;
                _delay = 0f;
            }
            _time += deltaTime * pitch;
            if (_time >= _length)
            {
                if (!_loop)
                {
                    DestroyAudioObject();
                    return;
                }
                _time = _length > 0f ? _time % _length : 0f;
            }
        }

        private void OnDestroy()
        {
            _stopped = true;
            _live.Remove(this);
        }
    }
}
