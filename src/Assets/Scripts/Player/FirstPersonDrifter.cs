/*
 * Each Update reapplies the stored body and camera rotations and reads move input. It then runs
 * exactly one of telefrag, zipline, ghost jump or normal movement, in that priority, and publishes
 * the pose to RM. Motion is kept as two velocities: _velocity from walking, gravity, jumps and
 * dashes, and _externalVelocity from pushes, which decays by drag; Move gets their sum. Move
 * sweeps the body with sphere casts, sliding along walls, then resolves the vertical part against
 * a ceiling or the ground with a step-up allowance. The public Force, Do, Stop and Telefrag
 * methods start or end abilities by setting flags, mostly clearing those of the abilities they
 * replace.
 */
using UnityEngine;

// The player's first-person movement: walking, gravity and grounding by physics casts, jumps,
// and the movement abilities the cards trigger (dash, stomp, flap, telefrag, zipline, ghost jump).
public class FirstPersonDrifter : MonoBehaviour
{
    /// <summary>
    /// Picks the movementModes entry that GetCurrentMovementMode returns; in MechBoost the boost
    /// multiplier is not applied on top.
    /// </summary>
    public enum MovementType
    {
        Human,
        MechWalk,
        MechBoost
    }

    public CapsuleCollider Capsule;
    public HeadBob headBob;
    public MouseLook mouseLookX;
    public MouseLook mouseLookY;
    public Transform m_cameraHolder;
    public Zipline _zipline;
    /// <summary>
    /// Matched by type first. When nothing matches, the first non-null entry is used; when the
    /// array is null or holds only nulls, a lazily built default mode is used.
    /// </summary>
    public DrifterMovementMode[] movementModes;
    /// <summary>
    /// -1 sets every bit, so by default the casts test all layers.
    /// </summary>
    public LayerMask collisionLayers = -1;

    /// <summary>
    /// Scales mode.moveAcceleration while airborne, so at 0.5 air steering takes twice as long.
    /// </summary>
    public float airAccelerationMultiplier = 0.5f;
    /// <summary>
    /// Each frame, external velocity loses drag × dt of its own length, so at 8 and 60 fps about
    /// 13% goes per frame; once drag × dt reaches 1, it is cleared in one frame.
    /// </summary>
    public float groundExternalDrag = 8f;
    public float airExternalDrag = 1f;
    public float boostSpeedMultiplier = 1.5f;
    /// <summary>
    /// Multiplies on top of the boost while _parryBoostTimer is positive, so both together give 1.5
    /// × 1.5 = 2.25 times mode speed.
    /// </summary>
    public float parryBoostMultiplier = 1.5f;
    public float parryBoostTime = 0.5f;
    public float moveStunTime = 0.1f;
    /// <summary>
    /// Seconds after leaving the ground during which a jump press still counts.
    /// </summary>
    public float coyoteTime = 0.1f;
    public float stompSpeed = 60f;
    public float telefragSpeed = 120f;
    public float telefragExitJump = 8f;
    public float ziplineSpeed = 40f;
    /// <summary>
    /// The zipline ends with an exit jump once the player is this close to its target.
    /// </summary>
    public float ziplineArriveDistance = 1.5f;
    public float ziplineExitJump = 10f;
    public float ghostJumpDuration = 1f;
    public int dashDamage = 1;

    /// <summary>
    /// Update copies m_motorRotation onto the body and m_cameraRotationY onto the camera holder
    /// every frame, so rotation must be changed through these fields; m_cameraRotationX is only
    /// seeded in Awake here.
    /// </summary>
    public Quaternion m_motorRotation = Quaternion.identity;
    public Quaternion m_cameraRotationX = Quaternion.identity;
    public Quaternion m_cameraRotationY = Quaternion.identity;

    /// <summary>
    /// Raised only for input jumps in UpdateMovement, never for ForceJump or ForceFlap.
    /// </summary>
    public event System.Action jumpAction;

    public Vector3 LocalMoveDirection { get { return _localMoveDirection; } }
    public Vector3 MovementVelocity { get { return _velocity; } }
    /// <summary>
    /// The sum that Move is given each frame; MovementVelocity leaves out the external part.
    /// </summary>
    public Vector3 Velocity { get { return _velocity + _externalVelocity; } }

    /// <summary>
    /// Gap kept between the body and what it touches; without it the next cast would start in
    /// contact, and CastSphere drops hits at zero distance.
    /// </summary>
    private const float SKIN = 0.02f;
    /// <summary>
    /// The lower body cast and the ground cast start this far above the capsule's bottom sphere, so
    /// edges below it are climbed by the ground snap instead of blocking the horizontal sweep.
    /// </summary>
    private const float STEP_OFFSET = 0.3f;
    /// <summary>
    /// Extra reach of the ground cast beyond this frame's fall and the step height.
    /// </summary>
    private const float GROUND_CHECK = 0.1f;

    private MovementType _movementType = MovementType.Human;
    private DrifterMovementMode _fallbackMode;
    private Vector3 _localMoveDirection;
    private Vector3 _velocity;
    private Vector3 _externalVelocity;
    /// <summary>
    /// While positive, external velocity keeps its full size; ForceJump can only lengthen it.
    /// </summary>
    private float _externalHoldTimer;
    /// <summary>
    /// Used only when above zero, so setting 0 returns to the mode's gravity.
    /// </summary>
    private float _gravityOverride;
    private bool _isGrounded;
    /// <summary>
    /// Reset to 0 on landing and grown by Time.deltaTime on each airborne Move; it is set past
    /// coyoteTime to forbid a late jump.
    /// </summary>
    private float _timeSinceGrounded;
    private bool _isBoosting;
    private bool _waitForJumpRelease;
    private bool _isDead;
    private float _moveStunTimer;
    private float _parryBoostTimer;

    private bool _isDashing;
    /// <summary>
    /// When false, a dash still moves the player, but GetIsDashing reports false and no dash damage
    /// is dealt.
    /// </summary>
    private bool _dashCounts;
    private float _dashTimer;
    private float _dashSpeed;
    private Vector3 _dashDirection;
    private Vector3 _dashEndVelocity;

    private bool _isStomping;

    private BaseDamageable _telefragTarget;
    private bool _isTelefragging;

    private bool _isZiplining;
    private Vector3 _ziplineTarget;
    private BaseDamageable _ziplineDamageable;

    private bool _isGhostJumping;
    private float _ghostJumpT;
    private float _ghostJumpSpeed;
    private float _ghostJumpHeight;
    private Vector3 _ghostJumpStart;
    private Vector3 _ghostJumpEnd;

    /// <summary>
    /// Shared by every CastSphere call; hits beyond 32 are not returned.
    /// </summary>
    private readonly RaycastHit[] _hits = new RaycastHit[32];

    private void Awake()
    {
        // Makes this drifter the one RM holds; a later instance's Awake would replace it.
        RM.drifter = this;
        if (Capsule == null)
        {
            Capsule = GetComponent<CapsuleCollider>();
        }
        // Seeding from the placed transform keeps the first Update from snapping the body to
        // identity rotation.
        m_motorRotation = transform.rotation;
        m_cameraRotationX = transform.rotation;
        if (m_cameraHolder != null)
        {
            m_cameraRotationY = m_cameraHolder.localRotation;
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // With a zero or negative step, such as at timeScale 0, nothing moves and RM's pose is
        // left as it was.
        if (dt <= 0f)
        {
            return;
        }

        transform.rotation = m_motorRotation;
        // Only a child holder is written, since setting localRotation on an unrelated object or on
        // the body itself would turn the wrong thing.
        if (m_cameraHolder != null && m_cameraHolder != transform && m_cameraHolder.IsChildOf(transform))
        {
            m_cameraHolder.localRotation = m_cameraRotationY;
        }

        ReadInput();

        // Only one update runs per frame, so during telefrag, zipline or ghost jump the normal
        // gravity, drag and jumping are suspended.
        if (_isTelefragging)
        {
            UpdateTelefrag(dt);
        }
        else if (_isZiplining)
        {
            UpdateZipline(dt);
        }
        else if (_isGhostJumping)
        {
            UpdateGhostJump(dt);
        }
        else
        {
            UpdateMovement(dt);
        }

        RM.playerPosition = transform.position;
        RM.playerRotation = transform.rotation;
    }

    private void ReadInput()
    {
        float h = 0f;
        float v = 0f;
        GameInput input = Singleton<GameInput>.Instance;
        // Move input reads as zero while input is refused, after death, or during a move stun.
        if (input != null && RM.GetAcceptInput() && !_isDead && _moveStunTimer <= 0f)
        {
            h = input.GetAxis(GameInput.GameActions.MoveHorizontal, GameInput.InputType.Game);
            v = input.GetAxis(GameInput.GameActions.MoveVertical, GameInput.InputType.Game);
        }
        // Keeps diagonals from being faster: (1, 0, 1) has length 1.414 and becomes (0.707, 0,
        // 0.707).
        _localMoveDirection = ClampMagnitude(new Vector3(h, 0f, v), 1f);

        // The flag clears once jump is released, so a jump held through
        // SetWaitForJumpRelease(true) does not fire until it is pressed anew.
        if (_waitForJumpRelease && (input == null || !input.GetButton(GameInput.GameActions.Jump, GameInput.InputType.Game)))
        {
            _waitForJumpRelease = false;
        }
    }

    private bool GetJumpPressed()
    {
        GameInput input = Singleton<GameInput>.Instance;
        return input != null && !_waitForJumpRelease && !_isDead && RM.GetAcceptInput()
            && input.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Game);
    }

    private void UpdateMovement(float dt)
    {
        DrifterMovementMode mode = GetCurrentMovementMode();
        // Both timers keep running down, into negatives, even while dashing or stomping; only
        // their sign is tested.
        _moveStunTimer -= dt;
        _parryBoostTimer -= dt;

        if (_isDashing)
        {
            _dashTimer -= dt;
            // Dash velocity is reimposed every frame, so gravity and steering have no effect until
            // the timer runs out.
            _velocity = _dashDirection * _dashSpeed;
            if (_dashTimer <= 0f)
            {
                _isDashing = false;
                // The caller's end velocity replaces the dash velocity on the last frame; dash
                // speed does not carry over.
                _velocity = _dashEndVelocity;
            }
        }
        else if (_isStomping)
        {
            _velocity = Vector3.down * stompSpeed;
            // External pushes are wiped on every stomp frame so the fall stays straight down.
            _externalVelocity = Vector3.zero;
        }
        else
        {
            float speed = mode.moveSpeed;
            if (_isBoosting && mode.type != MovementType.MechBoost)
            {
                speed *= boostSpeedMultiplier;
            }
            if (_parryBoostTimer > 0f)
            {
                speed *= parryBoostMultiplier;
            }
            Vector3 wish = transform.TransformDirection(_localMoveDirection) * speed;
            Vector3 horizontal = new Vector3(_velocity.x, 0f, _velocity.z);
            float accel = mode.moveAcceleration * (_isGrounded ? 1f : airAccelerationMultiplier);
            // Example with the default mode: an acceleration of 80 toward a speed of 10 reaches
            // full speed from rest in 10 / 80 = 0.125 s on the ground, or 0.25 s in the air.
            horizontal = Vector3.MoveTowards(horizontal, wish, accel * dt);
            if (mode.moveSpeedMax > 0f)
            {
                // The cap is at least the current speed, so boosts are not cut. Surplus carried
                // from a dash or AddVelocity beyond both is removed at once instead of being
                // decelerated.
                horizontal = ClampMagnitude(horizontal, Mathf.Max(mode.moveSpeedMax, speed));
            }
            _velocity.x = horizontal.x;
            _velocity.z = horizontal.z;

            float gravity = _gravityOverride > 0f ? _gravityOverride : mode.gravity;
            if (!_isGrounded)
            {
                _velocity.y -= gravity * dt;
            }
            else if (_velocity.y < 0f)
            {
                _velocity.y = 0f;
            }

            // A ground or coyote jump sets vertical speed instead of adding to it.
            if (GetJumpPressed() && (_isGrounded || _timeSinceGrounded <= coyoteTime))
            {
                _velocity.y = mode.jumpSpeed;
                _isGrounded = false;
                // Pushes the counter past the window (0.1 + 1 = 1.1 s by default), so an airborne
                // spell allows only one coyote jump.
                _timeSinceGrounded = coyoteTime + 1f;
                jumpAction?.Invoke();
            }
        }

        // The hold timer runs down every frame; drag only applies once it is at or below zero.
        _externalHoldTimer -= dt;
        if (_externalHoldTimer <= 0f)
        {
            float drag = _isGrounded ? groundExternalDrag : airExternalDrag;
            _externalVelocity = Vector3.MoveTowards(_externalVelocity, Vector3.zero, _externalVelocity.magnitude * drag * dt);
        }

        Move(Velocity * dt);

        // A stomp ends on the first grounded frame after the move and triggers the mech's stomp
        // ability when one is registered.
        if (_isStomping && _isGrounded)
        {
            _isStomping = false;
            _velocity = Vector3.zero;
            if (RM.mechController != null)
            {
                RM.mechController.DoStompAbility();
            }
        }
    }

    private void Move(Vector3 delta)
    {
        // Horizontal and vertical motion are resolved separately, horizontal first.
        Vector3 horizontal = new Vector3(delta.x, 0f, delta.z);
        // At most two sweeps are made, one for a first wall and one for a second wall at a corner;
        // motion left after that is dropped.
        for (int i = 0; i < 2 && horizontal.sqrMagnitude > 1e-8f; i++)
        {
            float dist = horizontal.magnitude;
            Vector3 dir = horizontal / dist;
            if (!CastBody(dir, dist, out RaycastHit hit))
            {
                transform.position += horizontal;
                break;
            }
            // Example: a hit at 0.5 moves the body 0.48, and the remaining 0.52 is projected onto
            // the wall plane.
            float travel = Mathf.Max(0f, hit.distance - SKIN);
            transform.position += dir * travel;
            // The normal is flattened so that sloped surfaces only stop horizontal motion; a
            // straight-up normal normalizes to zero and removes nothing.
            Vector3 normal = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
            horizontal = dir * (dist - travel);
            horizontal -= normal * Vector3.Dot(horizontal, normal);
            // Only velocity pointing into the wall is removed (Min with 0), so motion away from it
            // or along it is kept.
            _velocity -= normal * Mathf.Min(0f, Vector3.Dot(_velocity, normal));
            _externalVelocity -= normal * Mathf.Min(0f, Vector3.Dot(_externalVelocity, normal));
        }

        float radius = GetRadius();
        float half = GetCurrentMovementMode().height * 0.5f;
        // Upward moves never check the ground: they stop at a ceiling, cut upward speed there and
        // always leave the player airborne.
        if (delta.y > 0f)
        {
            Vector3 top = transform.position + Vector3.up * (half - radius);
            if (CastSphere(top, radius, Vector3.up, delta.y + SKIN, out RaycastHit hit))
            {
                transform.position += Vector3.up * Mathf.Max(0f, hit.distance - SKIN);
                _velocity.y = Mathf.Min(_velocity.y, 0f);
                _externalVelocity.y = Mathf.Min(_externalVelocity.y, 0f);
            }
            else
            {
                transform.position += Vector3.up * delta.y;
            }
            SetGrounded(false);
            return;
        }

        float down = -delta.y;
        // Example: falling 0.5 this frame gives a cast of 0.3 + 0.5 + 0.1 = 0.9 from a sphere
        // raised 0.3.
        Vector3 bottom = transform.position - Vector3.up * (half - radius - STEP_OFFSET);
        float castDistance = STEP_OFFSET + down + GROUND_CHECK;
        // Ground counts only when its normal's y is above 0.5, so slopes steeper than 60 degrees
        // are rejected. A grounded player uses the full reach to snap down slopes and small drops;
        // an airborne one must find the hit within this frame's fall plus SKIN.
        if (CastSphere(bottom, radius, Vector3.down, castDistance, out RaycastHit groundHit) && groundHit.normal.y > 0.5f
            && (_isGrounded || groundHit.distance <= STEP_OFFSET + down + SKIN))
        {
            // Leaves the bottom sphere SKIN above the hit; a hit closer than STEP_OFFSET moves the
            // body up (a hit at 0.1 lifts it 0.22), which is how steps are climbed.
            transform.position += Vector3.down * (groundHit.distance - STEP_OFFSET - SKIN);
            if (_velocity.y < 0f)
            {
                _velocity.y = 0f;
            }
            if (_externalVelocity.y < 0f)
            {
                _externalVelocity.y = 0f;
            }
            SetGrounded(true);
        }
        else
        {
            // With no ground in reach, the full fall is taken.
            transform.position += Vector3.down * down;
            SetGrounded(false);
        }
    }

    private void SetGrounded(bool grounded)
    {
        // A landing is recorded only on the change from airborne to grounded.
        if (grounded && !_isGrounded && RM.ghostRecorder != null)
        {
            RM.ghostRecorder.RecordLand();
        }
        _timeSinceGrounded = grounded ? 0f : _timeSinceGrounded + Time.deltaTime;
        _isGrounded = grounded;
    }

    private bool CastBody(Vector3 dir, float distance, out RaycastHit hit)
    {
        float radius = GetRadius();
        float half = GetCurrentMovementMode().height * 0.5f;
        // The low sphere is raised by the step height and the high one sits at the top; Max keeps
        // both at the centre when the capsule is too short for those offsets.
        Vector3 low = transform.position - Vector3.up * Mathf.Max(0f, half - radius - STEP_OFFSET);
        Vector3 high = transform.position + Vector3.up * Mathf.Max(0f, half - radius);
        bool lowHit = CastSphere(low, radius * 0.95f, dir, distance + SKIN, out RaycastHit a);
        bool highHit = CastSphere(high, radius * 0.95f, dir, distance + SKIN, out RaycastHit b);
        // The nearer of the two hits wins; when only one sphere hits, that hit is used.
        hit = lowHit && (!highHit || a.distance <= b.distance) ? a : b;
        return lowHit || highHit;
    }

    private bool CastSphere(Vector3 origin, float radius, Vector3 dir, float distance, out RaycastHit best)
    {
        best = default(RaycastHit);
        bool found = false;
        int count = Physics.SphereCastNonAlloc(origin, radius, dir, _hits, distance, collisionLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count && i < _hits.Length; i++)
        {
            Collider c = _hits[i].collider;
            // Skips hits without a collider, triggers, hits at zero distance (shapes overlapping
            // at the start) and the player's own colliders, then keeps the nearest hit.
            if (c == null || c.isTrigger || _hits[i].distance <= 0f || c.transform.IsChildOf(transform))
            {
                continue;
            }
            if (!found || _hits[i].distance < best.distance)
            {
                best = _hits[i];
                found = true;
            }
        }
        return found;
    }

    private static Vector3 ClampMagnitude(Vector3 v, float max)
    {
        float magnitude = v.magnitude;
        // Zero vectors and vectors within max are returned unchanged; float.MaxValue as max never
        // clamps.
        return magnitude > max && magnitude > 0f ? v * (max / magnitude) : v;
    }

    private float GetRadius()
    {
        // The capsule's radius wins when there is a capsule; SetMovementType keeps it in step with
        // the mode.
        return Capsule != null ? Capsule.radius : GetCurrentMovementMode().radius;
    }

    private void UpdateTelefrag(float dt)
    {
        // A target that has become null, including a destroyed Unity object, cancels the telefrag
        // with no end callback to it.
        if (_telefragTarget == null)
        {
            CancelTelefrag();
            return;
        }
        Vector3 target = _telefragTarget.transform.position;
        // Moves straight at the target with no casts, since the capsule is off: 120 × 0.016 = 1.92
        // units a frame.
        transform.position = Vector3.MoveTowards(transform.position, target, telefragSpeed * dt);
        // Arrival means being within 0.1 units (0.01 squared).
        if ((transform.position - target).sqrMagnitude > 0.01f)
        {
            return;
        }

        BaseDamageable damageable = _telefragTarget;
        // State is cleared before the target's callbacks so that they see the player no longer
        // telefragging.
        EndTelefrag();
        damageable.OnTelefragEnd();
        if (damageable.GetIsAlive())
        {
            // Damage is the target's current health, never below 1, so the hit finishes it.
            damageable.OnHit(target, Mathf.Max(1, damageable.CurrentHealth));
        }
        ForceJump(telefragExitJump);
    }

    private void EndTelefrag()
    {
        _isTelefragging = false;
        _telefragTarget = null;
        if (Capsule != null)
        {
            Capsule.enabled = true;
        }
    }

    private void UpdateZipline(float dt)
    {
        // A dead anchor breaks the line: Zipline.OnBreak runs, speed is kept in full, and the
        // broken flag stuns movement.
        if (_ziplineDamageable != null && !_ziplineDamageable.GetIsAlive())
        {
            if (_zipline != null)
            {
                _zipline.OnBreak();
            }
            StopZipline(false, 1f, float.MaxValue, true);
            return;
        }
        Vector3 toTarget = _ziplineTarget - transform.position;
        // Arrival ends the ride with the exit jump added to upward speed.
        if (toTarget.magnitude <= ziplineArriveDistance)
        {
            StopZipline(true, 1f, float.MaxValue, false);
            return;
        }
        _velocity = toTarget.normalized * ziplineSpeed;
        _externalVelocity = Vector3.zero;
        Vector3 before = transform.position;
        Move(_velocity * dt);
        // Moving under 0.001 units in a frame, as when blocked by geometry, ends the ride without
        // a jump.
        if ((transform.position - before).sqrMagnitude < 1e-6f)
        {
            StopZipline(false, 1f, float.MaxValue, false);
        }
    }

    private void UpdateGhostJump(float dt)
    {
        // Progress per second is speedMultiplier / ghostJumpDuration, so 1 and 1 s take one
        // second; the 0.01 floor avoids dividing by zero.
        _ghostJumpT = Mathf.Clamp01(_ghostJumpT + dt * _ghostJumpSpeed / Mathf.Max(0.01f, ghostJumpDuration));
        Vector3 feet = GhostJump.Parabola(_ghostJumpStart, _ghostJumpEnd, _ghostJumpHeight, _ghostJumpT);
        // Parabola gives a feet position, so the body centre is raised by half the height; no
        // collision is tested along the arc.
        transform.position = feet + Vector3.up * (GetCurrentMovementMode().height * 0.5f);
        if (_ghostJumpT >= 1f)
        {
            _isGhostJumping = false;
            // The jump ends with zero movement velocity, so no momentum carries out of it.
            _velocity = Vector3.zero;
        }
    }

    public DrifterMovementMode GetCurrentMovementMode()
    {
        if (movementModes != null)
        {
            for (int i = 0; i < movementModes.Length; i++)
            {
                if (movementModes[i] != null && movementModes[i].type == _movementType)
                {
                    return movementModes[i];
                }
            }
            for (int i = 0; i < movementModes.Length; i++)
            {
                if (movementModes[i] != null)
                {
                    return movementModes[i];
                }
            }
        }
        if (_fallbackMode == null)
        {
            // Built once and reused; the fields not set here keep DrifterMovementMode's defaults.
            _fallbackMode = new DrifterMovementMode
            {
                type = MovementType.Human,
                moveSpeed = 10f,
                moveAcceleration = 80f,
                gravity = 30f,
                jumpSpeed = 10f
            };
        }
        return _fallbackMode;
    }

    public void SetMovementType(MovementType type)
    {
        _movementType = type;
        DrifterMovementMode mode = GetCurrentMovementMode();
        if (Capsule != null)
        {
            // The capsule takes the new mode's size at once; nothing checks that it fits where the
            // player stands.
            Capsule.height = mode.height;
            Capsule.radius = mode.radius;
        }
    }

    public void SetBoost(bool on)
    {
        _isBoosting = on;
    }

    public void SetGravityOverride(float gravity)
    {
        _gravityOverride = gravity;
    }

    public void SetWaitForJumpRelease(bool wait)
    {
        _waitForJumpRelease = wait;
    }

    public Vector3 GetFeetPosition()
    {
        return transform.position - Vector3.up * (GetCurrentMovementMode().height * 0.5f);
    }

    public bool GetIsGrounded()
    {
        return _isGrounded;
    }

    public bool GetIsMovingInSpace()
    {
        Vector3 v = Velocity;
        // Only horizontal speed counts, and only above 0.1 units per second (0.01 squared).
        return v.x * v.x + v.z * v.z > 0.01f;
    }

    public bool GetIsDashing()
    {
        return _isDashing && _dashCounts;
    }

    public bool GetIsStomping()
    {
        return _isStomping;
    }

    public bool GetIsTelefragging()
    {
        return _isTelefragging;
    }

    public void AddVelocity(Vector3 velocity)
    {
        // Upward additions unground the player, so gravity and air control apply from the next
        // frame.
        _velocity += velocity;
        if (velocity.y > 0f)
        {
            SetGrounded(false);
        }
    }

    public void AddExternalVelocity(Vector3 velocity)
    {
        _externalVelocity += velocity;
        if (velocity.y > 0f)
        {
            SetGrounded(false);
        }
    }

    public void ForceZeroVelocity()
    {
        _velocity = Vector3.zero;
        _externalVelocity = Vector3.zero;
    }

    public void ForceJump(float jumpVelocity, bool addToUpwardVelocity = false, bool cancelAbilities = false, float externalHoldTime = 0f)
    {
        if (cancelAbilities)
        {
            _isDashing = false;
            _isStomping = false;
        }
        // With addToUpwardVelocity, downward speed is dropped before adding: falling at -5 with 8
        // gives 8, while rising at 3 gives 11.
        _velocity.y = addToUpwardVelocity ? Mathf.Max(_velocity.y, 0f) + jumpVelocity : jumpVelocity;
        // The hold can only be lengthened; it keeps external velocity from decaying for that time.
        _externalHoldTimer = Mathf.Max(_externalHoldTimer, externalHoldTime);
        SetGrounded(false);
        // Blocks a coyote jump right after a forced jump.
        _timeSinceGrounded = coyoteTime + 1f;
    }

    public void ForceFlap(float flapVelocity)
    {
        _isStomping = false;
        // Like an additive jump, but it also ends a stomp and never touches the hold timer.
        _velocity.y = Mathf.Max(_velocity.y, 0f) + flapVelocity;
        SetGrounded(false);
        _timeSinceGrounded = coyoteTime + 1f;
    }

    public void ForceDash(float speed, float time, Vector3 direction, Vector3 endVelocity, bool countsAsDash = true)
    {
        _isStomping = false;
        _isDashing = true;
        _dashCounts = countsAsDash;
        _dashSpeed = speed;
        _dashTimer = time;
        // A zero direction normalizes to zero, giving a dash that stands still for its time.
        _dashDirection = direction.normalized;
        _dashEndVelocity = endVelocity;
        // Clearing external velocity makes the dash path exactly direction × speed.
        _externalVelocity = Vector3.zero;
    }

    public void ForceStomp()
    {
        _isDashing = false;
        _isStomping = true;
    }

    public void MoveStun()
    {
        ForceZeroVelocity();
        _isDashing = false;
        _isStomping = false;
        // Also cancels dash and stomp; move input is ignored for moveStunTime.
        _moveStunTimer = moveStunTime;
    }

    public void OnParry()
    {
        _parryBoostTimer = parryBoostTime;
    }

    public void OnMovementHitDamageable(BaseDamageable damageable)
    {
        if (damageable == null || !damageable.GetIsAlive())
        {
            return;
        }
        if (GetIsDashing())
        {
            // Deals damage only while a counting dash is in progress.
            damageable.OnHit(damageable.transform.position, dashDamage, BaseDamageable.DamageSource.Dash);
        }
    }

    public void OnPlayerDie()
    {
        // Nothing in this class clears _isDead, so input and jumps stay off for this component's
        // life.
        _isDead = true;
        CancelTelefrag();
        // A multiplier and cap of 0 leave zero velocity on leaving a zipline.
        StopZipline(false, 0f, 0f, false);
        _isDashing = false;
        _isStomping = false;
        _isGhostJumping = false;
        ForceZeroVelocity();
    }

    public void Teleport(Vector3 position, bool noBlink = false)
    {
        CancelTelefrag();
        StopZipline(false, 1f, float.MaxValue, false);
        _isGhostJumping = false;
        _isDashing = false;
        _isStomping = false;
        transform.position = position;
        // RM's position is updated at once instead of waiting for the next Update.
        RM.playerPosition = position;
        if (!noBlink)
        {
            // Without noBlink, the player also loses velocity and is stunned briefly.
            MoveStun();
        }
    }

    public void Telefrag(BaseDamageable target)
    {
        if (target == null)
        {
            return;
        }
        StopZipline(false, 1f, float.MaxValue, false);
        _isDashing = false;
        _isStomping = false;
        _isGhostJumping = false;
        _telefragTarget = target;
        _isTelefragging = true;
        ForceZeroVelocity();
        if (Capsule != null)
        {
            // With the capsule off, the player passes through geometry on the way to the target.
            Capsule.enabled = false;
        }
        target.OnTelefragStart();
    }

    public void CancelTelefrag()
    {
        // Returning when not telefragging keeps OnTelefragEnd from firing twice.
        if (!_isTelefragging)
        {
            return;
        }
        BaseDamageable target = _telefragTarget;
        EndTelefrag();
        if (target != null)
        {
            target.OnTelefragEnd();
        }
    }

    public void DoZipline(Vector3 from, MechController.ZiplinePoint point)
    {
        // An invalid point starts nothing and leaves the current ability running.
        if (!point.hasValidPoint)
        {
            return;
        }
        CancelTelefrag();
        _isDashing = false;
        _isStomping = false;
        _isGhostJumping = false;
        _isZiplining = true;
        _ziplineTarget = point.point;
        _ziplineDamageable = point.damageable;
        if (_zipline != null)
        {
            _zipline.SetZipline(true, true, point.point, point.point - from);
        }
    }

    public void StopZipline(bool exitJump, float exitVelocityMultiplier, float maxExitSpeed, bool broken)
    {
        if (!_isZiplining)
        {
            return;
        }
        _isZiplining = false;
        _ziplineDamageable = null;
        // Speed is scaled, then capped; a multiplier of 1 with float.MaxValue keeps it as is.
        _velocity = ClampMagnitude(_velocity * exitVelocityMultiplier, maxExitSpeed);
        if (exitJump)
        {
            ForceJump(ziplineExitJump, true);
        }
        if (broken)
        {
            MoveStun();
        }
        if (_zipline != null)
        {
            _zipline.SetZipline(false, false, Vector3.zero, Vector3.zero);
        }
    }

    public void DoGhostJump(Vector3 end, float height, float speedMultiplier)
    {
        CancelTelefrag();
        StopZipline(false, 1f, float.MaxValue, false);
        _isDashing = false;
        _isStomping = false;
        _isGhostJumping = true;
        _ghostJumpT = 0f;
        // The arc starts at the current feet, so end is expected as a feet position too.
        _ghostJumpStart = GetFeetPosition();
        _ghostJumpEnd = end;
        _ghostJumpHeight = height;
        _ghostJumpSpeed = speedMultiplier;
    }
}
