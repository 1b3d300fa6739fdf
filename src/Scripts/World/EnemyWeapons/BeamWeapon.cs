/*
 * Counts scaled time from StartAttack and, once the count reaches attackLength while still
 * attacking, applies weaponDamage once through OnHit. GetUIBeamIndicatorDangerLevel reports the
 * charge as a fraction.
 */
using UnityEngine;

// An enemy weapon that charges a beam over its attack length and hits the player when fully charged.
public class BeamWeapon : EnemyWeapon
{
    private float _chargeTimer;
    /// <summary>
    /// Reset only by StartAttack, so each attack hits at most once.
    /// </summary>
    private bool _hasFired;

    public override void StartAttack()
    {
        base.StartAttack();
        _chargeTimer = 0f;
        _hasFired = false;
    }

    public override void StopAttack()
    {
        base.StopAttack();
        _chargeTimer = 0f;
    }

    public override void WeaponUpdate()
    {
        base.WeaponUpdate();
        if (!_isAttacking || _hasFired)
        {
            return;
        }
        _chargeTimer += Time.deltaTime;
        if (_chargeTimer >= attackLength)
        {
            _hasFired = true;
            if (RM.mechController != null)
            {
                RM.mechController.OnHit(weaponDamage, transform.position);
            }
        }
    }

    public float GetUIBeamIndicatorDangerLevel()
    {
        if (!_isAttacking || _hasFired)
        {
            return 0f;
        }
        // Example: attackLength 2 and 0.5 s charged give 0.25; the 0.01 floor keeps a zero length
        // from dividing by zero.
        return Mathf.Clamp01(_chargeTimer / Mathf.Max(0.01f, attackLength));
    }
}
