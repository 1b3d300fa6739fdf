/*
 * Drives a legacy Animation component with three optional clips: a looping idle, and one-shot
 * attack and hit clips that fade back into idle. OnEnable caches the clip names, sets speeds and
 * wrap modes, turns the normalized blend lengths into seconds and subscribes to UpdateManager.
 * Attack and Hit cross-fade into their clip, remember its state in currAnim and queue a return to
 * idle at a normalized time. OnUpdate polls that state each frame and fires the queued idle
 * cross-fade once the clip has played far enough. An idleQueueTime of -1 means no return is
 * pending.
 */
using UnityEngine;

public class EnemyAnimationController : MonoBehaviour, IManagedUpdateBehaviour {

    public Animation enemyAnimation;
    public AnimationClip idleClip;
    public AnimationClip attackClip;
    public AnimationClip hitClip;

    public float idleToAttackBlend = 0.1f;
    public float idleToHitBlend = 0.1f;

    /// <summary>
    /// The start value is a fraction of the clip (0.96 means 96% through), and the blend value is a
    /// fraction of the clip's length that OnEnable converts to seconds.
    /// </summary>
    public float attackToIdleStartNormalized = 0.96f;
    public float attackToIdleBlendNormalized = 0.25f;
    /// <summary>
    /// Only a default: OnEnable replaces it with seconds taken from the real clip length whenever
    /// an attack clip exists.
    /// </summary>
    private float attackToIdleTime = 0.25f;

    public float hitToIdleStartNormalized = 0.624561f;
    public float hitToIdleBlendNormalized = 0.1527941f;
    private float hitToIdleTime = 0.1527941f;

    public float idleSpeed = 1.0f;
    public float attackSpeed = 1.0f;
    public float hitSpeed = 1.666f;

    private string idle;
    private string attack;
    private string hit;

    /// <summary>
    /// A negative value means no idle return is queued. Attack and Hit set it only after assigning
    /// currAnim, so OnUpdate never reads currAnim before it is set.
    /// </summary>
    private float idleQueueTime = -1f;
    private float idleBlendTime;

    private AnimationState currAnim;

    private void OnEnable()
    {
        enemyAnimation.animatePhysics = false;
        enemyAnimation.cullingType = AnimationCullingType.BasedOnRenderers;
        enemyAnimation.wrapMode = WrapMode.Default;

        // The names index the Animation's states. A missing clip leaves its name null, and the
        // matching action then does nothing.
        idle = idleClip != null? idleClip.name : null;
        attack = attackClip != null? attackClip.name : null;
        hit = hitClip != null? hitClip.name : null;

        if(idle != null)
        {
            // Idle speed is varied by up to 20% either way (idleSpeed 1 gives 0.8 to 1.2) and the
            // clip starts at a random phase, so instances sharing the clip start out of step.
            enemyAnimation[idle].speed = idleSpeed * (1 + UnityEngine.Random.Range(-0.2f, 0.2f));
            enemyAnimation[idle].normalizedTime = UnityEngine.Random.Range(0f, 1f);
            enemyAnimation[idle].wrapMode = WrapMode.Loop;
            enemyAnimation.Play(idle);
        }
        if(attack != null)
        {
            enemyAnimation[attack].speed = attackSpeed;
            // ClampForever holds the final pose instead of stopping, so the clip stays in place
            // until the queued idle cross-fade replaces it.
            enemyAnimation[attack].wrapMode = WrapMode.ClampForever;
            // Converts the blend fraction to seconds at the playback speed. For example, a 2 s
            // clip with 0.25 at speed 1 gives a 0.5 s fade, and at speed 2 it gives 0.25 s.
            attackToIdleTime = enemyAnimation[attack].length * attackToIdleBlendNormalized / attackSpeed;
        }
        if(hit != null)
        {
            enemyAnimation[hit].speed = hitSpeed;
            enemyAnimation[hit].wrapMode = WrapMode.ClampForever;

            hitToIdleTime = enemyAnimation[hit].length * hitToIdleBlendNormalized / hitSpeed;
        }

        UpdateManager.SubscribeToUpdate(this);
    }

    private void OnDisable()
    {
        UpdateManager.UnsubscribeFromUpdate(this);
    }

    public void OnUpdate(float deltaTime)
    {
        // Fires once the current one-shot clip's normalizedTime reaches the queued point. It then
        // clears the queue so the fade is not restarted every frame.
        if(idleQueueTime >= 0 && idleQueueTime <= currAnim.normalizedTime)
        {
            // Mathf.Max keeps the fade length from going negative.
            enemyAnimation.CrossFade(idle, Mathf.Max(0, idleBlendTime));
            idleQueueTime = -1;
            idleBlendTime = 0;
        }
    }

    public void Attack()
    {
        if(attack != null)
        {
            enemyAnimation.CrossFade(attack, idleToAttackBlend);
            currAnim = enemyAnimation[attack];
            if(idle != null)
            {
                // With the default 0.96 the fade to idle begins when the attack is 96% played. If
                // there is no idle clip, nothing is queued and the attack simply holds its last
                // pose.
                idleQueueTime = attackToIdleStartNormalized;
                idleBlendTime = attackToIdleTime;
            }
        }
    }
    public void Hit()
    {
        if(hit != null)
        {
            enemyAnimation.CrossFade(hit, idleToHitBlend);
            currAnim = enemyAnimation[hit];
            if(idle != null)
            {
                idleQueueTime = hitToIdleStartNormalized;
                idleBlendTime = hitToIdleTime;
            }
        }
    }

}
