// Stand-in for ClockStone Audio Toolkit's AudioController: plays audio items by ID as AudioObjects that report
// they play until stopped or their length passes. Nothing is heard.
using System.Collections.Generic;
using UnityEngine;

namespace ClockStone
{
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        private static readonly List<T> _live = new List<T>();

        protected virtual bool isSingletonObject => true;

        public static T Instance
        {
            get
            {
                foreach (T candidate in _live)
                {
                    if (candidate != null && candidate.isSingletonObject)
                    {
                        return candidate;
                    }
                }
                return null;
            }
        }

        protected virtual void Awake()
        {
            _live.Add((T)this);
        }

        protected virtual void OnDestroy()
        {
            _live.Remove((T)this);
        }
    }

    public class AudioController : SingletonMonoBehaviour<AudioController>
    {
        private sealed class Item
        {
            public string category;
            public float length;
            public bool loop;
        }

        // Items that were never added play once in this category for this many seconds.
        public const string DefaultCategory = "SFX";
        public const float DefaultLength = 1f;

        private static readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private static readonly Dictionary<string, float> _categoryVolumes = new Dictionary<string, float>();
        private static AudioObject _music;
        private static AudioObject _ambience;

        public bool isAdditionalAudioController;
        public float Volume { get; set; } = 1f;
        public bool soundMuted { get; set; }

        protected override bool isSingletonObject => !isAdditionalAudioController;

        // Stand-in only: declares an audio item, as the controller's item list would in the editor.
        public static void AddAudioItem(string audioID, string category, float length, bool loop)
        {
            _items[audioID] = new Item { category = category, length = length, loop = loop };
        }

        public static bool IsValidAudioID(string audioID)
        {
            return audioID != null && _items.ContainsKey(audioID);
        }

        public static AudioObject Play(string audioID)
        {
            return Spawn(audioID, null, null, 1f, 0f, 0f, DefaultCategory, false);
        }

        public static AudioObject Play(string audioID, float volume, float delay = 0f, float startTime = 0f)
        {
            return Spawn(audioID, null, null, volume, delay, startTime, DefaultCategory, false);
        }

        public static AudioObject Play(string audioID, Transform parentObj)
        {
            return Spawn(audioID, null, parentObj, 1f, 0f, 0f, DefaultCategory, false);
        }

        public static AudioObject Play(string audioID, Transform parentObj, float volume, float delay = 0f, float startTime = 0f)
        {
            return Spawn(audioID, null, parentObj, volume, delay, startTime, DefaultCategory, false);
        }

        public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj = null)
        {
            return Spawn(audioID, worldPosition, parentObj, 1f, 0f, 0f, DefaultCategory, false);
        }

        public static AudioObject Play(string audioID, Vector3 worldPosition, Transform parentObj, float volume, float delay = 0f, float startTime = 0f)
        {
            return Spawn(audioID, worldPosition, parentObj, volume, delay, startTime, DefaultCategory, false);
        }

        public static AudioObject PlayMusic(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
        {
            StopMusic(0f);
            _music = Spawn(audioID, null, null, volume, delay, startTime, "MUSIC", true);
            return _music;
        }

        public static AudioObject PlayAmbienceSound(string audioID, float volume = 1f, float delay = 0f, float startTime = 0f)
        {
            StopAmbienceSound(0f);
            _ambience = Spawn(audioID, null, null, volume, delay, startTime, "AMBIENCE", true);
            return _ambience;
        }

        public static AudioObject GetCurrentMusic()
        {
            return Current(_music);
        }

        public static AudioObject GetCurrentAmbienceSound()
        {
            return Current(_ambience);
        }

        public static void StopMusic(float fadeOut = 0f)
        {
            Current(_music)?.Stop(fadeOut);
        }

        public static void PauseMusic(float fadeOut = 0f)
        {
            Current(_music)?.Pause(fadeOut);
        }

        public static void StopAmbienceSound(float fadeOut = 0f)
        {
            Current(_ambience)?.Stop(fadeOut);
        }

        public static void Stop(string audioID, float fadeOut = 0f)
        {
            foreach (AudioObject audio in AudioObject.LiveObjects())
            {
                if (audio.audioID == audioID)
                {
                    audio.Stop(fadeOut);
                }
            }
        }

        public static void StopAll(float fadeOut = 0f)
        {
            foreach (AudioObject audio in AudioObject.LiveObjects())
            {
                audio.Stop(fadeOut);
            }
        }

        public static void StopCategory(string category, float fadeOut = 0f)
        {
            foreach (AudioObject audio in AudioObject.LiveObjects())
            {
                if (audio.category == category)
                {
                    audio.Stop(fadeOut);
                }
            }
        }

        public static bool IsPlaying(string audioID)
        {
            return AudioObject.LiveObjects().Exists(audio => audio.audioID == audioID && audio.IsPlaying());
        }

        public static List<AudioObject> GetPlayingAudioObjects(bool includePausedAudio = false)
        {
            return AudioObject.LiveObjects().FindAll(audio => audio.IsPlaying() || (includePausedAudio && audio.IsPaused(true)));
        }

        public static void SetCategoryVolume(string category, float volume)
        {
            _categoryVolumes[category] = volume;
        }

        public static float GetCategoryVolume(string category)
        {
            return category != null && _categoryVolumes.TryGetValue(category, out float volume) ? volume : 1f;
        }

        internal static float MasterVolume()
        {
            AudioController controller = Instance;
            if (controller == null)
            {
                return 1f;
            }
            return controller.soundMuted ? 0f : controller.Volume;
        }

        private static AudioObject Current(AudioObject audio)
        {
            return audio != null && !audio.IsStopped ? audio : null;
        }

        private static AudioObject Spawn(string audioID, Vector3? worldPosition, Transform parent, float volume, float delay, float startTime, string category, bool loop)
        {
            if (string.IsNullOrEmpty(audioID))
            {
                return null;
            }
            // An ID that was never added still gets an AudioObject lasting DefaultLength seconds
            // in this stub. The toolkit instead logs a warning and returns null for an unknown
            // audio ID.
            float length = DefaultLength;
            if (_items.TryGetValue(audioID, out Item item))
            {
                category = item.category;
                length = item.length;
                loop = item.loop;
            }
            GameObject go = new GameObject("AudioObject " + audioID);
            if (parent != null)
            {
                go.transform.SetParent(parent);
                go.transform.position = worldPosition ?? parent.position;
            }
            else
            {
                if (worldPosition.HasValue)
                {
                    go.transform.position = worldPosition.Value;
                }
                DontDestroyOnLoad(go);
            }
            AudioSource source = go.AddComponent<AudioSource>();
            AudioObject audio = go.AddComponent<AudioObject>();
            audio.Setup(audioID, category, length, loop, volume, delay, startTime, source);
            return audio;
        }
    }
}
