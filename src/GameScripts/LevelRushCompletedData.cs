// The result of a finished level rush, as the leaderboards upload it.
public class LevelRushCompletedData
{
    public LevelRush.LevelRushType levelRushType;
    public long levelRushScoreMicroseconds;

    public long GetLevelRushScoreMicroseconds()
    {
        return levelRushScoreMicroseconds;
    }

    /// <summary>
    /// Lets a LevelRushStats be used where this type is expected. Null gives null; otherwise the
    /// type and score are read once, at conversion time.
    /// </summary>
    public static implicit operator LevelRushCompletedData(LevelRushStats stats)
    {
        if (stats == null)
        {
            return null;
        }
        LevelRushCompletedData data = new LevelRushCompletedData();
        data.levelRushType = stats.levelRushType;
        data.levelRushScoreMicroseconds = stats.GetLevelRushScoreMicroseconds();
        return data;
    }
}
