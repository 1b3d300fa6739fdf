/*
 * Turns a trigger volume into a ghost hint: entering it shows the ghost, plays activation sound,
 * animation and particles, and restarts ghost playback. Update then replays the ghost each time
 * playback reaches the end of its time range. It counts down a replay budget only while nobody is
 * inside, and hides the ghost once that budget is spent.
 */
using System.Collections;
using UnityEngine;

public class GhostHintOriginVFX : MonoBehaviour
{
    public static bool resetWithTimer = true;

    public Animator ghostHintOriginAnimator;
    public ParticleSystem activateParticles;
    public GhostPlayback ghostplayBack;

    bool _activated;
    bool _playerInsideTrigger;

    float m_resetTimerLength = 10f;

    int m_numCycles = 0;

    private void OnTriggerEnter(Collider other)
    {
        // Any collider counts. Re-entering while active skips the effects and only stops the
        // replay count from dropping.
        _playerInsideTrigger = true;
        if (_activated)
            return;

        SetActivated(true);
    }

    private void OnTriggerExit(Collider other)
    {
        _playerInsideTrigger = false;
    }

    private void SetGhostVisible(float visibleAmount)
    {
        GhostHintVFX hintVFX = ghostplayBack.GetGhostActor().gameObject.GetComponent<GhostHintVFX>();

        if (hintVFX)
            hintVFX.SetVisibleAmount(visibleAmount, true);
    }

    IEnumerator ResetRoutine()
    {
        float timer = 0f;
        while(timer <= m_resetTimerLength)
        {
            if (!_playerInsideTrigger)
                timer += Time.deltaTime;

            yield return null;
        }

        SetActivated(false);
    }

    void SetActivated(bool activated)
    {
        _activated = activated;
        if (activated)
        {
            AudioController.Play("HINT_ACTIVATE", transform);
            ghostHintOriginAnimator.Play("ACTIVATE");
            activateParticles.Play();
            SetGhostVisible(1f);

            ghostplayBack.ResetTimer();

            // Replay budget example: with 3, after the player leaves, the ghost replays three more
            // times (3→2→1→0), and the next end of playback resets the hint.
            m_numCycles = 3;
        }
        else
        {
            AudioController.Play("HINT_RESET", transform);
            ghostHintOriginAnimator.Play("RESET");
            SetGhostVisible(0f);
        }
    }

    void Update()
    {
        if (_activated && ghostplayBack.GetPlaybackTime() >= ghostplayBack.timeRange.y)
        {
            if(m_numCycles > 0)
            {
                if (!_playerInsideTrigger)
                    m_numCycles--;

                ghostplayBack.ResetTimer();
            }
            else
                SetActivated(false);
        }
    }
}
