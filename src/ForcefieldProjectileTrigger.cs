/*
 * Reacts to projectiles leaving the trigger volume. A raycast back along the projectile's velocity
 * finds where it crossed the field. Projectiles aimed at the player play an escape sound and
 * particles at that point; any other projectile deals 1 damage to the linked damageable while it
 * is alive.
 */
using UnityEngine;

public class ForcefieldProjectileTrigger : MonoBehaviour
{
    public LayerMask mask;
    public Collider c;
    public BaseDamageable playerProjectilesDamageable;

    private void OnTriggerExit(Collider other)
    {
        ProjectileBase proj = other.GetComponent<ProjectileBase>();
        // The ray starts at the projectile and runs opposite to its velocity for up to 25 units,
        // and it also counts trigger colliders on the mask. If nothing is hit, the exit is
        // ignored.
        if (proj && Physics.Raycast(proj.transform.position, -proj.Velocity, out RaycastHit hit, 25, mask, QueryTriggerInteraction.Collide))
        {
            if (proj._damageTarget == ProjectileBase.DamageTarget.Player ||
                proj._damageTarget == ProjectileBase.DamageTarget.DamageableAndPlayer)
            {
                AudioController.Play("IMPACT_FORCEFIELD_ESCAPE", hit.point);
                if (proj._damageTarget == ProjectileBase.DamageTarget.Player ||
                    proj._damageTarget == ProjectileBase.DamageTarget.DamageableAndPlayer)
                {
                    RM.exploder.ForcefieldEscapeParticlesDust(hit.point, proj.transform.forward);
                }

                RM.exploder.ForcefieldEscapeParticles(hit.point, hit.normal);
            }
            else if(playerProjectilesDamageable.GetIsAlive())
            {
                // The hit is placed at the point where the ray struck the field.
                playerProjectilesDamageable.OnHit(hit.point, 1);
            }
        }
    }
}
