/*
 * Particle weapon: once attacking, it waits delay seconds and then plays the particle system, with
 * an optional sound, on any fixed update where it is not already playing, so bursts repeat until
 * StopAttack. Collisions reported for the player deal damage, and every collision event gets an
 * impact sound and a spark.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleWeapon : EnemyWeapon
{
    public ParticleSystem weaponParticles;
    
    public float delay = .5f;

    public string weaponSFX = SFX_FIRE;
    
    private List<ParticleCollisionEvent> collisionEvents;
    private float _delayTimer;
    private bool _attacking;
    
    // Start is called before the first frame update
    public override void WeaponStart()
    {
        if (weaponParticles == null)
        {
            weaponParticles = GetComponent<ParticleSystem>();
        }

        collisionEvents = new List<ParticleCollisionEvent>(16);
    }

    public override void StartAttack()
    {
        _attacking = true;
        _delayTimer = 0f;
        base.StartAttack();
    }
    
    public override void StopAttack()
    {
        _attacking = false;
        weaponParticles.Stop();
        base.StopAttack();
    }

    public override void WeaponUpdate()
    {
        base.WeaponUpdate();

        // _delayTimer is reset only in StartAttack, so the wait applies to the first burst; after
        // that the timer stays above delay and each finished burst replays on the next update.
        if (_attacking && weaponParticles.isPlaying == false && _delayTimer <= delay)
        {
            _delayTimer += 1f * Time.deltaTime;
            return;
        }


        if (_attacking && weaponParticles.isPlaying == false)
        {
            // An empty weaponSFX fires silently.
            if (weaponSFX != "")
            {
                AudioController.Play(weaponSFX, transform);
            }
            weaponParticles.Play();
        }
    }

    void OnParticleCollision(GameObject other)
    {
        int safeLength = weaponParticles.GetSafeCollisionEventSize();
        if (collisionEvents.Count < safeLength)
        {
            collisionEvents = new List<ParticleCollisionEvent>(safeLength);
        }

        // GetCollisionEvents writes into the list and returns how many entries apply to this
        // collider; only that many are read below.
        int numCollisionEvents = weaponParticles.GetCollisionEvents(other, collisionEvents);

        if (other.CompareTag("Player"))
        {
            // Damage is applied once per callback, however many particles hit in it.
            RM.mechController.OnHit(weaponDamage, transform.position, false);
        }

        for (int i = 0; i < numCollisionEvents; i++)
        {
            AudioController.Play("IMPACT_BULLET_GENERIC", collisionEvents[i].intersection);
            RM.exploder.Spark(collisionEvents[i].intersection);
        }
    }
}
