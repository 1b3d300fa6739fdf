/*
 * Kills the player's mech when a Player-tagged collider enters, if the mech exists and is alive.
 */
using UnityEngine;
public class PlayerDieTrigger : MonoBehaviour
{
	public bool restartImmediately = false;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.CompareTag("Player"))
		{
			if (RM.mechController != null && RM.mechController.GetIsAlive())
			{
				RM.mechController.Die(restartImmediately, true);
			}
		}
	}
}
