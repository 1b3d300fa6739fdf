/*
 * A projectile that steers its velocity toward the player camera on each update until it is
 * parried.
 */
using UnityEngine;

public class ProjectileHoming : ProjectileBase
{
	public float maxRadiansDelta = 1f;

	public float maxMagnitudeDelta = 1f;

	public override void Setup()
	{
		base.Setup();
	}

	public override void OnSpawn(Vector3 origin, Vector3 forward)
	{
		base.OnSpawn(origin, forward);
	}

	public override void UpdateProjectileVelocity()
	{
		Vector3 position = RM.mechController.playerCamera.transform.position;
		if (!base.Parryed)
		{
			// Turns at most maxRadiansDelta radians per call, not per second, and the target
			// direction keeps the current speed.
			base.Velocity = Vector3.RotateTowards(base.Velocity, (position - base.transform.position).normalized * base.Velocity.magnitude, maxRadiansDelta, maxMagnitudeDelta);
		}
		base.UpdateProjectileVelocity();
	}
}
