/*
 * A rocket projectile with its own explosion effect that ignores bomb hits by default.
 */
using UnityEngine;

public class ProjectileRocket : ProjectileBase
{
	public bool immuneFromBombHits = true;

	public override void OnHitBomb(Vector3 hitDirection, int damage)
	{
		if (!immuneFromBombHits)
		{
			base.OnHitBomb(hitDirection, damage);
		}
	}

	public override void ExplodeFX()
	{
		// The effect radius is half the explosion radius.
		RM.exploder.ExplodeRocket(base.transform.position, base._explosionRadius * 0.5f);
		AudioController.Play("EXPLOSION_LARGE", base.transform.position);
	}
}
