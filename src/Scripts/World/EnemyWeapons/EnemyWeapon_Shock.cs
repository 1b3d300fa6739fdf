/*
 * Forcefield weapon driven by distance: each fixed update it compares the player's head position
 * with shockDistance. The first entry raises a spring that feeds the renderers' "_Active" shader
 * value, plays an alert, sets the owning enemy to Attacking, turns on eye tracking and hides the
 * outer mesh. Leaving range afterwards lowers the spring and, while the enemy is alive, hits it
 * for 10000. Idle is overridden to do nothing, so the base tracking fallback never pulls it back.
 */
using UnityEngine;

/// <summary>
/// Weapon for Crab Boss (rn only Crab boss) which sets up a forcefield around it and shocks you when you get too close
/// </summary>
public class ForcefieldWeapon : EnemyWeapon
{
    private const string SFX_ALERT = "ENEMY_FORCEFIELD_ALERT";
    public float shockDistance = 10f;

    /// <summary>
    /// Current value starts at 0; OnPlayerEnter and OnPlayerExit set its target to 1 and 0.
    /// </summary>
    private SpringFloat _shockAreaDangerSpring = new SpringFloat(20f, 1, 0, 0, false);
    public Renderer[] forcefieldRenderers;
    private MaterialPropertyBlock _forcefieldMatBlock;

    public Enemy forcefieldEnemy;
    public Forcefield forcefield;
    
    public EnemyEyeAnimator[] forcefieldEyeObjects;
    public Renderer forcefieldOuterMeshRenderer;

    private bool _startedAttack;

    public override void WeaponStart()
    {
        _forcefieldMatBlock = new MaterialPropertyBlock();
        // Lets the forcefield react when its enemy is destroyed.
        forcefieldEnemy.OnDestroyed += forcefield.OnParentEnemyForcefieldDestroyed;
        
        base.WeaponStart();
    }

    public bool StartedAttack => _startedAttack;

    private void OnPlayerEnter()
    {
        _shockAreaDangerSpring.TargetValue = 1f;
        AudioController.Play(SFX_ALERT, transform);
        forcefieldEnemy.SetState(Enemy.State.Attacking);
        // Nothing here resets this flag, so entry effects run once; later, whenever the player is
        // out of range, OnPlayerExit runs again each update, and only the alive check stops repeat
        // hits.
        _startedAttack = true;
        if (forcefieldEyeObjects != null && forcefieldEyeObjects.Length > 0)
        {
            for (int i = 0; i < forcefieldEyeObjects.Length; ++i)
            {
                forcefieldEyeObjects[i].trackPlayer = true;
            }   
        }

        if (forcefieldOuterMeshRenderer)
        {
            forcefieldOuterMeshRenderer.enabled = false;
        }
    }

    public override void Idle()
    {
        //Don't go back to idle, just stay attacking now
    }

    private void OnPlayerExit()
    {
        _shockAreaDangerSpring.TargetValue = 0f;
        if (forcefieldEnemy.GetIsAlive() && _startedAttack)
        {
            forcefieldEnemy.OnHit(RM.drifter.headBob.GetWorldPositionUnmodified(), 10000);
        }
    }

    public bool GetIsPlayerInRange()
    {
        // A null drifter counts as out of range, which triggers the exit branch once attacking has
        // started.
        if (RM.drifter == null) { return false; }
        // Example: shockDistance 10 and a head 9.5 units away is in range; exactly 10 also counts.
        return Vector3.Distance(RM.drifter.headBob.GetWorldPositionUnmodified(), transform.position) <= shockDistance;
    }

    public override void SetVisible(bool visible)
    {
        base.SetVisible(visible);
        
        //Things this component owns
        for (int i = 0; i < forcefieldRenderers.Length; ++i)
        {
            forcefieldRenderers[i].enabled = visible;
        }
    }

    /// <summary>
    /// Base WeaponUpdate is not called, so the spring never moves or rotates this weapon.
    /// </summary>
    public override void WeaponUpdate()
    {
        if (GetIsPlayerInRange() && _startedAttack == false)
        {
            OnPlayerEnter();
        }
        else if (GetIsPlayerInRange() == false && _startedAttack)
        {
            OnPlayerExit();
        }

        _shockAreaDangerSpring.Update();
        // Property blocks set "_Active" per renderer without creating material instances.
        for (int i = 0; i < forcefieldRenderers.Length; ++i)
        {
            forcefieldRenderers[i].GetPropertyBlock(_forcefieldMatBlock);
            _forcefieldMatBlock.SetFloat("_Active", _shockAreaDangerSpring.CurrentValue);
            forcefieldRenderers[i].SetPropertyBlock(_forcefieldMatBlock);
        }
    }
    
    /// <summary>
    /// Replaces the base gizmos, so alert and lose-target spheres are not drawn here.
    /// </summary>
    public override void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, shockDistance);
    }
}
