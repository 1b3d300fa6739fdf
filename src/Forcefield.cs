/*
 * A damageable that always forwards hits and bomb hits to the base with zero damage, so the hit
 * reactions run but no damage is dealt. It can be destroyed externally through
 * OnParentEnemyForcefieldDestroyed.
 */
using UnityEngine;

public class Forcefield : BaseDamageable
{
    public Renderer[] overrideRenderers;

    public override Renderer[] GetRenderers()
    {
        // An empty or unassigned override array falls back to the base renderers.
        if (overrideRenderers != null && overrideRenderers.Length > 0)
        {
            return overrideRenderers;
        }
        else
        {
            return base.GetRenderers();
        }
    }

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        // Damage is replaced with 0 while the position and source are kept.
        return base.OnHit(hitPosition, 0, damageSource);
    }

    public override void OnHitBomb(Vector3 hitDirection, int damage)
    {
        base.OnHitBomb(hitDirection, 0);
    }

    public void OnParentEnemyForcefieldDestroyed()
    {
        // Lets the owning enemy trigger destruction directly instead of through damage.
        TriggerOnDestroyed();
    }
}
