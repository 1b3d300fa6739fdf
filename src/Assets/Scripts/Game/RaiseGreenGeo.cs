/*
 * Sinks a set of chunk transforms at Start. Once the watched breakable dies, it raises them back
 * one after another along an animation curve. Each GreenGeoChunk keeps its own timer, and this
 * component polls them every frame and plays a sound as each one starts moving. When all are up,
 * it spawns the next green and disables itself.
 */
using UnityEngine;

public class RaiseGreenGeo : MonoBehaviour
{
	public class GreenGeoChunk
	{
		private float m_raisingTime;

		private Vector3 m_originalPosition;

		private Vector3 m_sunkPosition;

		private float m_delay;

		private Transform m_transform;

		private bool m_raising;

		public bool fireParticles;

		public bool IsStillRaising()
		{
			return m_raising;
		}

		public void Init(Transform chunk, float distanceToLower = 70f)
		{
			m_transform = chunk;
			m_originalPosition = m_transform.position;
			m_sunkPosition = m_originalPosition + Vector3.down * distanceToLower;
			m_transform.position = m_sunkPosition;
		}

		public void Raise(float delay)
		{
			// A negative start time acts as the delay; chunk 2 gets -0.8 and starts moving 0.8 s
			// later.
			m_raisingTime -= delay;
			m_raising = true;
		}

		public void Update(AnimationCurve curve)
		{
			if (!m_raising)
			{
				return;
			}
			// True only on the frame the timer crosses zero, so the sound plays once per chunk.
			if (m_raisingTime <= 0f && m_raisingTime + Time.deltaTime > 0f)
			{
				fireParticles = true;
			}
			m_raisingTime += Time.deltaTime;
			// The clamp holds the input at 0 during the delay, so the chunk stays sunk, and the
			// unclamped lerp lets the curve overshoot.
			m_transform.position = Vector3.LerpUnclamped(m_sunkPosition, m_originalPosition, curve.Evaluate(Mathf.Clamp01(m_raisingTime)));
			if (m_raisingTime > 1f)
			{
				m_raising = false;
			}
		}
	}

	public AnimationCurve curve;

	public BaseDamageable onBreakable;

	public Transform[] chunks;

	public float[] lowerAmount;

	public ParticleSystem[] particles;

	public CardPickupSpawner[] cardSpawners;

	public BreakableGreen nextGreen;

	public Breakable breakableToBreak;

	public Transform breakableToBreakHitPosition;

	private GreenGeoChunk[] m_chunks;

	private bool m_raising;

	private bool m_firstUpdate = true;

	private void Awake()
	{
		if (nextGreen != null)
		{
			nextGreen.gameObject.SetActive(value: false);
		}
	}

	private void Start()
	{
		m_chunks = new GreenGeoChunk[chunks.Length];
		for (int i = 0; i < m_chunks.Length; i++)
		{
			m_chunks[i] = new GreenGeoChunk();
			// lowerAmount needs at least as many entries as chunks.
			m_chunks[i].Init(chunks[i], lowerAmount[i]);
		}
	}

	private void Update()
	{
		if (m_firstUpdate)
		{
			m_firstUpdate = false;
			for (int i = 0; i < cardSpawners.Length; i++)
			{
				cardSpawners[i].GetFollowSpring().spring.DampingRatio = 0.3f;
			}
		}
		// Once the watched damageable breaks, the raise starts a single time and the linked
		// breakable takes 80 damage.
		if (!m_raising && !onBreakable.GetIsAlive())
		{
			Raise();
			if (breakableToBreak != null)
			{
				breakableToBreak.OnHit(breakableToBreakHitPosition.position, 80, BaseDamageable.DamageSource.Unknown);
			}
		}
		if (!m_raising)
		{
			return;
		}
		bool allChunksRaised = true;
		for (int j = 0; j < m_chunks.Length; j++)
		{
			m_chunks[j].Update(curve);
			if (m_chunks[j].fireParticles)
			{
				m_chunks[j].fireParticles = false;
				AudioController.Play("WORLD_PIECE_MOVEMENT", chunks[j]);
			}
			if (m_chunks[j].IsStillRaising())
			{
				allChunksRaised = false;
			}
		}
		if (allChunksRaised)
		{
			if (nextGreen != null)
			{
				nextGreen.Spawn();
			}
			base.enabled = false;
		}
	}

	public void Raise()
	{
		m_raising = true;
		for (int i = 0; i < m_chunks.Length; i++)
		{
			m_chunks[i].Raise(i * 0.4f);
		}
	}
}
