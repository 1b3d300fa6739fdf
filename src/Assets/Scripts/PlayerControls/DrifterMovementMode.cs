/*
 * Asset holding one movement mode's speeds, acceleration, gravity, jump speed and size, defaulting
 * to 2 by 0.5.
 */
using UnityEngine;

[CreateAssetMenu]
public class DrifterMovementMode : ScriptableObject
{
    public FirstPersonDrifter.MovementType type;
    public float moveSpeed;
    public float moveSpeedMax;
    public float moveAcceleration;
    public float gravity;
    public float jumpSpeed;
    public float height = 2.0f;
    public float radius = 0.5f;
}
