// Stand-in for UnityEngine's Animator, legacy Animation and Timeline's PlayableDirector: nothing is
// animated, but parameters, triggers, the played state and its timing are kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animator keeps parameters and one current state, and a static queue collects animators whose
    /// state changed so that the once-a-frame pass calls every controller behaviour's OnStateEnter.
    /// State timing is worked out from Time.time and speed when read. AnimationState and
    /// PlayableDirector likewise store a time and a stamp, compute elapsed time lazily, and stop
    /// themselves when read past their length.
    /// </summary>
    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        public float length { get; set; } = 1f;
    }

    public class AnimationEvent
    {
        public float time;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; }
        public float length { get; }
        public float normalizedTime { get; }

        public AnimatorStateInfo(int shortNameHash, float length, float normalizedTime)
        {
            this.shortNameHash = shortNameHash;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand
    }

    public class Animator : Behaviour
    {
        private static readonly List<Animator> s_pendingEnters = new List<Animator>();
        private bool _enterPending;
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private readonly Dictionary<AvatarIKGoal, Vector3> _ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        private readonly Dictionary<AvatarIKGoal, float> _ikWeights = new Dictionary<AvatarIKGoal, float>();
        private float _stateStartTime;
        private float _stateStartNormalized;
        private float _lookAtWeight;
        private Vector3 _lookAtPosition;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool logWarnings { get; set; } = true;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public string currentStateName { get; private set; }

        public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;
        public void SetTrigger(string name) => SetBool(name, true);
        public void ResetTrigger(string name) => _bools[name] = false;

        /// <summary>
        /// In Unity, OnStateEnter runs only on a real transition and only for behaviours on the
        /// state entered. Here any change of a bool or trigger queues a call to every behaviour in
        /// the controller, on layer 0, and SetFloat queues nothing.
        /// </summary>
        public void SetBool(string name, bool value)
        {
            if (GetBool(name) != value)
            {
                QueueStateEnter();
            }
            _bools[name] = value;
        }
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentStateName = stateName;
            _stateStartTime = Time.time;
            _stateStartNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            QueueStateEnter();
        }

        private void QueueStateEnter()
        {
            if (!_enterPending)
            {
                _enterPending = true;
                s_pendingEnters.Add(this);
            }
        }

        // Called once a frame after Update, where Unity evaluates animators: behaviours see the state entered.
        internal static void UpdateAnimators()
        {
            Animator[] pending = s_pendingEnters.ToArray();
            s_pendingEnters.Clear();
            foreach (Animator animator in pending)
            {
                animator._enterPending = false;
                if (animator && animator.isActiveAndEnabled && animator.runtimeAnimatorController != null)
                {
                    AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                    foreach (StateMachineBehaviour behaviour in animator.runtimeAnimatorController.behaviours.ToArray())
                    {
                        behaviour.OnStateEnter(animator, info, 0);
                    }
                }
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = runtimeAnimatorController == null ? null
                : System.Array.Find(runtimeAnimatorController.animationClips, c => c != null && c.name == currentStateName);
            float length = clip != null && clip.length > 0f ? clip.length : 1f;
            float elapsed = (Time.time - _stateStartTime) * speed;
            // The hash comes from string.GetHashCode, not from Animator.StringToHash as in Unity,
            // so it will not match hashes made that way.
            int hash = currentStateName == null ? 0 : currentStateName.GetHashCode();
            return new AnimatorStateInfo(hash, length, _stateStartNormalized + elapsed / length);
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            if (runtimeAnimatorController == null)
            {
                return null;
            }
            foreach (StateMachineBehaviour behaviour in runtimeAnimatorController.behaviours)
            {
                if (behaviour is T match)
                {
                    return match;
                }
            }
            return null;
        }

        public void Rebind()
        {
            _bools.Clear();
            _floats.Clear();
            _ints.Clear();
            currentStateName = null;
            _stateStartTime = Time.time;
            _stateStartNormalized = 0f;
        }

        public void StopPlayback()
        {
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => _ikPositions[goal] = goalPosition;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => _ikWeights[goal] = value;
        public void SetLookAtPosition(Vector3 lookAtPosition) => _lookAtPosition = lookAtPosition;
        public void SetLookAtWeight(float weight) => _lookAtWeight = weight;
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate,
        BasedOnRenderers
    }

    [System.Serializable]
    public class AnimationState
    {
        private float _time;
        private float _stamp;
        private float _speed = 1f;
        private bool _enabled;

        public string name { get; }
        public AnimationClip clip { get; }
        public WrapMode wrapMode { get; set; }
        public float length => clip.length;

        internal AnimationState(string name, AnimationClip clip, WrapMode wrapMode)
        {
            this.name = name;
            this.clip = clip;
            this.wrapMode = wrapMode;
        }

        public bool enabled
        {
            get
            {
                if (_enabled && (wrapMode == WrapMode.Once || wrapMode == WrapMode.Default) && time >= length)
                {
                    _time = length;
                    _enabled = false;
                }
                return _enabled;
            }
            set
            {
                _time = time;
                _stamp = Time.time;
                _enabled = value;
            }
        }

        public float speed
        {
            get => _speed;
            set
            {
                _time = time;
                _stamp = Time.time;
                _speed = value;
            }
        }

        public float time
        {
            get
            {
                float t = _enabled ? _time + (Time.time - _stamp) * _speed : _time;
                return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong ? t : Mathf.Min(t, length);
            }
            set
            {
                _time = value;
                _stamp = Time.time;
            }
        }

        public float normalizedTime
        {
            get => length > 0f ? time / length : 0f;
            set => time = value * length;
        }
    }

    public class Animation : Behaviour
    {
        private readonly List<AnimationState> _states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; } = AnimationCullingType.AlwaysAnimate;
        public WrapMode wrapMode { get; set; } = WrapMode.Default;

        /// <summary>
        /// Unity returns null for a name with no state. This indexer instead makes and keeps a
        /// state, with a new clip of length 1 unless the name is the default clip's. So
        /// Play(string) returns true for any name, where Unity would return false.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state = _states.Find(s => s.name == name);
                if (state == null)
                {
                    AnimationClip stateClip = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
                    state = new AnimationState(name, stateClip, wrapMode);
                    _states.Add(state);
                }
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                return _states.Exists(s => s.enabled);
            }
        }

        public bool IsPlaying(string name) => _states.Exists(s => s.name == name && s.enabled);

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            Stop();
            AnimationState state = this[animation];
            state.time = 0f;
            state.enabled = true;
            return true;
        }

        /// <summary>
        /// Unity fades in over fadeLength. Here fadeLength is ignored and the animation starts at
        /// once, stopping all others.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f) => Play(animation);

        public void Stop()
        {
            foreach (AnimationState state in _states)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public class PlayableDirector : Behaviour
    {
        private double _time;
        private float _stamp;
        private bool _playing;

        /// <summary>
        /// In Unity duration is read-only and comes from the playable asset; here it is set
        /// directly. When reading state finds time at or past it, the director stops and rewinds to
        /// 0.
        /// </summary>
        public double duration { get; set; }

        public double time
        {
            get
            {
                double t = _playing ? _time + (Time.time - _stamp) : _time;
                return duration > 0 ? System.Math.Min(t, duration) : t;
            }
            set
            {
                _time = value;
                _stamp = Time.time;
            }
        }

        public PlayState state
        {
            get
            {
                if (_playing && time >= duration)
                {
                    Stop();
                }
                return _playing ? PlayState.Playing : PlayState.Paused;
            }
        }

        public void Play()
        {
            _stamp = Time.time;
            _playing = true;
        }

        public void Pause()
        {
            _time = time;
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _time = 0;
        }
    }
}
