/*
 * Drives a figure that replays a recorded run. A GhostPlayback is assigned, SetFrame supplies the
 * current GhostFrame, and Jump, Fall, Land and TurnAround fire animator triggers. Each LateUpdate
 * turns the movement since the previous frame into animator speeds, then runs three countdowns:
 * the vanish timer hides and deactivates the object, the disappear timer shows the mesh again, and
 * the flash timer tints the materials. Shoot spawns a short-lived clone that aims through IK while
 * the original hides and then fades back in.
 */
using UnityEngine;

public class GhostActor : MonoBehaviour
{
	private enum GhostActorState
	{
		Running,
		Falling
	}

	protected GhostUtils.GhostType m_ghostType;

	public ParticleSystem teleportParticles;

	public Transform shoulderTransform;

	public MeshRenderer meshRenderer;

	public GameObject peltatoHack;

	public Animator animator;

	public ParticleSystem particles;

	protected float m_flashTime;

	protected float m_disappearTime;

	protected float m_flashDuration;

	protected Color m_defaultColor;

	protected Color m_flashColor;

	protected float m_timeInAirTicker;

	protected float m_vanishTimer;

	private float m_vanishLength = 0.5f;

	public Transform feetCamera;

	protected GhostPlayback m_ghostPlayback;

	protected Vector3 m_lastPos;

	protected bool m_init;

	protected bool m_shooter;

	protected Vector3 m_shootPos;

	protected Vector3 m_lookPosition;

	protected bool m_useLookPosition;

	protected bool m_forceRunning;

	protected GhostFrame m_frame;

	private bool m_hidden;

	private bool m_vanishing;

	public virtual void SetGhostPlayback(GhostPlayback ghostPlayback)
	{
		m_ghostPlayback = ghostPlayback;
	}

	private void Start()
	{
		Init();
	}

	public virtual void Init()
	{
		// Runs once, so Start's later call does nothing on a clone that Shoot has already
		// initialised.
		if (!m_init)
		{
			m_lastPos = base.transform.position;
			if (meshRenderer != null)
			{
				m_defaultColor = meshRenderer.material.GetColor("_Color");
				meshRenderer.enabled = true;
			}
			if (particles != null)
			{
				// Shooter clones get their particles switched off, so m_shooter must be set before
				// this runs.
				particles.gameObject.SetActive(!m_shooter);
			}
			m_init = true;
		}
	}

	/// <summary>
	/// The flag is cleared in OnAnimatorIK, so callers must repeat this every frame.
	/// </summary>
	public void LookAt_IMMEDIATE(Vector3 lookPosition)
	{
		m_lookPosition = lookPosition;
		m_useLookPosition = true;
	}

	/// <summary>
	/// Cleared at the end of each LateUpdate, so it has to be requested every frame.
	/// </summary>
	public void ForceRun()
	{
		m_forceRunning = true;
	}

	protected virtual void LateUpdate()
	{
		// Near-paused time skips everything, including the vanish, disappear and flash countdowns.
		if (Time.timeScale <= 0.1f)
		{
			return;
		}
		if (m_vanishTimer > 0f)
		{
			m_vanishTimer -= Time.deltaTime;
			// With the 0.5 s default, the mesh is hidden about 0.3 s after Vanish and the object
			// is deactivated 0.2 s later.
			if (m_vanishTimer < 0.2f)
			{
				if (meshRenderer != null)
				{
					meshRenderer.enabled = false;
				}
				if (peltatoHack != null)
				{
					peltatoHack.SetActive(value: false);
				}
			}
			if (m_vanishTimer <= 0f)
			{
				base.enabled = false;
				base.gameObject.SetActive(value: false);
				return;
			}
		}
		Vector3 vector = base.transform.position - m_lastPos;
		vector[1] = 0f;
		// This is the displacement per frame times 1000 in local space, not divided by deltaTime.
		// A 0.002 step gives 2 and is kept, while a 0.01 step gives 10, exceeds 3 and is cut to
		// length 1.3.
		vector = base.transform.InverseTransformDirection(vector * 1000f);
		if (vector.magnitude > 3f)
		{
			vector = vector.normalized * 1.3f;
		}
		if (animator != null)
		{
			// Green actors report zero forward and sideways speed, since Clamp(0, 0, 0.4) is 0,
			// unless ForceRun sets the forward value just below.
			animator.SetFloat("ForwardSpeed", (m_ghostPlayback.actor == GhostPlayback.Actor.Green) ? Mathf.Clamp(0f, 0f, 0.4f) : vector.z);
			if (m_forceRunning)
			{
				animator.SetFloat("ForwardSpeed", 1.3f);
			}
			m_forceRunning = false;
			animator.SetFloat("HorizontalSpeed", (m_ghostPlayback.actor == GhostPlayback.Actor.Green) ? 0f : vector.x);
			animator.SetFloat("VerticalSpeed", (base.transform.position - m_lastPos).y);
			if (m_frame != null)
			{
				animator.SetBool("Grounded", m_frame.grounded);
				animator.SetBool("Zipline", m_frame.zipLining);
			}
		}
		m_lastPos = base.transform.position;
		if (m_disappearTime > 0f)
		{
			m_disappearTime -= Time.deltaTime;
			if (m_disappearTime <= 0f)
			{
				if (meshRenderer != null)
				{
					meshRenderer.enabled = true;
				}
				if (peltatoHack != null)
				{
					peltatoHack.SetActive(value: true);
				}
			}
		}
		// The flash waits until any disappear period is over. The colour blends from the flash
		// colour at full time to the default at zero; halfway through a 0.15 s flash the blend is
		// 0.5.
		if (m_flashTime > 0f && m_disappearTime <= 0f)
		{
			m_flashTime = Mathf.Max(0f, m_flashTime - Time.deltaTime);
			for (int i = 0; i < meshRenderer.materials.Length; i++)
			{
				meshRenderer.materials[i].SetColor("_Color", Color.Lerp(m_defaultColor, m_flashColor, m_flashTime / m_flashDuration));
			}
		}
	}

	public void EndTurn(AnimationEvent animationEvent)
	{
		m_ghostPlayback.EndTurn(0);
	}

	public void SetFrame(GhostFrame ghostFrame)
	{
		m_frame = ghostFrame;
	}

	public virtual void TurnAround()
	{
		if (!(animator == null))
		{
			animator.SetTrigger("StartRunning");
		}
	}

	public virtual void Fall(float timeInAir)
	{
		if (!(animator == null))
		{
			animator.SetTrigger("StartFalling");
			m_timeInAirTicker = timeInAir;
		}
	}

	public virtual void Land()
	{
		if (!(animator == null))
		{
			animator.SetTrigger("Land");
		}
	}

	public virtual void Jump()
	{
		if (!(animator == null))
		{
			if (m_ghostPlayback.DEBUG)
			{
				Debug.LogError("JUMP");
			}
			animator.SetTrigger("Jump");
		}
	}

	public virtual void Hide()
	{
		m_hidden = true;
		if (meshRenderer != null)
		{
			meshRenderer.enabled = false;
		}
		if (peltatoHack != null)
		{
			peltatoHack.SetActive(value: false);
		}
	}

	public void Appear()
	{
		m_hidden = false;
		teleportParticles.transform.parent = null;
		teleportParticles.gameObject.SetActive(value: true);
		teleportParticles.Play();
		if (meshRenderer != null)
		{
			meshRenderer.enabled = true;
		}
		if (peltatoHack != null)
		{
			peltatoHack.SetActive(value: true);
		}
	}

	public float GetVanishLength()
	{
		return m_vanishLength;
	}

	public bool IsVanishing()
	{
		return m_vanishing;
	}

	public void Vanish()
	{
		if (m_vanishing)
		{
			return;
		}
		teleportParticles.transform.parent = base.transform;
		teleportParticles.transform.localPosition = Vector3.up * 2f;
		teleportParticles.gameObject.SetActive(value: true);
		teleportParticles.Play();
		m_vanishTimer = m_vanishLength;
		m_vanishing = true;
	}

	public void PauseAnimator()
	{
		animator.speed = 0f;
	}

	public void FlashWhite()
	{
		m_flashColor = Color.white;
		m_flashDuration = 0.15f;
		m_flashTime = m_flashDuration;
	}

	public void Shoot(float angle, float pitch, Vector3 pos)
	{
		if (!(animator == null))
		{
			// The clone acts as a short-lived shooter. The original hides its mesh for 0.25 s,
			// then fades over 0.15 s from its default colour at zero alpha back to the default.
			GameObject gameObject = Object.Instantiate(base.gameObject);
			meshRenderer.enabled = false;
			m_disappearTime = 0.25f;
			m_flashColor = m_defaultColor;
			m_flashColor.a = 0f;
			m_flashDuration = 0.15f;
			m_flashTime = m_flashDuration;
			gameObject.transform.position = pos;
			gameObject.transform.forward = Quaternion.Euler(0f, angle + 30f, 0f) * Vector3.forward;
			gameObject.GetComponent<GhostActor>().m_ghostPlayback = m_ghostPlayback;
			// The aim point lies 100 units out from this ghost's shoulder along the given pitch
			// and yaw. It is set before Init so the clone's particles are turned off.
			gameObject.GetComponent<GhostActor>().m_Shoot(shoulderTransform.position + Quaternion.Euler(pitch, angle, 0f) * Vector3.forward * 100f);
			gameObject.GetComponent<GhostActor>().Init();
			gameObject.GetComponent<GhostActor>().animator.SetTrigger("Shoot");
			gameObject.GetComponent<GhostActor>().FlashWhite();
			// The clone is removed after 0.3 s, which lets its 0.15 s white flash run out first.
			Object.Destroy(gameObject, 0.3f);
		}
	}

	private void m_Shoot(Vector3 shootPos)
	{
		m_shooter = true;
		m_shootPos = shootPos;
	}

	private void OnAnimatorIK(int layerIndex)
	{
		if (!(animator == null))
		{
			if (m_shooter)
			{
				animator.SetLookAtWeight(1f);
				animator.SetLookAtPosition(m_shootPos);
				animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
				animator.SetIKPosition(AvatarIKGoal.LeftHand, m_shootPos);
			}
			// Replaces any look weight set above; it is 1 only if LookAt_IMMEDIATE was called
			// since the previous IK pass.
			animator.SetLookAtWeight(m_useLookPosition ? 1f : 0f);
			if (m_useLookPosition)
			{
				animator.SetLookAtPosition(m_lookPosition);
			}
			m_useLookPosition = false;
		}
	}
}
