/*
 * A platform that starts breaking when the player mounts it. It takes one hit if it has more than
 * 1 health, then ramps its fracture jitter with an exponential ease over one second. After that it
 * deals all remaining health if it is still alive. The flag stops repeat mounts from starting a
 * second routine.
 */
using System.Collections;
using UnityEngine;

public class BreakablePlatform : Breakable
{
    const float LIFETIME = 1.0f;
    bool _isDestroying;
    public void OnPlayerMount() {
        if (!_isDestroying) {
            StartCoroutine(DestructionRoutine());
        }
    }

    IEnumerator DestructionRoutine() {
        _isDestroying = true;
        AudioController.Play("ITEM_BREAKABLE_PLATFORM_MOUNT");
        // At exactly 1 health this hit is skipped, so mounting alone does not deal the last point.
        if(CurrentHealth > 1) {
            OnHit(transform.position + Vector3.up, 1, DamageSource.Unknown);
        }
        
        for(float timer = 0; timer <= LIFETIME; timer += 1 * Time.deltaTime) {
            if (_fractureFX) {
                // Jitter eases from 0 toward 1 as the timer runs from 0 to 1 s, rising quickly at
                // first.
                _fractureFX._jitterAmount = TorvaBexEasing.EaseOutExpo(0, 1, timer / LIFETIME);
            }
            
            yield return null;
        }

        if (GetIsAlive()) {
            OnHit(transform.position + Vector3.up * 3, CurrentHealth, DamageSource.Unknown);
        }
    }

    public override BaseDamageable FindBreakablePlatform() {
        return null;
    }
}
