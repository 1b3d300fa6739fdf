/*
 * A sticky mine projectile. A collision freezes it at the hit point and gives it a shorter
 * lifetime, and it ends early if the damageable it stuck to dies first.
 */
using UnityEngine;

public class ProjectileMine : ProjectileBase
{
	public float _beepIntervalInit = 0.2f;

	public float _beepIntervalMultiplier = 0.5f;

	public bool _modifyLifetimeOnStick = true;

	private float _beepInterval;

	private float _nextBeep;

	/// <summary>
	/// Static, so it is shared by all mines; passed as the new lifetime when a mine sticks.
	/// </summary>
	public static float _lifetimeAfterStick = 0.4f;

	private const string SFX_STICK = "IMPACT_PROJECTILE_MINE_STICK";

	private const string SFX_BEEP = "MINE_BEEP";

	private const string SFX_ACTIVATE = "MINE_ACTIVATE";

	private ProjectileHit _stuckHit;

	public override void Setup()
	{
		base.Setup();
		_nextBeep = _beepIntervalInit;
	}

	public override bool OnCollide(ProjectileHit hit, bool testDamageable)
	{
		bool hitTarget = false;
		if (testDamageable)
		{
			hitTarget = hit.Damageable != null || hit.HitPlayer();
			// A forcefield hit is ignored when the mine is moving away from the forcefield's
			// position, which is when its heading has a positive dot product with the offset from
			// that position.
			if (hit.Damageable != null && hit.Damageable.GetDamageableType() == BaseDamageable.DamageableType.Forcefield && Vector3.Dot(base.Velocity.normalized, (base.transform.position - hit.Damageable.transform.position).normalized) > 0f)
			{
				return false;
			}
			if (hitTarget && !base._freezeMovement)
			{
				Stick(hit);
			}
		}
		else
		{
			// Surfaces that are not damageable still catch the mine but never count as a target
			// hit.
			if (!base._freezeMovement)
			{
				Stick(hit);
			}
			hitTarget = false;
		}
		return hitTarget;
	}

	private void Stick(ProjectileHit hit)
	{
		base._freezeMovement = true;
		ForceVisualOffsetAmount(1f);
		Debug.DrawRay(hit.point, hit.normal, Color.blue, 5f);
		Debug.DrawRay(base.transform.position, hit.normal, Color.green, 5f);
		base.transform.position = hit.point;
		// Pushes the mine out along the surface normal by half its collider radius.
		base.transform.Translate(hit.normal * (ProjectileCollider.radius * 0.5f), Space.World);
		AudioController.Play("IMPACT_PROJECTILE_MINE_STICK", base.transform.position);
		AudioController.Play("MINE_ACTIVATE", base.transform.position);
		SetNewTemporaryLifetime(_lifetimeAfterStick, true);
		_stuckHit = hit;
	}

	public override void OnEndLifetime()
	{
		base._freezeMovement = true;
		base.OnEndLifetime();
	}

	public override void ExplodeFX()
	{
		RM.exploder.ExplodeFire(base.transform.position, base._explosionRadius * 0.5f);
		AudioController.Play("EXPLOSION_LARGE", base.transform.position);
	}

	public override void OnSpawn(Vector3 origin, Vector3 forward)
	{
		base.OnSpawn(origin, forward);
		_nextBeep = _beepIntervalInit;
		_beepInterval = _beepIntervalInit;
		_stuckHit = null;
	}

	public override void UpdateTime(float deltaTime)
	{
		base.UpdateTime(deltaTime);
		// The early end applies only while the mine is stuck to a damageable and before
		// LifeProgress reaches 1.
		if (base._freezeMovement && _stuckHit != null && base.LifeProgress < 1f && _stuckHit.Damageable != null && !_stuckHit.Damageable.GetIsAlive())
		{
			OnEndLifetime();
		}
		else if (base.LifetimeTimer > _nextBeep)
		{
			// Beep thresholds close in geometrically. With the defaults 0.2 and 0.5, they fall at
			// LifetimeTimer values of 0.2, 0.3, 0.35 and 0.375.
			_beepInterval *= _beepIntervalMultiplier;
			_nextBeep += _beepInterval;
		}
	}
}
