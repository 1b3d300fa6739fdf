/*
 * Each LateUpdate, after the base ghost has moved, turns the ghost about the vertical axis toward
 * the frame given to SetLookAheadFrame. SkipTurnAround starts the run directly and fires the
 * animator's StartRunning trigger.
 */
using UnityEngine;

// Mikey's ghost: runs the recorded path facing the point a little ahead of it.
public class Mikey_GhostActor : GhostActor
{
    private GhostFrame m_lookAheadFrame;

    public void SetLookAheadFrame(GhostFrame lookAheadFrame)
    {
        m_lookAheadFrame = lookAheadFrame;
    }

    public void SkipTurnAround()
    {
        ForceRun();
        if (animator != null)
        {
            animator.SetTrigger("StartRunning");
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (m_lookAheadFrame == null || !enabled)
        {
            return;
        }
        Vector3 heading = m_lookAheadFrame.pos - transform.position;
        heading.y = 0f;
        // Headings shorter than 0.01 units are skipped, so LookRotation is never handed a
        // near-zero vector.
        if (heading.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(heading), 10f * Time.deltaTime);
        }
    }
}
