/*
 * Runs an enemy's shock attack: when the attack fires, the player is launched upward and pushed
 * along whichever of six horizontal sides around the enemy faces the target, the screen flashes
 * white, and after dieDelay the owning enemy dies and an area explosion hits damageables. Reload
 * starts a looping charge sound, and attacking, idling or stopping ends it. Each WeaponUpdate
 * steps a spring that drives every petal's attack shader value and lights only the petal on the
 * player's side while the player is within dialFadeDist.y. The static direction helpers rebuild
 * the six sides from the current yaw into a caller-owned array on every call, and WeaponStart must
 * run first because it creates each petal's property block.
 */
using System;
using System.Collections;
using UnityEngine;

public class ShockWeapon : EnemyWeapon
{
	private const string SFX_CHARGE = "ENEMY_SHOCKER_CHARGE";

	private const string SFX_FIRE = "ENEMY_SHOCKER_FIRE";

	private const string SFX_ALERT = "ENEMY_SHOCKER_ALERT";

	public float shockDistance = 10f;

	public float shockPlayerForce = 20f;

	public float shockPlayerUpForce = 20f;

	public AnimationCurve shockDistanceCurve;

	public float shockHeightDifference = 1f;

	public float shockDistanceToIgnoreHeightDifference = 1f;

	public Vector2 dialFadeDist = new Vector2(1f, 30f);

	/// <summary>
	/// Handle to the charge loop now playing; SetChargeLoop replaces or destroys it.
	/// </summary>
	private AudioObject _chargeLoop;

	public LayerMask dialPlayerRaycastLayer;

	/// <summary>
	/// DoShock sets the target to 1, and WeaponUpdate steps the spring and passes its current value
	/// to every petal.
	/// </summary>
	private SpringFloat _shockAreaAttackSpring = new SpringFloat(10f, 1f, 0f, 0f, false);

	public EnemyShocker _enemyShocker;

	public float dieDelay = 0.2f;

	private bool _shockHurtsPlayer;

	private bool _shockHurtsDamageables = true;

	public LayerMask shockLineOfSightMask;

	/// <summary>
	/// Scratch buffer that SnapDirection and GetDirectionIndex overwrite on each call. It is sized
	/// from NUM_SIDES when the instance is created.
	/// </summary>
	private Vector3[] directions = new Vector3[NUM_SIDES];

	private Transform _shockOrigin;

	public ShockerWeaponPetal[] shockerPetals;

	/// <summary>
	/// Reused overlap buffer of 100 slots for the explosion query in DoShockHurtDamageables.
	/// </summary>
	private Collider[] _colliderHits = new Collider[100];

	public static int NUM_SIDES = 6;

	/// <summary>
	/// Checked only by StartAttack; OnTelefrag shocks regardless.
	/// </summary>
	private bool m_disarmed;

	private const float HALF_HEIGHT = 0.75f;

	private Coroutine _shockRoutine;

	public override void WeaponStart()
	{
		_shockOrigin = new GameObject("ShockOrigin").transform;
		_shockOrigin.SetParent(base.transform);
		_shockOrigin.localPosition = Vector3.zero;
		// Each petal needs Initialize before SetAttackAmount or SetGlow, because both read and
		// write its property block.
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			shockerPetals[i].Initialize();
		}
		base.WeaponStart();
	}

	public void Disarm(bool disarmed)
	{
		m_disarmed = disarmed;
	}

	public override void StartAttack()
	{
		// When disarmed, the whole attack is skipped, including the base call.
		if (!m_disarmed)
		{
			base.StartAttack();
			SetChargeLoop(on: false);
			// Both flags are false, so the zero vector is ignored and the push snaps toward the
			// player.
			DoShock(Vector3.zero);
		}
	}

	public void OnTelefrag(Vector3 direction)
	{
		base.StartAttack();
		SetChargeLoop(on: false);
		// ignorePosition aims the snap at a point two units out along direction instead of at the
		// player; the push still snaps to one of the six sides.
		DoShock(direction, useForcedDirection: false, ignorePosition: true);
	}

	public override void Idle()
	{
		base.Idle();
		SetChargeLoop(on: false);
	}

	public override void StopAttack()
	{
		base.StopAttack();
		SetChargeLoop(on: false);
	}

	/// <summary>
	/// Turning on destroys any existing loop before playing a new one, so one loop at most is held.
	/// Turning off destroys the loop but keeps the reference. Both branches test the reference with
	/// its boolean conversion rather than comparing to null.
	/// </summary>
	private void SetChargeLoop(bool on)
	{
		if (on)
		{
			if (_chargeLoop)
			{
				_chargeLoop.DestroyAudioObject();
			}
			_chargeLoop = AudioController.Play("ENEMY_SHOCKER_CHARGE", base.transform);
		}
		else if (_chargeLoop)
		{
			_chargeLoop.DestroyAudioObject();
		}
	}

	public override void Reload()
	{
		// Tested before base.Reload runs, so the loop and alert start only when a reload is not
		// already in progress.
		if (!_reloading)
		{
			SetChargeLoop(on: true);
			AudioController.Play("ENEMY_SHOCKER_ALERT", base.transform);
		}
		base.Reload();
	}

	/// <summary>
	/// Vector3.Angle gives 0–180; when to lies more than 90° from right it is reflected. Example:
	/// from forward, a vector to the right stays 90, one to the left becomes 360 − 90 = 270.
	/// </summary>
	private float Angle360(Vector3 from, Vector3 to, Vector3 right)
	{
		float angle = Vector3.Angle(from, to);
		if (Vector3.Angle(right, to) > 90f)
		{
			return 360f - angle;
		}
		return angle;
	}

	/// <summary>
	/// The reach depends on bearing: the 0–360 angle becomes t in 0–1 and the curve scales
	/// shockDistance. Example: shockDistance 10 and a curve value of 0.5 give a range of 5, tested
	/// against the squared 3D distance as 25. Passing also needs clear line of sight and, beyond
	/// the inner radius, a small height gap.
	/// </summary>
	public bool GetIsPlayerInRange()
	{
		float sqrDistanceToPlayer = (RM.playerPosition - base.transform.position).sqrMagnitude;
		Vector3 toPlayer = RM.playerPosition - base.transform.position;
		Vector3 forward = base.transform.forward;
		forward.y = 0f;
		toPlayer.y = 0f;
		float angle = Angle360(base.transform.forward, toPlayer, base.transform.right);
		float t = angle / 360f;
		float rangeFactor = shockDistanceCurve.Evaluate(t);
		float shockRange = shockDistance * rangeFactor;
		if (sqrDistanceToPlayer < shockRange * shockRange)
		{
			// The ray stops at the camera holder, so only blockers between the weapon and the
			// camera count; trigger colliders are ignored.
			if (Physics.Raycast(origin: base.transform.position, direction: RM.drifter.m_cameraHolder.position - base.transform.position, hitInfo: out var _, maxDistance: Vector3.Distance(base.transform.position, RM.drifter.m_cameraHolder.position), layerMask: shockLineOfSightMask, queryTriggerInteraction: QueryTriggerInteraction.Ignore))
			{
				return false;
			}
			float heightDifference = RM.playerPosition.y - base.transform.position.y;
			// Inside the inner radius any height passes. With both defaults at 1, a player 3 m
			// away must be less than 1 m above or below the pivot.
			if (sqrDistanceToPlayer > shockDistanceToIgnoreHeightDifference * shockDistanceToIgnoreHeightDifference)
			{
				if (Mathf.Abs(heightDifference) < shockHeightDifference)
				{
					return true;
				}
				return false;
			}
			return true;
		}
		return false;
	}

	public bool GetIsPlayerInRangeForPush()
	{
		// Plain 3D distance against shockDistance, with no curve, sight or height test.
		return Vector3.Distance(RM.playerPosition, base.transform.position) < shockDistance;
	}

	public void DoShock(Vector3 forcedDirection, bool useForcedDirection = false, bool ignorePosition = false)
	{
		// With ignorePosition, only the horizontal bearing of forcedDirection matters. A zero
		// forcedDirection normalizes to zero, so every dot is 0 and the first side wins.
		Vector3 pushDirection = SnapDirection(base.transform, ignorePosition ? (base.transform.position + forcedDirection.normalized * 2f) : RM.playerPosition, directions);
		if (useForcedDirection)
		{
			// The forced vector is used as given, so its length also scales the push.
			pushDirection = forcedDirection;
		}
		RM.drifter.ForceJump(shockPlayerUpForce);
		RM.drifter.AddExternalVelocity(pushDirection * shockPlayerForce);
		RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.white, 0.333f, TorvaBexEasing.EaseType.Linear);
		if (_shockHurtsPlayer)
		{
			RM.mechController.OnHit(weaponDamage, base.transform.position, true);
		}
		RM.exploder.ShockerParticles(base.transform.position);
		AudioController.Play("ENEMY_SHOCKER_FIRE");
		_shockAreaAttackSpring.TargetValue = 1f;
		// A second shock within dieDelay cancels the pending routine, so Die waits the full delay
		// after the latest shock.
		if (_shockRoutine != null)
		{
			StopCoroutine(_shockRoutine);
		}
		_shockRoutine = StartCoroutine(ShockRoutine());
	}

	private void DoShockHurtDamageables()
	{
		// The sphere is centred HALF_HEIGHT above the pivot, has radius shockDistance, and reuses
		// the mech's stomp damage and layer mask.
		ProjectileBase.Explode(_colliderHits, base.transform.position + Vector3.up * HALF_HEIGHT, shockDistance, RM.mechController._stompDamage, RM.mechController._stompLayerMask, ProjectileBase.DamageTarget.Damageable, base.gameObject);
	}

	private IEnumerator ShockRoutine()
	{
		yield return new WaitForSeconds(dieDelay);
		_enemyShocker.Die();
		if (_shockHurtsDamageables)
		{
			// The damageable explosion runs one frame after Die.
			yield return null;
			DoShockHurtDamageables();
		}
	}

	public override void SetVisible(bool visible)
	{
		base.SetVisible(visible);
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			// Petal renderers follow the weapon's visibility.
			shockerPetals[i].petalRenderer.enabled = visible;
		}
	}

	public override void WeaponUpdate()
	{
		base.WeaponUpdate();
		_shockAreaAttackSpring.Update();
		SetShockerPetalsAttackAmount(_shockAreaAttackSpring.CurrentValue);
		float distanceToPlayer = Vector3.Distance(base.transform.position, RM.playerPosition);
		// GetDirectionIndex indexes shockerPetals directly, so petal i must sit on side i.
		int directionIndex = GetDirectionIndex(base.transform, RM.playerPosition, directions);
		bool playerInDialRange = distanceToPlayer <= dialFadeDist.y;
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			// Only the petal on the player's side glows while the player is in range, and every
			// other glowing petal fades out. Because IsGlowing changes when a fade starts, a fade
			// is started only when a petal's state has to change. Any running fade is stopped
			// first so two fades never write the same glow value.
			if (shockerPetals[i].IsGlowing)
			{
				if (playerInDialRange && directionIndex == i)
				{
					continue;
				}
				if (shockerPetals[i].GlowCoroutine != null)
				{
					StopCoroutine(shockerPetals[i].GlowCoroutine);
				}
				shockerPetals[i].GlowCoroutine = StartCoroutine(shockerPetals[i].SetGlow(glowOn: false));
			}
			else if (playerInDialRange && directionIndex == i)
			{
				if (shockerPetals[i].GlowCoroutine != null)
				{
					StopCoroutine(shockerPetals[i].GlowCoroutine);
				}
				shockerPetals[i].GlowCoroutine = StartCoroutine(shockerPetals[i].SetGlow(glowOn: true));
			}
		}
	}

	public static void GetShockDirections(Transform t, Vector3[] directions)
	{
		// The yaw is negated and converted to radians so the sides turn with the transform. Side 0
		// is always the transform's right, and each later side is 60° further toward forward.
		// Example: at yaw 0, side 0 is +x and side 1 is (0.5, 0, 0.866). At yaw 90, side 0 is −z,
		// which is again the transform's right.
		float yawOffset = ((float)Math.PI / 180f) * (0f - Vector3.SignedAngle(Vector3.forward, t.forward, Vector3.up));
		for (int i = 0; i < NUM_SIDES; i++)
		{
			// 6.28318548 is 2π, so the sides are evenly spaced in a full turn.
			float angle = 6.28318548f / NUM_SIDES * i;
			angle += yawOffset;
			Vector3 direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
			directions[i] = direction;
		}
	}

	/// <summary>
	/// Picks the side with the largest dot with the flattened bearing. Because the comparison is
	/// strict, a tie keeps the lower index. The array passed in is overwritten.
	/// </summary>
	public static Vector3 SnapDirection(Transform t, Vector3 input, Vector3[] directions)
	{
		Vector3 toInput = input - t.position;
		toInput.y = 0f;
		toInput.Normalize();
		float bestDot = -1f;
		int bestIndex = -1;
		GetShockDirections(t, directions);
		for (int i = 0; i < directions.Length; i++)
		{
			float dot = Vector3.Dot(toInput, directions[i]);
			if (dot > bestDot)
			{
				bestDot = dot;
				bestIndex = i;
			}
		}
		return directions[bestIndex];
	}

	/// <summary>
	/// Uses the same selection as SnapDirection but returns the index, so the two must stay in step
	/// for the glowing petal to match the push side.
	/// </summary>
	public static int GetDirectionIndex(Transform t, Vector3 input, Vector3[] directions)
	{
		Vector3 toInput = input - t.position;
		toInput.y = 0f;
		toInput.Normalize();
		float bestDot = -1f;
		int bestIndex = -1;
		GetShockDirections(t, directions);
		for (int i = 0; i < directions.Length; i++)
		{
			float dot = Vector3.Dot(toInput, directions[i]);
			if (dot > bestDot)
			{
				bestDot = dot;
				bestIndex = i;
			}
		}
		return bestIndex;
	}

	public override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Gizmos.DrawWireSphere(base.transform.position, shockDistance);
		// Draws the outer shock radius and the inner radius inside which height is ignored.
		Gizmos.DrawWireSphere(base.transform.position, shockDistanceToIgnoreHeightDifference);
	}

	private void SetShockerPetalsAttackAmount(float attackAmount)
	{
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			shockerPetals[i].SetAttackAmount(attackAmount);
		}
	}

	/// <summary>
	/// Holds one petal renderer and writes two shader floats through a single property block.
	/// </summary>
	[Serializable]
	public class ShockerWeaponPetal
	{
		public Renderer petalRenderer;

		private MaterialPropertyBlock _propertyBlock;

		private bool _isGlowing;

		private int glowID = Shader.PropertyToID("_GlowAmount");

		private int attackID = Shader.PropertyToID("_Attack");

		/// <summary>
		/// Length in seconds of one glow fade.
		/// </summary>
		private float GLOW_DURATION = 0.15f;

		private Coroutine _glowCoroutine;

		public bool IsGlowing => _isGlowing;

		public Coroutine GlowCoroutine
		{
			get
			{
				return _glowCoroutine;
			}
			set
			{
				_glowCoroutine = value;
			}
		}

		public void Initialize()
		{
			_propertyBlock = new MaterialPropertyBlock();
		}

		public void SetGlowAmount(float glowAmount)
		{
			// Reading the block before writing keeps the value the other setter stored, so glow
			// and attack don't erase each other.
			petalRenderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetFloat(glowID, glowAmount);
			petalRenderer.SetPropertyBlock(_propertyBlock);
		}

		public void SetAttackAmount(float attackAmount)
		{
			petalRenderer.GetPropertyBlock(_propertyBlock);
			_propertyBlock.SetFloat(attackID, attackAmount);
			petalRenderer.SetPropertyBlock(_propertyBlock);
		}

		public IEnumerator SetGlow(bool glowOn)
		{
			// The flag flips as soon as the coroutine starts, so WeaponUpdate sees the new state
			// in the same frame. The target sound plays for both fade-in and fade-out.
			_isGlowing = glowOn;
			AudioController.Play("ENEMY_SHOCKER_TARGET", petalRenderer.transform.position);
			petalRenderer.GetPropertyBlock(_propertyBlock);
			// The fade starts from the current glow, so an interrupted fade resumes smoothly.
			// Example: at 0.4 when switched off, it eases from 0.4 to 0 over 0.15 s.
			float glowStart = _propertyBlock.GetFloat(glowID);
			float glowEnd = (glowOn ? 1f : 0f);
			for (float currentGlowTime = 0f; currentGlowTime <= GLOW_DURATION; currentGlowTime += 1f * Time.deltaTime)
			{
				float glowAmount = TorvaBexEasing.EaseInOutQuad(glowStart, glowEnd, currentGlowTime / GLOW_DURATION);
				SetGlowAmount(glowAmount);
				yield return null;
			}
			// The loop can end before its fraction reaches 1, so the end value is set exactly.
			SetGlowAmount(glowEnd);
		}
	}
}
