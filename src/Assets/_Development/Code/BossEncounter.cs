/*
 * Runs a boss fight as a state machine that advances once per frame while _isPlaying is set.
 * PlayEncounter resets the shared BossDataContainer, gives the boss full health and enters Hidden.
 * From then on UpdateState checks timers and boss status and calls Transition, which runs
 * OnExitState for the old state and then OnEnterState for the new one. The fight cycles through
 * Attacking, Crystal, then Vulnerable, Flying or Teleport, and BossDataContainer.currentWaveIndex
 * selects the entries read from BossData's crystalWaves and attackWaves arrays. Crystals register
 * through OnSpawnCrystal, and a Crystal visit ends once none is alive; a dead boss forces
 * Defeated, which records the kill and wins the level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossEncounter : MonoBehaviour
{
    /// <summary>
    /// Selects the branch that runs in UpdateState, OnEnterState and OnExitState; None has no
    /// branch and only holds until PlayEncounter first transitions.
    /// </summary>
    public enum State
    {
        None = 0,
        Hidden = 100,
        Introduction = 200,
        Attacking = 300,
        Crystal = 400,
        Vulnerable = 500,
        Defeated = 600,
        Flying = 700,
        DeathPerformance = 800,
        DeathBlow = 900,
        Teleport = 1000,
    }
    /// <summary>
    /// _lastState is written only by Transition and read only by GetLastState.
    /// </summary>
    State _currentState = State.None;
    State _lastState = State.None;
    /// <summary>
    /// Seconds since the last Transition, added to at the end of UpdateState; the Vulnerable branch
    /// also jumps it forward to end that state early.
    /// </summary>
    float _stateTimer;
    /// <summary>
    /// Start adds one zero entry per State, and Transition zeroes the entry of the state being
    /// entered.
    /// </summary>
    Dictionary<State, float> _stateTimers = new Dictionary<State, float>();
    /// <summary>
    /// Gates Update; set by PlayEncounter and cleared after the level is won in Defeated.
    /// </summary>
    bool _isPlaying;

    public State CurrentState { get { return _currentState; } }
    public EnemyBoss Boss { get { return _boss; } }
    public BossData BossData { get { return _bossData; } }
    public BossDataContainer BossDataContainer
    {
        get
        {
            // Built lazily around _bossData on first access; OnExitState reads the field directly,
            // which works because PlayEncounter has already gone through this property.
            if (_bossDataContainer == null)
                _bossDataContainer = new BossDataContainer(_bossData);

            return _bossDataContainer;
        }
    }

    // Audio
    public const string SFX_VO_ATTACK = "VO_GREEN_ATTACK";
    public const string SFX_VO_DIALOGUE = "VO_GREEN_DIALOGUE";
    public const string SFX_VO_HURT = "VO_GREEN_HURT";
    public const string SFX_VO_HURT_SPECIAL = "VO_GREEN_HURT_SPECIAL";
    public const string SFX_VO_DIE = "VO_GREEN_DIE";
    public const string SFX_VO_VULNERABLE = "VO_GREEN_VULNERABLE";
    public const string SFX_VO_LAUGH = "VO_GREEN_LAUGH";
    public const string SFX_VO_LAUGH_SHORT = "VO_GREEN_LAUGH_SHORT";
    public const string SFX_VO_HIDE_AND_SEEK = "VO_GREEN_HIDE_AND_SEEK";
    public const string SFX_VO_WHAT_ARE_YOU_WAITING_FOR = "VO_GREEN_WHAT_ARE_YOU_WAITING_FOR";
    /// <summary>
    /// DeathBlow-state seconds at which the taunt plays; _whatAreYouWaitingForIndex walks through
    /// them and is never reset, so each threshold fires once per component lifetime.
    /// </summary>
    float[] _whatAreYouWaitingForTimes = new float[] { 24.0f, 64.0f, 140.0f };
    int _whatAreYouWaitingForIndex;

    public const string SFX_BOSS_CRYSTAL_START = "BOSS_CRYSTAL_START";
    public const string SFX_BOSS_CRYSTAL_COMPLETE = "BOSS_CRYSTAL_COMPLETE";
    public const string SFX_BOSS_FLY_START = "BOSS_FLY_START";

    EnemyBoss _boss;
    public BossData _bossData;
    public HandofGodController handofGodController;
    public BossEvent[] _bossEvents;

    BossDataContainer _bossDataContainer;
    EnemyEncounter _enemyEncounter;

    EnemyWave _attackingEnemyWave;
    /// <summary>
    /// These one-shot flags let each step of the Crystal branch in UpdateState run once per visit,
    /// and OnEnterState(Crystal) sets or resets them on every entry.
    /// </summary>
    bool _crystalHasSpawnedEnemyWave;
    bool _crystalHasSpawnedCrystals;
    bool _crystalHasCrystalsToSpawn;
    bool _crystalHasPlayedCrystalSpawnVFX;
    bool _crystalHasAppliedShields;
    bool _crystalBossHasBegunFlying;
    /// <summary>
    /// Seconds into the Crystal state before the crystal VFX and shield steps run; it is zero when
    /// the wave skips the spawn animation.
    /// </summary>
    float _crystalEnemySpawnDelay;
    /// <summary>
    /// Set by OnPlayerConnectPortal; a crystal wave that opens a portal waits for it before the
    /// boss flies off.
    /// </summary>
    bool _playerHasConnectedToPortal;
    bool _playedIntroTeleportFX;

    /// <summary>
    /// Also passed as the flyTimerMultiplier for the boss's flight in the Crystal state.
    /// </summary>
    private const float PLATFORM_FLASH_TIME = 0.25f;
    private const int PLATFORM_FLASH_AMOUNT = 8;
    float _platformFlashTimer;

    Vector3 _movementVelocity;


    /// <summary>
    /// Crystals reported through OnSpawnCrystal; a Crystal visit completes when none of them is
    /// alive, and the list is emptied when the state is left.
    /// </summary>
    List<BreakableCrystal> _crystals = new List<BreakableCrystal>();

    /// <summary>
    /// Starts at the world origin, so the first movement direction is measured from there.
    /// </summary>
    Vector3 _lastPosition = Vector3.zero;

    private void Start()
    {
        RM.bossEncounter = this;

        _stateTimers.Add(State.None, 0.0f);
        _stateTimers.Add(State.Hidden, 0.0f);
        _stateTimers.Add(State.Introduction, 0.0f);
        _stateTimers.Add(State.Attacking, 0.0f);
        _stateTimers.Add(State.Crystal, 0.0f);
        _stateTimers.Add(State.Vulnerable, 0.0f);
        _stateTimers.Add(State.Defeated, 0.0f);
        _stateTimers.Add(State.Flying, 0.0f);
        _stateTimers.Add(State.DeathPerformance, 0.0f);
        _stateTimers.Add(State.DeathBlow, 0.0f);
        _stateTimers.Add(State.Teleport, 0.0f);

        // Supplies the waypoint dictionary and the enemy waves; FindObjectOfType returns null when
        // the scene has no EnemyEncounter, and later waypoint lookups would then throw.
        _enemyEncounter = GameObject.FindObjectOfType<EnemyEncounter>();

        _currentState = State.None;
        _lastState = State.None;
    }

    public void PlayEncounter(EnemyBoss boss)
    {
        _boss = boss;

        // Resets the shared container before the health is read from it, so a replayed encounter
        // starts again from the data values.
        BossDataContainer.Reset();

        _boss.SetNewHealth(BossDataContainer.Data.bossMaxHealth, BossDataContainer.Data.bossMaxHealth);

        _isPlaying = true;

        // OnExitState(None) has no case, so the first transition only runs the Hidden entry.
        Transition(State.Hidden);
    }

    private void Update()
    {
        if (_isPlaying)
            UpdateState(_currentState);
    }

    /// <summary>
    /// Exit runs while _currentState still holds the old state, and entry runs before _currentState
    /// changes, so OnEnterState still sees the previous state as current; asking for the current
    /// state again re-runs both its exit and entry.
    /// </summary>
    private void Transition(State s)
    {
        _stateTimer = 0.0f;
        _stateTimers[s] = 0.0f;

        OnExitState(_currentState);
        OnEnterState(s);

        _lastState = _currentState;
        _currentState = s;
    }

    private State GetLastState()
    {
        return _lastState;
    }

    private void UpdateState(State s)
    {

        // The death check comes before the switch, so any state, DeathBlow included, gives way to
        // Defeated once the boss dies; Defeated is excluded so it is not re-entered every frame.
        if (!_boss.GetIsAlive() && s != State.Defeated)
        {
            Transition(State.Defeated);
            return;
        }

        switch (s)
        {
            case State.Hidden:
                // fade in boss (particle stuff)
                if (!_playedIntroTeleportFX && _stateTimer >= _bossData.initialHiddenTime - 0.625f)
                {
                    _playedIntroTeleportFX = true;
                    AudioController.Play("TELEPORT");
                    // This picks a waypoint with its own GetRandomWaypoint call, separate from the
                    // one OnEnterState(Introduction) makes.
                    RM.exploder.CharacterTeleport(_enemyEncounter.WaypointDict[_bossData.attackWaves[0].moveToWaypointID].GetRandomWaypoint().transform.position);

                }
                if (_stateTimer > _bossData.initialHiddenTime)
                {
                    Transition(State.Introduction);
                    return;
                }
                break;
            case State.Introduction:
                if (_stateTimer > _bossData.introductionTime)
                {
                    Transition(State.Attacking);
                    return;
                }
                break;
            case State.Attacking:
                // Attacking ends when attackTime runs out, when the boss has no weapon, or when
                // its weapon stops attacking; the short-circuit means CurrentWeapon is read only
                // when HasWeapon is true.
                if ((_stateTimer > _bossData.attackTime) || !_boss.HasWeapon || !_boss.CurrentWeapon.IsAttacking)
                {
                    Transition(State.Crystal);

                    return;
                }
                break;
            case State.Crystal:

                // The crystal wave is spawned on the first Crystal frame, using the data's
                // crystalEnemySpawnDelay whether or not the spawn animation is skipped.
                if (!_crystalHasSpawnedEnemyWave)
                {
                    _crystalHasSpawnedEnemyWave = true;
                    _enemyEncounter.SpawnWave(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].waveID, _bossData.crystalEnemySpawnDelay);

                }

                // When the wave has no crystals or skips the animation, OnEnterState has already
                // set this flag, so only the shield step below runs.
                if (_crystalHasSpawnedEnemyWave && !_crystalHasPlayedCrystalSpawnVFX && _stateTimer > _crystalEnemySpawnDelay)
                {
                    _crystalHasPlayedCrystalSpawnVFX = true;

                    // spawn crystals
                    AudioController.Play(SFX_BOSS_CRYSTAL_START);
                    RM.drifter.headBob.ShakeDirection(Vector3.up, 1.0f, true);
                }

                if (_crystalHasSpawnedEnemyWave && !_crystalHasAppliedShields && _stateTimer > _crystalEnemySpawnDelay)
                {
                    _crystalHasAppliedShields = true;

                    // set shield and play sound
                    _boss.SetShield(true, true);
                    _boss.SetCrystalField(true);

                }

                // Until the wave's delayBeforeStartAttacking has passed, the boss's target is
                // cleared every frame so it cannot attack the player.
                if (_stateTimer < _bossData.crystalWaves[BossDataContainer.currentWaveIndex].delayBeforeStartAttacking)
                {
                    _boss.SetCanTargetPlayer(false);
                    _boss.attackTarget = null;
                }
                else
                {
                    _boss.SetCanTargetPlayer(true);
                }

                // The boss's behaviour switch waits one second past the spawn delay, for example 3
                // s when crystalEnemySpawnDelay is 2, but happens at once when there are no
                // crystals or the animation is skipped.
                float additionalCrystalSpawnDelayTime = _crystalEnemySpawnDelay + 1.0f;

                if (!_crystalHasCrystalsToSpawn || (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].skipCrystalSpawnAnimation == true))
                {
                    additionalCrystalSpawnDelayTime = 0.0f;
                }

                if (_crystalHasSpawnedEnemyWave && !_crystalHasSpawnedCrystals && _stateTimer > additionalCrystalSpawnDelayTime)
                {
                    _crystalHasSpawnedCrystals = true;
                    // With crystals, the boss goes Idle so it can rise; without them it attacks
                    // straight away.
                    if (_crystalHasCrystalsToSpawn)
                    {
                        // let the boss rise up to the sky
                        _boss.SetState(Enemy.State.Idle);
                    }
                    else
                    {
                        // attack
                        _boss.SetState(Enemy.State.Attacking);
                    }
                }

                if (_crystalHasSpawnedCrystals && !_crystalBossHasBegunFlying)
                {
                    // This reduces to "the wave opens no portal, or the player has connected to
                    // it".
                    if ((_bossData.crystalWaves[BossDataContainer.currentWaveIndex].opensPortal && _playerHasConnectedToPortal) ||
                        !_bossData.crystalWaves[BossDataContainer.currentWaveIndex].opensPortal)
                    {
                        // Set before the waypoint check, so a wave with an empty moveToWaypointID
                        // keeps the boss in place and is never checked again in this visit.
                        _crystalBossHasBegunFlying = true;

                        if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].moveToWaypointID != "")
                        {
                            FlyToWaypoint(_enemyEncounter.WaypointDict[_bossData.crystalWaves[BossDataContainer.currentWaveIndex].moveToWaypointID].GetRandomWaypoint(), false, PLATFORM_FLASH_TIME);
                            _boss.bossAnimator.SetMoving(true);
                            _boss.SetFlySpeedMultiplier(6.0f);
                        }

                    }
                }

                // GetHasActiveCrystal is false for an empty list, so a wave without crystals
                // completes on the same frame its crystal step runs.
                if (!GetHasActiveCrystal() && _crystalHasSpawnedCrystals)
                {
                    // Read before the index advances, because the flag belongs to the wave that
                    // just finished.
                    bool skipVulnerableState = _bossData.crystalWaves[BossDataContainer.currentWaveIndex].skipVulnerableState;
                    // iterate
                    BossDataContainer.currentWaveIndex++;
                    BossDataContainer.actualWave++;

                    Debug.Log("Crystal Wave " + BossDataContainer.currentWaveIndex);

                    // just clamp to the last wave
                    if (BossDataContainer.currentWaveIndex > _bossData.crystalWaves.Length - 1)
                    {
                        BossDataContainer.currentWaveIndex = _bossData.crystalWaves.Length - 1;
                    }

                    if (skipVulnerableState)
                    {
                        // attackWaves is indexed with the crystal-wave index, so it needs at least
                        // as many entries as crystalWaves or this throws.
                        var currentWave = _bossData.attackWaves[BossDataContainer.currentWaveIndex];
                        if (currentWave.moveToWaypointID != "")
                            Transition(State.Flying);
                        else
                            Transition(State.Attacking);
                    }
                    else
                    {
                        Transition(State.Vulnerable);
                    }

                    return;
                }



                // A timeout returns to Attacking without advancing currentWaveIndex, so the next
                // Crystal visit uses the same wave entry.
                if (_stateTimer > _bossData.crystalStateMaxTime)
                {
                    Transition(State.Attacking);
                    return;
                }
                break;
            case State.Vulnerable:
                if (_boss.isInDeathBlowMode)
                {
                    Transition(State.DeathPerformance);
                }

                // When time is up, the next step comes from attackWaves at the already advanced
                // index: a portal wave goes to Teleport, a wave with a waypoint to Flying, and any
                // other wave to Attacking.
                if (_stateTimer >= _bossData.GetVulnerableStateMaxTime(BossDataContainer.currentWaveIndex))
                {
                    var currentWave = _bossData.attackWaves[BossDataContainer.currentWaveIndex];

                    if (currentWave.opensPortal)
                    {
                        Transition(State.Teleport);
                    }
                    else
                    {
                        if (currentWave.moveToWaypointID != "")
                            Transition(State.Flying);
                        else
                            Transition(State.Attacking);
                    }
                    return;
                }
                else
                {
                    // Once damage taken since entering Vulnerable reaches the cap while
                    // unshielded, the shield returns and the timer jumps to the limit, so the next
                    // frame leaves the state.
                    if (BossDataContainer.currentStageDamage >= _bossData.GetVulnerableStateMaxDamage(BossDataContainer.currentWaveIndex) && !_boss.GetShield())
                    {
                        _boss.SetShield(true, true);
                        _stateTimer = _bossData.GetVulnerableStateMaxTime(BossDataContainer.currentWaveIndex);
                    }
                }
                break;
            case State.Defeated:

                // Shake progress is the timer over defeatedWinDelay, for example 0.25 at 1 s of a
                // 4 s delay.
                RM.drifter.headBob.ShakeUpdate(2.25f, 10, _stateTimer / BossDataContainer.Data.defeatedWinDelay);

                // hasWonLevel makes the win run once, and clearing _isPlaying stops further
                // updates.
                if (_stateTimer > BossDataContainer.Data.defeatedWinDelay && !BossDataContainer.hasWonLevel)
                {
                    // Chooses the bossKills slot from the level ID: 1 and 2 for the two named
                    // levels, 0 for any other.
                    int bossIndex = 0;

                    if (Game.Instance.GetCurrentLevel().levelID == "GRID_BOSS_GODSDEATHTEMPLE")
                    {
                        bossIndex = 1;
                    }
                    else if (Game.Instance.GetCurrentLevel().levelID == "GRID_BOSS_RAPTURE")
                    {
                        bossIndex = 2;
                    }

                    // The save is written only the first time this kill is recorded, but the
                    // achievement sync runs on every win.
                    if (!GameDataManager.saveData.playerAchievementData.bossKills[bossIndex])
                    {
                        GameDataManager.saveData.playerAchievementData.bossKills[bossIndex] = true;
                        GameDataManager.SaveGame();
                    }

                    Achievements.SyncBossKill(bossIndex);

                    BossDataContainer.hasWonLevel = true;
                    Game.Instance.OnLevelWin();
                    _isPlaying = false;
                }

                break;
            case State.Flying:
                // Once the stage damage reaches the flying cap, the shield is reapplied on every
                // frame for the rest of the flight.
                if (BossDataContainer.currentStageDamage >= _bossData.GetFlyingWithNoShieldMaxDamage(BossDataContainer.currentWaveIndex))
                {
                    _boss.SetShield(true, true);
                }

                // Arrival is detected by the boss leaving its own Flying state.
                if (_boss.currentState != Enemy.State.Flying)
                {
                    Transition(State.Attacking);
                }
                break;
            case State.DeathPerformance:
                // Waits for the flight to the death-blow waypoint that starts in
                // OnEnterState(DeathPerformance) to finish.
                if (_boss.currentState != Enemy.State.Flying)
                {
                    Transition(State.DeathBlow);
                }
                break;

            case State.DeathBlow:

                // With times 24, 64 and 140, the taunt plays at 24 s and the index moves to 1, so
                // the next one waits for 64 s; after the third the length check stops it.
                if (_whatAreYouWaitingForIndex < _whatAreYouWaitingForTimes.Length && _stateTimer > _whatAreYouWaitingForTimes[_whatAreYouWaitingForIndex])
                {
                    AudioController.Stop(SFX_VO_VULNERABLE);
                    AudioController.Play(SFX_VO_WHAT_ARE_YOU_WAITING_FOR);
                    // The vulnerable voice line is stopped so the taunt can play, then started
                    // again with these arguments.
                    AudioController.Play(SFX_VO_VULNERABLE, 1.0f, 3.0f);
                    _whatAreYouWaitingForIndex++;
                }
                break;

            case State.Teleport:
                // After teleportDelay, the portal opens where the boss stands; that position is
                // captured before TeleportBoss moves it, including in the delayed coroutine path.
                if (_stateTimer > _boss.teleportDelay)
                {
                    // open portal
                    if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].portalData.bossDelayBeforeOpenOverride > 0)
                    {
                        StartCoroutine(DelaySpawnPortal(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].portalData.bossDelayBeforeOpenOverride, _boss.transform.position, _bossData.crystalWaves[BossDataContainer.currentWaveIndex].portalData));
                    }
                    else
                    {
                        AudioController.Play("BOSS_PORTAL_OPEN");
                        ObjectSpawner.SpawnObject(ObjectSpawner.Type.EnvironmentPortal, _boss.transform.position, Quaternion.identity, _bossData.crystalWaves[BossDataContainer.currentWaveIndex].portalData, null, BreakableBarrel.BarrelType.Standard, null);
                    }


                    if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].pauseMusic == true)
                    {
                        // Music stays on only when both level rush and its shuffle mode are
                        // active.
                        if (!LevelRush.IsLevelRush() || !LevelRush.GetShuffleMode())
                        {
                            AudioController.PauseMusic();
                        }
                    }

                    // teleport
                    TeleportBoss(_enemyEncounter.WaypointDict[_bossData.attackWaves[BossDataContainer.currentWaveIndex].moveToWaypointID].GetRandomWaypoint());
                    Transition(State.Crystal);
                }


                break;
        }

        // Early returns skip both this and the timer increment, which is harmless because
        // Transition has just zeroed the timer.
        _boss.bossAnimator.UpdateMovementParameters(GetMovementAnimationParams());

        _stateTimer += Time.deltaTime;
    }

    // delaySpawnPortal
    public IEnumerator DelaySpawnPortal(float delayAmount, Vector3 position, EnvironmentPortal.EnvironmentPortalData portalData)
    {
        yield return new WaitForSeconds(delayAmount);

        AudioController.Play("BOSS_PORTAL_OPEN");
        ObjectSpawner.SpawnObject(ObjectSpawner.Type.EnvironmentPortal, position, Quaternion.identity, portalData, null, BreakableBarrel.BarrelType.Standard, null);

    }




    private void OnExitState(State s)
    {
        switch (s)
        {
            case State.Hidden:
                break;
            case State.Introduction:
                break;
            case State.Attacking:
                _boss.bossAnimator.SetBeam(false);
                break;
            case State.Crystal:
                _enemyEncounter.DestroyActiveEnemies();

                // A completed wave has already advanced the index, so the wave being left is at
                // index minus one, floored at 0; for example, finishing wave 1 leaves the index at
                // 2, and 1 is used here.
                int index = Mathf.Max(_bossDataContainer.currentWaveIndex - 1, 0);
                if (!_bossData.crystalWaves[index].skipVulnerableState)
                {
                    AudioController.Play(SFX_BOSS_CRYSTAL_COMPLETE);
                }

                Debug.Log("Despawn wave " + _bossData.crystalWaves[index].waveID);
                _enemyEncounter.DespawnWave(_bossData.crystalWaves[index].waveID);

                // Passing true nulls each living crystal's dropsCard before it dies, so crystals
                // removed here drop no card.
                ClearActiveCrystals(true);

                _boss.SetShield(false);
                _boss.SetCrystalField(false);
                _boss.bossAnimator.SetBeam(false);

                break;
            case State.Vulnerable:
                AudioController.Stop(SFX_VO_VULNERABLE);
                _boss.SetPlatform(false);
                _boss.ClearSpawnedCards();
                _boss.bossAnimator.SetVulnerable(false);
                break;
            case State.Flying:
                // Zeroes the movement blend so the animator does not keep the last flight
                // direction.
                _boss.bossAnimator.UpdateMovementParameters(Vector2.zero);
                _boss.bossAnimator.SetMoving(false);
                _boss.rotateToVelocity = false;
                break;
            case State.Defeated:
                break;
            case State.DeathPerformance:
                break;
            case State.DeathBlow:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The trail is hidden and cleared while the boss is moved, then shown again, so no streak is
    /// drawn across the jump.
    /// </summary>
    void TeleportBoss(EnemyWaypoint waypoint)
    {
        _boss.SetCurrentWaypoint(waypoint);
        _boss.bossTrail._trail.gameObject.SetActive(false);
        _boss.transform.position = _boss.CurrentWaypoint.transform.position;
        _boss.ClearTrail();
        _boss.bossTrail._trail.gameObject.SetActive(true);
    }

    private void OnEnterState(State s)
    {
        // Every entry restores targeting; the Crystal branch of UpdateState turns it off again
        // during delayBeforeStartAttacking.
        _boss.SetCanTargetPlayer(true);

        switch (s)
        {
            case State.Hidden:
                _boss.SetState(Enemy.State.Hidden);
                break;
            case State.Introduction:
                AudioController.Play(SFX_VO_DIALOGUE);

                // position the boss to a waypoint
                _boss.SetState(Enemy.State.Stunned);
                TeleportBoss(_enemyEncounter.WaypointDict[_bossData.attackWaves[0].moveToWaypointID].GetRandomWaypoint());
                _boss.transform.LookAt(RM.mechController.playerCamera.transform.position, Vector3.up);
                // Only the yaw from LookAt is kept, so the boss faces the player's camera while
                // staying upright.
                Vector3 euler = _boss.transform.eulerAngles;
                euler.z = 0;
                euler.x = 0;
                _boss.transform.rotation = Quaternion.Euler(euler);
                break;
            case State.Attacking:
                _boss.SetShield(true, true);
                _boss.SetWeapon(_bossData.attackWaves[BossDataContainer.currentWaveIndex].weaponID);
                _boss.SetState(Enemy.State.Attacking);
                break;
            case State.Crystal:

                // Each configured cycle entry is converted through the boss's GetWeaponID; with no
                // cycle, any earlier cycle is cleared and the wave's single weapon is used.
                if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].weaponCycleIDs != null && _bossData.crystalWaves[BossDataContainer.currentWaveIndex].weaponCycleIDs.Length > 0)
                {
                    int[] weaponCycleIDs = new int[_bossData.crystalWaves[BossDataContainer.currentWaveIndex].weaponCycleIDs.Length];
                    for (int i = 0; i < weaponCycleIDs.Length; ++i)
                    {
                        weaponCycleIDs[i] = _boss.GetWeaponID(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].weaponCycleIDs[i]);
                    }

                    _boss.SetWeaponCycle(weaponCycleIDs);
                }
                else
                {
                    _boss.ClearWeaponCycle();
                    _boss.SetWeapon(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].weaponID);
                }




                // The boss stays stunned until the Crystal branch of UpdateState sets it to Idle
                // or Attacking.
                _boss.SetState(Enemy.State.Stunned);


                // The VFX flag and the crystals-to-spawn flag are set below from the wave's data
                // instead of being reset here.
                _crystalHasSpawnedCrystals = false;
                _crystalHasSpawnedEnemyWave = false;
                _crystalHasAppliedShields = false;
                _crystalBossHasBegunFlying = false;
                _playerHasConnectedToPortal = false;
                _boss.SetShield(true, true);


                // boss event triggering - on wave start
                TryTriggerEvent(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].triggerEvent_OnWaveStart);

                // A wave with a crystal spawner either skips the animation, with the VFX flag
                // preset and no delay, or plays the forming animation and uses the data delay; no
                // wave ID or no spawner means no crystals.
                string crystalWaveID = _bossData.crystalWaves[BossDataContainer.currentWaveIndex].waveID;
                if (crystalWaveID != null && crystalWaveID != "")
                {
                    if (_enemyEncounter.GetEnemyWave(crystalWaveID).GetHasCrystalSpawner())
                    {
                        _crystalHasCrystalsToSpawn = true;
                        if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].skipCrystalSpawnAnimation)
                        {
                            _crystalHasPlayedCrystalSpawnVFX = true;
                            _crystalEnemySpawnDelay = 0;
                        }
                        else
                        {
                            AudioController.Play("BOSS_CRYSTAL_FORM");
                            _boss.bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.ATTACK_GROUND);
                            _boss.crystalChargeParticles.Play();
                            _crystalHasPlayedCrystalSpawnVFX = false;
                            _crystalEnemySpawnDelay = _bossData.crystalEnemySpawnDelay;
                        }
                    }
                    else
                    {
                        _crystalHasPlayedCrystalSpawnVFX = true;
                        _crystalHasCrystalsToSpawn = false;
                    }
                }
                else
                {
                    _crystalHasPlayedCrystalSpawnVFX = true;
                    _crystalHasCrystalsToSpawn = false;
                }


                // The hand controller is optional, and a wave state of None leaves its current
                // state unchanged.
                if (handofGodController != null)
                {
                    if (_bossData.crystalWaves[BossDataContainer.currentWaveIndex].handOfGodState != HandofGodController.State.None)
                        handofGodController.SetState(_bossData.crystalWaves[BossDataContainer.currentWaveIndex].handOfGodState);
                }

                break;
            case State.Vulnerable:

                _boss.StopFlying();

                AudioController.Play(SFX_VO_VULNERABLE);

                // Stage damage restarts at zero so the Vulnerable damage cap counts only hits
                // taken in this state.
                BossDataContainer.currentStageDamage = 0;
                _boss.SetState(Enemy.State.Stunned);

                _boss.SpawnCards(_bossData.GetVulnerableCards(BossDataContainer.currentWaveIndex).GetCardData());

                _boss.bossAnimator.SetMoving(false);
                _boss.bossAnimator.SetVulnerable(true);

                // boss event triggering - on vulnerable
                TryTriggerEvent(_bossData.crystalWaves[Mathf.Max(0, BossDataContainer.currentWaveIndex - 1)].triggerEvent_OnVulnerable);

                break;
            case State.Flying:
                // fly to the waypoint specified in the wave

                AudioController.Play(SFX_BOSS_FLY_START);

                // Index minus one names the crystal wave just finished; the shield drops, and
                // stage damage restarts for the flying cap, only when that wave both skipped
                // Vulnerable and disables its shield on completion.
                int waveIndex = Mathf.Max(0, BossDataContainer.currentWaveIndex - 1);
                Debug.Log("Current Index: " + waveIndex);
                if (_bossData.crystalWaves[waveIndex].skipVulnerableState && _bossData.crystalWaves[waveIndex].disableShieldOnWaveComplete)
                {
                    BossDataContainer.currentStageDamage = 0;
                    _boss.SetShield(false, true);
                }
                else
                {
                    _boss.SetShield(true, true);
                }


                EnemyWaypoint newWaypoint = _enemyEncounter.WaypointDict[_bossData.attackWaves[BossDataContainer.currentWaveIndex].moveToWaypointID].GetRandomWaypoint();
                FlyToWaypoint(newWaypoint, true);

                _boss.bossAnimator.SetMoving(true);
                // Set after FlyToWaypoint, because FlyToWaypoint looks up the exit path from the
                // previous current waypoint.
                _boss.SetCurrentWaypoint(newWaypoint);

                // boss event triggering - on wave start
                TryTriggerEvent(_bossData.attackWaves[BossDataContainer.currentWaveIndex].triggerEvent_OnWaveStart);

                // start spawning waves - just attacking waves atm
                if (_bossData.attackWaves[BossDataContainer.currentWaveIndex].waveID != "")
                {
                    EnemyWave enemyWave = _enemyEncounter.SpawnWave(_bossData.attackWaves[BossDataContainer.currentWaveIndex].waveID, _bossData.crystalEnemySpawnDelay);

                    if (enemyWave != null && enemyWave.GetHasCrystalSpawner())
                    {
                        // Force set crystal field
                        _boss.SetCrystalField(true, false);
                    }
                }
                break;
            case State.Defeated:
                Debug.Log("Defeated!");
                AudioController.Stop(SFX_VO_VULNERABLE);
                break;
            case State.DeathPerformance:
                if (_bossData.dropCardOnDeathBlow != null)
                {
                    CardPickup spawnedPickup;
                    // The card is placed 3 units opposite the boss's forward direction.
                    CardPickup.Spawn(_bossData.dropCardOnDeathBlow, _boss.transform.position - (_boss.transform.forward * 3.0f), out spawnedPickup);
                }
                // boss event triggering - on vulnerable
                TryTriggerEvent(_bossData.crystalWaves[Mathf.Max(0, BossDataContainer.currentWaveIndex)].triggerEvent_OnVulnerable);

                _boss.bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.DEATH_PERFORMANCE);
                _boss.SetShield(true, false);

                var waypoint = _enemyEncounter.WaypointDict[_bossData.deathBlowWaypointID].GetRandomWaypoint().transform;
                // The flight to a death-blow waypoint is what UpdateState waits on before moving
                // to DeathBlow.
                _boss.FlyToPosition(waypoint.transform.position);

                _boss.SetFlyingEaseType(TorvaBexEasing.EaseType.EaseOutQuad);
                _boss.SetCurrentWaypoint(_enemyEncounter.WaypointDict[_bossData.attackWaves[BossDataContainer.currentWaveIndex].moveToWaypointID].GetRandomWaypoint());
                break;
            case State.DeathBlow:
                _boss.SetState(Enemy.State.Stunned);
                _boss.bossAnimator.SetVulnerable(false);
                _boss.bossAnimator.TriggerDeathBlow();

                RM.exploder.SpecialGroundImpact(_boss.deathParticlePosition.position);
                // The shield drops and the impact effects play at the boss's death particle
                // position.
                _boss.SetShield(false, true);

                AudioController.Play(SFX_VO_VULNERABLE);
                AudioController.Play("IMPACT_DISTANT_HUGE");
                break;
            case State.Teleport:
                // The boss is shielded and stunned here, and the actual move happens in
                // UpdateState after teleportDelay.
                _boss.SetShield(true, true);
                _boss.SetState(Enemy.State.Stunned);
                AudioController.Play("TELEPORT");
                RM.exploder.CharacterTeleport(_boss.transform.position);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Follows the exit path from the current waypoint to the new one when one exists, otherwise
    /// flies in a straight line; flyTimerMultiplier applies only to path flights.
    /// </summary>
    private void FlyToWaypoint(EnemyWaypoint newWaypoint, bool setStateFlying, float flyTimerMultiplier = 1.0f)
    {
        if (_boss.HasCurrentWaypoint)
        {
            EnemyWaypointPath path = _boss.CurrentWaypoint.GetExitPath(newWaypoint);

            if (path != null)
            {
                _boss.FlyToPath(path, setStateFlying, flyTimerMultiplier);
            }
            else
            {
                // if the boss does not have a path, fly directly to the waypoint position
                _boss.FlyToPosition(newWaypoint.transform.position, setStateFlying);
            }
        }
        else
        {
            _boss.FlyToPosition(newWaypoint.transform.position, setStateFlying);
        }
    }

    public void OnPlayerConnectPortal()
    {
        _playerHasConnectedToPortal = true;
    }


    /// <summary>
    /// Gives the unit direction of the move since the last call in the boss's local space, as
    /// (sideways, forward); for example, straight forward gives (0, 1), and no movement gives zero
    /// because normalizing a zero vector yields zero. The call also updates _lastPosition, so a
    /// second call in the same frame returns zero.
    /// </summary>
    public Vector2 GetMovementAnimationParams()
    {
        _movementVelocity = (_boss.transform.position - _lastPosition).normalized;
        _movementVelocity = _boss.transform.InverseTransformDirection(_movementVelocity);
        Vector2 vel = new Vector2(_movementVelocity.x, _movementVelocity.z);

        _lastPosition = _boss.transform.position;
        return vel;
    }

    public void OnSpawnCrystal(BreakableCrystal crystal)
    {
        _crystals.Add(crystal);
    }

    /// <summary>
    /// Counts the registered crystals that are still alive, and returns -1 only when the list is
    /// null.
    /// </summary>
    public int GetActiveCrystalCount()
    {
        if (_crystals != null)
        {
            int crystalCount = 0;

            for (int i = 0; i < _crystals.Count; ++i)
            {
                if (_crystals[i].GetIsAlive())
                {
                    crystalCount++;
                }
            }
            return crystalCount;
        }
        return -1;
    }

    /// <summary>
    /// When dropCards is true, each living crystal loses its card before Die is called; the list is
    /// emptied in every case.
    /// </summary>
    void ClearActiveCrystals(bool dropCards)
    {
        if (_crystals != null && _crystals.Count > 0)
        {
            for (int i = 0; i < _crystals.Count; ++i)
            {
                if (_crystals[i].GetIsAlive())
                {
                    // prevent the card from dropping
                    if (dropCards)
                    {
                        _crystals[i].dropsCard = null;
                    }

                    _crystals[i].Die();

                }
            }
        }

        _crystals.Clear();
    }

    /// <summary>
    /// Returns true as soon as any registered crystal is alive, and false for an empty list.
    /// </summary>
    bool GetHasActiveCrystal()
    {
        if (_crystals != null && _crystals.Count > 0)
        {
            bool hasCrystal = false;

            for (int i = 0; i < _crystals.Count; ++i)
            {
                if (_crystals[i].GetIsAlive())
                {
                    hasCrystal = true;
                }
            }

            return hasCrystal;
        }
        return false;
    }

    public string GetCurrentWave()
    {
        return _bossData.crystalWaves[BossDataContainer.currentWaveIndex].waveID;
    }

    /// <summary>
    /// A null or empty ID is ignored; every BossEvent gets the ID and fires only if it matches its
    /// own.
    /// </summary>
    public void TryTriggerEvent(string bossEventID)
    {
        if (bossEventID == null || bossEventID == "") return;
        for (int i = 0; i < _bossEvents.Length; ++i)
        {
            _bossEvents[i].TryTriggerEvent(bossEventID);
        }
    }
}
