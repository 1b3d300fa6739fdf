/*
 * Wraps the boss's Animator. PlayAnimation starts a state named after an enum value from its first
 * frame, unless the request is NONE or is a HIT_1 during a beam attack. Bool and trigger setters
 * pass flags through. Movement input goes to two springs that LateUpdate advances and writes to
 * the MoveX and MoveY parameters every frame.
 */
using UnityEngine;

public class EnemyBossAnimator : MonoBehaviour
{
    /// <summary>
    /// Values are turned into Animator state names with ToString, so each name must match a state
    /// on layer 0.
    /// </summary>
    public enum Animation
    {
        NONE,
        IDLE,
        BUFF,
        ATTACK_KIBLAST,
        ATTACK_LONG,
        ATTACK_CHARGEBALL_TRIPLE,
        ATTACK_GROUND,
        ATTACK_UNDERHAND_LOB,
        HIT_1,
        STUN,
        DIE,
        DEATH_PERFORMANCE,
        DEATHBLOW_HIT,
        STUN_BACK,
        ATTACK_BEAM,
    }

    Animation _lastAnimation;

    public Animator _animator;

    public void PlayAnimation(Animation newAnim)
    {
        if (_animator != null)
        {
            bool cancel = false;
            if(newAnim == Animation.NONE)
            {
                cancel = true;
            }

            // While BeamAttack is set, hit reactions are dropped so the beam animation continues.
            if(_animator.GetBool("BeamAttack") && newAnim == Animation.HIT_1)
            {
                cancel = true;
            }

            if(!cancel)
            {
                // Layer 0, normalized time 0: the state restarts even if it is already playing.
                _animator.Play(newAnim.ToString(), 0, 0);
                _lastAnimation = newAnim;
            }
        }
    }

    public void SetBeam(bool beam)
    {
        _animator.SetBool("BeamAttack", beam);
    }

    public void SetVulnerable(bool vulnerable)
    {
        if (_animator != null)
        {
            _animator.SetBool("Vulnerable", vulnerable);
        }
    }

    public void TriggerDeathBlow()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("DeathBlow");
        }
    }

    public void SetMoving(bool moving)
    {
        if (_animator != null)
        {
            _animator.SetBool("IsMoving", moving);
        }
    }

    /// <summary>
    /// Smooth the raw movement vector before it reaches the Animator, so blend parameters do not
    /// jump.
    /// </summary>
    SpringFloat _movementXSpring = new SpringFloat(20, 1, false);
    SpringFloat _movementYSpring = new SpringFloat(20, 1, false);

    public void UpdateMovementParameters(Vector2 movement)
    {
        _movementXSpring.TargetValue = movement.x;
        _movementYSpring.TargetValue = movement.y;
    }

    /// <summary>
    /// Editor-only: fills in the Animator from the same GameObject when the field is empty.
    /// </summary>
    private void OnValidate()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }

    private void LateUpdate()
    {
        _movementXSpring.Update();
        _movementYSpring.Update();
        _animator.SetFloat("MoveX", _movementXSpring.CurrentValue);
        _animator.SetFloat("MoveY", _movementYSpring.CurrentValue);
    }
}
