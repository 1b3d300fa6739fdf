using UnityEngine;
public class PlayerWinTrigger : MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
		if (RM.mechController != null && RM.mechController.GetIsAlive())
		{
			Singleton<Game>.Instance.OnLevelWin();
			gameObject.SetActive(false);
		}
	}
}
