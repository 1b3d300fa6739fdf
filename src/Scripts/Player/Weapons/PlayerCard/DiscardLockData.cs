/*
 * Pairs a list of cards with a lock condition, and TestConditionLocked reports whether that
 * condition currently holds for the level being played.
 */
using System.Collections.Generic;

[System.Serializable]
public class DiscardLockData {
    public List<PlayerCardData> cards;
    public Condition condition;
    
    /// <summary>
    /// AlwaysLocked always locks. InsightLevel_1 locks only when a current level and its stats
    /// exist and the insight level is 0 or less, so a missing level or missing stats count as
    /// unlocked.
    /// </summary>
    public bool TestConditionLocked() {
        switch (condition) {
            case Condition.AlwaysLocked:
                return true;
            case Condition.InsightLevel_1:
                if (Singleton<Game>.Instance.GetCurrentLevel() != null) {
                    if (GameDataManager.GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID) != null) {
                        if (!(GameDataManager.GetLevelStats(Singleton<Game>.Instance.GetCurrentLevel().levelID).GetInsightLevel() > 0)) {
                            return true;
                        }
                    }
                }
                return false;
            default:
                return false;
        }
    }

    public enum Condition {
        AlwaysLocked = 0,
        InsightLevel_1 = 10
    }
}
