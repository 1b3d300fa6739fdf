/*
 * Holds a boss fight's tuning as a ScriptableObject asset, with BossDataContainer keeping the
 * running state of one fight over it. Per-wave vulnerable-state limits and cards are read from
 * crystalWaves by wave index, clamped to the last wave. The container's counters start at zero,
 * and Reset returns them there. Its two checks compare the wave counters against the number of
 * crystal waves.
 */
using UnityEngine;

// A boss fight's tuning: timings, health, and the attack and crystal waves it cycles through.
public class BossData : ScriptableObject
{
    [System.Serializable]
    public class CardSet
    {
        /// <summary>
        /// Arrays default to empty rather than null, so an unset set reads as zero cards.
        /// </summary>
        public PlayerCardData[] cards = new PlayerCardData[0];

        public PlayerCardData[] GetCardData()
        {
            return cards;
        }
    }

    [System.Serializable]
    public class Wave
    {
        public string waveID = "";
        public string moveToWaypointID = "";
        public string weaponID = "";
        public string[] weaponCycleIDs = new string[0];
        public string triggerEvent_OnWaveStart = "";
        public string triggerEvent_OnVulnerable = "";
        public float delayBeforeStartAttacking;
        public bool skipCrystalSpawnAnimation;
        public bool skipVulnerableState;
        public bool disableShieldOnWaveComplete;
        public bool opensPortal;
        public bool pauseMusic;
        public EnvironmentPortal.EnvironmentPortalData portalData;
        public HandofGodController.State handOfGodState = HandofGodController.State.None;
        public float vulnerableStateMaxTime = 5f;
        public int vulnerableStateMaxDamage = 10;
        public int flyingWithNoShieldMaxDamage = 5;
        public CardSet vulnerableCards = new CardSet();
    }

    public int bossMaxHealth = 100;
    public bool bossHasMechanicalHalo;
    public float initialHiddenTime = 1f;
    public float introductionTime = 2f;
    public float attackTime = 5f;
    public float crystalEnemySpawnDelay = 0.5f;
    public float crystalStateMaxTime = 30f;
    public float defeatedWinDelay = 3f;
    public float deathBlowFlyTime = 1f;
    public int deathBlowHP = 1;
    public Vector3 deathPerformanceForceRotation;
    public string deathBlowWaypointID = "";
    public PlayerCardData dropCardOnDeathBlow;
    public Wave[] attackWaves = new Wave[0];
    public Wave[] crystalWaves = new Wave[0];

    private Wave GetCrystalWave(int waveIndex)
    {
        // Out-of-range indices clamp: -1 reads wave 0, and 7 with three waves reads wave 2. This
        // needs at least one crystal wave; with none, the index is -1 and the lookup throws.
        return crystalWaves[Mathf.Clamp(waveIndex, 0, crystalWaves.Length - 1)];
    }

    public float GetVulnerableStateMaxTime(int waveIndex)
    {
        return GetCrystalWave(waveIndex).vulnerableStateMaxTime;
    }

    public int GetVulnerableStateMaxDamage(int waveIndex)
    {
        return GetCrystalWave(waveIndex).vulnerableStateMaxDamage;
    }

    public int GetFlyingWithNoShieldMaxDamage(int waveIndex)
    {
        return GetCrystalWave(waveIndex).flyingWithNoShieldMaxDamage;
    }

    public CardSet GetVulnerableCards(int waveIndex)
    {
        return GetCrystalWave(waveIndex).vulnerableCards;
    }
}

// The running state of one boss fight over its BossData: wave reached and damage dealt.
public class BossDataContainer
{
    public BossData Data;
    public int currentWaveIndex;
    public int actualWave;
    public int currentDamage;
    public int currentStageDamage;
    public bool hasWonLevel;

    public BossDataContainer(BossData data)
    {
        Data = data;
    }

    public void Reset()
    {
        currentWaveIndex = 0;
        actualWave = 0;
        currentDamage = 0;
        currentStageDamage = 0;
        hasWonLevel = false;
    }

    public bool GetCanTriggerDeathBlow()
    {
        // With three crystal waves, the death blow is allowed once currentWaveIndex reaches 2.
        // With no crystal waves, it is allowed from the start, since 0 >= -1.
        return currentWaveIndex >= Data.crystalWaves.Length - 1;
    }

    public bool IsEarlyKill()
    {
        // With three crystal waves, actualWave 2 counts as early and 3 does not.
        return actualWave < Data.crystalWaves.Length;
    }
}
