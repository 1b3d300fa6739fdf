/*
 * Once the player's feet drop below height 38, plays an escape sequence a single time. It disables
 * look, movement and head bob, calls Die on the mech controller, triggers the ghost playback and
 * swaps the turnOn and turnOff objects. On every later frame it pins the camera holder to the
 * ghost actor's feet camera, keeps the escape screen shown and the failure screen hidden, and lets
 * releasing Restart call Die again with different arguments.
 */
using UnityEngine;

public class RedEscaped : MonoBehaviour
{
    public GhostPlayback ghostActor;
    public Transform cameraKeyframe;
    private bool m_escaped;
    private float m_timer;

    public GameObject[] turnOn;
    public GameObject[] turnOff;

    void Start()
    {
        
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so the camera holder placement here comes
    /// after Update-phase movement.
    /// </summary>
    void LateUpdate()
    {
        if (RM.drifter == null)
        {
            return;
        }

        if (RM.drifter.GetFeetPosition().y < 38.0f && !m_escaped)
        {
            // Setting the flag first makes the block run on one frame only, even though the feet
            // stay below 38.
            m_escaped = true;

            RM.drifter.mouseLookX.enabled = false;
            RM.drifter.mouseLookY.enabled = false;
            ghostActor.enabled = true;
            RM.mechController.Die(false, false);
            RM.mechController.enabled = false;
            RM.drifter.enabled = false;
            RM.drifter.headBob.enabled = false;
            ghostActor.Trigger();

            for (int i = 0; i < turnOff.Length; i++)
            {
                turnOff[i].SetActive(false);
            }
            for (int i = 0; i < turnOn.Length; i++)
            {
                turnOn[i].SetActive(true);
            }
        }

        if (m_escaped)
        {
            RM.drifter.m_cameraHolder.position = ghostActor.GetGhostActor().feetCamera.position;
            RM.drifter.m_cameraHolder.rotation = ghostActor.GetGhostActor().feetCamera.rotation;
            RM.ui.redEscaped.gameObject.SetActive(true);
            // Reapplied every frame, so the failure screen stays hidden even if something shows it
            // again.
            RM.ui.failure.gameObject.SetActive(false);

            m_timer += Time.deltaTime;
            // After 3 seconds the feet camera is unparented, so it stops following the ghost actor
            // while the camera holder keeps copying its pose.
            if (m_timer > 3)
            {
                ghostActor.GetGhostActor().feetCamera.parent = null;
            }

            if (Singleton<GameInput>.Instance.GetButtonUp(GameInput.GameActions.Restart, GameInput.InputType.Game) && RM.GetAcceptInput())
            {
                RM.mechController.Die(true, true);
            }
        }
    }
}
