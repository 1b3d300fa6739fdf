/*
 * Tracks one level run's elapsed time both as float seconds and as a microsecond count, plus a
 * list of kills. Reported times add a separately set level-rush offset to the microsecond count.
 */
using UnityEngine;
using System;

[System.Serializable]
public class LevelPlaythrough
{
    [System.Serializable]
    public class EnemyKill
    {
        public BaseDamageable.DamageableType type;
        public float killTime;

        public EnemyKill(BaseDamageable.DamageableType newType, float newKillTime)
        {
            type = newType;
            killTime = newKillTime;
        }
    }

    private Int64 microseconds;

    public long GetCurrentTimeMicroseconds()
    {
        // Adds the rush offset; for example, 2,000,000 plus an offset of 500,000 returns
        // 2,500,000.
        return microseconds + m_levelRushOffsetMicroseconds;
    }
    public long GetCurrentTimeCentiseconds()
    {
        return Utils.ConvertMicrosecondsToCentiseconds(microseconds + m_levelRushOffsetMicroseconds);
    }

    private string levelID;
    public float timer;
    
    private Int64 m_levelRushOffsetMicroseconds = 0;

    private EnemyKill[] enemyKills;
    public EnemyKill[] EnemyKills
    {
        get { return enemyKills; }
    }

    public string LevelID
    {
        get { return levelID; }
    }

    /// <summary>
    /// Both constructors start the clocks at -1 with an empty kill array. Reset later sets the
    /// clocks to 0 and keeps the kills and the offset.
    /// </summary>
    public LevelPlaythrough(LevelData newData)
    {
        levelID = newData.levelID;
        microseconds = -1;
        timer = -1;
        enemyKills = new EnemyKill[0];
    }
    public LevelPlaythrough()
    {
        levelID = "NONE";
        microseconds = -1;
        timer = -1;
        enemyKills = new EnemyKill[0];
    }

    public void Update(Int64 maxLevelTime) //param: max time = 9,999,990,000 (9999 seconds and 99 deciseconds)
    {
        timer += Time.deltaTime;
        // Each frame is truncated to whole microseconds, so a 0.0166667 s frame adds 16666. Only
        // the microsecond count is clamped; timer keeps growing.
        microseconds += Mathf.FloorToInt(Time.deltaTime * Utils.ONE_MILLION);

        if (microseconds > maxLevelTime)
            microseconds = maxLevelTime;
    }

    public void OverrideLevelTimerMicroseconds(Int64 val)
    {
        microseconds = val;
        timer = Utils.ConvertMicrosecondsToSeconds_Float(val);
    }

    public void SetLevelRushTimeMicroseconds(Int64 time)
    {
        m_levelRushOffsetMicroseconds = time;
    }

    public void OnEnemyKill(BaseDamageable.DamageableType newType)
    {
        // The kill time is always recorded as 0.
        EnemyKill newEnemyKill = new EnemyKill(newType, 0);

        // Grows the array by one with a full copy per kill, so n kills copy on the order of n
        // squared entries in total.
        EnemyKill[] newEnemyKills = new EnemyKill[enemyKills.Length + 1];

        for (int i = 0; i < enemyKills.Length; ++i)
            newEnemyKills[i] = enemyKills[i];

        newEnemyKills[enemyKills.Length] = newEnemyKill;


        enemyKills = newEnemyKills;
    }

    public void Reset()
    {
        microseconds = 0;
        timer = 0;
    }
}
