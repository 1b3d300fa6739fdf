/*
 * Forwards this object's Unity trigger enter, stay and exit callbacks as C# events, so another
 * component can react to colliders touching the beam. Each event is raised only when it has
 * subscribers.
 */
using System;
using UnityEngine;

public class TripwireBeamTriggerProxy : MonoBehaviour
{
	public event Action<Collider> OnTriggerEntered;

	public event Action<Collider> OnTriggerStayed;

	public event Action<Collider> OnTriggerExited;

	private void OnTriggerEnter(Collider other)
	{
		if (this.OnTriggerEntered != null)
		{
			this.OnTriggerEntered(other);
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (this.OnTriggerStayed != null)
		{
			this.OnTriggerStayed(other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (this.OnTriggerExited != null)
		{
			this.OnTriggerExited(other);
		}
	}
}
