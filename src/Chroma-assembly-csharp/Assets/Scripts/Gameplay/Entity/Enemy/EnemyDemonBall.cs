/*
 * A chaser that homes on its target with a rigidbody, arms once within armDistance, pulses faster
 * and faster, and then detonates. OnUpdate caches the distance and checks arming. FixedUpdate
 * steers only in the Attacking state. ArmedRoutine counts down, sets _canDamagePlayer and deals
 * the ball its own full health. Die disarms it, hurts the player only if that flag is set and the
 * player is in range, and damages everything in the explosion radius. Telefrag and death both
 * disable and disarm it.
 */
using UnityEngine;
using System.Collections;

public class EnemyDemonBall : Enemy
{
    public Rigidbody _r;
    Vector3 _v = Vector3.zero;
    [Header("Demon Ball")]
    public float _drag = 1;
    public float chaseSpeed = 10;
    public float chaseSpeedArmed = 5;
    public Vector2 chaseSpeedMultiplierByDistanceRange;
    public float rotateToVelocitySpeed = 6;
    public float bounceSpeed = 5;
    public float attackRadius = 2;
    public int hitDamage = 1;
    public LayerMask attackLayerMask;
    public float hitPlayerUpForce = 0;
    public float hitPlayerForce = 0;

    SpringFloat _glowParticleScaleSpring = new SpringFloat(15);
    bool _disabled = false;
    public bool canMove = true;
    public float movementNoiseAmount = 1;
    public float movementNoiseFrequency = 1;
    bool _armed = false;
    public float armDistance = 10;
    public float armedTimeBeforeExplosion = 3;
    public float armedPulseInterval = 0.5f;
    public float armedPulseIntervalMult = 0.5f;
    public float armedPulseIntervalMin = 0.05f;
    /// <summary>
    /// Starts at infinity so nothing arms, and the player is never in explosion range, before a
    /// target has been measured.
    /// </summary>
    float distanceToTarget = float.PositiveInfinity;
    public ParticleSystem glowParticle;
    public AnimationCurve movementNoiseByDistanceToTargetCurve;
    public ParticleSystem armedPulseParticles;
    Vector3 _glowParticleStartSize;
    /// <summary>
    /// A reused buffer for the explosion's overlap query, holding at most 100 colliders.
    /// </summary>
    Collider[] _colliderHits = new Collider[100];
    public const string SFX_PULSE = "ENEMY_DEMONBALL_PULSE";
    public float explosionRadius = 10;

    const float HALF_HEIGHT = 1.35f;
    const float barrelExplosionPushForce = 80f;
    const float barrelExplosionPushUpFactor = 44f;

    bool _canDamagePlayer;
    Coroutine _armedRoutine;

    public override void EnemyStart()
    {
        _glowParticleStartSize = glowParticle.transform.localScale;
        _canDamagePlayer = false;
        _armed = false;
        _disabled = false;
        canMove = true;
        if (RM.mechController != null)
        {
            Vector3 rotation = (RM.mechController.transform.position - transform.position).normalized;
            transform.rotation = Quaternion.LookRotation(rotation);
        }
    }

    private void FixedUpdate()
    {
        if (canMove)
        {
            if (attackTarget != null)
            {
                // Mathf.Lerp clamps its factor to 0 to 1, so speed stays between chaseSpeedArmed
                // and chaseSpeed. For example, a factor of 0.5 with the defaults 5 and 10 gives
                // 7.5.
                float speed = Mathf.Lerp(chaseSpeedArmed, chaseSpeed, Extensions.InverseLerp(chaseSpeedMultiplierByDistanceRange, distanceToTarget));
                if (currentState == State.Attacking)
                {
                    // The aim point is the target plus Perlin noise, scaled by the distance curve
                    // and movementNoiseAmount.
                    Vector3 delta = attackTarget.position + Utils.GetPerlinNoiseVector3(Time.time * movementNoiseFrequency, 0) * (movementNoiseByDistanceToTargetCurve.Evaluate(distanceToTarget) * movementNoiseAmount) - transform.position;
                    Vector3 direction = delta.normalized;

                    // The ball turns gradually toward the aim point and always moves along its own
                    // forward, so it curves in rather than snapping onto the target.
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotateToVelocitySpeed * Time.deltaTime);
                    _v = transform.forward * speed;
                }
                else
                {
                    _v = Vector3.zero;
                }

                // Inside FixedUpdate, Time.deltaTime returns the fixed step. Drag 1 at a 0.02 s
                // step scales velocity by 1/1.02, about 0.98. Because _v is rebuilt every step,
                // this drag never builds up across steps.
                _v.x /= (1+_drag * Time.deltaTime);
                _v.y /= (1 + _drag * Time.deltaTime);
                _v.z /= (1 + _drag * Time.deltaTime);
                _r.MovePosition(transform.position + _v * Time.deltaTime);
            }
        }
    }

    private void UpdateAttack()
    {
        // Arming happens only once, from unarmed, not disabled and with a target in range.
        // SetDisabled(true) blocks it for good.
        if (!_armed && !_disabled && attackTarget != null)
        {
            if (distanceToTarget <= armDistance)
            {
                SetArmed(true);
            }
        }
    }

    public override void OnUpdate(float deltaTime)
    {
        if (attackTarget != null)
        {
            distanceToTarget = Vector3.Distance(transform.position, attackTarget.position);
        }

        UpdateAttack();
        base.OnUpdate(deltaTime);
    }

    public override bool OnHit(Vector3 hitPosition, int damage, BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
    {
        return base.OnHit(hitPosition, damage, damageSource);
    }

    public void SetArmed(bool newArmed)
    {
        // A coroutine starts only on the false-to-true change, so repeated SetArmed(true) calls do
        // not stack countdowns.
        if (!_armed & newArmed)
        {
            _armedRoutine = StartCoroutine(ArmedRoutine());
        }
        else if (_armed && !newArmed)
        {
            StopCoroutine(_armedRoutine);
        }
        _armed = newArmed;
    }

    IEnumerator ArmedRoutine()
    {
        ArmedPulse();
        float timer = 0;
        float pulseTimer = 0;
        // Each pulse multiplies the interval, clamped at the minimum. With the defaults, pulses
        // come at about 0, 0.5, 0.75, 0.875 and 0.94 s, then every 0.05 s until 3 s.
        float nextPulse = armedPulseInterval;

        while (timer < armedTimeBeforeExplosion)
        {
            pulseTimer += 1 * Time.deltaTime;
            if (pulseTimer >= nextPulse)
            {
                ArmedPulse();
                nextPulse *= armedPulseIntervalMult;
                nextPulse = Mathf.Max(nextPulse, armedPulseIntervalMin);
                pulseTimer = 0;
            }

            timer += 1 * Time.deltaTime;
            yield return null;
        }

        // The flag must be set before the self-hit, because only then does Die damage and push the
        // player.
        _canDamagePlayer = true;
        // Hitting itself with its full health routes the detonation through the normal OnHit and
        // death path.
        OnHit(transform.position, CurrentHealth);
    }

    void ArmedPulse()
    {
        Debug.Log("Pulse");
        DoDamageDisplayRoutine();
        armedPulseParticles.Emit(1);
        AudioController.Play(SFX_PULSE, transform.position, null);
    }

    public void SetDisabled(bool isDisabled)
    {
        _disabled = isDisabled;
    }

    public override void OnSetIdle()
    {
        SetGlow(false);
    }

    public override void OnSetAlerted()
    {
    }

    public override void OnSetStunned()
    {
        SetGlow(false);
    }

    public override void OnSetAttacking()
    {
        SetGlow(true);
    }

    public override void OnSetReloading()
    {
        SetGlow(false);
    }

    public override void EnemyUpdate()
    {
        _glowParticleScaleSpring.Update();
        glowParticle.transform.localScale = _glowParticleStartSize * _glowParticleScaleSpring.CurrentValue;
        glowParticle.gameObject.SetActive(_glowParticleScaleSpring.CurrentValue >= 0.01f);
    }

    public void SetGlow(bool glowOn)
    {
        _glowParticleScaleSpring.TargetValue = glowOn ? 1 : 0;
    }

    /// <summary>
    /// The explosion in Die happens on any death. Player damage happens only after a finished
    /// countdown and within explosionRadius; otherwise only the area damage and the visual
    /// explosion remain.
    /// </summary>
    public override void Die(BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
    {
        base.Die(damageSource);
        if(_armedRoutine != null)
        {
            StopCoroutine(_armedRoutine);
        }
        // While _armed is still true this calls StopCoroutine again, then clears the flag so the
        // ball cannot arm again.
        SetArmed(false);
        SetDisabled(true);
        canMove = false;

        if (_canDamagePlayer && distanceToTarget <= explosionRadius)
        {
            RM.mechController.OnHit(hitDamage, transform.position, false);
            ProjectileBase.ExplodePlayer(transform.position, explosionRadius, barrelExplosionPushUpFactor);
        }
        // The visual explosion uses half the damage radius.
        RM.exploder.ExplodeTripwire(transform.position, explosionRadius * 0.5f);
        // Area damage uses the mech's stomp damage and layer mask and passes this GameObject in.
        ProjectileBase.Explode(_colliderHits, transform.position, explosionRadius, RM.mechController._stompDamage, RM.mechController._stompLayerMask, ProjectileBase.DamageTarget.Damageable, this.gameObject, true);

        AudioController.Play("EXPLOSION_SMALL", transform.position, null);
    }

    public override void OnTelefragStart()
    {
        SetDisabled(true);
        SetArmed(false);
        // A kinematic body stops physics from moving the ball during the telefrag.
        _r.isKinematic = true;
        canMove = false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
    }

    public override void DieFX()
    {
        SetGlow(false);
    }

    public override void DieSFX()
    {
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, attackRadius);
    }
}
