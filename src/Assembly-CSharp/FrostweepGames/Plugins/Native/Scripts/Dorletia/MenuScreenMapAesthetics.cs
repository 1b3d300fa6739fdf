/*
 * Toggles two sets of scene objects on start: once the farthest mission reached meets the
 * threshold (default 10), one set is shown and the other hidden.
 */
using UnityEngine;

public class MenuScreenMapAesthetics : MonoBehaviour
{
	public GameObject[] hideDuringApocalypse;

	public GameObject[] showDuringApocalypse;

	public int farthestMissionForApocalypse = 10;

	private void Start()
	{
		SetApocalypse(GameDataManager.GetFarthestMission() >= farthestMissionForApocalypse);
	}

	public void SetApocalypse(bool apocalypse)
	{
		for (int i = 0; i < hideDuringApocalypse.Length; i++)
		{
			hideDuringApocalypse[i].SetActive(!apocalypse);
		}
		for (int j = 0; j < showDuringApocalypse.Length; j++)
		{
			showDuringApocalypse[j].SetActive(apocalypse);
		}
	}
}
