/*
 * Reports living damageables that stay inside this trigger to the player's drifter. On each
 * overlap callback, a ray from this collider's centre toward the other collider's centre must hit
 * that very collider first. Damageable types listed in excludeTypes are skipped.
 */
using UnityEngine;

public class DamageableTrigger : MonoBehaviour
{
    public BaseDamageable.DamageableType[] excludeTypes;
    public Collider _collider;
    public LayerMask visibilityLayerMask;

    private bool _useVisibilityRay = true;

    public void SetTrigger(bool active)
    {
        // Disabling the collider stops the overlap callbacks that drive the whole check.
        _collider.enabled = active;
    }

    private void OnTriggerStay(Collider c)
    {
        if (RM.drifter == null || c == null)
        {
            return;
        }

        BaseDamageable damageable = c.gameObject.GetComponent<BaseDamageable>();

        if (damageable && damageable.GetIsAlive())
        {
            bool inLOS = !_useVisibilityRay;

            // visibility ray check
            if (_useVisibilityRay)
            {
                // The ray reaches only as far as the other centre and ignores triggers. If it hits
                // nothing in visibilityLayerMask, or hits something else first, the target counts
                // as out of sight.
                if (Physics.Raycast(new Ray(_collider.bounds.center, c.bounds.center - _collider.bounds.center),
                    out RaycastHit rayHit,
                    Vector3.Distance(c.bounds.center, _collider.bounds.center),
                    visibilityLayerMask,
                    QueryTriggerInteraction.Ignore))
                {
                    if (rayHit.collider == c)
                    {
                        inLOS = true;
                    }
                }
            }

            if (!inLOS)
            {
                return;
            }

            // check if this damageable type is excluded from sticking to the player
            for (int i = 0; i < excludeTypes.Length; i++)
            {
                if (damageable.GetDamageableType() == excludeTypes[i])
                {
                    return;
                }
            }

            RM.drifter.OnMovementHitDamageable(damageable);
        }
    }
}
