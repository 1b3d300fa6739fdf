/*
 * Wins the level when a living player enters, then deactivates itself so it fires once.
 */
using UnityEngine;
public class PlayerWinTrigger : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player") && RM.mechController != null && RM.mechController.GetIsAlive())
		{
			Singleton<Game>.Instance.OnLevelWin();
			gameObject.SetActive(false);
		}
	}
}
