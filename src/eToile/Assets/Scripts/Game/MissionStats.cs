/*
 * Serializable per-mission progress: an in-progress flag, the farthest level reached (-1 before
 * any), and an archive unlock. The two setters save through GameDataManager by default.
 * UnlockArchive does not save, so it persists only after a later save.
 */
using System;

[Serializable]
public class MissionStats
{
    public bool _missionInProgress = false;

    public int _farthestLevel = -1;

    public bool _archiveUnlocked;

    public bool IsArchiveUnlocked()
    {
        return _archiveUnlocked;
    }

    public void UnlockArchive()
    {
        _archiveUnlocked = true;
    }

    public bool IsMissionInProgress()
    {
        return _missionInProgress;
    }

    public void SetMissionInProgress(bool val, bool saveGame = true)
    {
        _missionInProgress = val;
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }

    public int GetFarthestLevel()
    {
        return _farthestLevel;
    }

    public void SetFarthestLevel(int val, bool saveGame = true)
    {
        _farthestLevel = val;
        if (saveGame)
        {
            GameDataManager.SaveGame();
        }
    }
}
