/*
 * Turns an eye each LateUpdate, either toward the player camera with per-axis clamping or around
 * its start rotation, with a seeded jitter added in both cases. Nothing runs while the player is
 * more than 45 units away, as set by _animationTargetDistanceSquared. Each frame slerps from
 * lastEyeRot toward the target times eyeRotateOffset at 20 * deltaTime, then stores the result as
 * the next lastEyeRot. Start snaps non-tracking eyes to their jittered rest pose.
 */
using UnityEngine;

public class EnemyEyeAnimator : MonoBehaviour
{
    public Vector3 eyeRotateOffset;
    /// <summary>
    /// Per-axis limit in degrees, applied as ±value; the 360 defaults never clamp.
    /// </summary>
    public Vector3 eyeRotateConstraints = new Vector3(360.0f, 360.0f, 360.0f);
    public Vector2 eyeDriftValues = Vector2.zero;

    public bool trackPlayer = true;

    [SerializeField]
    private float _animationTargetDistanceSquared = 45 * 45;

    // Internals
    private float _eyeDriftSeed;

    private Vector3 startForward;
    private Vector3 startRotation;
    private Vector3 newRot;
    private Quaternion lastEyeRot = Quaternion.identity;
    private Quaternion targetEyeRot = Quaternion.identity;
    

    private Vector3 lookPos = Vector3.zero;

    // Start is called before the first frame update
    void Start()
    {
        startRotation = transform.localRotation.eulerAngles;
        startForward = transform.forward;

        // Per-instance seed from the hash code, so eyes jitter out of step with each other.
        _eyeDriftSeed = (GetHashCode() * 0.1f);

       if(!trackPlayer)
        {
            // Jitter is used as a euler offset here, in degrees, added to the start rotation.
            Vector3 shakeEulerOffset = Utils.GetShakeOffsetPosition(Vector3.zero, eyeDriftValues.x, eyeDriftValues.y, 1.0f, _eyeDriftSeed);
            targetEyeRot = Quaternion.Euler(startRotation + shakeEulerOffset);
            transform.localRotation = targetEyeRot * Quaternion.Euler(eyeRotateOffset);
            lastEyeRot = targetEyeRot;
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Out of range the eye keeps whatever rotation it last had.
        if ((RM.playerPosition - transform.position).sqrMagnitude > _animationTargetDistanceSquared)
            return;


        if (trackPlayer && RM.mechController)
        {
            // We expect RM.mechController.playerCamera.transform.position to be relatively stable since
            // the camera moves within the drifter controller, which normally updates before eye animation
            lookPos = RM.mechController.playerCamera.transform.position;

            // Jitter here shifts the look-at point instead of the angles.
            Vector3 shakeLookOffset = Utils.GetShakeOffsetPosition(lookPos, eyeDriftValues.x, eyeDriftValues.y, 1.0f, _eyeDriftSeed);

            Vector3 tmp = (shakeLookOffset - transform.position).normalized;
            newRot = Quaternion.LookRotation(tmp, Vector3.up).eulerAngles;

            // eulerAngles returns 0..360; each axis is remapped to -180..180 before clamping. With
            // a limit of 30, 350 becomes -10 and stays, while 300 becomes -60 and is clamped to
            // -30.
            newRot.z = newRot.z > 180.0f ? (newRot.z - 360.0f) : newRot.z;
            newRot.z = Mathf.Clamp(newRot.z, -eyeRotateConstraints.z, eyeRotateConstraints.z);

            newRot.y = newRot.y > 180.0f ? (newRot.y - 360.0f) : newRot.y;
            newRot.y = Mathf.Clamp(newRot.y, -eyeRotateConstraints.y, eyeRotateConstraints.y);

            newRot.x = newRot.x > 180.0f ? (newRot.x - 360.0f) : newRot.x;
            newRot.x = Mathf.Clamp(newRot.x, -eyeRotateConstraints.x, eyeRotateConstraints.x);

            targetEyeRot = Quaternion.Euler(newRot);
            // A factor of 20 * deltaTime covers about a third of the gap per frame at 60 fps and
            // snaps fully once deltaTime reaches 0.05 s.
            transform.rotation = Quaternion.Slerp(lastEyeRot, targetEyeRot * Quaternion.Euler(eyeRotateOffset), 20.0f * Time.deltaTime);
            lastEyeRot = transform.rotation;
        }
        else
        {
            Vector3 shakeEulerOffset = Utils.GetShakeOffsetPosition(Vector3.zero, eyeDriftValues.x, eyeDriftValues.y, 1.0f, _eyeDriftSeed);
            targetEyeRot = Quaternion.Euler(startRotation + shakeEulerOffset);
            transform.localRotation = Quaternion.Slerp(lastEyeRot, targetEyeRot * Quaternion.Euler(eyeRotateOffset), 20.0f * Time.deltaTime);
            lastEyeRot = transform.localRotation;
        }
    }
}
