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

	private AudioObject _chargeLoop;

	public LayerMask dialPlayerRaycastLayer;

	private SpringFloat _shockAreaAttackSpring = new SpringFloat(10f, 1f, 0f, 0f, false);

	public EnemyShocker _enemyShocker;

	public float dieDelay = 0.2f;

	private bool _shockHurtsPlayer;

	private bool _shockHurtsDamageables = true;

	public LayerMask shockLineOfSightMask;

	private Vector3[] directions = new Vector3[NUM_SIDES];

	private Transform _shockOrigin;

	public ShockerWeaponPetal[] shockerPetals;

	private Collider[] _colliderHits = new Collider[100];

	public static int NUM_SIDES = 6;

	private bool m_disarmed;

	private const float HALF_HEIGHT = 0.75f;

	private Coroutine _shockRoutine;

	public override void WeaponStart()
	{
		_shockOrigin = new GameObject("ShockOrigin").transform;
		_shockOrigin.SetParent(base.transform);
		_shockOrigin.localPosition = Vector3.zero;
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
		if (!m_disarmed)
		{
			base.StartAttack();
			SetChargeLoop(on: false);
			DoShock(Vector3.zero);
		}
	}

	public void OnTelefrag(Vector3 direction)
	{
		base.StartAttack();
		SetChargeLoop(on: false);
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

	private void SetChargeLoop(bool on)
	{
		if (on)
		{
			if ((bool)_chargeLoop)
			{
				_chargeLoop.DestroyAudioObject();
			}
			_chargeLoop = AudioController.Play("ENEMY_SHOCKER_CHARGE", base.transform);
		}
		else if ((bool)_chargeLoop)
		{
			_chargeLoop.DestroyAudioObject();
		}
	}

	public override void Reload()
	{
		if (!_reloading)
		{
			SetChargeLoop(on: true);
			AudioController.Play("ENEMY_SHOCKER_ALERT", base.transform);
		}
		base.Reload();
	}

	private float Angle360(Vector3 from, Vector3 to, Vector3 right)
	{
		float num = Vector3.Angle(from, to);
		if (Vector3.Angle(right, to) > 90f)
		{
			return 360f - num;
		}
		return num;
	}

	public bool GetIsPlayerInRange()
	{
		float sqrMagnitude = (RM.playerPosition - base.transform.position).sqrMagnitude;
		Vector3 normalized = RM.playerPosition - base.transform.position;
		Vector3 forward = base.transform.forward;
		forward.y = 0f;
		normalized.y = 0f;
		float num = Angle360(base.transform.forward, normalized, base.transform.right);
		float t = num / 360f;
		float num2 = shockDistanceCurve.Evaluate(t);
		float num3 = shockDistance * num2;
		if (sqrMagnitude < num3 * num3)
		{
			if (Physics.Raycast(origin: base.transform.position, direction: RM.drifter.m_cameraHolder.position - base.transform.position, hitInfo: out var _, maxDistance: Vector3.Distance(base.transform.position, RM.drifter.m_cameraHolder.position), layerMask: shockLineOfSightMask, queryTriggerInteraction: QueryTriggerInteraction.Ignore))
			{
				return false;
			}
			float num4 = RM.playerPosition.y - base.transform.position.y;
			if (sqrMagnitude > shockDistanceToIgnoreHeightDifference * shockDistanceToIgnoreHeightDifference)
			{
				if (Mathf.Abs(num4) < shockHeightDifference)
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
		return Vector3.Distance(RM.playerPosition, base.transform.position) < shockDistance;
	}

	public void DoShock(Vector3 forcedDirection, bool useForcedDirection = false, bool ignorePosition = false)
	{
		Vector3 vector = SnapDirection(base.transform, ignorePosition ? (base.transform.position + forcedDirection.normalized * 2f) : RM.playerPosition, directions);
		if (useForcedDirection)
		{
			vector = forcedDirection;
		}
		RM.drifter.ForceJump(shockPlayerUpForce);
		RM.drifter.AddExternalVelocity(vector * shockPlayerForce);
		RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeIn, Color.white, 0.333f, TorvaBexEasing.EaseType.Linear);
		if (_shockHurtsPlayer)
		{
			RM.mechController.OnHit(weaponDamage, base.transform.position, true);
		}
		RM.exploder.ShockerParticles(base.transform.position);
		AudioController.Play("ENEMY_SHOCKER_FIRE");
		_shockAreaAttackSpring.TargetValue = 1f;
		if (_shockRoutine != null)
		{
			StopCoroutine(_shockRoutine);
		}
		_shockRoutine = StartCoroutine(ShockRoutine());
	}

	private void DoShockHurtDamageables()
	{
		ProjectileBase.Explode(_colliderHits, base.transform.position + Vector3.up * 0.75f, shockDistance, RM.mechController._stompDamage, RM.mechController._stompLayerMask, ProjectileBase.DamageTarget.Damageable, base.gameObject);
	}

	private IEnumerator ShockRoutine()
	{
		yield return new WaitForSeconds(dieDelay);
		_enemyShocker.Die();
		if (_shockHurtsDamageables)
		{
			yield return null;
			DoShockHurtDamageables();
		}
	}

	public override void SetVisible(bool visible)
	{
		base.SetVisible(visible);
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			shockerPetals[i].petalRenderer.enabled = visible;
		}
	}

	public override void WeaponUpdate()
	{
		base.WeaponUpdate();
		_shockAreaAttackSpring.Update();
		SetShockerPetalsAttackAmount(_shockAreaAttackSpring.CurrentValue);
		float num = Vector3.Distance(base.transform.position, RM.playerPosition);
		int directionIndex = GetDirectionIndex(base.transform, RM.playerPosition, directions);
		bool flag = num <= dialFadeDist.y;
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			if (shockerPetals[i].IsGlowing)
			{
				if (flag && directionIndex == i)
				{
					continue;
				}
				if (shockerPetals[i].GlowCoroutine != null)
				{
					StopCoroutine(shockerPetals[i].GlowCoroutine);
				}
				shockerPetals[i].GlowCoroutine = StartCoroutine(shockerPetals[i].SetGlow(glowOn: false));
			}
			else if (flag && directionIndex == i)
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
		float num = ((float)Math.PI / 180f) * (0f - Vector3.SignedAngle(Vector3.forward, t.forward, Vector3.up));
		for (int i = 0; i < NUM_SIDES; i++)
		{
			float num2 = 6.28318548f / (float)NUM_SIDES * (float)i;
			num2 += num;
			Vector3 vector = new Vector3(Mathf.Cos(num2), 0f, Mathf.Sin(num2));
			directions[i] = vector;
		}
	}

	public static Vector3 SnapDirection(Transform t, Vector3 input, Vector3[] directions)
	{
		Vector3 vector = input - t.position;
		vector.y = 0f;
		vector.Normalize();
		float num = -1f;
		int num2 = -1;
		GetShockDirections(t, directions);
		for (int i = 0; i < directions.Length; i++)
		{
			float num3 = Vector3.Dot(vector, directions[i]);
			if (num3 > num)
			{
				num = num3;
				num2 = i;
			}
		}
		return directions[num2];
	}

	public static int GetDirectionIndex(Transform t, Vector3 input, Vector3[] directions)
	{
		Vector3 vector = input - t.position;
		vector.y = 0f;
		vector.Normalize();
		float num = -1f;
		int result = -1;
		GetShockDirections(t, directions);
		for (int i = 0; i < directions.Length; i++)
		{
			float num2 = Vector3.Dot(vector, directions[i]);
			if (num2 > num)
			{
				num = num2;
				result = i;
			}
		}
		return result;
	}

	public override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Gizmos.DrawWireSphere(base.transform.position, shockDistance);
		Gizmos.DrawWireSphere(base.transform.position, shockDistanceToIgnoreHeightDifference);
	}

	private void SetShockerPetalsAttackAmount(float attackAmount)
	{
		for (int i = 0; i < shockerPetals.Length; i++)
		{
			shockerPetals[i].SetAttackAmount(attackAmount);
		}
	}

	[Serializable]
	public class ShockerWeaponPetal
	{
		public Renderer petalRenderer;

		private MaterialPropertyBlock _propertyBlock;

		private bool _isGlowing;

		private int glowID = Shader.PropertyToID("_GlowAmount");

		private int attackID = Shader.PropertyToID("_Attack");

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
			_isGlowing = glowOn;
			AudioController.Play("ENEMY_SHOCKER_TARGET", petalRenderer.transform.position);
			petalRenderer.GetPropertyBlock(_propertyBlock);
			float glowStart = _propertyBlock.GetFloat(glowID);
			float glowEnd = (glowOn ? 1f : 0f);
			for (float currentGlowTime = 0f; currentGlowTime <= GLOW_DURATION; currentGlowTime += 1f * Time.deltaTime)
			{
				float glowAmount = TorvaBexEasing.EaseInOutQuad(glowStart, glowEnd, currentGlowTime / GLOW_DURATION);
				SetGlowAmount(glowAmount);
				yield return null;
			}
			SetGlowAmount(glowEnd);
		}
	}
}
