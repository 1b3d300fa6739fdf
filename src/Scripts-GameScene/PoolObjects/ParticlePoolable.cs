/*
 * Returns a pooled particle effect to ObjectPool once it has finished. OnSpawn starts the system
 * with an optional lifetime. Update despawns the object once the system and its children are no
 * longer alive, or once the lifetime has run out. SetLoop applies one loop setting to the root and
 * every cached child system.
 */
using UnityEngine;

public class ParticlePoolable : MonoBehaviour
{
    public ParticleSystem _particles;

    //we're assuming only the renderer npt the movers is within a child object
    [SerializeField]
    [HideInInspector]
    ParticleSystem[] _childParticles;

    bool _spawned;

    float _lifetimeTimer;

    public void SetLoop(bool loop)
    {
        _particles.SetLoop(loop);
        for (int i = 0; i < _childParticles.Length; i++)
        {
            _childParticles[i].SetLoop(loop);
        }
    }
    /// <summary>
    /// The default infinite lifetime leaves despawning to the particles dying out.
    /// </summary>
    public void OnSpawn(float lifetime = Mathf.Infinity)
    {
        SetLifetime(lifetime);
        _spawned = true;
        _particles.Play();
    }

    public void SetLifetime(float newLifetime)
    {
        _lifetimeTimer = newLifetime;
    }
    private void Update()
    {
        if(_spawned)
        {
            if(!_particles.IsAlive(withChildren:true) || _lifetimeTimer <= 0f)
            {
                // Clearing the flag first makes the despawn happen once per spawn.
                _spawned = false;
                ObjectPool.Despawn(gameObject);
                return;
            }
        }
        // For example, after OnSpawn(2), if the particles are still alive, the effect despawns on
        // the first frame after two seconds have passed.
        _lifetimeTimer -= Time.deltaTime * 1f;
    }

    private void Reset()
    {
        _particles = GetComponent<ParticleSystem>();
    }

    private void OnValidate()
    {
        _childParticles = GetComponentsInChildren<ParticleSystem>();
    }
}
