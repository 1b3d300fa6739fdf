/*
 * Moves pooled projectiles by hand under kinematic physics, detects hits with sphere casts,
 * bounces them off world geometry, and either deals bullet damage or explodes. Each fixed step,
 * OnFixedUpdate runs UpdateProjectile, which applies gravity and drag, casts ahead for
 * damageables, then for world surfaces, then for other projectiles to parry, and only then moves
 * the Rigidbody; UpdateTime then advances the lifetime clock. Hits pass from OnCollide to
 * OnProjectileHit, which picks OnBulletHit or OnExplode by hit type. Setup makes the Rigidbody
 * kinematic and caches the projectile layer mask. OnSpawn resets per-flight state because pooled
 * instances are reused, and OnDespawn hands the object back to the pool.
 */
using System;
using System.Collections.Generic;
using ClockStone;
using UnityEngine;

public class ProjectileBase : BaseDamageable, IManagedFixedUpdateBehaviour
{
    public bool canBeParryedByPlayerProjectile = true;

    // BASESTATS
    public float _lifetime = 5f;
    /// <summary>
    /// True from OnSpawn until the first bullet hit, explosion or despawn; OnBulletHit and
    /// OnExplode do nothing while it is false, so a projectile deals damage at most once per
    /// flight.
    /// </summary>
    private bool _isAlive ;
    /// <summary>
    /// Set by AfterHitBehavior: the projectile stays frozen at the hit point and dissolves until
    /// the temporary lifetime runs out, then UpdateTime despawns it instead of calling
    /// OnEndLifetime.
    /// </summary>
    private bool _isInHitDecayMode;
    private float _lifetimeTimer;
    /// <summary>
    /// Positive ids get their hits recorded by the ghost recorder in OnProjectileHit; zero or
    /// negative ids are not recorded.
    /// </summary>
    private int _bulletId;

    [Header("Projectile")]
    public HitType _hitType;
    public DamageTarget _damageTarget;
    /// <summary>
    /// Holds the spawn-time target so that OnSpawn can undo the switch to Damageable that OnParry
    /// makes.
    /// </summary>
    private DamageTarget _initialDamageTarget;
    public bool destroysOtherProjectiles = false;
    [Tooltip("This is used for the boss's projectiles. It allows them to destroy damageables that can otherwise not be destroyed, like for example by the player.")]
    public bool destroysManualBreakables = false;
    public bool ignoreBombHits = false;

    /// <summary>
    /// The explicit values are what the enum stores; the code compares them only by name.
    /// </summary>
    public enum DamageTarget
    {
        Damageable = 10,
        Player = 20,
        DamageableAndPlayer = 30
    }

    public enum HitType
    {
        Bullet = 10,
        Explosion = 20
    }

    /// <summary>
    /// Reusable description of one contact: collider, point, normal and an optional damageable that
    /// can be supplied directly.
    /// </summary>
    public class ProjectileHit
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        /// <summary>
        /// Only set explicitly through the four-argument constructor or the setter; otherwise the
        /// getter looks up the damageable from the collider.
        /// </summary>
        private BaseDamageable damageable;

        // Property to get the damageable component if not already set
        public BaseDamageable Damageable
        {
            get
            {
                // An explicitly set damageable wins; otherwise GetComponent runs on every access,
                // so callers that read Damageable several times repeat the lookup.
                if (damageable != null)
                    return damageable;

                // Retrieve the damageable from the collider
                return collider != null ? collider.gameObject.GetComponent<BaseDamageable>() : null;
            }
            set
            {
                damageable = value;
            }
        }

        public ProjectileHit() { }

        public ProjectileHit(Collider c)
        {
            collider = c;
        }

        public ProjectileHit(RaycastHit hit)
        {
            collider = hit.collider;
            point = hit.point;
            normal = hit.normal;
        }

        /// <summary>
        /// Uses only the first contact point of the collision for point and normal.
        /// </summary>
        public ProjectileHit(Collision hit)
        {
            collider = hit.collider;
            point = hit.GetContact(0).point;
            normal = hit.GetContact(0).normal;
        }

        public ProjectileHit(Collider c, Vector3 p, Vector3 n, BaseDamageable d)
        {
            collider = c;
            point = p;
            normal = n;
            damageable = d;
        }

        /// <summary>
        /// Clears first so a damageable cached from an earlier hit does not carry over to the new
        /// collider.
        /// </summary>
        public void SetHit(RaycastHit hit)
        {
            ClearHit();
            collider = hit.collider;
            point = hit.point;
            normal = hit.normal;
        }

        public void ClearHit()
        {
            collider = null;
            point = default;
            normal = default;
            damageable = null;
        }

        /// <summary>
        /// Decides a player hit by the collider's tag alone.
        /// </summary>
        public bool HitPlayer()
        {
            return collider != null && collider.gameObject.CompareTag("Player");
        }

        //debug
        public override string ToString()
        {
            return $"Collider: {(collider ? collider.name : "none")}, " +
                $"Point: {point.ToString()}, " +
                $"Normal: {normal.ToString()}, " +
                $"Damageable: {(damageable != null ? damageable.name : "none")}, " +
                $"HitPlayer: {HitPlayer().ToString()}";
        }
    }
    /// <summary>
    /// Sorts sphere-cast hits nearest first. A hit whose distance is zero compares equal to
    /// everything instead of being ordered.
    /// </summary>
    private class RayCastDistanceComparer : Comparer<RaycastHit>
    {
        public override int Compare(RaycastHit x, RaycastHit y)
        {
            if (x.distance != 0)
                return x.distance.CompareTo(y.distance);
            return 0;
        }
    }
    /// <summary>
    /// One shared instance, so sorting in UpdateProjectile allocates no comparer.
    /// </summary>
    private static readonly RayCastDistanceComparer rayCastDistanceComparer = new RayCastDistanceComparer();

    public bool IsProjectileAlive => _isAlive;

    public void SetId(int id)
    {
        _bulletId = id;
    }

    public int GetId()
    {
        return _bulletId;
    }

    public float LifetimeTimer => _lifetimeTimer; // this is not projectile flight time, use GS.UnscaledTime for that

    /// <summary>
    /// Fraction of the current lifetime used up, clamped to 0..1; after a hit,
    /// SetNewTemporaryLifetime shortens the denominator, so progress restarts at 0 for the decay
    /// phase.
    /// </summary>
    public float LifeProgress => Mathf.Clamp01(_lifetimeTimer / _currentLifetime);

    private float _currentLifetime;
    public int _explosionDamage = 2;
    /// <summary>
    /// -1 means no override; OnParry sets it to base damage times the parry multiplier and OnSpawn
    /// resets it.
    /// </summary>
    private int _explosionDamageOverride = -1;
    public float _explosionRadius = 5f;
    public bool fromMimic = false;
    /// <summary>
    /// Negative means no override; when it is zero or more, it replaces the damage dealt to walls
    /// and barricades.
    /// </summary>
    public int _breakableDamageOverride = -1;

    /// <summary>
    /// For example, _explosionDamage 2 after a parry with multiplier 3 gives an override of 6, so
    /// ExplosionDamage returns 6 until the next OnSpawn.
    /// </summary>
    public int ExplosionDamage => _explosionDamageOverride >= 0 ? _explosionDamageOverride : _explosionDamage;

    public LayerMask _explosionLayerMask;
    /// <summary>
    /// Used for both the damageable and the world sphere casts, and for the thin bounce raycast.
    /// </summary>
    public LayerMask _collisionLayerMask;
    /// <summary>
    /// Filled in Setup with the "Projectile" layer and used only by the parry raycast.
    /// </summary>
    private LayerMask _projectileLayerMask;

    // Movement
    [Header("Movement")]
    public float _collisionRadiusWorld = 0.1f;
    /// <summary>
    /// Larger radius used for the first sphere cast, which looks for damageables and the player;
    /// the world radius is used only for the second cast.
    /// </summary>
    public float _collisionRadiusDamageable = 1f;
    /// <summary>
    /// When the bounce count reaches this, the next world contact ends the flight with
    /// OnProjectileHit instead of reflecting.
    /// </summary>
    public int _maxBounces = 5;
    private int _numBounces;
    /// <summary>
    /// Buffer for explosion overlap queries; the non-alloc query returns at most 100 colliders, so
    /// any beyond that are ignored.
    /// </summary>
    private Collider[] _overlapSphereColliderHits = new Collider[100];
    private Vector3 _velocity = Vector3.zero;
    public Vector3 Velocity { get => _velocity; set => _velocity = value; }
    /// <summary>
    /// Given in local space; OnSpawn turns it by the spawn rotation, so (0,0,40) becomes 40 units
    /// per second along the spawn forward.
    /// </summary>
    public Vector3 _initialVelocity = Vector3.forward;
    /// <summary>
    /// Colliders that OnCollide skips entirely, set through SetCollidersToIgnore.
    /// </summary>
    private Collider[] _ignoreColliders;
    public float _gravity = 0f;
    /// <summary>
    /// Per-step divisor factor in UpdateProjectileVelocity; 0 leaves speed untouched.
    /// </summary>
    public float _drag = 1f;
    /// <summary>
    /// Applied once per bounce in Reflect: speed is divided by 1 + _bounceDrag, so 1 halves the
    /// speed on each bounce.
    /// </summary>
    public float _bounceDrag = 1f;
    public bool _explosionPushesPlayer = true;
    /// <summary>
    /// Largest push given to the player by ExplodePlayer; it falls off only in the outer 1% of the
    /// radius.
    /// </summary>
    public float _explosionPlayerForceMax = 20f;

    // Camera Spawn
    public Vector3 _spawnCameraOffset = Vector3.zero;

    // Visual Offset
    public Transform _projectileModelHolder;
    /// <summary>
    /// Local offset of the model holder at spawn; it eases back to zero over
    /// VISUAL_OFFSET_DECAY_TIME so the model starts offset from the collider and then lines up with
    /// it.
    /// </summary>
    public Vector3 _visualOffset = Vector3.zero;
    private const float VISUAL_OFFSET_DECAY_TIME = 0.25f;
    /// <summary>
    /// Time since spawn used by the visual-offset easing; ForceVisualOffsetAmount can move it to
    /// any point of the decay.
    /// </summary>
    private float _visualOffsetTimer = 0f;

    public float VisualOffsetTimer => _visualOffsetTimer;

    // Sfx
    public string _ambientSFX = "";
    /// <summary>
    /// Created on the first spawn and replayed on later spawns, so a pooled projectile keeps one
    /// ambient audio object.
    /// </summary>
    private AudioObject _ambientAudioObject;

    // Trail
    private TrailRenderer[] _trailRenderers;

    // Cache
    private Rigidbody _r;
    /// <summary>
    /// Lazily cached; the Unity bool check also re-fetches the component if the cached one was
    /// destroyed.
    /// </summary>
    public Rigidbody _Rigidbody { get { if (_r) return _r; _r = GetComponent<Rigidbody>(); return _r; } }
    private SphereCollider _c;
    public SphereCollider ProjectileCollider { get { if (_c != null) return _c; _c = GetComponent<SphereCollider>(); return _c; } }
    /// <summary>
    /// Spawn origin before the camera offset; it is passed to the player as the damage source
    /// position.
    /// </summary>
    private Vector3 _initialPosition;

    /// <summary>
    /// Set by CreateProjectile after OnSpawn; used to ask the weapon to destroy sibling projectiles
    /// after a successful hit.
    /// </summary>
    private ProjectileWeapon _parentProjectileWeapon;

    private bool _setup;

    /// <summary>
    /// Set after a hit so UpdateProjectile stops integrating and moving; OnSpawn clears it.
    /// </summary>
    [HideInInspector]
    public bool _freezeMovement = false;

    // Helpers
    private RaycastHit[] sphereCastResults = new RaycastHit[5];
    /// <summary>
    /// Single instance reused by every cast in UpdateProjectile, so each step allocates no hit
    /// objects.
    /// </summary>
    private ProjectileHit projectileHit = new ProjectileHit();
    
    /// <summary>
    /// These two player dot-product thresholds are not read by any method shown here.
    /// </summary>
    private const float PLAYER_JUMP_DIRECTION_MIN_DOT_PRODUCT = -0.8f;
    private const float PLAYER_BUMP_DIRECTION_MIN_DOT_PRODUCT = 0f;
    /// <summary>
    /// Scales the horizontal parts of the direction in ExplodePlayer.
    /// </summary>
    private const float PLAYER_HORIZONTAL_MODIFIER = 0.55f;
    /// <summary>
    /// Decay durations after a hit; AfterHitBehavior picks the 0.25 s one for projectiles spawned
    /// to target the player and the 1.25 s one for the rest.
    /// </summary>
    private const float PROJECTILE_HIT_LIFETIME = 0.25f;
    private const float PROJECTILE_HIT_PLAYER_LIFETIME = 1.25f;

    private void OnReset()
    {
        _trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
    }

    /// <summary>
    /// Turns off the damageable feedback (health bar, scale and flash on hit) that does not suit
    /// projectiles, and fills the trail cache if OnReset has not already done so.
    /// </summary>
    public override void Setup()
    {
        ShowHealthBar = false;
        scaleOnHit = false;
        flashOnHit = false;
        if (_trailRenderers == null)
        {
            _trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
        }
        _initialDamageTarget = _damageTarget;
        // Kinematic so the body follows MovePosition and is not moved by the physics solver; all
        // motion comes from _velocity.
        _Rigidbody.isKinematic = true;
        _Rigidbody.interpolation = RigidbodyInterpolation.None;
        CurrentHealth = maxHealth;
        // Must run before UpdateProjectile can detect other projectiles, because the mask is empty
        // until Setup.
        _projectileLayerMask = LayerMask.GetMask("Projectile");
        _setup = true;
    }

    /// <summary>
    /// Movement runs before the lifetime check, so on the step that the lifetime expires the
    /// projectile still moves once.
    /// </summary>
    public virtual void OnFixedUpdate(float fixedDeltaTime)
    {
        UpdateProjectile(fixedDeltaTime);
        UpdateTime(fixedDeltaTime);
    }

    /// <summary>
    /// Runs only while alive or decaying. The expiry check comes before the timer advances, so
    /// ending takes effect on the step after the timer reaches the lifetime.
    /// </summary>
    public virtual void UpdateTime(float deltaTime)
    {
        if (_isAlive || _isInHitDecayMode)
        {
            // Expiry in flight becomes a hit at the current position through OnEndLifetime; expiry
            // during decay despawns.
            if (_lifetimeTimer >= _currentLifetime)
            {
                if (_isInHitDecayMode)
                    OnDespawn();
                else
                    OnEndLifetime();
            }

            _lifetimeTimer += 1 * deltaTime;

            _visualOffsetTimer += 1 * deltaTime;
            // The input starts at 1 and drops below 0 after 0.25 s, for example 0.5 at 0.125 s;
            // SetVisualOffsetAmount clamps it, so the offset ends at exactly zero.
            SetVisualOffsetAmount(TorvaBexEasing.EaseInExpo(0f, 1f, 1 - (_visualOffsetTimer / VISUAL_OFFSET_DECAY_TIME)));

            if (_isInHitDecayMode)
            {
                // Dissolve goes from 0 to 1 over the temporary decay lifetime, eased out.
                SetMaterialPropertyFloat(shaderIDDissolve, TorvaBexEasing.EaseOutExpo(0f, 1f, _lifetimeTimer / _currentLifetime));
            }
        }
    }

    /// <summary>
    /// Uses Time.deltaTime rather than the delta passed to UpdateProjectile.
    /// </summary>
    public virtual void UpdateProjectileVelocity()
    {
        // Gravity only acts on the vertical velocity component.
        _velocity.y -= _gravity * Time.deltaTime;

        // Drag divides each component instead of subtracting; with _drag 1 and a 0.02 s step,
        // every component is divided by 1.02 per step, so the velocity never flips sign.
        _velocity.x /= 1 + (_drag * Time.deltaTime);
        _velocity.y /= 1 + (_drag * Time.deltaTime);
        _velocity.z /= 1 + (_drag * Time.deltaTime);
    }

    /// <summary>
    /// Scratch state kept as fields so the per-step casts allocate nothing.
    /// </summary>
    private bool hitDamageable = false;
    private Ray r = new Ray();
    private RaycastHit hit;
    /// <summary>
    /// Order matters: damageables are tested before walls so a target in front of a wall is hit
    /// first, and the freeze check after the casts stops a projectile that just hit from being
    /// moved.
    /// </summary>
    public virtual void UpdateProjectile(float deltaTime)
    {
        if (!_freezeMovement)
        {
            UpdateProjectileVelocity();
            hitDamageable = false;

            // The ray direction is the raw velocity, so its length is the speed; the cast distance
            // is the distance travelled this step.
            r.origin = transform.position;
            r.direction = _velocity;
            Vector3 dis = _velocity * deltaTime;
            float dif = dis.magnitude;

            // throw sphereCast to collide with damageables
            var hitCount = Physics.SphereCastNonAlloc(r.origin, _collisionRadiusDamageable, r.direction, sphereCastResults, dif, _collisionLayerMask, QueryTriggerInteraction.Ignore);

            // The world test is nested under this branch, so it runs only when the wide damageable
            // cast found something.
            if (hitCount > 0)
            {
                // The result buffer holds five entries, so at most the first five hits returned
                // are considered, now sorted nearest first.
                Array.Sort(sphereCastResults, 0, hitCount, rayCastDistanceComparer);

                for (int i = 0; i < hitCount; i++)
                {
                    // Sphere casts report a zero point for colliders that already overlap the
                    // start sphere, so the projectile's position is used in that case.
                    projectileHit.SetHit(sphereCastResults[i]);
                    //if sphecast doesnt hit anything, related to the position being offset with _spawnCameraOffset
                    //dont really know why but sphere cast can give some vectors zero values
                    if (projectileHit.point == Vector3.zero)
                    {
                        projectileHit.point = transform.position;
                    }
                    // Stops at the first hit that counts as a damageable or the player.
                    hitDamageable = OnCollide(projectileHit, true);
                    if (hitDamageable)
                        break;
                }

                if (!hitDamageable)
                {
                    // For projectiles aimed at damageables, the world test is re-run with the
                    // thinner world radius. For other targets, the wide cast's results are reused
                    // as they are.
                    if (_damageTarget == DamageTarget.Damageable) // cannot destroy only projectiles, also careful the re-updating may have potential to check for projectiles
                    {
                        // hitCount can drop to zero here, which skips the bounce below.
                        hitCount = Physics.SphereCastNonAlloc(r.origin, _collisionRadiusWorld, r.direction, sphereCastResults, dif, _collisionLayerMask, QueryTriggerInteraction.Ignore);
                    }
                    if (hitCount > 0)
                    {
                        RaycastHit currentHit = sphereCastResults[0];

                        // While bounces remain, a thin ray hit is preferred over the sphere-cast
                        // hit, giving the surface point and normal along the actual path for the
                        // reflection.
                        if (_numBounces < _maxBounces && Physics.Raycast(r, out hit, dif, _collisionLayerMask, QueryTriggerInteraction.Ignore))
                        {
                            currentHit = hit;
                        }
                        projectileHit.SetHit(currentHit);
                        //if sphecast doesnt hit anything, related to the position being offset with _spawnCameraOffset
                        //dont really know why but sphere cast can give some vectors zero values
                        if (projectileHit.point == Vector3.zero)
                        {
                            projectileHit.point = transform.position;
                        }
                        // Passing false makes OnCollide count a bounce and either reflect or end
                        // the flight.
                        hitDamageable = OnCollide(projectileHit, false);
                    }
                }
            }

            // check if hitting a projectile
            if (destroysOtherProjectiles && Physics.Raycast(r, out hit, dif, _projectileLayerMask, QueryTriggerInteraction.Ignore))
            {
                // Debug ray in blue marks where a projectile was struck.
                Debug.DrawRay(hit.point, hit.normal, Color.blue, 5f);
                projectileHit.SetHit(hit);
                if (projectileHit.point == Vector3.zero)
                {
                    projectileHit.point = transform.position;
                }
                // Only other live projectiles that allow parrying are affected, and they take this
                // projectile's current damage.
                ProjectileBase projectileBase = projectileHit.Damageable.GetComponent<ProjectileBase>();
                if (projectileBase && projectileBase.IsProjectileAlive && projectileBase.canBeParryedByPlayerProjectile)
                {
                    projectileHit.Damageable.OnHit(hit.point, ExplosionDamage, DamageSource.Unknown);
                    RM.exploder.BulletParry(projectileHit.Damageable.transform.position);
                    AudioController.Play("ENEMY_PROJECTILE_PARRY", projectileHit.Damageable.transform.position);
                    // The player only gets the parry speed boost when the global setting is on.
                    if (GS.bulletParrySpeedBoost){
                        RM.drifter.OnParry();
                    }
                }
            }
            // OnCollide may have called AfterHitBehavior, which freezes the projectile at the hit
            // point; returning here keeps MovePosition from pulling it away from there.
            if (_freezeMovement) return;
            // Apply Movement
            if (!hitDamageable)
            {
                // Skipped on a damageable hit. After a world bounce, Reflect has already turned
                // the velocity, so the move follows the new direction.
                _Rigidbody.MovePosition(transform.position + (_velocity * deltaTime));
            }
            if (_projectileModelHolder != null)
            {
                // Points the model along the current velocity; with zero velocity it looks at its
                // own position.
                _projectileModelHolder.LookAt(transform.position + _velocity);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribing on enable and unsubscribing on disable ties the fixed updates to the pool's
        // activate and deactivate.
        UpdateManager.SubscribeToFixedUpdate(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UpdateManager.UnsubscribeFromFixedUpdate(this);
    }

    public virtual void OnEndLifetime()
    {
        // A hit with no collider and no damageable: bullets just play the impact and decay, and
        // explosive ones explode where they are.
        OnProjectileHit(new ProjectileHit(null, transform.position, -transform.forward, null));
    }

    /// <summary>
    /// Returns true only for a damageable or player hit, which stops the caller's loop and skips
    /// movement. World contacts return false even when they end the flight.
    /// </summary>
    public virtual bool OnCollide(ProjectileHit hit, bool testDamageable)
    {
        bool result;
        //Ignore certain colliders on spawn, so the projectile can't hit the player on spawn
        if (_ignoreColliders != null && _ignoreColliders.Length > 0)
        {
            // A collider on the ignore list cancels the hit outright, before any bounce counting.
            for (int i = 0; i < _ignoreColliders.Length; i++)
            {
                if (hit.collider == _ignoreColliders[i])
                {
                    return false;
                }
            }
        }
        result = false;
        if (testDamageable)
        {
            bool hitDamageable = hit.Damageable != null;

            // Forcefields get extra checks before they count as a hit.
            if (hitDamageable && hit.Damageable.GetDamageableType() == DamageableType.Forcefield)
            {
                // Projectiles aimed at damageables pass through a forcefield while its weapon
                // reports the player in range.
                if (_damageTarget == DamageTarget.Damageable)
                {
                    // Assumes the forcefield damageable has a parent transform.
                    ForcefieldWeapon forcefieldWeapon = hit.Damageable.transform.parent.GetComponent<ForcefieldWeapon>();
                    if (forcefieldWeapon != null && forcefieldWeapon.GetIsPlayerInRange())
                    {
                        // The dot test below ignores a hit when the projectile moves away from the
                        // forcefield's centre: at (0,0,1) from it, moving +z, the dot is positive
                        // and the hit is skipped.
                        return false;
                    }
                }

                // collider is square and we only want the front mesh to be the projectile target
                if (Vector3.Dot(_velocity.normalized, (transform.position - hit.Damageable.transform.position).normalized) > 0)
                    return false;
            }

            // Any damageable counts as a hit here, whatever the damage target; OnBulletHit then
            // decides whether damage is applied.
            if (hitDamageable || hit.HitPlayer())
            {
                OnProjectileHit(hit);
                result = true;
            }
        }
        else
        {
            _numBounces += 1;

            // With _maxBounces 5, contacts one to four reflect and the fifth ends the flight.
            if (_numBounces >= _maxBounces)
            {
                OnProjectileHit(hit);
            }
            else
            {
                Reflect(hit, _bounceDrag);
                AudioController.Play("IMPACT_PROJECTILE_BOUNCE", transform.position);
            }
        }
        return result;
    }

    /// <summary>
    /// Parries aimed within about 53 degrees of straight back along the flight path reverse the
    /// projectile; wider ones redirect it.
    /// </summary>
    private float _ParryReflectMinDotProduct = .6f;
    private bool _parryed= false;
    public bool Parryed
    {
        get { return _parryed; } 
    }
    /// <summary>
    /// Example: a parry direction exactly opposite the velocity gives a dot of 1, which is at least
    /// 0.6, so Reverse is used; a sideways parry gives 0 and Redirect is used.
    /// </summary>
    public virtual void OnParry(Vector3 direction, float speedMod, int damageMultiplier)
    {
        _parryed = true;

        AudioController.Play("ENEMY_HIT_CRITICAL");
        if (Vector3.Dot(-direction.normalized, _velocity.normalized) < _ParryReflectMinDotProduct)
        {
            Redirect(direction, speedMod);
        }
        else
        {
            Reverse(speedMod);
        }

        // A parried projectile from then on damages only damageables until its next spawn.
        _damageTarget = DamageTarget.Damageable;
        _explosionDamageOverride = _explosionDamage * damageMultiplier;
    }

    public bool GetWasParryed()
    {
        return _parryed;
    }

    /// <summary>
    /// Flips and scales the velocity, and resets bounces so the returned projectile gets its full
    /// bounce budget.
    /// </summary>
    private void Reverse(float speedMod)
    {
        _velocity = -_velocity;
        _velocity *= speedMod;
        _numBounces = 0;
    }

    /// <summary>
    /// Keeps the current speed and takes the new direction, then applies the speed factor; for
    /// example speed 20 with speedMod 1.5 gives 30.
    /// </summary>
    private void Redirect(Vector3 direction, float speedMod)
    {
        float speed = _velocity.magnitude;
        _velocity = direction.normalized * speed;
        _velocity *= speedMod;
        _numBounces = 0;
    }

    /// <summary>
    /// Reflects about the hit normal, then divides each component by 1 + drag.
    /// </summary>
    private void Reflect(ProjectileHit hit, float drag)
    {
        Debug.DrawRay(hit.point, hit.normal, Color.yellow, 3f);
        _velocity = Vector3.Reflect(_velocity, hit.normal);
        _velocity.x /= 1 + drag;
        _velocity.y /= 1 + drag;
        _velocity.z /= 1 + drag;
    }

    /// <summary>
    /// Every projectile end, whether by collision, lifetime or death, goes through here, so ghost
    /// recording and hit-type dispatch happen in one place.
    /// </summary>
    public virtual void OnProjectileHit(ProjectileHit hit)
    {
        if(_bulletId > 0)
        {
            RM.ghostRecorder.RecordBulletHit(_bulletId, transform.position);
        }
        switch (_hitType)
        {
            case HitType.Bullet:
                OnBulletHit(hit);
                break;

            case HitType.Explosion:
                OnExplode(hit);
                break;
        }
    }

    /// <summary>
    /// Damage depends on what was hit and on the current damage target; every path then ends in
    /// AfterHitBehavior, which freezes and decays the projectile.
    /// </summary>
    public virtual void OnBulletHit(ProjectileHit hit)
    {
        if (_isAlive)
        {
            // Do Damage
            bool playImpactBullet = true;
            // The impact effect plays on every live hit, including lifetime expiry.
            RM.exploder.BulletImpact(hit.normal, hit.point);
            // Damageables
            if (hit.Damageable != null && (_damageTarget == DamageTarget.Damageable || _damageTarget == DamageTarget.DamageableAndPlayer))
            {
                // Do damage
                int damageToApply = ExplosionDamage;

                // Walls and barricades take the breakable override if one is set. With
                // destroysManualBreakables they take the Breakable manual path, which can also
                // clear sibling projectiles.
                if (hit.Damageable.GetDamageableType() == DamageableType.Wall || hit.Damageable.GetDamageableType() == DamageableType.Barricade)
                {
                    if (_breakableDamageOverride >= 0)
                    {
                        damageToApply = _breakableDamageOverride;
                    }
                    if (destroysManualBreakables)
                    {
                        Breakable breakable = hit.Damageable.GetComponent<Breakable>();
                        if (breakable != null)
                        {
                            if(breakable.OnHitManual(hit.point, damageToApply))
                            {
                                if(_parentProjectileWeapon != null)
                                {
                                    _parentProjectileWeapon.TryDestroySiblingProjectiles(this);
                                }
                            }
                        }
                    }
                    else
                    {
                        hit.Damageable.OnHit(hit.point, damageToApply, DamageSource.Unknown);
                    }
                }
                else if (hit.Damageable.GetDamageableType() == DamageableType.CrystalForcefield)
                {
                    BreakableCrystal breakableCrystal= hit.Damageable.GetComponent<BreakableCrystal>();
                    // Damage goes to the crystal's linked forcefield if there is one, otherwise to
                    // the crystal.
                    if (breakableCrystal._forcefield != null)
                    {
                        breakableCrystal._forcefield.OnHit(hit.point, damageToApply, DamageSource.Unknown);
                    }
                    else
                    {
                        hit.Damageable.OnHit(hit.point, damageToApply, DamageSource.Unknown);
                    }
                }
                else
                {
                    // OnHit's result gates both the parry achievement and sibling clearing, so
                    // hits that the target rejects trigger neither.
                    bool damagableHit = hit.Damageable.OnHit(hit.point, damageToApply, DamageSource.Unknown);
                    //achievement for perfect bullet
                    if (damagableHit&&_parryed)
                    {
                        // Saves only the first time the flag turns on, but syncs the platform
                        // achievement on every parried kill.
                        if (!GameDataManager.saveData.playerAchievementData.parry)
                        {
                            GameDataManager.saveData.playerAchievementData.parry = true;
                            GameDataManager.SaveGame();
                        }
                        Achievements.SyncParryAchievement(true);
                    }

                    if (damagableHit && _parentProjectileWeapon != null)
                    {
                        _parentProjectileWeapon.TryDestroySiblingProjectiles(this);
                    }
                }

                // An empty HitSFX falls back to the generic enemy sound, and only for enemy
                // damageables.
                if (hit.Damageable.HitSFX != "")
                    AudioController.Play(hit.Damageable.HitSFX, hit.point);
                else if (hit.Damageable.GetDamageableType() == DamageableType.Enemy)
                    AudioController.Play("ENEMY_HIT");

                // Damageable hits play their own sound instead of the generic bullet impact.
                playImpactBullet = false;
            }
            else if(hit.Damageable != null&&_damageTarget == DamageTarget.Player)
            {
                // Projectiles aimed at the player register a zero-damage hit on forcefields, so
                // the forcefield reacts without being damaged.
                if (hit.Damageable.GetDamageableType() == DamageableType.Forcefield)
                {
                    hit.Damageable.OnHit(hit.point, 0, DamageSource.Unknown);
                }
            }
            // Player hit
            else if (hit.HitPlayer())
            {
                // The player branch is only reached when no damageable was found on the collider.
                if (_damageTarget == DamageTarget.Player || _damageTarget == DamageTarget.DamageableAndPlayer)
                {
                    if (fromMimic)
                    {
                        if (!GameDataManager.saveData.playerAchievementData.mimicDeath)
                        {
                            GameDataManager.saveData.playerAchievementData.mimicDeath = true;
                            GameDataManager.SaveGame();
                        }
                        Achievements.SyncMimicAchievement(true);
                    }
                    // The spawn origin, not the hit point, is given to the player as the damage
                    // source.
                    RM.mechController.OnHit(ExplosionDamage, _initialPosition);
                }
            }

            if (playImpactBullet)
                AudioController.Play("IMPACT_BULLET_GENERIC", hit.point);

            AfterHitBehavior(hit);
        }
    }

    public void ForceVisualOffsetAmount(float t)
    {
        // t from 0 to 1 maps to 0..0.25 s of the decay, so t = 1 leaves the model at its final
        // position and 0 starts it fully offset.
        _visualOffsetTimer = Mathf.Lerp(0f, VISUAL_OFFSET_DECAY_TIME, t);
    }

    private void SetVisualOffsetAmount(float t)
    {
        // Assumes the model holder is assigned; the clamp turns the easing's overshoot past the
        // decay time into zero offset.
        _projectileModelHolder.localPosition = Vector3.Lerp(Vector3.zero, _visualOffset, Mathf.Clamp01(t));
    }

    /// <summary>
    /// Freezes the projectile at the contact point and starts the decay countdown; UpdateTime
    /// despawns it once this shorter lifetime ends.
    /// </summary>
    public virtual void AfterHitBehavior(ProjectileHit hit)
    {
        _isAlive = false;
        transform.position = hit.point;
        _freezeMovement = true;

        _isInHitDecayMode = true;
        // Resetting the timer starts the dissolve from 0.
        SetNewTemporaryLifetime(_initialDamageTarget == DamageTarget.Player ? PROJECTILE_HIT_LIFETIME : PROJECTILE_HIT_PLAYER_LIFETIME, true);
        
    }

    /// <summary>
    /// The explosion centres on the projectile's position, not on the contact point in the hit.
    /// </summary>
    public virtual void OnExplode(ProjectileHit hit)
    {
        if (_isAlive)
        {
            _isAlive = false;
            ExplodeFX();
            Explode(_overlapSphereColliderHits, transform.position, _explosionRadius, ExplosionDamage, _explosionLayerMask, _damageTarget, gameObject);
            if (_explosionPushesPlayer)
                ExplodePlayer(transform.position, _explosionRadius, _explosionPlayerForceMax);
            // Explosions skip the decay phase and go straight back to the pool.
            OnDespawn();
        }
    }

    /// <summary>
    /// Losing all health ends the projectile like a lifetime expiry at its current position.
    /// </summary>
    public override void Die(DamageSource damageSource = DamageSource.Unknown)
    {
        OnProjectileHit(new ProjectileHit(null, transform.position, -transform.forward, null));
    }

    public virtual void ExplodeFX()
    {
        // The visual bomb is half the damage radius.
        RM.exploder.ExplodeBomb(transform.position, _explosionRadius * 0.5f);
        AudioController.Play("EXPLOSION_LARGE", transform.position);
    }

    /// <summary>
    /// Also changes the denominator of LifeProgress and the dissolve curve.
    /// </summary>
    public virtual void SetNewTemporaryLifetime(float newLifetime, bool resetCurrentTimer)
    {
        _lifetimeTimer = resetCurrentTimer ? 0 : _lifetimeTimer;

        _currentLifetime = newLifetime;
    }

    /// <summary>
    /// Brings a pooled instance back to a fresh flight: it clears hit, parry, override and bounce
    /// state, places it, and sets its velocity.
    /// </summary>
    public virtual void OnSpawn(Vector3 origin, Vector3 forward)
    {
        _isInHitDecayMode = false;
        _lifetimeTimer = 0;

        _visualOffsetTimer = 0f;

        _isAlive = true;
        _parryed = false;
        if (_ambientSFX != "")
        {
            if(_ambientAudioObject== null)
            {
                _ambientAudioObject = AudioController.Play(_ambientSFX, transform);
            }
            else
            {
                _ambientAudioObject.Play();
            }

        }
        // If Setup has not run yet, the serialized target is taken as the spawn target.
        if (!_setup)
        {
            _initialDamageTarget = _damageTarget;
        }
        // Restores the target changed by a parry in an earlier flight.
        _damageTarget = _initialDamageTarget;
        _explosionDamageOverride = -1;

        transform.position = origin;
        transform.rotation = Quaternion.LookRotation(forward);
        // The camera offset is applied in local space after the rotation, so it follows the aim
        // direction; _initialPosition keeps the origin without the offset.
        transform.Translate(_spawnCameraOffset, Space.Self);

        // Starts the model fully offset; UpdateTime eases it back to zero.
        SetVisualOffsetAmount(1);

        // Trails are cleared so a reused projectile does not draw a streak from where it last was.
        if (_trailRenderers != null && _trailRenderers.Length > 0)
        {
            for (int i = 0; i < _trailRenderers.Length; i++)
            {
                _trailRenderers[i].Clear();
            }
        }

        _initialPosition = origin;
        // The velocity is taken from the final rotation, so the flight follows forward.
        _velocity = transform.TransformDirection(_initialVelocity);
        _numBounces = 0;

        _freezeMovement = false;

        // Restores the serialized lifetime after a decay lifetime was set.
        _currentLifetime = _lifetime;

        // Resets the dissolve left over from an earlier hit.
        SetMaterialPropertyFloat(shaderIDDissolve, 0);
    }
    public virtual void OnDespawn()
    {
        if(_ambientAudioObject)
        {
            _ambientAudioObject.Stop();
        }
        _isAlive = false;
        // _isAlive is cleared here as well because explosions and decay both end through this
        // method.
        ObjectPool.Despawn(gameObject);
    }

    /// <summary>
    /// The array is stored by reference; OnCollide reads it on every hit test.
    /// </summary>
    public void SetCollidersToIgnore(Collider[] newCollidersToIgnore)
    {
        _ignoreColliders = newCollidersToIgnore;
    }

    public override void DrawGizmosSelected()
    {
        base.DrawGizmosSelected();
        Gizmos.color = Color.blue;
        // Blue shows the world collision radius, red the damageable radius.
        Gizmos.DrawWireSphere(transform.position, _collisionRadiusWorld);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, _collisionRadiusDamageable);
    }

    public override void OnHitBomb(Vector3 hitDirection, int damage)
    {
        // With ignoreBombHits, explosions that call OnHitBomb do not affect this projectile.
        if (!ignoreBombHits)
            base.OnHitBomb(hitDirection, damage);
    }

    /// <summary>
    /// Loads the prefab by resource path each call, spawns it from the pool, then runs OnSpawn. The
    /// parent weapon is set after OnSpawn, which does not read it.
    /// </summary>
    public static ProjectileBase CreateProjectile(string path, Vector3 origin, Vector3 forward, ProjectileWeapon parentWeapon)
    {
        ProjectileBase pb = ObjectPool.Spawn(Resources.Load<GameObject>(path), origin, Quaternion.LookRotation(forward)).GetComponent<ProjectileBase>();
        pb.OnSpawn(origin, forward);

        pb._parentProjectileWeapon = parentWeapon;

        return pb;
    }

    public static ProjectileBase CreateProjectile(GameObject prefab, Vector3 origin, Vector3 forward, ProjectileWeapon parentWeapon)
    {
        ProjectileBase pb = ObjectPool.Spawn(prefab, origin, Quaternion.LookRotation(forward)).GetComponent<ProjectileBase>();
        pb.OnSpawn(origin, forward);

        pb._parentProjectileWeapon = parentWeapon;

        return pb;
    }

    /// <summary>
    /// Distance is measured to the player camera. Inside 99% of the radius the full force applies;
    /// in the last 1% it falls off linearly to zero at the edge.
    /// </summary>
    public static void ExplodePlayer(Vector3 origin, float radius, float force)
    {
        float mustHit = 0.99f;
        float dist = Vector3.Distance(origin, RM.mechController.playerCamera.transform.position);
        if (dist < radius)
        {
            float modifier = 1;
            if (dist < radius*mustHit)
            {
                modifier = 1;
            }
            else
            {
                // Example: radius 5 and distance 4.97 give an inverse lerp of 0.4 over 4.95..5, so
                // the modifier is 0.6.
                modifier = 1 - TorvaBexEasing.Linear(0, 1, Mathf.InverseLerp(radius * mustHit, radius, dist));
            }
            Debug.DrawLine(origin, RM.mechController.playerCamera.transform.position, Color.red, 5f);
            // Points from the player toward the origin, and is negated below, so the push carries
            // the player away from the explosion.
            Vector3 dirToPlayer = (origin - RM.mechController.playerCamera.transform.position).normalized;

            dirToPlayer.x *= PLAYER_HORIZONTAL_MODIFIER;
            dirToPlayer.z *= PLAYER_HORIZONTAL_MODIFIER;

            // Zeroing y after scaling leaves a horizontal push scaled by 0.55; the upward part
            // comes only from ForceJump.
            dirToPlayer.y = 0;
            RM.drifter.ForceJump(force * modifier);
            RM.drifter.AddVelocity(-dirToPlayer * (modifier * force));
            // Every push also forces the stomp afterglow and starts the player's invincibility
            // timer.
            RM.mechController.ForceStompAfterglow();
            RM.mechController.TriggerInvincibilityTimer();
        }
    }

    /// <summary>
    /// Damages everything in the radius on the mask. Damageables need the target to include them
    /// and a clear line from the origin; the player needs the target to include them and has no
    /// line-of-sight test.
    /// </summary>
    public static void Explode(Collider[] _colliderHits, Vector3 origin, float radius, int damage, LayerMask _explosionLayerMask, DamageTarget _damageTarget, GameObject originObject, bool bombHit = true)
    {
        //visual explosion
        int hits = Physics.OverlapSphereNonAlloc(origin, radius, _colliderHits, _explosionLayerMask, QueryTriggerInteraction.Ignore);
        // The non-alloc query fills at most the length of the given buffer.
        if (hits > 0)
        {
            for (int i = 0; i < hits; i++)
            {
                if (_colliderHits[i] != null)
                {
                    Vector3 dir = (_colliderHits[i].transform.position - origin).normalized;
                    BaseDamageable damagable = _colliderHits[i].GetComponent<BaseDamageable>();
                    MechController player = _colliderHits[i].GetComponent<MechController>();

                    // The object that started the explosion is never damaged by it.
                    bool isTheOriginObject = _colliderHits[i].gameObject.Equals(originObject); // prevents knockback signs from hitting other knockback signs

                    // checks so that the explosion FX doesn't hit damagables through walls
                    bool isBlocked = false;
                    if (damagable != null && !isTheOriginObject)
                    {
                        if (_damageTarget == DamageTarget.Damageable || _damageTarget == DamageTarget.DamageableAndPlayer)
                        {
                            RaycastHit hit;
                            // Line of sight uses a fixed layer mask rather than the explosion
                            // mask.
                            if (Physics.Raycast(origin, (damagable.transform.position - origin).normalized, out hit, Vector3.Distance(damagable.transform.position, origin), 32768, QueryTriggerInteraction.Ignore))
                            {
                                // Blocked only when something on that mask lies nearer than the
                                // collider's transform position.
                                if (Vector3.Distance(origin, hit.point) < Vector3.Distance(origin, _colliderHits[i].transform.position))
                                {
                                    isBlocked = true;
                                }
                            }

                            if (!isBlocked)
                            {
                                // bombHit picks between the bomb damage path and a regular hit; in
                                // the regular call, the direction is passed where a point is
                                // expected.
                                if (bombHit)
                                    damagable.OnHitBomb(dir, damage);
                                else
                                    damagable.OnHit(dir, damage, DamageSource.Unknown);
                            }
                        }
                    }

                    
                    // Damage player
                    if (player != null)
                    {
                        if (_damageTarget == DamageTarget.Player || _damageTarget == DamageTarget.DamageableAndPlayer)
                        {
                            // The player is hit without a line-of-sight check and can be hit once
                            // for each of its colliders in range.
                            player.OnHit(damage, origin, false);
                        }
                    }
                }
            }
        }
    }
}
