/*
 * Scripted sniper shot run as a timed state machine: Delay, PickingTarget, LockingOn, Shooting,
 * then Done. The state blocks in Update are tested one after another in a single pass, so a switch
 * made in one block lets the next block run in the same frame. A predictive sniper aims at the
 * target lying most in the player's horizontal direction of travel. After the shot, coroutines
 * break the target breakables and enable an object, and the sniper destroys itself once both
 * delays have passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RedSniper : MonoBehaviour
{
    public enum RedSniperType
    {
        SingleTarget = 0,
        Predictive,
    }

    private enum RedSniperState
    {
        Delay = 0,
        PickingTarget,
        LockingOn,
        Shooting,
        Done,
    }

    public Transform laser;
    public Transform laserDot;
    /// <summary>
    /// In predictive mode these two lengths are overwritten with 0.2 and 0.04 when the target is
    /// picked.
    /// </summary>
    public float m_lockOnLength = 1.3f;
    public float m_shootStateLength = 0.3f;
    public Transform[] targets;
    private Transform m_target;
    public ParticleSystem impactParticles;
    private float m_stateTimer;

    public float initalDelayLength;
    
    
    public GameObject onFinishEnable;
    public float onFinishDelayLength;

    public ObjectSpawner onFinishBreakableSpawner;
    public Breakable[] onFinishBreakable;
    public float onFinishBreakableDelayLength;
    public Animation onFinishAnimation;

    private const float DESTROY_DELAY = 0.5f;

    public RedSniperType sniperType;

    private RedSniperState m_state;
    private bool m_stateInit;

    /// <summary>
    /// Resets the per-state timer and the init flag, so the next state's one-time setup runs the
    /// first time its block is reached.
    /// </summary>
    void SwitchState(RedSniperState newState)
    {
        m_state = newState;
        m_stateInit = false;
        m_stateTimer = 0.0f;
    }

    void Start()
    {
        
    }

    void Update()
    {
        m_stateTimer += Time.deltaTime;

        if (m_state == RedSniperState.Delay)
        {
            if (!m_stateInit)
            {
                m_stateInit = true;
            }
            if (m_stateTimer >= initalDelayLength)
            {
                SwitchState(RedSniperState.PickingTarget);
            }
        }

        if (m_state == RedSniperState.PickingTarget && !m_stateInit)
        {
            m_stateInit = true;
            if (sniperType == RedSniperType.SingleTarget)
            {
                // Single-target mode always fires at the first entry, so targets must hold at
                // least one element.
                m_target = targets[0];
            }
            else
            {
                m_lockOnLength = 0.2f;
                m_shootStateLength = 0.04f;

                var driftVelocity = RM.drifter.MovementVelocity;
                driftVelocity[1] = 0.0f;
                // Movement is flattened to the horizontal plane; when standing still the
                // normalized vector is zero, every dot is 0, and the first target wins.
                driftVelocity = driftVelocity.normalized;

                float topDot = 0.0f;
                int topIndex = -1;
                for (int i = 0; i < targets.Length; i++)
                {
                    var pToT = targets[i].position - RM.drifter.GetFeetPosition();
                    pToT[1] = 0.0f;
                    pToT = pToT.normalized;

                    Debug.LogError(RM.drifter.MovementVelocity + "    " + Vector3.Dot(driftVelocity, pToT) + "    " + topDot);

                    // The topIndex check makes the first target the starting pick even with a
                    // negative dot; moving along +x with targets at +x and -x gives dots 1 and -1,
                    // so the +x target is chosen.
                    if (topIndex < 0 || Vector3.Dot(driftVelocity, pToT) > topDot)
                    {
                        topDot = Vector3.Dot(driftVelocity, pToT);
                        topIndex = i;
                    }
                }

                m_target = targets[topIndex];
                // Predictive mode replaces onFinishBreakable with the chosen target's Breakable,
                // so only that target is broken after the shot.
                onFinishBreakable = new Breakable[] { m_target.GetComponent<Breakable>() };
            }
            SwitchState(RedSniperState.LockingOn);
        }

        if (m_state == RedSniperState.LockingOn)
        {
            if (!m_stateInit)
            {
                m_stateInit = true;
                AudioController.Play("RED_GUN_COCK", laser.position);
            }

            Vector3 dir = (m_target.position - laser.position).normalized;

            float noiseLerp = 0.9f;
            Vector3 offset = new Vector3(
                (Mathf.PerlinNoise((Time.timeSinceLevelLoad + 3.3f) * noiseLerp, (Time.timeSinceLevelLoad + 1.65f) * noiseLerp) - 0.5f) * 2.0f,
                (Mathf.PerlinNoise((Time.timeSinceLevelLoad + 2.12f) * noiseLerp, (Time.timeSinceLevelLoad + 1.87f) * noiseLerp) - 0.5f) * 2.0f,
                0.0f);

            // Aim wobble fades linearly to zero: with a lock-on of 1.3 seconds it is about 0.92 at
            // the start and reaches 0 at 1.2 seconds.
            float offsetMult = 1.0f - Mathf.Min(m_stateTimer + 0.1f, m_lockOnLength) / m_lockOnLength;
            // The noise terms are scaled to about -1..1, so the laser swings by up to roughly 10
            // degrees on the x and y Euler axes.
            dir = Quaternion.Euler(offset * 10.0f * offsetMult) * dir;

            float dist = 900.0f;
            RaycastHit hit;
            // The laser length defaults to 900 and is cut to the first physics hit, so the dot
            // sits on whatever blocks the beam.
            if (Physics.Raycast(laser.position, dir, out hit, dist))
            {
                dist = hit.distance;
            }

            laser.rotation = Quaternion.LookRotation(dir);
            laser.localScale = new Vector3(0.1f, 0.1f, dist);
            laserDot.position = laser.position + laser.forward * dist;

            if (m_stateTimer >= m_lockOnLength)
            {
                SwitchState(RedSniperState.Shooting);
            }
        }

        if (m_state == RedSniperState.Shooting)
        {
            if (!m_stateInit)
            {
                m_stateInit = true;
                // On entering Shooting the wobble is dropped and the laser points straight at the
                // target with its exact length.
                laser.rotation = Quaternion.LookRotation((m_target.position - laser.position).normalized);
                laser.localScale = new Vector3(0.1f, 0.1f, (m_target.position - laser.position).magnitude);
            }

            if (m_stateTimer >= m_shootStateLength)
            {
                AudioController.Play("RED_GUN_SHOT", laser.position);
                laser.gameObject.SetActive(false);
                laserDot.gameObject.SetActive(false);
                impactParticles.transform.position = m_target.position;
                impactParticles.Play();

                // Both delayed effects start here and depend on this object staying alive until
                // they finish.
                StartCoroutine(EnableOnFinishBreakable(onFinishBreakableDelayLength));
                StartCoroutine(EnableOnFinishGameObject(onFinishDelayLength));

                if (onFinishAnimation != null)
                {
                    onFinishAnimation.Play();
                }
            
                SwitchState(RedSniperState.Done);
            }
        }

        if (m_state == RedSniperState.Done)
        {
            // Unity stops a behaviour's coroutines when its object is destroyed, so destruction
            // waits for the longer delay plus 0.1 seconds to let both effects run.
            if (m_stateTimer > (Mathf.Max(onFinishDelayLength, onFinishBreakableDelayLength)) + 0.1f)
            {
                Destroy(gameObject);
            }
        }
    }

    public IEnumerator EnableOnFinishGameObject(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (onFinishEnable != null)
        {
            onFinishEnable.SetActive(true);
        }
    }

    public IEnumerator EnableOnFinishBreakable(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (onFinishBreakableSpawner != null)
        {
            // Damage equal to the current health brings the spawned damageable to zero, with its
            // damage counter text turned off first.
            onFinishBreakableSpawner.GetSpawnedDamageable().displayDamageCounterText = false;
            onFinishBreakableSpawner.GetSpawnedDamageable().OnHit(m_target.position, onFinishBreakableSpawner.GetSpawnedDamageable().CurrentHealth, BaseDamageable.DamageSource.Unknown);
        }

        // onFinishBreakable is read without a null check, so it must be assigned even when empty.
        if (onFinishBreakable.Length > 0)
        {
            for (int i = 0; i < onFinishBreakable.Length; i++)
            {
                // Each breakable takes one more than its maximum health, enough to break it from
                // full health.
                onFinishBreakable[i].OnHit(m_target.position, onFinishBreakable[i].maxHealth + 1, BaseDamageable.DamageSource.Unknown);
            }
        }
    }
}
