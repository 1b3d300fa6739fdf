/*
 * Flies a short-lived enemy in a straight line, carrying tripwires that it sets up as Boss-type,
 * dynamic and with maximum health. Movement runs through UpdateManager's fixed update, which the
 * enemy joins in OnEnable and leaves in OnDisable, while OnUpdate counts its lifetime. The enemy
 * dies on the first update after the count exceeds UFOLifetime. Hits pass through with zero
 * damage, and the state overrides are empty, so the base state handlers do not run.
 */
using UnityEngine;

public class EnemyUFO : Enemy, IManagedFixedUpdateBehaviour
{
    [Header("UFO")]
    public Rigidbody _rigidbody;

    // Original orientation
    private Vector3 _initialOrientation;

    private float lifetimeCounter;

    public float UFOMoveSpeed = 2;
    public float UFOLifetime = 5;

    public EnemyTripwire[] tripwires;



    #region Creation

    public override void EnemyStart()
    {
        // Grab the off the ground orientation
        _initialOrientation = transform.forward;

        lifetimeCounter = 0;
        for(int i = 0; i < tripwires.Length; i++)
        {
            tripwires[i].SetTripwireType(EnemyTripwire.TripwireType.Boss);
            // Must make the health basically infinite to survive the entire flyby
            tripwires[i].SetNewHealth(int.MaxValue, int.MaxValue);
            tripwires[i].SetDynamic(true);
        }
        
    }
    #endregion

    #region Fixed Update
    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateManager.SubscribeToFixedUpdate(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UpdateManager.UnsubscribeFromFixedUpdate(this);
    }

    public void OnFixedUpdate(float fixedDeltaTime)
    {
        if (GetIsAlive())
        {
            UpdateUFOMove();
        }
    }

    private void UpdateUFOMove()
    {
        // Moves a fixed distance each physics step: with a speed of 2 and a 0.02 step, 0.04 units.
        _rigidbody.MovePosition(transform.position + _initialOrientation * UFOMoveSpeed * Time.fixedDeltaTime);
    }
    #endregion

    #region Update
    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        // kill ufo if should die, by design
        if (lifetimeCounter > UFOLifetime && GetIsAlive())
        {
            Die();
        }
        else
        {
            lifetimeCounter += 1 * deltaTime;
        }
    }

    #endregion

    #region Overrides

    // Immune to shots
    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        // Keeps the base hit handling but always passes zero damage.
        return base.OnHit(hitPosition, 0, damageSource);
    }

    /// <summary>
    /// Left empty so the base state handlers never run for this enemy.
    /// </summary>
    public override void OnSetIdle()
    {
        
    }

    public override void OnSetAlerted()
    {
       

    }

    public override void OnSetStunned()
    {
        
    }

    public override void OnSetAttacking()
    {

    }

    public override void OnSetReloading()
    {

    }

    public override void EnemyUpdate()
    {
        
    }

    public override void Die(DamageSource damageSource = DamageSource.Unknown)
    {
        base.Die(damageSource);
    }
    #endregion

    #region Telefrag

    public override void OnTelefragStart()
    {
        base.OnTelefragStart();
    }

    private void OnDrawGizmos()
    {
    }
    #endregion

    #region Fx

    public override void DieFX()
    {
        base.DieFX();
    }

    public override void DieSFX()
    {
        base.DieSFX();
    }

    #endregion
    
    private void OnDrawGizmosSelected()
    {
    }
    
}
