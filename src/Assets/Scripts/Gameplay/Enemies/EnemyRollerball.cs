/*
 * Drives a physics-rolling enemy that chases its target along the ground, hops at set intervals
 * when close, and rams whatever it hits. FixedUpdate applies chase and jump forces only while the
 * enemy is in the Attacking state and touching ground. It also switches the Rigidbody drag between
 * its ground and air values every step. OnCollisionEnter damages the player or another
 * non-rollerball enemy, bounces this body back horizontally and moves it to Reloading, which
 * pauses the chase until the base class changes state again.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class EnemyRollerball : Enemy
{
    Rigidbody _r;
    Collider _c;

    [Header("Rollerball")]
    public int bumpDamage;
    public int enemyKnockbackDamage;
    public float rollSpeed;
    public float alertJumpForce;
    public float knockoutForce;
    public float knockback;
    public float timeBetweenJumps;
    /// <summary>
    /// Counts down only while chasing on the ground; a jump resets it to timeBetweenJumps.
    /// </summary>
    private float jumpTimer;
    public float minJumpDistance;
    /// <summary>
    /// Speed above which a hit on another enemy deals enemyKnockbackDamage instead of bumpDamage.
    /// </summary>
    public float velocityKnockbackThreshold = 5f;
    public float groundDrag = 1f;
    public float airDrag = 0.1f;

    public override void EnemyStart()
    {
        _r = GetComponent<Rigidbody>();
        _c = GetComponent<Collider>();
        // The chase and knockback below all work through forces, which a kinematic body would
        // ignore.
        _r.isKinematic = false;
    }

    void FixedUpdate()
    {
        if (attackTarget != null)
        {
            if (currentState == State.Attacking)
            {
                if (IsGrounded())
                {
                    Vector3 chaseDir = (attackTarget.position - transform.position);
                    chaseDir = chaseDir.normalized;
                    // The vertical part is zeroed after normalizing, so a target above or below
                    // leaves a horizontal push shorter than rollSpeed.
                    chaseDir.y = 0;
                    _r.AddForce(chaseDir * rollSpeed, ForceMode.Acceleration);
                    // Inside FixedUpdate, Time.deltaTime reports the fixed step, so the timer
                    // drops by one physics step per call.
                    jumpTimer -= 1 * Time.deltaTime;
                    if (jumpTimer < 0 && Vector3.Distance(attackTarget.position, transform.position) < minJumpDistance)
                    {
                        _r.AddForce(Vector3.up * alertJumpForce, ForceMode.Impulse);
                        jumpTimer = timeBetweenJumps;
                    }
                }
            }
        }

        if (IsGrounded())
        {
            _r.drag = groundDrag;
        }
        else
        {
            _r.drag = airDrag;
        }

        // Treats falling below y = -50 as leaving the level and kills the enemy.
        if (transform.position.y < -50)
        {
            Die();
        }
    }

    bool IsGrounded()
    {
        // Casts down from the centre just past the collider's bottom: with a half-height of 0.5
        // the ray is 0.6 long.
        return Physics.Raycast(transform.position, -Vector3.up, _c.bounds.extents.y + 0.1f);
    }

    public override void OnSetAlerted()
    {
        _r.AddForce(Vector3.up * alertJumpForce, ForceMode.Impulse);
    }

    void OnCollisionEnter(Collision c)
    {
        // Hit Player
        if (GetIsAlive() && c.collider.CompareTag("Player"))
        {
            Debug.Log("hit player at vel " + _r.velocity.magnitude);
            c.collider.gameObject.GetComponent<MechController>().OnHit(bumpDamage, transform.position);
            OnSetAlerted();
            // Aims at the chase target when there is one, otherwise at the struck object; the
            // force below is applied in the opposite direction so the ball bounces away.
            Vector3 knockbackDir = ((attackTarget != null ? attackTarget.position : c.transform.position) - transform.position);
            knockbackDir = knockbackDir.normalized;
            knockbackDir.y = 0;
            _r.AddForce(-knockbackDir * knockback, ForceMode.Impulse);
            SetState(State.Reloading);
        }

        // Hit Enemy
        Enemy e = c.collider.GetComponent<Enemy>();
        if (e)
        {
            // Rollerballs pass through this branch without dealing damage or bouncing each other.
            if (c.collider.GetComponent<EnemyRollerball>())
            {
                return;
            }

            int _damage = bumpDamage;
            // For example, with a threshold of 5 a ball moving at 7 deals enemyKnockbackDamage,
            // while one moving at 4 deals bumpDamage.
            if (_r.velocity.magnitude > velocityKnockbackThreshold)
            {
                _damage = enemyKnockbackDamage;
            }
            e.OnHit(_r.velocity.normalized, _damage);
            OnSetAlerted();
            Vector3 knockbackDir = ((attackTarget != null ? attackTarget.position : c.transform.position) - transform.position);
            knockbackDir = knockbackDir.normalized;
            knockbackDir.y = 0;
            _r.AddForce(-knockbackDir * knockback, ForceMode.Impulse);
            SetState(State.Reloading);
            RM.exploder.Spark(c.contacts[0].point);
        }
    }
}
