/*
 * Acts as a one-shot hint trigger. The first time a collider tagged Player enters, it plays the
 * activation sound, animation and particles, and asks the enemy encounter to spawn the WAVE_ID
 * wave after WAVE_SPAWN_DELAY seconds. _activated blocks every later entry, and
 * _playerInsideTrigger tracks whether the player is still inside.
 */
using UnityEngine;

public class DarkInsight : MonoBehaviour
{
    public const string WAVE_ID = "WAVE_DARK_INSIGHT";
    public const float WAVE_SPAWN_DELAY = 1.25f;

    public Animator insightAnimator;
    public ParticleSystem activateParticles;
    private bool _activated;
    private bool _playerInsideTrigger;
    private float m_resetTimerLength = 10f;    

    public static bool resetWithTimer = true;

    private void OnTriggerEnter(Collider other)
    {
        if (_activated)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            SetActivated(true);
            _playerInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            _playerInsideTrigger = false;
        }
    }

    private void SetActivated(bool activated)
    {
        // Setting this back to false lets the next player entry fire the hint again.
        _activated = activated;

        if (activated)
        {
            AudioController.Play("HINT_ACTIVATE", transform);
            insightAnimator.Play("ACTIVATE");
            activateParticles.Play();

            RM.enemyEncounter.SpawnWave(WAVE_ID, WAVE_SPAWN_DELAY);
        }
        else
        {
            AudioController.Play("HINT_RESET", transform);
            insightAnimator.Play("RESET");
        }
    }
}
