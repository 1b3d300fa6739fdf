/*
 * Runs a tripwire hazard that casts a sphere along its forward axis, sizes a beam to the first
 * thing hit, and fires when the player reaches that beam. The player can trip it in three ways:
 * the beam trigger proxy, a sweep hit in UpdateBeam, or a test of the beam segment against the
 * player's path for one frame while telefragging. OnTripped starts TripRoutine, which charges the
 * beam and then damages the player and the tripwire enemy, or explodes at the beam's target and
 * damages that target. _isTripped stops the per-frame work once the wire is triggered and
 * _hasTripped freezes the beam; CancelTripRoutine clears both and recasts.
 */
using UnityEngine;

public class TripwireWeapon : EnemyWeapon
{
    #region Fields

    public LineRenderer _line;

    /// <summary>
    /// Set by OnTripped and checked by WeaponUpdate and OnTripped. It is separate from _hasTripped,
    /// which TripRoutine sets and UpdateBeam checks.
    /// </summary>
    private bool _isTripped;
    /// <summary>
    /// Records whether the current trip came from the player, so that OnTripped can let a later
    /// non-player trip replace it.
    /// </summary>
    private bool _isTrippedByPlayer;

    public LayerMask _tripwireLayerMask;
    public LayerMask _tripwireLayerMaskNoPlayer;

    /// <summary>
    /// Sweep range; Turbo tripwires multiply it by 100, which gives 30000.
    /// </summary>
    public const float RAYCAST_MAX_DIST = 300f;
    /// <summary>
    /// Radius of the beam sweep. The teleport test also adds it to the player's capsule radius.
    /// </summary>
    private const float RAYCAST_RADIUS = .65f;
    /// <summary>
    /// Seconds of beam discharge before the trip resolves, doubled to 0.5 for Turbo tripwires.
    /// </summary>
    private const float TRIP_DELAY = .25f;
    private const string SFX_TRIP = "ENEMY_WEAPON_TRIPWIRE_FIRE";

    public EnemyTripwire _tripwireEnemy;
    public TripwireBeam _tripwireBeam;
    public TripwireBeamTriggerProxy _tripwireBeamTrigger;

    private const float EXPLOSION_SCALE = 3f;
    public Color cameraFlashColor;

    public Transform originAttachPoint;

    #endregion

    #region Private Fields

    /// <summary>
    /// Object struck by the last sweep. The hit rigidbody's object is preferred over the
    /// collider's.
    /// </summary>
    private GameObject _beamTarget;
    private BaseDamageable _beamTargetDamageable;
    private Vector3 _beamTargetHitPoint;
    /// <summary>
    /// Shows whether a damageable holds the beam, so WeaponUpdate can skip recasting and UpdateBeam
    /// can detect a stale pairing with _beamTargetDamageable.
    /// </summary>
    private bool _hasBeamTargetDamageable;
    /// <summary>
    /// Player position from the previous WeaponUpdate, which gives the start of the movement
    /// segment tested against the beam.
    /// </summary>
    private Vector3 _playersLastPosition;
    /// <summary>
    /// Distance from the beam origin to the last hit, or the full range on a miss. The teleport
    /// test uses it as the length of the beam segment.
    /// </summary>
    private float _currentBeamLength;

    #endregion

    #region Private State

    /// <summary>
    /// This is exclusively for the <see cref="WeaponUpdate"/> when we don't
    /// need to re-cast the raycast of determining where the beam should originate from each frame
    /// for heavy, and in-motion bombs
    /// </summary>
    public bool IsDynamic { get; set; } = false;

    #endregion

    #region Unity Lifecycle

    public override void WeaponStart()
    {
        base.WeaponStart();

        // Seeds the previous position so that the first teleport check does not see a jump from
        // Vector3.zero.
        _playersLastPosition = RM.playerPosition;
        UpdateBeam();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (_tripwireBeamTrigger == null) return;

        // Subscribed only while the object is enabled. TripRoutine deactivates the object at its
        // end, and that unsubscribes the handler.
        _tripwireBeamTrigger.OnTriggerEntered += OnBeamTriggerEntered;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (_tripwireBeamTrigger == null) return;

        _tripwireBeamTrigger.OnTriggerEntered -= OnBeamTriggerEntered;
    }

    void OnDestroy()
    {
        if (_beamTargetDamageable == null) return;

        // Removes the subscription made in UpdateBeam so that a later destroyed event does not
        // reach this weapon.
        _beamTargetDamageable.OnDestroyed -= UpdateBeam;
    }

    private void OnBeamTriggerEntered(Collider other)
    {
        if (other.CompareTag("Player"))
            OnTripped(true);
    }

    public override void WeaponUpdate()
    {
        // Once tripped, the beam stays frozen and no further trip checks run until
        // CancelTripRoutine clears the flag.
        if (_isTripped) return;

        // Runs before any recast, so it tests against the previous frame's beam length.
        CheckForTeleportIntersection();

        //Update the beam every frame for races because the player can be fast/teleport
        if (IsDynamic || (!_hasBeamTargetDamageable && (_beamTarget == null || !_beamTarget.activeSelf)))
            UpdateBeam();

        // Stored after the checks so that the next frame's movement segment spans exactly one
        // frame.
        _playersLastPosition = RM.playerPosition;
    }

    #endregion

    #region Core Logic

    /// <summary>
    /// Check for if the player teleports and intersects the beam via checking the beam and player movement vectors
    /// </summary>
    private void CheckForTeleportIntersection()
    {
        Vector3 playerPosition = RM.playerPosition;
        Vector3 beamTransformPosition = transform.position;
        Vector3 beamForward = transform.forward;
        Vector3 playerDeltaMovement = playerPosition - _playersLastPosition;

        CapsuleCollider playerCollider = RM.drifter.Capsule;

        // Only telefragging movement gets the path test; ordinary contact reaches OnTripped
        // through the trigger proxy or the sweep.
        if (!RM.drifter.GetIsTelefragging()) return;
        // Skips moves shorter than about 1.41 units since the last frame, since the squared length
        // is below 2.
        if (playerDeltaMovement.sqrMagnitude < 2f) return;
        // Skips when the player is behind the beam origin along its forward axis.
        if (Vector3.Dot(beamForward, playerPosition - beamTransformPosition) < 0) return;

        Vector3 a0 = beamTransformPosition;
        Vector3 a1 = beamTransformPosition + beamForward * _currentBeamLength;
        Vector3 b0 = _playersLastPosition;
        Vector3 b1 = playerPosition;
        Vector3 p0 = Vector3.zero;
        Vector3 p1 = Vector3.zero;
        float s = 0;
        float t = 0;

        // s and t are the fractions along the beam and along the path; p0 is the closest point on
        // the beam and p1 the closest point on the path.
        float dist = ClosestPtSegmentSegment(a0, a1, b0, b1, ref s, ref t, ref p0, ref p1);

        //Check for if the player's path is far away from the beam; if it is we can bail out
        if (dist >= 5f) return;

        // dist is squared, so the bail-out above passes only paths within about 2.24 units. A
        // vertical capsule of the player's height is centred on p1 and tested against p0, with the
        // sweep radius added. For example, height 2 and radius 0.5 give endpoints 1 unit above and
        // below p1 and a radius of 1.15.
        Vector3 offset = Vector3.up * playerCollider.height * .5f;
        Vector3 capA = p1 - offset;
        Vector3 capB = p1 + offset;

        if (!IsPointInCapsule(capA, capB, p0, playerCollider.radius + RAYCAST_RADIUS))
            return;

        OnTripped(true);
    }

    private void UpdateBeam() => UpdateBeam(false);

    /// <summary>
    /// Skipped once tripped unless overrideHasTripped is set. TripRoutine sets it to find what lies
    /// behind a target that broke during the discharge.
    /// </summary>
    private void UpdateBeam(bool overrideHasTripped)
    {
        if (_hasTripped && !overrideHasTripped) return;

        // Range is 300, or 30000 for Turbo; trigger colliders are ignored.
        if (Physics.SphereCast(transform.position, RAYCAST_RADIUS, transform.forward, out var hit, RAYCAST_MAX_DIST * (_tripwireEnemy.GetTripwireType() == EnemyTripwire.TripwireType.Turbo ? 100 : 1), _tripwireLayerMask, QueryTriggerInteraction.Ignore))
        {
            var beamOriginPosition = originAttachPoint != null ? originAttachPoint.position : transform.position;
            // Length is measured from the attach point when one is set, while the sweep itself
            // starts at the transform.
            _currentBeamLength = Vector3.Distance(beamOriginPosition, hit.point);
            _tripwireBeam.UpdateBeamLength(_currentBeamLength);

            // A player hit trips at once, but the target bookkeeping below still runs.
            if (hit.collider.CompareTag("Player"))
                OnTripped(true);

            if (hit.rigidbody != null)
                _beamTarget = hit.rigidbody.gameObject;
            else
                _beamTarget = hit.collider.gameObject;

            _beamTargetHitPoint = hit.point;

            BaseDamageable damageable = _beamTarget.GetComponent<BaseDamageable>();

            // Rewires the subscriptions when the damageable changes or when the flag disagrees
            // with it, for example flag true with a null damageable.
            if (damageable != _beamTargetDamageable || _hasBeamTargetDamageable == (damageable == null))
            {
                if (_beamTargetDamageable != null)
                    _beamTargetDamageable.OnDestroyed -= UpdateBeam;

                if (damageable != null)
                {
                    _hasBeamTargetDamageable = true;
                    // Removing before adding leaves one subscription even if this damageable was
                    // already subscribed.
                    damageable.OnDestroyed -= UpdateBeam;
                    damageable.OnDestroyed += UpdateBeam;
                }
                else
                {
                    _hasBeamTargetDamageable = false;
                }

                _beamTargetDamageable = damageable;
            }
        }
        else
        {
            // On a miss the beam runs to full range with no target.
            _beamTarget = null;
            _beamTargetDamageable = null;
            _currentBeamLength = RAYCAST_MAX_DIST * (_tripwireEnemy.GetTripwireType() == EnemyTripwire.TripwireType.Turbo ? 100 : 1);
            _tripwireBeam.UpdateBeamLength(_currentBeamLength);
        }
    }

    public void OnTripped(bool trippedByPlayer)
    {
        // Starts when the wire is untripped, or lets a non-player trip replace a running player
        // trip; both cases need a tripwire enemy. A second player trip, or any trip after a
        // non-player one, is ignored.
        if (_isTripped == false && _tripwireEnemy != null ||
            (trippedByPlayer == false && _isTrippedByPlayer && _isTripped && _tripwireEnemy != null))
        {
            _isTrippedByPlayer = trippedByPlayer;
            _isTripped = true;
            // Stops the earlier routine so that only one discharge runs.
            if (_tripRoutine != null)
                StopCoroutine(_tripRoutine);
            _tripRoutine = StartCoroutine(TripRoutine(trippedByPlayer));
        }
        
    }

    public bool IsRunningTripRoutine => _tripRoutine != null;
    public bool HasTripped => _hasTripped;

    /// <summary>
    /// Damage the player takes from a Boss tripwire in place of weaponDamage.
    /// </summary>
    public int weaponDamageBossTripwire = 1;

    #endregion


    private Coroutine _tripRoutine;
    private bool _hasTripped;

    //The core beam logic and explosion when the player touches the tripwire
    System.Collections.IEnumerator TripRoutine(bool trippedByPlayer)
    {
        // From here on, UpdateBeam no longer moves the beam except through its override.
        _hasTripped = true;
        // Captured now so the routine can tell later whether the damageable target vanished during
        // the discharge.
        bool hadBeamTarget = _beamTargetDamageable != null;
        RM.exploder.AttackRing(transform.position);

        // Non-player trips play the same sound, with extra arguments.
        if (_isTrippedByPlayer) { AudioController.Play(SFX_TRIP); }
        else { AudioController.Play(SFX_TRIP, 0.5f, 0, 0); }

        Vector3 tripwireEnemyPosition = _tripwireEnemy.transform.position;
        Vector3 hitPoint = transform.position;

        // Non-player trips with a target explode where the beam met it; every other trip uses the
        // weapon's position.
        if (!trippedByPlayer && _beamTarget != null)
        {
            hitPoint = _beamTargetHitPoint;
        }

        _tripwireBeam.OnDischargeStart();

        float timer = 0.0f;
        float alpha = 0.0f;

        // alpha climbs from 0 to just past 1 over 0.25 s, or 0.5 s for Turbo. At 60 fps this takes
        // about 16 frames, and the last value is near 1.07.
        while (timer <= TRIP_DELAY * (_tripwireEnemy.GetTripwireType() == EnemyTripwire.TripwireType.Turbo ? 2 : 1))
        {
            timer += 1.0f * Time.deltaTime;
            alpha = timer / (TRIP_DELAY * (_tripwireEnemy.GetTripwireType() == EnemyTripwire.TripwireType.Turbo ? 2 : 1));
            _tripwireBeam.UpdateBeamDischarge(alpha);
            yield return null;
        }
        _tripwireBeam.Die();

        //Kill the tripwire
        if (trippedByPlayer)
        {
            RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, cameraFlashColor, 0.5f, TorvaBexEasing.EaseType.Linear);

            // The player takes damage only while they have health, the menu state is Unspecified,
            // time is running and the tripwire enemy is alive. Otherwise only the enemy is hit and
            // the sound stops.
            if (RM.mechController.currentHealth > 0 && MainMenu.Instance().GetCurrentState() == SettingsState.Unspecified && RM.time.GetCurrentTimeScale() > 0 && _tripwireEnemy.GetIsAlive())
            {
                _tripwireEnemy.OnHit(transform.position, weaponDamage, BaseDamageable.DamageSource.Unknown);
                int totalDamage = weaponDamage;
                if(_tripwireEnemy.GetTripwireType() == EnemyTripwire.TripwireType.Boss)
                    totalDamage = weaponDamageBossTripwire;
                RM.mechController.OnHit(totalDamage, transform.position, true);

                // The save is written only the first time; the achievement sync runs on every
                // qualifying trip.
                if (!GameDataManager.saveData.playerAchievementData.tripwireKill)
                {
                    GameDataManager.saveData.playerAchievementData.tripwireKill = true;
                    GameDataManager.SaveGame();
                }

                Achievements.SyncTripwireAchievement(true);
            }
            else
            {
                _tripwireEnemy.OnHit(transform.position, weaponDamage, BaseDamageable.DamageSource.Unknown);
                AudioController.Stop(SFX_TRIP);
            }

        }
        else
        {
            RM.exploder.ExplodeTripwire(hitPoint, EXPLOSION_SCALE);

            bool hasBeamTargetDamageable = _beamTargetDamageable != null;

            //Handles cases where the exact moment the bomb explodes on a damageable, it breaks before this event
            if (hadBeamTarget && !hasBeamTargetDamageable || hasBeamTargetDamageable && !_beamTargetDamageable.GetIsAlive())
            {
                // Recasts past the broken target so that the explosion damages whatever the beam
                // now reaches.
                UpdateBeam(true);
                hasBeamTargetDamageable = _beamTargetDamageable != null;
            }

            //If our beam target is a damageable, hurt it
            if (hasBeamTargetDamageable && _beamTargetDamageable.GetIsAlive())
            {
                // Direction runs from the tripwire enemy's position, captured at the start, to the
                // target. Walls take the hit through their Breakable component.
                if (_beamTargetDamageable.GetDamageableType() == BaseDamageable.DamageableType.Wall)
                    _beamTargetDamageable.GetComponent<Breakable>().OnHitBombManual((_beamTargetDamageable.transform.position - tripwireEnemyPosition).normalized, weaponDamage);
                else
                    _beamTargetDamageable.OnHitBomb((_beamTargetDamageable.transform.position - tripwireEnemyPosition).normalized, weaponDamage);
            }

            _tripwireEnemy.OnHit(transform.position, weaponDamage, BaseDamageable.DamageSource.Unknown);
        }

        _tripRoutine = null;
        // Deactivating fires OnDisable, which unsubscribes from the trigger proxy.
        gameObject.SetActive(false);
    }

    #region Utilities

    /// <summary>
    /// A finished trip has already nulled _tripRoutine, so this returns without reactivating the
    /// object.
    /// </summary>
    public void CancelTripRoutine()
    {
        if (_tripRoutine == null) return;

        StopCoroutine(_tripRoutine);
        _tripRoutine = null;
        // Clears both flags so that WeaponUpdate and UpdateBeam resume, then recasts the beam.
        _hasTripped = false;
        _isTripped = false;

        UpdateBeam();
    }

    public static void CancelTripRoutines()
    {
        // Finds only active instances, so deactivated tripwires are left as they are.
        var tripwireWeapons = FindObjectsOfType<TripwireWeapon>();
        foreach (var tripwireWeapon in tripwireWeapons)
        {
            tripwireWeapon.CancelTripRoutine();
        }
    }

    /// <summary>
    /// Useful if the <see cref="originAttachPoint"/> gets moved pretty far away from the weapon
    /// </summary>
    public void UpdateAttachPoint()
    {
        // Moves the weapon, and with it the sweep origin, onto the attach point.
        if (originAttachPoint)
            transform.position = originAttachPoint.position;
    }

    // Computes closest points C1 and C2 of S1(s)=P1+s*(Q1-P1) and
    // S2(t)=P2+t*(Q2-P2), returning s and t. Function result is squared
    // distance between between S1(s) and S2(t)
    float ClosestPtSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2,
        ref float s, ref float t, ref Vector3 c1, ref Vector3 c2)
    {
        Vector3 d1 = q1 - p1; // Direction vector of segment S1
        Vector3 d2 = q2 - p2; // Direction vector of segment S2
        Vector3 r = p1 - p2;
        float a = Vector3.Dot(d1, d1); // Squared length of segment S1, always nonnegative
        float e = Vector3.Dot(d2, d2); // Squared length of segment S2, always nonnegative
        float f = Vector3.Dot(d2, r);

        // Check if either or both segments degenerate into points
        if (a <= Mathf.Epsilon && e <= Mathf.Epsilon)
        {
            // Both segments degenerate into points
            s = t = 0.0f;
            c1 = p1;
            c2 = p2;
            return Vector3.Dot(c1 - c2, c1 - c2);
        }

        if (a <= Mathf.Epsilon)
        {
            // First segment degenerates into a point
            s = 0.0f;
            t = f / e; // s = 0 => t = (b*s + f) / e = f / e
            t = Mathf.Clamp(t, 0.0f, 1.0f);
        }
        else
        {
            float c = Vector3.Dot(d1, r);
            if (e <= Mathf.Epsilon)
            {
                // Second segment degenerates into a point
                t = 0.0f;
                s = Mathf.Clamp(-c / a, 0.0f, 1.0f);
            }
            else
            {
                // The general nondegenerate case starts here
                float b = Vector3.Dot(d1, d2);
                float denom = a * e - b * b; // Always nonnegative

                // If segments not parallel, compute closest point on L1 to L2 and
                // clamp to segment S1. Else pick arbitrary s (here 0)
                if (denom != 0.0f)
                {
                    s = Mathf.Clamp((b * f - c * e) / denom, 0.0f, 1.0f);
                }
                else
                {
                    // Segments parallel
                    s = 0.0f;
                }

                // Compute point on L2 closest to S1(s) using
                // t=Dot((P1+D1*s)-P2,D2)/Dot(D2,D2) = (b*s+f) / e
                float tnom = b * s + f;
                // When the clamped s gives a t outside 0 to 1, t is clamped to an end and s is
                // recomputed as the closest point on S1 to that endpoint.
                if (tnom < 0.0f)
                {
                    t = 0.0f;
                    s = Mathf.Clamp(-c / a, 0.0f, 1.0f);
                }
                else if (tnom > e)
                {
                    t = 1.0f;
                    s = Mathf.Clamp((b - c) / a, 0.0f, 1.0f);
                }
                else
                {
                    t = tnom / e;
                }
            }
        }

        c1 = p1 + d1 * s;
        c2 = p2 + d2 * t;
        return Vector3.Dot(c1 - c2, c1 - c2);
    }

    /// <summary>
    /// Moves p1 and p2 toward each other by radius, then tests pos against a sphere at each moved
    /// end and a cylinder between them. With pointRadius 0 the threshold is radius squared.
    /// </summary>
    bool IsPointInCapsule(Vector3 p1, Vector3 p2, Vector3 pos, float radius, float pointRadius = 0)
    {
        Vector3 normal = (p1 - p2).normalized;
        p1 -= (normal * radius);
        p2 += (normal * radius);
        float collisionDistance = radius * radius + pointRadius * pointRadius;

        //Start point sphere
        if ((p1 - pos).sqrMagnitude < collisionDistance) return true;

        //End point sphere
        if ((p2 - pos).sqrMagnitude < collisionDistance) return true;

        // CylTest returns -1 when the point is outside and a non-negative squared distance
        // otherwise, so only -1 fails.
        if (CylTest_CapsFirst(p1, p2, (p1 - p2).sqrMagnitude, collisionDistance, pos) <= -1) return false;

        return true;
    }

    /// <summary>
    /// Returns -1 when testpt projects outside the pt1 to pt2 span (dot below 0 or above lengthsq)
    /// or lies farther from the axis than radius_sq allows. Otherwise it returns the squared
    /// perpendicular distance, computed as the squared length minus dot squared over lengthsq.
    /// </summary>
    float CylTest_CapsFirst(Vector3 pt1, Vector3 pt2, float lengthsq, float radius_sq, Vector3 testpt)
    {
        float dx;
        Vector3 agent_dir_vec;
        Vector3 testpt_dir_vec;
        agent_dir_vec.x = pt2.x - pt1.x;
        agent_dir_vec.y = pt2.y - pt1.y;
        agent_dir_vec.z = pt2.z - pt1.z;
        testpt_dir_vec.x = testpt.x - pt1.x;
        testpt_dir_vec.y = testpt.y - pt1.y;
        testpt_dir_vec.z = testpt.z - pt1.z;

        float dot = (testpt_dir_vec.x * agent_dir_vec.x + testpt_dir_vec.y * agent_dir_vec.y + testpt_dir_vec.z * agent_dir_vec.z);

        if (dot < 0 || dot > lengthsq)
            return (-1);

        dx = testpt_dir_vec.x * testpt_dir_vec.x + testpt_dir_vec.y * testpt_dir_vec.y + testpt_dir_vec.z * testpt_dir_vec.z - dot * dot / lengthsq;

        if (dx > radius_sq)
            return (-1);
        else
            return (dx);
    }
    #endregion
}
