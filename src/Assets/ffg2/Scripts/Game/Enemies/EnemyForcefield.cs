using UnityEngine;

/// <summary>
/// Forcefield bubble enemy. It can only be destroyed once its weapon has started attacking, and it
/// plays its pop effect where each damaging hit lands.
/// </summary>
public class EnemyForcefield : Enemy
{
    public static float RADIUS_DEFAULT = 15.0f;
    /// <summary>
    /// Scale works out to radius / RADIUS_DEFAULT: radius 15 gives localScale 1, radius 30 gives 2.
    /// </summary>
    public static float RADIUS_SCALE_FIX = 1.0f / (RADIUS_DEFAULT * 2.0f); // NOTE 1 of 2: Monkeying around with 3D modeling to get the desired size of the forcefield

    public Collider _forcefieldCollider;
    public Collider _forcefieldColliderInterior;
    public Collider _forcefieldColliderTrigger;
    public ForcefieldWeapon _forcefieldWeapon;
    public ParticleSystem bubblePopParticles;
    public Animation FX_BubblePop;

    public override void EnemyStart()
    {
        base.EnemyStart();
        SetState(State.Idle);    // NOTE: Don't remove this bad boy--forcefields don't use the old Walk_Idle system

        if(FX_BubblePop != null)
        {
            FX_BubblePop.gameObject.SetActive(false);
        }
    }

    // Used by encounter editor, etc
    public void SetRadiusOverride(float radius)
    {
        // A radius of zero or less falls back to RADIUS_DEFAULT.
        if (radius <= 0.0f)
            radius = EnemyForcefield.RADIUS_DEFAULT;
        _forcefieldWeapon.shockDistance = radius - 0.1f;    // NOTE: Need to set this to slighty less than our actual collider so the charge down doesn't block actual attack damage!
        _forcefieldCollider.transform.localScale = Vector3.one * radius * 2f * EnemyForcefield.RADIUS_SCALE_FIX; // NOTE 2 of 2: Monkeying around with 3D modeling to get the desired size of the forcefield
    }

    public override bool OnHit(Vector3 hitPosition, int damage, BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
    {
        // If the weapon has not started its attack, a hit that would take health to zero or below
        // is dropped entirely: no effect and no damage.
        if (_forcefieldWeapon.StartedAttack == false && CurrentHealth - damage <= 0)
        {
            return false;
        }
        if (damage > 0)
        {
            if (bubblePopParticles != null && FX_BubblePop != null)
            {
                bubblePopParticles.transform.position = hitPosition;
                // Point the effect outward along the line from the enemy's centre through the hit
                // point.
                bubblePopParticles.transform.LookAt(hitPosition + (hitPosition - transform.position));
                bubblePopParticles.Play();
                FX_BubblePop.gameObject.SetActive(true);
                FX_BubblePop.transform.position = hitPosition;
                FX_BubblePop.transform.LookAt(hitPosition + (hitPosition - transform.position));
                FX_BubblePop.Play();
            }
        }
        base.OnHit(hitPosition, damage, damageSource);
        // Always reports false to the caller, whether or not damage was applied.
        return false;
    }

    public override void Die(BaseDamageable.DamageSource damageSource = DamageSource.Unknown)
    {
        // The colliders go off before base.Die runs. Only the main collider is required; the other
        // two are optional.
        _forcefieldCollider.enabled = false;
        if (_forcefieldColliderInterior)
        {
            _forcefieldColliderInterior.enabled = false;
        }
        if (_forcefieldColliderTrigger)
        {
            _forcefieldColliderTrigger.enabled = false;
        }
        base.Die(damageSource);
    }

    /// <summary>
    /// Left empty so the base death effect does not play.
    /// </summary>
    public override void DieFX() { }

    public override void OnSetAttacking()
    {
        base.OnSetAttacking();
    }
}
