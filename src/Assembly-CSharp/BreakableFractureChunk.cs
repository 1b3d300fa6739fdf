/*
 * One fragment of a fractured mesh, driven by a parent BreakableFractureFX. Before the break it is
 * hidden and kinematic, and the parent offsets it outward from its rest position through
 * UpdateFracture. Once dislodged it becomes a visible physics body that counts down a random
 * lifetime and flickers during the later part of it. It then reports to ParentFX and destroys
 * itself. Setup is guarded by a flag, so the parent and Start can both call it in either order.
 */
using UnityEngine;

public class BreakableFractureChunk : MonoBehaviour
{
    public Collider _collider;
    public Renderer _renderer;
    public Rigidbody _rigidbody;
    bool _flickerAnimation = true;
    float _flickerStartRatio = 0.5f;
    float _lifetime;
    float _lifetimeMax;
    const float LIFETIME_MIN = 0.8f;
    const float LIFETIME_MAX = 1.6f;
    const float FLICKER_INTERVAL_MIN = 0.5f;
    const float FLICKER_INTERVAL_MAX = 0.05f;
    const float FLICKER_DURATION = 0.02f;
    float _flickerTimer;
    bool _isFlickering;
    const float FRACTURE_RADIUS_MULTIPLY = 5f;
    Vector3 _startPosition;
    bool _dislodged;
    public bool Dislodged { get => _dislodged; }
    public BreakableFractureFX ParentFX { get; set; }
    float _hash;
    bool _setupComplete;
    private void Start() {
        Setup();
        // Puts the chunk back at the rest position recorded in Setup, undoing any fracture offset
        // applied before Start ran.
        transform.localPosition = _startPosition;
    }

    public void Setup() {
        if (_setupComplete) return;
        _setupComplete = true;
        // Per-instance seed for the shake offset, so neighbouring chunks jitter out of step.
        _hash = GetHashCode();
        _startPosition = transform.localPosition;
        SetPhysical(false);
        SetupLifetime(new Vector2(LIFETIME_MIN, LIFETIME_MAX), _flickerStartRatio);
        _flickerTimer = Random.Range(0, FLICKER_INTERVAL_MAX);
        SetVisible(false);
    }

    public void SetupLifetime(Vector2 lifetimeRange, float flickerRatio = 0.5f) {
        _lifetimeMax = Random.Range(lifetimeRange.x, lifetimeRange.y);
        _flickerStartRatio = flickerRatio;
    }

    public void UpdateDislodgedState(float deltaTime) {
        if(_dislodged) {
            // Flickering starts once the elapsed fraction of life reaches the start ratio; with
            // ratio 0.5 and a 1.2 s lifetime that is after 0.6 s.
            if (_flickerAnimation && _lifetime / _lifetimeMax >= _flickerStartRatio) {
                _flickerTimer += 1 * deltaTime;
                // The interval shrinks from 0.5 toward 0.05 as life runs out, so flicker speeds
                // up. Example: lifetime 0.6, ratio 0.5, max 1.2 gives t = 0.25 and an interval of
                // about 0.39 s.
                float flickerInterval = Mathf.Lerp(FLICKER_INTERVAL_MIN, FLICKER_INTERVAL_MAX, _lifetime * _flickerStartRatio / _lifetimeMax);
                // Alternates between hidden for 0.02 s and shown for the current interval,
                // resetting the timer at each switch.
                if (_isFlickering) {
                    _renderer.enabled = false;
                    if (_flickerTimer >= FLICKER_DURATION) {
                        _isFlickering = false;
                        _flickerTimer = 0;
                    }
                }
                else {
                    _renderer.enabled = true;
                    if (_flickerTimer >= flickerInterval) {
                        _isFlickering = true;
                        _flickerTimer = 0;
                    }
                }
            }

            _lifetime += 1 * deltaTime;
            if(_lifetime >= _lifetimeMax) {
                // The parent only queues the chunk here and removes it outside its loop, since the
                // chunk is reported from inside the parent's iteration of its active set.
                ParentFX.NotifyChunkDestroyed(this);
                Destroy(gameObject);
            }
        }
    }

   
    public void UpdateFracture(float fractureAmount, float decomposeRadius, float jitterAmount, float jitterDist, float jitterFreq) {
        float decomposeAmount = 1f;
        // Chunks farther from the centre move farther. Example: a chunk 0.25 from centre with
        // radius 0.5 gives 0.5, and a fracture amount of 0.03 then pushes it 0.03 × 0.5 × 5 =
        // 0.075 outward. A chunk at the origin has no direction and stays put.
        decomposeAmount = _startPosition.magnitude / decomposeRadius;
        Vector3 dir = _startPosition.normalized;
        Vector3 fracturePosition = _startPosition + dir * (fractureAmount * decomposeAmount * FRACTURE_RADIUS_MULTIPLY);
        // Off-screen chunks skip the shake calculation and keep their last position.
        if (_renderer.isVisible) {
            transform.localPosition = Utils.GetShakeOffsetPosition(fracturePosition, jitterDist, jitterFreq, jitterAmount, _hash);
        }
        
    }

    public void SetVisible(bool visible) {
        _renderer.enabled = visible;
        // Hiding also deactivates the whole GameObject, not just the renderer.
        gameObject.SetActive(visible);
    }

    public void SetPhysical(bool physical) {
        // Non-physical chunks are kinematic with no collider, so they can be placed by transform
        // without physics pushing back.
        _rigidbody.isKinematic = !physical;
        _collider.enabled = physical;
    }

    public void DislodgeChunk() {
        _dislodged = true;
        SetVisible(true);
        SetPhysical(true);
        _lifetime = 0;
    }

    /// <summary>
    /// Editor reset hook that fills the references from components on the same object.
    /// </summary>
    void Reset() {
        _collider = GetComponent<Collider>();
        _rigidbody = GetComponent<Rigidbody>();
        _renderer = GetComponent<Renderer>();
    }
}
