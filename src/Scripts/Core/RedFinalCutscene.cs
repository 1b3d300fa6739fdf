/*
 * Runs a final camera move and then wins the level. Start disables player input and movement and
 * records the camera holder's pose. Each LateUpdate unparents the holder and blends it to
 * cameraKeyframe over 2 seconds; at 1 second it is halfway. It keeps the player disabled and
 * parked at height 100, and calls OnLevelWin once the timer reaches 6 seconds.
 */
using UnityEngine;

public class RedFinalCutscene : MonoBehaviour
{
    public Transform cameraKeyframe;
    private float m_timer;
    private Quaternion m_startRot;
    private Vector3 m_startPos;

    void Start()
    {
        RM.drifter.mouseLookX.enabled = false;
        RM.drifter.mouseLookY.enabled = false;
        RM.mechController.enabled = false;
        RM.drifter.enabled = false;
        RM.drifter.headBob.enabled = false;

        m_startPos = RM.drifter.m_cameraHolder.position;
        m_startRot = RM.drifter.m_cameraHolder.rotation;
    }

    void LateUpdate()
    {
        // These writes repeat every frame rather than once, so the disabled state and parked
        // position are kept for the whole cutscene.
        RM.drifter.m_cameraHolder.parent = null;
        RM.drifter.m_cameraHolder.position = Vector3.Lerp(m_startPos, cameraKeyframe.position, Mathf.Clamp01(m_timer / 2.0f));
        RM.drifter.m_cameraHolder.rotation = Quaternion.Slerp(m_startRot, cameraKeyframe.rotation, Mathf.Clamp01(m_timer / 2.0f));

        RM.mechController.enabled = false;
        RM.drifter.enabled = false;
        RM.drifter.Teleport(Vector3.up * 100.0f, false);
        RM.mechController.gameObject.GetComponent<KinematicCharacterController.KinematicCharacterMotor>().enabled = false;

        var triggerDelay = 6.0f;
        // The timer stops advancing at 6 seconds, so OnLevelWin is called on one frame only.
        if (m_timer < triggerDelay)
        {
            m_timer += Time.deltaTime;
            if (m_timer >= triggerDelay)
            {
                Singleton<Game>.Instance.OnLevelWin();
            }
        }
    }
}
