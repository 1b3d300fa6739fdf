// Stand-in for UnityEngine's ParticleSystem: nothing is drawn, but play state, pauses and emitted particles
// (until their lifetime ends) are kept and read back; a playing system's particles fly along its forward as far
// as speed x lifetime carry them, and the first collider they reach gets a collision event each fixed step.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; }
        public Vector3 normal { get; }

        internal ParticleCollisionEvent(Vector3 intersection, Vector3 normal)
        {
            this.intersection = intersection;
            this.normal = normal;
        }
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool loop { get => _system._loop; set => _system._loop = value; }
            public float duration { get => _system._duration; set => _system._duration = value; }
            public Color startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        private bool _loop = true;
        private float _duration = 5f;
        /// <summary>
        /// Particles exist here only after Emit adds them, and each one just counts down its
        /// lifetime. Playing spawns nothing, unlike Unity, whose emission module keeps spawning
        /// particles while the system plays.
        /// </summary>
        private float _startLifetime = 5f;
        private float _startSpeed = 5f;
        private Color _startColor = Color.white;
        private bool _playing;
        private bool _paused;
        private float _playTime;
        private float _pausedAt;
        private readonly List<float> _particleDeaths = new List<float>();
        private readonly List<KeyValuePair<GameObject, ParticleCollisionEvent>> _collisions = new List<KeyValuePair<GameObject, ParticleCollisionEvent>>();

        public MainModule main => new MainModule(this);

        private float Now => _paused ? _pausedAt : Time.time;

        public float time => _playing ? Now - _playTime : 0f;

        public bool isPlaying => _playing && !_paused && (_loop || time < _duration);
        public bool isPaused => _playing && _paused;

        public int particleCount
        {
            get
            {
                float now = Now;
                _particleDeaths.RemoveAll(death => death <= now);
                return _particleDeaths.Count;
            }
        }

        private List<ParticleSystem> Targets(bool withChildren)
        {
            var result = new List<ParticleSystem> { this };
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (child != this)
                    {
                        result.Add(child);
                    }
                }
            }
            return result;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                if (system._paused)
                {
                    float pausedFor = Time.time - system._pausedAt;
                    system._playTime += pausedFor;
                    for (int i = 0; i < system._particleDeaths.Count; i++)
                    {
                        system._particleDeaths[i] += pausedFor;
                    }
                    system._paused = false;
                }
                else if (!system.isPlaying)
                {
                    system._playTime = Time.time;
                }
                system._playing = true;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                if (!system._paused)
                {
                    system._pausedAt = Time.time;
                    system._paused = true;
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                if (system._paused)
                {
                    system.Play(false);
                }
                system._playing = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                system._particleDeaths.Clear();
                system._collisions.Clear();
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _particleDeaths.Add(Now + _startLifetime);
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Targets(withChildren))
            {
                if (system.isPlaying || system.particleCount > 0)
                {
                    return true;
                }
            }
            return false;
        }

        // The particles of each playing system that have reached a collider: OnParticleCollision goes to the
        // system's object with the collider's, and to the collider's object with the system's.
        internal static void Collide()
        {
            foreach (ParticleSystem system in FindObjectsOfType<ParticleSystem>())
            {
                system._collisions.Clear();
                Transform t = system.transform;
                if (!system.isPlaying || !Physics.Raycast(t.position, t.forward, out RaycastHit hit, system._startSpeed * system._startLifetime, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                GameObject other = hit.collider.gameObject;
                system._collisions.Add(new KeyValuePair<GameObject, ParticleCollisionEvent>(other, new ParticleCollisionEvent(hit.point, hit.normal)));
                system.gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
                other.SendMessage("OnParticleCollision", system.gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }

        public int GetSafeCollisionEventSize() => _collisions.Count;

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            foreach (var pair in _collisions)
            {
                if (pair.Key == go)
                {
                    collisionEvents.Add(pair.Value);
                }
            }
            return collisionEvents.Count;
        }
    }
}
