/*
 * Deals a fixed 40 damage at the first contact point to any Breakable it collides with, unless
 * that breakable's type is in the exclusion list.
 */
using UnityEngine;

public class BreakableTrigger : MonoBehaviour
{
    public BaseDamageable.DamageableType[] excludeTypes;
    int _collisionEnterDamage = 40;
    void OnCollisionEnter(Collision c) {
        // Looks only on the hit collider's own GameObject, so a Breakable on a parent object is
        // not found.
        Breakable b = c.collider.gameObject.GetComponent<Breakable>();
        if (b) {
            for (int i = 0; i < excludeTypes.Length; i++) {
                if(b.GetDamageableType() == excludeTypes[i]) {
                    return;
                }
            }
            b.OnHitManual(c.GetContact(0).point, _collisionEnterDamage);
        }
    }
}
