/*
 * Melee weapon that thrusts by lengthening the base class's hold distance while attacking and
 * restoring the value captured in WeaponStart when stopping. Touching the player's trigger deals
 * damage and knockback, limited by a cooldown timer that grows each fixed update.
 */
using UnityEngine;

public class EnemyWeaponMelee : EnemyWeapon
{
    public float weaponThrustAmount = 2f;
    private float _weaponCooldownTimer;
    public float knockbackForce = 10f;
    public float kickupForce = 2f;
    public float weaponCooldown = 1f;

    private float _startHoldDist;

    public override void WeaponStart()
    {
        _startHoldDist = holdDist;
    }

    public override void StartAttack()
    {
        // Example: holdDist 3 and thrust 2 give 5 while attacking.
        holdDist = _startHoldDist + weaponThrustAmount;
    }

    public override void StopAttack()
    {
        holdDist = _startHoldDist;
    }

    public override void WeaponUpdate()
    {
        base.WeaponUpdate();        
        
        // The timer starts at 0, so the first hit needs weaponCooldown seconds of updates.
        _weaponCooldownTimer += 1f * Time.deltaTime;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_weaponCooldownTimer > weaponCooldown && other.CompareTag("Player"))
        {
            Debug.Log("Hit player with EnemyWeaponMelee");
            Vector3 force = (RM.playerPosition - transform.parent.position).normalized;
            if (force.y < 0) { force.y = 0f; }
            // Kickup is added after normalizing: direction (0.6, -0.8, 0) clamps to (0.6, 0, 0),
            // becomes (0.6, 2, 0) with kickup 2, then (6, 20, 0) with knockback 10.
            force.y += kickupForce;
            RM.drifter.AddExternalVelocity(force * knockbackForce);
            RM.mechController.OnHit(weaponDamage, transform.position, false);
            _weaponCooldownTimer = 0f;
        }
    }
}
