/*
 * A pooled physics bomb. OnSpawn resets the rigidbody and launches it, and it explodes when its
 * lifetime runs out in Update or when it touches an Enemy. It despawns itself one frame after the
 * blast. Damage reaches enemies found by a short sphere cast around its position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBomb : MonoBehaviour
{
	public float _startSpeed = 10f;

	public float _lifetime = 2f;

	public int _explosionDamage = 2;

	public float _explosionRadius = 5f;

	public LayerMask _explosionLayerMask;

	private Rigidbody _r;

	private float _lifetimeTimer;

	private bool _isAlive;

	private Coroutine _explosionCoroutine;

	/// <summary>
	/// The hit buffer is reused between explosions, so a blast registers at most 100 colliders.
	/// </summary>
	private RaycastHit[] _sphereCastHits = new RaycastHit[100];

	public void OnSpawn(Vector3 origin, Vector3 forward)
	{
		// A reused instance may still hold a pending explosion from its previous life.
		if (_explosionCoroutine != null)
		{
			StopCoroutine(_explosionCoroutine);
		}
		_lifetimeTimer = _lifetime;
		_isAlive = true;
		if (_r == null)
		{
			_r = GetComponent<Rigidbody>();
		}
		_r.velocity = Vector3.zero;
		_r.isKinematic = false;
		base.transform.position = origin;
		base.transform.rotation = Quaternion.Euler(forward);
		Fire(forward);
	}

	public void OnDespawn()
	{
		_isAlive = false;
		ObjectPool.Despawn(base.gameObject);
	}

	private void Fire(Vector3 forward)
	{
		// VelocityChange ignores mass, so the launch speed is _startSpeed times the length of
		// forward.
		_r.AddForce(forward * _startSpeed, ForceMode.VelocityChange);
	}

	private IEnumerator OnExplode()
	{
		// StartCoroutine runs this part at once, so clearing _isAlive here stops Update and
		// OnCollisionEnter from starting a second explosion.
		_isAlive = false;
		_r.isKinematic = true;
		// The visual effect uses half the damage radius.
		RM.exploder.ExplodeBomb(base.transform.position, _explosionRadius * 0.5f);
		AudioController.Play("EXPLOSION_LARGE", base.transform.position);
		int hitCount = Physics.SphereCastNonAlloc(base.transform.position, _explosionRadius, base.transform.forward * 1f, _sphereCastHits, 0.1f, _explosionLayerMask);
		if (hitCount > 0)
		{
			for (int i = 0; i < hitCount; i++)
			{
				if (_sphereCastHits[i].collider != null)
				{
					Vector3 hitDirection = (_sphereCastHits[i].collider.transform.position - base.transform.position).normalized;
					if (_sphereCastHits[i].collider.GetComponent<Enemy>())
					{
						_sphereCastHits[i].collider.GetComponent<Enemy>().OnHitBomb(hitDirection, _explosionDamage);
					}
				}
			}
		}
		for (int j = 0; j < hitCount; j++)
		{
			Debug.Log("Spherecast Hit " + j + " = " + _sphereCastHits[j].collider.name);
		}
		yield return null;
		OnDespawn();
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (_isAlive && collision.gameObject.GetComponent<Enemy>())
		{
			_explosionCoroutine = StartCoroutine(OnExplode());
		}
	}

	private void Update()
	{
		if (_isAlive)
		{
			if (_lifetimeTimer <= 0f)
			{
				_explosionCoroutine = StartCoroutine(OnExplode());
			}
			_lifetimeTimer -= 1f * Time.deltaTime;
		}
	}
}
