/*
 * A ghost actor that, on each late update, runs its vanish, reappear and colour-flash timers on
 * the halo and renderers. Once a playback frame is present, it turns on the ground plane toward
 * the player's feet. Jumping, landing and falling produce no reaction, and a turn-around request
 * is ended at once.
 */
using UnityEngine;

public class Green_GhostActor : GhostActor
{
    public Transform head;
    public ParticleSystem mikeyTeleportParticles;
    public SkinnedMeshRenderer skinnedRenderer;

    private GhostFrame m_lookAheadFrame;
    public void SetLookAheadFrame(GhostFrame lookAheadFrame)
    {
        m_lookAheadFrame = lookAheadFrame;
    }

    public GameObject halo;
    public GameObject mikeyHack;
    private float m_actualAngle;
    Vector3 m_lastPosition;
    Quaternion m_rotation;
    float moveTime;

    public override void Init()
    {
        base.Init();
    }

    public override void SetGhostPlayback(GhostPlayback ghostPlayback)
    {
        base.SetGhostPlayback(ghostPlayback);
    }

    protected override void LateUpdate()
    {
        // Below a time scale of 0.1 every timer and the facing freeze for that update.
        if (Time.timeScale <= 0.1f)
            return;

        if (m_vanishTimer > 0f)
        {
            m_vanishTimer -= Time.deltaTime;

            // The last 0.2 seconds of the vanish countdown hide the halo, renderers and mikeyHack
            // first; the object itself is deactivated only when the timer reaches zero, and that
            // return skips all other work on that update.
            if (m_vanishTimer < 0.2f)
            {
                halo.SetActive(false);
                if (skinnedRenderer != null)
                {
                    skinnedRenderer.enabled = false;
                }
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = false;
                }
                if (mikeyHack != null)
                {
                    mikeyHack.SetActive(false);
                }
            }
            
            if (m_vanishTimer <= 0)
            {
                enabled = false;
                gameObject.SetActive(false);
                return;
            }
        }

        Vector3 delta = (transform.position - m_lastPos);
        delta[1] = 0;
        delta = transform.InverseTransformDirection(delta * 1000);

            if (delta.magnitude > 3)
                delta = delta.normalized * 1.3f;

            if (animator != null)
            {
                // moveTime only grows while a frame is present, at 1.5 per second, so this
                // parameter ramps from 0 to -1 over about two thirds of a second and then stays at
                // -1.
                animator.SetFloat("ForwardSpeed", -Mathf.Clamp01(moveTime));
                m_forceRunning = false;
            }

        m_lastPos = transform.position;

        if (m_disappearTime > 0)
        {
            m_disappearTime -= Time.deltaTime;
            // When the disappear timer runs out, the mesh and mikeyHack are shown again and the
            // halo is hidden.
            if (m_disappearTime <= 0)
            {
                halo.SetActive(false);
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = true;
                }
                if (mikeyHack != null)
                {
                    mikeyHack.SetActive(true);
                }
            }
        }

        // The flash fades from m_flashColor back to m_defaultColor as m_flashTime falls to zero,
        // and it waits until any disappear period is over.
        if (m_flashTime > 0 && m_disappearTime <= 0)
        {
            m_flashTime = Mathf.Max(0, m_flashTime - Time.deltaTime);

            for (int i = 0; i < meshRenderer.materials.Length; i++)
            {
                meshRenderer.materials[i].SetColor("_Color", Color.Lerp(m_defaultColor, m_flashColor, m_flashTime / m_flashDuration));
            }
        }

        // Without a playback frame the current pose is cached, so the slerp below starts from the
        // actor's real rotation once frames arrive.
        if (m_frame == null)
        {
            m_rotation = transform.rotation;
            m_lastPosition = transform.position;
            return;
        }

        moveTime += Time.deltaTime * 1.5f;

        // Height is zeroed so the actor only yaws toward the player; a slerp factor of 5 times
        // deltaTime closes a fixed share of the remaining angle each update, about 8% at 60 fps.
        Vector3 heading = RM.drifter.GetFeetPosition() - transform.position;
        heading[1] = 0;

        Quaternion rotation = Quaternion.LookRotation(heading);
        m_rotation = Quaternion.Slerp(m_rotation, rotation, 5 * Time.deltaTime);

        transform.rotation = m_rotation;

        m_lastPosition = m_frame.pos;

    }

    public override void TurnAround()
    {
        // Ends the turn immediately, passing 0 to the playback.
        m_ghostPlayback.EndTurn(0);
    }

    /// <summary>
    /// Fall, Land and Jump are empty overrides, so this actor plays no air or landing reaction.
    /// </summary>
    public override void Fall(float timeInAir)
    {

    }

    public override void Land()
    {
    }

    public override void Jump()
    {
        
    }
}
