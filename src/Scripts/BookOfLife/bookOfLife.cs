/*
 * Runs a damageable book that opens when the player's camera comes within bookOpenDistance and
 * closes once the camera moves past a slightly larger radius. Each update it also turns the book
 * toward the camera. Opening or closing sets the animator flag, plays or stops the sounds, swaps
 * the two particle systems and toggles the collider, so the book can only be hit while it is open.
 * Hits never reduce its health. The end of a telefrag onto it wins the level.
 */
using UnityEngine;

public class BookOfLife : BaseDamageable
{
	public float bookOpenDistance		= 15f;
	/// <summary>
	/// The gap between the two radii stops the book flickering at the edge: with open 15 and close
	/// 17, a camera anywhere between 15 and 17 leaves the current state unchanged.
	/// </summary>
	private float bookCloseDistance{ get { return bookOpenDistance+2f; } }
	public float lookAtSpeed	= 5f;

	public Animator bookAnimator;
	public Collider _collider;

	private bool _bookIsOpen;

	public ParticleSystem _openParticles;
	public ParticleSystem _distanceIndicatorParticles;

	private const string AUDIO_BOOKOFLIFE_OPEN = "BOOKOFLIFE_OPEN";
	private const string AUDIO_BOOKOFLIFE_CLOSE = "BOOKOFLIFE_CLOSE";
	private const string AUDIO_BOOKOFLIFE_DRONE = "BOOKOFLIFE_DRONE";

	void Start()
	{
		// force is true here, so the animator jumps straight to Closed_Idle and no close sound
		// plays at level start.
		SetBookOpen(false, true);
	}

	public void SetBookOpenDistance(float newOpenDistance)
	{
		// Zero or negative values are ignored, so the radius stays positive and the close radius
		// stays two units beyond it.
		if(newOpenDistance > 0f)
			bookOpenDistance = newOpenDistance;
	}

	public override void OnUpdate(float deltaTime)
	{
		base.OnUpdate(deltaTime);

		if(RM.drifter != null)
		{
			// Each branch also checks the current state, so SetBookOpen runs only on a transition
			// and not on every frame inside the radius.
			if(Vector3.Distance(RM.drifter.m_cameraHolder.position, transform.position) < bookOpenDistance && !_bookIsOpen)
			{
				SetBookOpen(true, false);
			}
			else if(Vector3.Distance(RM.drifter.m_cameraHolder.position, transform.position) > bookCloseDistance && _bookIsOpen)
			{
				SetBookOpen(false, false);
			}

			// The blend factor is deltaTime*lookAtSpeed. At 60 fps with speed 5 it is about 0.083,
			// so each frame covers roughly 8% of the remaining angle and the turn eases in.
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(RM.drifter.m_cameraHolder.position-transform.position), deltaTime*lookAtSpeed);
		}
	}

	/// <summary>
	/// With force set, the animator is snapped to the idle state and audio is skipped. Without it,
	/// the animator transitions and the open or close sound plays, and the drone starts or stops
	/// with it.
	/// </summary>
	private void SetBookOpen(bool open, bool force = false)
	{
		bookAnimator.SetBool("Open", open);
		if(force)
		{
			if(open)
				bookAnimator.Play("Open_Idle");
			else
				bookAnimator.Play("Closed_Idle");
		}else{
			AudioController.Play(open ? AUDIO_BOOKOFLIFE_OPEN : AUDIO_BOOKOFLIFE_CLOSE, transform);
			if(open){
				AudioController.Play(AUDIO_BOOKOFLIFE_DRONE, transform);
			}else{
				AudioController.Stop(AUDIO_BOOKOFLIFE_DRONE);
			}
		}
		_bookIsOpen = open;

		if(open)
		{
			_openParticles.Play();
			_distanceIndicatorParticles.Stop();
		}else{
			_distanceIndicatorParticles.Play();
			_openParticles.Stop();
		}

		// The collider follows the open state, so a closed book cannot be hit or targeted through
		// this collider.
		_collider.enabled = open;
	}

	public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
	{
		// The incoming damage is discarded and -1 is passed instead. Subtracting -1 raises health
		// by one, so a hit still shows a counter and flashes but never moves the book toward
		// death.
		return base.OnHit(hitPosition, -1, damageSource);
	}

	public override void OnHitBomb (Vector3 hitDirection, int damage)
	{
		// The base bomb handler calls the virtual OnHit, which lands in the override above, so the
		// amount actually applied is still -1.
		base.OnHitBomb(hitDirection, -damage);
	}

	public override void OnTelefragEnd()
	{
		Singleton<Game>.Instance.OnLevelWin();
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		// Green marks the open radius and red marks the larger close radius.
		Gizmos.DrawWireSphere(transform.position, bookOpenDistance);
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, bookCloseDistance);
	}
}
