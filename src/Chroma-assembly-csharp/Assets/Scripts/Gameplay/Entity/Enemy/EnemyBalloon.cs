/*
 * An enemy that bobs up and down around its spawn point and, when struck, pops and launches the
 * player upward. OnBalloonHit lets only the first hit through. PopRoutine then scales the jump by
 * the height gap, disables the collider and kills the balloon, then waits one frame before forcing
 * the player's jump. DieFX and DieSFX supply the pop effect and sound.
 */
using UnityEngine;
using System.Collections;

public class EnemyBalloon : Enemy
{
    public float popJumpForce = 5f;
    public float popJumpHeightScale = 0.75f;
    public float sineMovementDist = 1f;
    public float sineMovementSpeed = 2f;
    private bool _popped = false;
    private Vector3 _origin;
    private float _seed;

    public override void EnemyStart()
    {
        _origin = transform.position;
        // A random phase so several balloons do not bob in unison.
        _seed = UnityEngine.Random.Range(0, 1f);
    }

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
        // The position is recomputed from the fixed origin every frame, so the bob never drifts.
        transform.position = Utils.GetSineOffsetPosition(_origin, Vector3.up, sineMovementDist, sineMovementSpeed, 1, _seed);
    }

    public void OnBalloonHit()
    {
        // _popped is never reset, so any later hit does nothing.
        if(!_popped)
        {
            RM.mechController.ForceStompAfterglow();
            _popped = true;
            StartCoroutine(PopRoutine());
        }
    }

    IEnumerator PopRoutine()
    {
        float force = popJumpForce;
        float mechHeight = transform.position.y;
        float playerHeight = RM.playerPosition.y;
        float heightDif = mechHeight - playerHeight;
        // A balloon higher than the player gives a stronger jump. For example, 4 units above with
        // scale 0.75 turns the base 5 into 8; a balloon below the player lowers the force.
        force += heightDif * popJumpHeightScale;
        _Collider.enabled = false;
        Die(BaseDamageable.DamageSource.Unknown);
        // The jump is forced one frame after Die, not in the same frame.
        yield return null;
        RM.drifter.ForceJump(force, true, true, 1);
    }

    public override void DieFX()
    {
        RM.exploder.BalloonPop(transform.position);
    }

    public override void DieSFX()
    {
        AudioController.Play("ENEMY_BALLOON_POP", transform.position, null);
    }
}
