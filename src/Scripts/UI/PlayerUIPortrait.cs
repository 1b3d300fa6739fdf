/*
 * Animates the player portrait from the drifter's movement using springs. Each frame Update takes
 * a bob offset from the head-bob target, a roll lean from sideways input and a vertical offset
 * from vertical velocity. It then steps the three springs and writes their values to the holder
 * transforms. ShakePortrait pushes a separate shake spring that moves its own holder.
 */
using UnityEngine;

public class PlayerUIPortrait : MonoBehaviour
{
    public Transform playerHolder;
    public Transform playerShakeHolder;

    public SpringVector3 playerMovementSpring;
    public SpringFloat playerRotationSpring;
    private const float ROTATION_VALUE = 180f;
    private const float ROTATION_LEAN = 1f;

    public SpringVector3 playerShakeSpring;

    private Vector3 _bobPosition = Vector3.zero;
    private Vector3 _airPosition = Vector3.zero;
    public float airMultiplier = 1f;
    public float airMax = 10f;

    private bool _shakeResetsEachTime;

    public float shakeModifier = 0.5f;

    private void Start()
    {
        playerRotationSpring.TargetValue = ROTATION_VALUE;
        playerRotationSpring.CurrentValue = ROTATION_VALUE;
    }

    private void Update()
    {
        if (RM.drifter != null)
        {
            _bobPosition = RM.drifter.headBob.positionSpring.TargetValue - (Vector3.up * RM.drifter.headBob.midpoint);
            // Roll is 180 minus the clamped sideways direction, so full input at +1 gives 179
            // degrees and -1 gives 181.
            playerRotationSpring.TargetValue = ROTATION_VALUE - (Mathf.Clamp(RM.drifter.LocalMoveDirection.x, -1f, 1f) * ROTATION_LEAN);
            // With airMax 10 and airMultiplier 1, a vertical velocity of -25 clamps to -10, which
            // gives an offset 10 units down.
            _airPosition = Vector3.up * Mathf.Clamp(RM.drifter.Velocity.y, -airMax, airMax) * airMultiplier;
        }

        playerMovementSpring.TargetValue = Vector3.zero + _bobPosition + _airPosition;

        playerShakeSpring.Update();
        playerMovementSpring.Update();
        playerRotationSpring.Update();

        playerHolder.transform.localPosition = playerMovementSpring.CurrentPos;
        if (RM.drifter != null)
        {
            // Rotation is only written while a drifter exists; otherwise the holder keeps its last
            // rotation.
            playerHolder.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, playerRotationSpring.CurrentValue));
        }
        playerShakeHolder.transform.localPosition = playerShakeSpring.CurrentPos;
    }

    public void ShakePortrait(Vector3 direction, float amount)
    {
        if (_shakeResetsEachTime)
        {
            playerShakeSpring.CurrentPos = Vector3.zero;
        }

        // The direction is normalized, so only amount and shakeModifier set the size: amount 2
        // moves the spring 1 unit against the direction.
        playerShakeSpring.CurrentPos -= (direction.normalized) * amount * shakeModifier;
    }
}
