/*
 * Runs an enemy whose damage comes from its ShockWeapon, with targeting and hits routed through
 * that weapon. The enemy picks up the player only when the weapon reports the player in range, and
 * it drops the target when the player dies or moves beyond loseTargetDist. A dash hit or the end
 * of a telefrag hands the player's flattened velocity to the weapon's OnTelefrag instead of
 * damaging this enemy. Once a telefrag starts, the enemy is flagged as disarmed and ignores every
 * later hit.
 */
using UnityEngine;

public class EnemyShocker : Enemy
{
    public ShockWeapon _shockWeapon;

    bool m_disarmed;

    public override Transform SearchForTarget()
    {
        // A dead player mech clears the target.
        if (RM.mechController && !RM.mechController.GetIsAlive())
        {
            return null;
        }

        if (attackTarget != null)
        {
            // Compares squared distances to avoid a square root: with loseTargetDist 20, the
            // target is lost beyond a squared distance of 400.
            if (Vector3.SqrMagnitude(attackTarget.position - transform.position) > (loseTargetDist * loseTargetDist))
            {
                return null;
            }
            return attackTarget;
        }
        else
        {
            if (_shockWeapon.GetIsPlayerInRange())
            {
                return RM.mechController.transform;
            }

        }
        return null;
    }

    public override void EnemyStart()
    {
        base.EnemyStart();
    }

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        if (m_disarmed)
        {
            // Once disarmed by a telefrag start, every hit is refused.
            return false;
        }
        else
        {
            if (damageSource == DamageSource.Dash)
            {
                // Get movement velocity
                Vector3 movementVel = RM.drifter.MovementVelocity;

                // Project on plane
                movementVel = Vector3.ProjectOnPlane(movementVel, transform.up);

                _shockWeapon.OnTelefrag(movementVel);

                // Reports the hit as taken without passing it to the base damage handling.
                return true;
            }
            else
            {
                return base.OnHit(hitPosition, damage, damageSource);
            }
        }
    }

    
    public override void OnSetIdle()
    {
        base.OnSetIdle();
    }

    public override void OnSetAlerted()
    {
        base.OnSetAlerted();
    }

    public override void OnTelefragStart()
    {
        m_disarmed = true;
        _shockWeapon.Disarm(true);
    }

    public override void OnTelefragEnd()
    {   
        // The velocity is normalized before projection, so the vector given to the weapon has a
        // length of at most 1.
        Vector3 attackVel = RM.drifter.Velocity.normalized;

        // Project on plane
        attackVel = Vector3.ProjectOnPlane(attackVel, transform.up);

        _shockWeapon.OnTelefrag(attackVel);
    }
}
