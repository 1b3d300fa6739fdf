/*
 * Forwards every hit and bomb hit unchanged to transferTarget and returns that target's OnHit
 * result, so damage landing here is taken by the other damageable.
 */
using UnityEngine;

public class DamageableTransfer : BaseDamageable
{
    public BaseDamageable transferTarget;

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        return transferTarget.OnHit(hitPosition, damage, damageSource);
    }

    public override void OnHitBomb(Vector3 hitDirection, int damage)
    {
        transferTarget.OnHitBomb(hitDirection, damage);
    }
}
