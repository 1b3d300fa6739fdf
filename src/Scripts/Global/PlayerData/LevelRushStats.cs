/*
 * In-run state for one level rush: remaining miracles and health (3 each), a timer that doubles as
 * the score, the current level position, and a level order built by RandomizeIndex.
 */
using System;

public class LevelRushStats
{
    public LevelRush.LevelRushType levelRushType;

    public bool heavenRush = true;
    public int miraclesLeft = 3;
    public int healthLeft = 3;
    public long currentTimerMicroseconds;
    public int currentLevelIndex;
    public int[] randomizedIndex;

    public bool shuffleLevelOrderMode;
    public long GetLevelRushScoreMicroseconds()
    {
        return currentTimerMicroseconds;
    }

    public void RandomizeIndex(int numLevels, bool shuffleLevelOrder)
    {
        // Fills randomizedIndex with 0 to numLevels-1 and, when shuffling, swaps each slot with a
        // random slot. A non-negative seed in powerPrefs replaces the random seed, so the same
        // seed and level count give the same order.
        shuffleLevelOrderMode = shuffleLevelOrder;
        var seed = UnityEngine.Random.Range(0, Int32.MaxValue - 2);
        if (GameDataManager.powerPrefs.seedForLevelRushLevelOrder_NegativeValuesMeansRandomizeSeed  >= 0)
        {
            seed = GameDataManager.powerPrefs.seedForLevelRushLevelOrder_NegativeValuesMeansRandomizeSeed;
        }

        System.Random rand = new System.Random(seed);
        randomizedIndex = new int[numLevels];
        for(int i = 0; i < randomizedIndex.Length; i++)
        {
            randomizedIndex[i] = i;
        }

        if(shuffleLevelOrder == false)
        {
            return;
        }

        for (int i = 0; i < randomizedIndex.Length; i++)
        {
            int pos = rand.Next(0, randomizedIndex.Length);

            var temp = randomizedIndex[i];
            randomizedIndex[i] = randomizedIndex[pos];
            randomizedIndex[pos] = temp;
        }
    }
}
