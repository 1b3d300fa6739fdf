/*
 * Swaps a whole mesh for a set of BreakableFractureChunk pieces and drives them from the managed
 * update loop. While intact, a fracture amount above float.Epsilon hides the whole mesh, shows the
 * chunks and pushes them outward with jitter on each update. Explode breaks it once: it detaches
 * from its parent, dislodges every chunk with an explosion impulse and optional lifetime
 * overrides, and hides, destroys or plays the listed break objects. Chunks that expire call
 * NotifyChunkDestroyed and are taken out of the active set between iterations.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakableFractureFX : MonoBehaviour, IManagedUpdateBehaviour
{
    [Range(0, 1)]
    [SerializeField]float _fractureAmount;
    public float _fractureDistance = 0.03f;
    public float _fractureRadius = 0.5f;
    public GameObject _wholeMesh;
    public BreakableFractureChunk[] _chunks;
    HashSet<BreakableFractureChunk> _activeChunks = new HashSet<BreakableFractureChunk>();
    /// <summary>
    /// Removal is deferred through this set because chunks report their destruction while
    /// _activeChunks is being enumerated, and a HashSet cannot be modified during enumeration.
    /// </summary>
    HashSet<BreakableFractureChunk> _chunksToRemove = new HashSet<BreakableFractureChunk>();
    public float _jitterDist = 1.0f;
    public float _jitterFreq = 1.0f;
    [Range (0,1)]
    public float _jitterAmount;
    bool _broken;
    public GameObject[] _hideOnBreak;
    public Object[] _destroyOnBreak;
    public ParticleSystem _particlesOnBreak;

    bool _performUpdateFracture;

    [Tooltip("If these values are positive, override the randomized range of lifetime values for chunks. X = min lifetime, Y = max lifetime")]
    public Vector2 chunkLifetimeRangeOverride = new Vector2(-1, -1);

    [Tooltip("If this value is over 0, begin the flicker at this particular percent through the chunks lifetime.")]
    [Range(0, 1)]
    public float chunkFlickerStartRatioOverride;

    public float FractureAmount {
        get => _fractureAmount;
        set {            
            _fractureAmount = value;
            var originalFXState = _performUpdateFracture;
            _performUpdateFracture = _fractureAmount > float.Epsilon;   //Cache this to avoid needless property gets (and conditional loops in sub components)
            // The mesh swap runs only when the amount crosses the zero threshold, not on every
            // assignment.
            if (_performUpdateFracture != originalFXState) {
                SetSingleMeshVisible(!_performUpdateFracture);
            }
        }
    }

    const int CHUNK_SKIP_COUNT = 2;

    void Start() {
        // Rebuilt from the serialized array; duplicate entries collapse into one.
        _activeChunks = new HashSet<BreakableFractureChunk>(_chunks);
        _performUpdateFracture = _fractureAmount > float.Epsilon;
        _wholeMesh.SetActive(!_performUpdateFracture);
        foreach (var chunk in _activeChunks) {
            chunk.ParentFX = this;
            chunk.Setup();
            chunk.SetVisible(_performUpdateFracture);
        }
    }

    void OnEnable() {
        UpdateManager.SubscribeToUpdate(this);
    }

    void OnDisable() {
        UpdateManager.UnsubscribeFromUpdate(this);
    }

    public void OnUpdate(float deltaTime) {
        // Clearing both before and after the chunk loop drops chunks destroyed during this update
        // and any reported from outside it.
        ClearDestroyedChunks();

        // After the break, fracture offsets stop and only dislodged chunks advance their lifetime.
        if (_broken) {
            foreach (var chunk in _activeChunks) {
                if (chunk.Dislodged) {
                    chunk.UpdateDislodgedState(deltaTime);
                }
            }
        }
        else if(_performUpdateFracture) {
            foreach (var chunk in _activeChunks) {
                // The offset distance passed down is the amount scaled by _fractureDistance, so a
                // full amount of 1 with the default 0.03 gives 0.03.
                chunk.UpdateFracture(_fractureAmount * _fractureDistance, _fractureRadius, _jitterAmount, _jitterDist, _jitterFreq);
            }
        }

        ClearDestroyedChunks();
    }

    void ClearDestroyedChunks() {
        if(_chunksToRemove.Count > 0) {
            foreach (var chunk in _chunksToRemove) {
                _activeChunks.Remove(chunk);
            }

            _chunksToRemove.Clear();
        }
        
    }

    public void NotifyChunkDestroyed(BreakableFractureChunk chunk) {
        _chunksToRemove.Add(chunk);
    }

    public void ExplodeDefault() {
        Explode(15, transform.position, 20, 5);
    }

    public void Explode(float explosionForce, Vector3 explosionOrigin, float explosionRadius, float upModifier) {
        // Repeat calls are ignored, so the impulse and break effects happen only once.
        if (_broken)
            return;

        // Unparented so later movement or destruction of the former parent no longer carries the
        // pieces with it.
        transform.SetParent(null);
        _broken = true;
        SetSingleMeshVisible(false);
        
        int chunkCount = _chunks.Length;
        // Iterates the serialized array rather than the active set, so every assigned chunk is
        // dislodged.
        for (int i = 0; i < chunkCount; i+= 1) {
            var chunk = _chunks[i];
            chunk.DislodgeChunk();

            // The lifetime override is used only when both bounds are zero or more. A flicker
            // ratio of zero or less falls back to 0.5, and larger values are clamped to 1. It is
            // applied after DislodgeChunk, so it replaces the maximum lifetime while the elapsed
            // lifetime stays at 0.
            if(chunkLifetimeRangeOverride.x >= 0 && chunkLifetimeRangeOverride.y >= 0) {
                if (chunkFlickerStartRatioOverride > 0) {
                    chunk.SetupLifetime(chunkLifetimeRangeOverride, Mathf.Clamp01(chunkFlickerStartRatioOverride));
                }
                else {
                    chunk.SetupLifetime(chunkLifetimeRangeOverride, 0.5f);
                }               
            }
            
            // VelocityChange ignores each chunk's mass, so small and large chunks get the same
            // speed at equal distance.
            chunk._rigidbody.AddExplosionForce(explosionForce, explosionOrigin, explosionRadius, upModifier, ForceMode.VelocityChange);
        }
        
        for (int i = 0; i < _hideOnBreak.Length; i++) {
            _hideOnBreak[i].SetActive(false);
        }

        for (int i = 0; i < _destroyOnBreak.Length; i++) {
            Destroy(_destroyOnBreak[i]);
        }

        if(_particlesOnBreak != null) {
            _particlesOnBreak.Play();
        }
    }

    void SetSingleMeshVisible(bool singleMesh) {
        _wholeMesh.SetActive(singleMesh);
        foreach(var chunk in _activeChunks) {
            chunk.SetVisible(!singleMesh);
        }
    }
}
