/*
 * Turns a breakable barrel into an explosive one. On death it disables a second collider, pushes
 * the player away from the barrel or an override point, spawns fire, and deals area damage. The
 * area damage takes its radius, damage and layer mask from the mech controller's stomp settings.
 * SetBarrelType only rescales the barrel.
 */
using UnityEngine;

public class BreakableBarrel : Breakable
{
	public const float BIG_BARREL_SCALE = 1.68f;
	public enum BarrelType{
		Standard 	= 0,
		Big			= 10
	}

	private const float HALF_HEIGHT = 1.35f;

	/// <summary>
	/// Big scales uniformly by 1.68, and Standard resets the scale to one.
	/// </summary>
	public void SetBarrelType(BarrelType bType)
	{
		switch(bType)
		{
			case BarrelType.Standard:
				transform.localScale = Vector3.one;
				break;
			case BarrelType.Big:
				transform.localScale = Vector3.one*BIG_BARREL_SCALE;
				break;
		}
	}


	/// <summary>
	/// This preallocated buffer is handed to ProjectileBase.Explode on each explosion.
	/// </summary>
	private Collider[] _colliderHits = new Collider[100];
	public Collider barrelSecondCollider;

	public const float barrelExplosionPushForce = 80f;
	public const float barrelExplosionPushUpFactor = 44f;

	private Transform _explosionPositionOverride;

	public override void OnHitBomb(Vector3 direction, int damage)
	{
		// Breakable.OnHitBomb discards the amount it receives and applies its fixed 40, so this
		// 999 does not reach OnHit.
		base.OnHitBomb(direction, 999);
	}

	public override void DieFX()
	{
	}

	public override void DieSFX()
	{
		// This plays breakSound directly and skips the BreakSFX category lookup.
		AudioController.Play(breakSound, transform.position);
	}

	public void SetPositionOverride(Transform t)
	{
		_explosionPositionOverride = t;
	}

	public override void Die(DamageSource damageSource = DamageSource.Unknown)
	{
		// The base runs first: it marks the barrel dead, disables the main collider, starts the
		// shrink animation, drops any card and plays the sound.
		base.Die(damageSource);

		if(barrelSecondCollider)
			barrelSecondCollider.enabled = false;

		Vector3 thisPos = transform.position;
		// The override moves only the player push; the fire and the area damage below still use
		// the barrel's own position.
		if(_explosionPositionOverride != null)
			thisPos = _explosionPositionOverride.position;

		ProjectileBase.ExplodePlayer(thisPos, RM.mechController._stompRadius, barrelExplosionPushUpFactor);

		// The fire radius is half the stomp radius.
		RM.exploder.ExplodeFire(transform.position, RM.mechController._stompRadius*0.5f);
		// The damage centre is raised by HALF_HEIGHT, roughly the middle of a standard barrel.
		ProjectileBase.Explode(_colliderHits, transform.position+Vector3.up*HALF_HEIGHT, RM.mechController._stompRadius, RM.mechController._stompDamage, RM.mechController._stompLayerMask, 
			ProjectileBase.DamageTarget.Damageable, gameObject, true);
	}

	void OnDrawGizmos()
	{
		Color c = Color.red;
		c.a = 0.5f;
		Gizmos.color = c;
		// The gizmo radius is a fixed 15 at the same raised centre, not the live stomp radius.
		Gizmos.DrawWireSphere(transform.position+Vector3.up*HALF_HEIGHT, 15f);
	}
}
