/*
 * On any collider entering the trigger, sets the achievement flag in save data and saves only the
 * first time, then syncs the achievement on every entry.
 */
using UnityEngine;

public class IdiotIslandAchievement : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!GameDataManager.saveData.playerAchievementData.idiotIsland)
        {
            GameDataManager.saveData.playerAchievementData.idiotIsland = true;
            GameDataManager.SaveGame();
        }
        Achievements.SyncIdiotIsland(true);
    }
}
