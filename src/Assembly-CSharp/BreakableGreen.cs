/*
 * A one-hit breakable that keeps turning to face the player on the horizontal plane and breaks
 * itself 0.1 s after the player first comes within range. Spawn activates it and runs a short
 * teleport-in routine. Die stops that routine if it is still pending before the base death, then
 * plays a bark and a vanish sound.
 */
using System.Collections;
using UnityEngine;

public class BreakableGreen : Breakable
{
    const string barkOnDie = "BARK_GREEN_AGAIN_SHEOL";
    const string soundOnDie = "GREEN_VANISH";
    public ParticleSystem teleportParticles;
    public SkinnedMeshRenderer greenMesh;
    public GameObject hideBeforeTeleport;
    float m_killTimer;
    bool m_killedByTouch;

    public override void OnHitBomb(Vector3 direction, int damage) {
        // Any bomb hit is forwarded as 999 damage, whatever damage it carried.
        base.OnHitBomb(direction, 999);
    }

    /// <summary>
    /// Left empty, so no death effect is played from this override.
    /// </summary>
    public override void DieFX() {
    }

    public override void DieSFX() {
        AudioController.Play(breakSound, transform.position, null);
    }

    public override void Setup() {
        // Health is forced to 1 both before and after base setup, so the value stays 1 whatever
        // base.Setup assigns.
        maxHealth = 1;
        base.Setup();
        maxHealth = 1;
        CurrentHealth = 1;
    }

    public override void OnUpdate(float deltaTime) {
        base.OnUpdate(deltaTime);
        if (RM.drifter == null)
            return;

        Vector3 a = RM.playerPosition;
        Vector3 b = transform.position - a;
        // Zeroing the height keeps the facing to a turn about the vertical axis.
        b[1] = 0f;
        transform.forward = -b.normalized;
        Vector3 c = transform.position + Vector3.up * 1.5f;
        
        // Range is measured from a point 1.5 units above the pivot; the flag lets the countdown
        // start only once.
        if (Vector3.Distance(c, RM.playerPosition) < 13f && !m_killedByTouch) {
            m_killTimer = 0.1f;
            m_killedByTouch = true;
        }

        if (m_killTimer > 0) {
            m_killTimer -= deltaTime;
            if(m_killTimer <= 0) {
                // When the 0.1 s countdown expires, it deals 1 damage to itself at the raised
                // point.
                OnHit(c, 1, DamageSource.Unknown);
            }
        }
    }

    public void Spawn() {
        gameObject.SetActive(true);
        _spawnRoutine = StartCoroutine(SpawnRoutine());
    }

    System.Collections.IEnumerator SpawnRoutine() {
        greenMesh.enabled = false;
        hideBeforeTeleport.SetActive(false);
        teleportParticles.Play();
        AudioController.Play(_ambientSFX, transform);
        // Mesh and hidden objects reappear after 0.56 s, while the teleport particles play.
        yield return new WaitForSeconds(0.56f);
        greenMesh.enabled = true;
        hideBeforeTeleport.SetActive(true);
    }

    Coroutine _spawnRoutine = null;

    public override void Die(DamageSource damageSource = DamageSource.Unknown) {
        if (_spawnRoutine != null) {
            StopCoroutine(_spawnRoutine);
        }

        
        base.Die(damageSource);
        AudioController.Play(barkOnDie);
        AudioController.Play(soundOnDie);
    }
}
