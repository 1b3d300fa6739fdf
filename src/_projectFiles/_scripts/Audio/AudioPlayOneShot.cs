/*
 * Plays audioRef once on enable or on Play, either at once or after delay seconds counted down in
 * Update; calling Play again restarts the countdown.
 */
using UnityEngine;
using ClockStone;

public class AudioPlayOneShot : MonoBehaviour
{
	public string audioRef;
	public bool playOnEnable = true;
	public float delay;

	private float m_delayTimer = 0.0f;

	void OnEnable()
	{
		if(playOnEnable)
			Play();
	}

	public void Update()
	{
		if(m_delayTimer > 0.0f)
		{
			m_delayTimer -= Time.deltaTime;

			if(m_delayTimer <= 0.0f)
				m_Play();
		}
	}
	
	public void Play()
	{
		if(delay <= 0.0f)
			m_Play();

		m_delayTimer = delay;
	}

	private void m_Play()
	{
		AudioController.Play(audioRef);
	}
}
