/*
 * The boss enemy. It adds encounter rules on top of Enemy: per-stage damage caps, a death-blow
 * phase, waypoint flying, shield, crystal field and platform visuals, card spawning on the
 * platform, and hide-and-seek voice lines. Encounter data comes through the BossEncounter
 * property, which falls back to a scene search when RM.bossEncounter is unset. EnemyUpdate
 * advances the crystal-field and platform-flash springs and writes them to material floats. OnHit
 * caps damage, records it, may unlock the early-kill achievement, and on the first lethal hit that
 * allows a death blow swaps death for a fresh HP pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pairs a trail renderer with particles so both can be reset together when the boss jumps
/// position.
/// </summary>
[System.Serializable]
public class EnemyBossTrail
{
    public TrailRenderer _trail;
    public ParticleSystem _particles;

    public void Clear()
    {
        _trail.Clear();
        _particles.Clear();
    }
}

public class EnemyBoss : Enemy
{
    const string BOSS_NAME = "Neon Green";
    public static string BossName { get { return BOSS_NAME; } }

    BossEncounter BossEncounter
    {
        get
        {
            // While RM.bossEncounter is null, every access searches the scene again. The search
            // result is not cached.
            if (RM.bossEncounter == null)
            {
                return FindObjectOfType<BossEncounter>();
            }
            return RM.bossEncounter;
        }
    }

    EnemyWaypoint[] _nodeNetwork;
    EnemyWaypoint _bossCurrentWaypoint;
    public GameObject shieldHolder;

    public Renderer crystalFieldRenderer;
    SpringFloat _platformFlashSpring = new SpringFloat(40f);
    SpringFloat _crystalFieldSpring = new SpringFloat(20f);
    Material _crystalFieldMat;
    public GameObject platformHolder;
    public Renderer _platformRenderer;
    Material _platformMat;
    public Transform[] platformCardSpawnerLocations;

    public bool isInDeathBlowMode = false;
    public Transform deathParticlePosition;
    public Transform deathParticlePositionStanding;
    public PlayerCardData dropCardOnDeathBlow;

    public ParticleSystem crystalChargeParticles;
    public ParticleSystem telefragHitParticles;
    public EnemyBossTrail bossTrail;
    public GameObject propMechanicalHalo;
    public float teleportDelay = 0.625f;

    public float timeBeforePlayHideAndSeek = 4f;
    /// <summary>
    /// Counts seconds without line of sight. It resets to zero whenever the player is seen.
    /// </summary>
    float _hideAndSeekTimer;
    /// <summary>
    /// Together with _hideAndSeekIndex starting at 1, this allows exactly two hide-and-seek lines:
    /// index 1 plays and becomes 2, index 2 plays and becomes 3, and the check then fails.
    /// </summary>
    int _hideAndSeekLines = 2;
    int _hideAndSeekIndex = 1;

    /// <summary>
    /// Cards spawned while the platform is up. SetPlatform drops them physically when the platform
    /// goes away.
    /// </summary>
    List<CardPickup> _spawnedCards = new List<CardPickup>();

    public void SetNodeNetwork(EnemyWaypoint[] nodes)
    {
        _nodeNetwork = nodes;
    }

    public EnemyBossAnimator bossAnimator;

    public override void EnemyStart()
    {
        // Renderer.material returns a per-renderer instance, so the float changes below affect
        // only this boss.
        _crystalFieldMat = crystalFieldRenderer.material;
        _platformMat = _platformRenderer.material;
        // The crystal field is forced off so its spring starts at 0 instead of fading. The
        // platform is hidden without its dissolve sound.
        SetCrystalField(false, true);
        SetShield(false, true);
        SetPlatform(false, false);

        RM.ui.bossUI.SetEnemy(this);
        RM.ui.bossUI.SetActive(true, true);

        if(BossEncounter)
        {
            propMechanicalHalo.SetActive(BossEncounter.BossData.bossHasMechanicalHalo);
        }
    }

    public override void EnemyUpdate()
    {
        base.EnemyUpdate();
        _crystalFieldSpring.Update();
        _crystalFieldMat.SetFloat("_Opacity", _crystalFieldSpring.CurrentValue);
        // The renderer is switched off once opacity falls to near zero.
        crystalFieldRenderer.enabled = _crystalFieldSpring.CurrentValue > 0.01f;
        _platformFlashSpring.Update();
        // FlashPlatform jumps this spring to 1, and each update eases it back toward its target,
        // which gives a short flash.
        _platformMat.SetFloat("_Active", _platformFlashSpring.CurrentValue);
        // Hide and seek
        if (_hideAndSeekIndex <= _hideAndSeekLines)
        {
            if (HasLineOfSight)
            {
                _hideAndSeekTimer = 0;
            }
            else
            {
                // After each line plays, the wait grows 1.5 times, so with the default it is 4 s
                // and then 6 s.
                _hideAndSeekTimer += 1 * Time.deltaTime;
                if (_hideAndSeekTimer > timeBeforePlayHideAndSeek)
                {
                    _hideAndSeekIndex++;
                    AudioController.Play("VO_GREEN_HIDE_AND_SEEK");
                    _hideAndSeekTimer = 0;
                    timeBeforePlayHideAndSeek *= 1.5f;
                }
            }
        }
    }

    public override bool OnHit(Vector3 hitPosition, int damage, BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
    {
        // The cap depends on the current wave, and a different table applies while the encounter
        // is in the Flying state.
        int damageLimit = BossEncounter.BossDataContainer.Data.GetVulnerableStateMaxDamage(BossEncounter.BossDataContainer.currentWaveIndex);
        if (BossEncounter.CurrentState == BossEncounter.State.Flying)
        {
            damageLimit = BossEncounter.BossDataContainer.Data.GetFlyingWithNoShieldMaxDamage(BossEncounter.BossDataContainer.currentWaveIndex);
        }

        // The cap trims damage so the stage total cannot pass the limit. For example, limit 10,
        // stage damage 8 and a hit of 5 becomes 2. No cap applies in death-blow mode.
        if (BossEncounter.BossDataContainer.currentStageDamage + damage > damageLimit && !isInDeathBlowMode)
        {
            damage = damageLimit - BossEncounter.BossDataContainer.currentStageDamage;
            Debug.Log("Limited boss damage to: " + damage.ToString());
        }

        // Both totals are raised by the capped damage before any death-blow adjustment below.
        BossEncounter.BossDataContainer.currentDamage += damage;
        BossEncounter.BossDataContainer.currentStageDamage += damage;

        // This uses health before the hit is applied, so it asks whether this hit would be lethal.
        if (CurrentHealth - damage <= 0)
        {
            bool isClockTower = Singleton<Game>.Instance.GetCurrentLevel().levelID == "GRID_BOSS_YELLOW";
            // On the clock-tower level the death-blow check decides, and elsewhere the hit must
            // land by wave 35. Either way IsEarlyKill must also hold.
            bool fasterThanCandy = (isClockTower) ? BossEncounter.BossDataContainer.GetCanTriggerDeathBlow() : BossEncounter.BossDataContainer.actualWave <= 35;
            if (fasterThanCandy && BossEncounter.BossDataContainer.IsEarlyKill())
            {
                // The save flag is written and saved only the first time on each level, while the
                // platform achievement is synced on every qualifying kill.
                if ((isClockTower && !GameDataManager.saveData.playerAchievementData.earlyGreenKillClockTower) || (!isClockTower && !GameDataManager.saveData.playerAchievementData.earlyGreenKillTemple))
                {
                    if (isClockTower)
                    {
                        GameDataManager.saveData.playerAchievementData.earlyGreenKillClockTower = true;
                    }
                    else
                    {
                        GameDataManager.saveData.playerAchievementData.earlyGreenKillTemple = true;
                    }

                    GameDataManager.SaveGame();
                }

                Achievements.SyncEarlyGreenAchievement(isClockTower, true);
            }
        }

        // The first lethal hit while a death blow is allowed does not kill. Damage is cut to leave
        // 1 HP (health 5 becomes damage 4), base.OnHit runs, and then health is replaced by
        // deathBlowHP.
        if (CurrentHealth - damage <= 0 && BossEncounter.BossDataContainer.GetCanTriggerDeathBlow() && !isInDeathBlowMode)
        {
            damage = CurrentHealth - 1;
            isInDeathBlowMode = true;
            // Force orient towards center
            rotateBody = false;
            transform.rotation = Quaternion.Euler(BossEncounter.BossDataContainer.Data.deathPerformanceForceRotation);
            RM.exploder.SpecialHit(hitPosition);
            AudioController.Play("ENEMY_HIT_SPECIAL");
            AudioController.Play("VO_GREEN_HURT_SPECIAL");
            if (!LevelRush.IsLevelRush() || !LevelRush.GetShuffleMode())
            {
                Singleton<Audio>.Instance.StopMusic(0.5f);
            }
            flyingLength = BossEncounter.BossDataContainer.Data.deathBlowFlyTime;
            // Reshapes the capsule for the death-blow pose. A direction of 2 lays its length along
            // the local Z axis.
            CapsuleCollider col = _Collider.GetComponent<CapsuleCollider>();
            col.center = new Vector3(0, -2.31f, -1.66f);
            col.radius = 1.01f;
            col.height = 4.85f;
            col.direction = 2;
            base.OnHit(hitPosition, damage, damageSource);
            Debug.Log("Triggered death blow");
            CurrentHealth = BossEncounter.BossDataContainer.Data.deathBlowHP;
        }
        else if (isInDeathBlowMode)
        {
            bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.DEATHBLOW_HIT);
            base.OnHit(hitPosition, damage, damageSource);
            // Health is read after base.OnHit has applied the damage, to pick the dying or the
            // hurt voice line.
            if (CurrentHealth <= 0)
            {
                RM.exploder.SpecialHit(hitPosition);
                AudioController.Play("ENEMY_HIT_SPECIAL");
                AudioController.Play("VO_GREEN_DIE");
            }
            else
            {
                AudioController.Play("VO_GREEN_HURT");
            }
        }
        else
        {
            bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.HIT_1);
            AudioController.Play("VO_GREEN_HURT");
            base.OnHit(hitPosition, damage, damageSource);
        }


        // Returns false whatever base.OnHit returned.
        return false;
    }

    public override void OnTelefragEnd()
    {
        telefragHitParticles.Play();
        if (RM.environmentFX != null)
        {
            RM.environmentFX.PlayEvent("BOSS_DAMAGE");
        }
        base.OnTelefragEnd();
    }

    public void ClearTrail()
    {
        bossTrail.Clear();
    }

    /// <summary>
    /// Claims the new waypoint before leaving the old one, so GetRandomWaypoint's occupancy check
    /// sees the boss on the new node.
    /// </summary>
    public void FlyToRandomWaypoint(bool instantly = false)
    {
        EnemyWaypoint wp = GetRandomWaypoint();
        wp.RegisterOccupant(this);
        if (instantly)
        {
            transform.position = wp.transform.position;
            // An instant move skips flight and snaps the boss to the ground.
            PlaceOnGround();
        }
        else
        {
            FlyToPosition(wp.transform.position, true);
        }
        if (_bossCurrentWaypoint != null)
        {
            _bossCurrentWaypoint.LeaveNode();
        }
        _bossCurrentWaypoint = wp;
    }

    /// <summary>
    /// Picks uniformly among waypoints that are neither the current one nor occupied. Random.Range
    /// with integers excludes the upper bound, so at least one such waypoint must remain or the
    /// list index fails.
    /// </summary>
    EnemyWaypoint GetRandomWaypoint()
    {
        List<EnemyWaypoint> network = new List<EnemyWaypoint>(_nodeNetwork);
        if (_bossCurrentWaypoint != null && network.Contains(_bossCurrentWaypoint))
        {
            network.Remove(_bossCurrentWaypoint);
        }

        // Iterating backward keeps removals from shifting items that are still to be checked.
        for (int i = network.Count - 1; i >= 0; i--)
        {
            if (network[i].HasOccupant())
            {
                network.Remove(network[i]);
            }
        }

        int rndWaypoint = Random.Range(0, network.Count);
        return network[rndWaypoint];
    }

    /// <summary>
    /// Without force the spring fades toward the target; force snaps the current value too.
    /// </summary>
    public void SetCrystalField(bool on, bool force = false)
    {
        if (on)
        {
            _crystalFieldSpring.TargetValue = 1;
            if (force)
            {
                _crystalFieldSpring.CurrentValue = 1;
            }
        }
        else
        {
            _crystalFieldSpring.TargetValue = 0;
            if (force)
            {
                _crystalFieldSpring.CurrentValue = 0;
            }
        }
    }

    public void SetShield(bool shieldOn, bool visible = true)
    {
        // The body collider is off while the shield is up. With visible set to false the shield
        // stays active but its renderer is hidden.
        _Collider.enabled = !shieldOn;
        shieldHolder.SetActive(shieldOn);
        Renderer rShield = shieldHolder.GetComponent<Renderer>();
        if (rShield)
        {
            rShield.enabled = visible;
        }

    }

    public bool GetShield()
    {
        // activeInHierarchy is also false when a parent is inactive, not only when shieldHolder
        // itself is off.
        return shieldHolder.activeInHierarchy;
    }

    public void SetPlatform(bool platformOn, bool sfx = true)
    {
        // Only turning off a platform that is currently up releases cards: each surviving card
        // becomes physical with zero launch velocity, and the list is emptied.
        if (platformHolder.activeInHierarchy && !platformOn)
        {
            if (_spawnedCards != null && _spawnedCards.Count > 0)
            {
                for (int i = 0; i < _spawnedCards.Count; i++)
                {
                    if(_spawnedCards[i] != null)
                        _spawnedCards[i].SetPhysical(Vector3.zero);
                }
                _spawnedCards.Clear();
                _spawnedCards.TrimExcess();
            }
        }

        platformHolder.SetActive(platformOn);
        if (sfx && !platformOn)
        {
            AudioController.Play("BOSS_PLATFORM_DISSOLVE");
        }
    }

    public void FlashPlatform()
    {
        AudioController.Play("BOSS_PLATFORM_FLASH");
        _platformFlashSpring.CurrentValue = 1;
    }

    public void SpawnCards(PlayerCardData[] cards)
    {
        for (int i = 0; i < cards.Length; i++)
        {
            CardPickup pickup;
            // The card array and spawner locations are matched by index, so there must be at least
            // as many locations as cards. Null card entries are skipped.
            if (cards[i] != null && CardPickup.Spawn(cards[i], platformCardSpawnerLocations[i].position, out pickup))
            {
                if (platformHolder.activeInHierarchy)
                {
                    _spawnedCards.Add(pickup);
                }
                else
                {
                    // Without a platform the card is launched along the spawner's local
                    // up-and-forward direction (0, 3, 3), converted to world space.
                    pickup.SetPhysical(platformCardSpawnerLocations[i].TransformDirection(new Vector3(0, 3, 3)));
                }
            }
        }
    }

    public void ClearSpawnedCards()
    {

    }

    public override void OnSetAttacking()
    {
        if (HasWeapon)
        {
            AudioController.Play("VO_GREEN_ATTACK");
            bossAnimator.PlayAnimation(CurrentWeapon.bossAnimation);
            // The beam flag also makes EnemyBossAnimator ignore HIT_1 requests, so hits do not
            // interrupt the beam animation.
            if (CurrentWeapon.bossAnimation == EnemyBossAnimator.Animation.ATTACK_BEAM)
            {
                bossAnimator.SetBeam(true);
            }
        }
    }

    public override void OnSetReloading()
    {
        // The beam is turned off by reading the current weapon before CycleWeapon switches to the
        // next one.
        if (HasWeapon && CurrentWeapon.bossAnimation == EnemyBossAnimator.Animation.ATTACK_BEAM)
        {
            bossAnimator.SetBeam(false);
        }
        CycleWeapon();
    }

    public override void OnSetIdle()
    {
        bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.IDLE);
    }

    const float DIEANIMATION_EXPLOSION_TIME = 0.1f;
    const float DIEANIMATION_EXPLOSION_SPHERE_RADIUS = 2.7f;

    /// <summary>
    /// Fades to white over the defeat delay, then spawns a small explosion every 0.1 s at a random
    /// point 2.7 units from the origin. The loop has no exit and runs until the coroutine is
    /// stopped or the object is gone.
    /// </summary>
    public override IEnumerator DieAnimation()
    {
        float explosionTimer = 0f;

        RM.ui.screenFader.FadeScreen(UIScreenFader.FadeType.FadeOut, Color.white, BossEncounter.BossDataContainer.Data.defeatedWinDelay);

        Transform explosionOrigin;
        // A death-blow kill explodes from the flying-pose point, while a standing kill plays
        // STUN_BACK and uses the standing point.
        if (isInDeathBlowMode)
        {
            explosionOrigin = deathParticlePosition;
        }
        else
        {
            explosionOrigin = deathParticlePositionStanding;
            bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.STUN_BACK);
        }

        RM.exploder.LightBeamDeath(explosionOrigin.position, explosionOrigin.localRotation);
        do
        {
            if (explosionTimer >= DIEANIMATION_EXPLOSION_TIME)
            {
                AudioController.Play("EXPLOSION_SMALL", transform.position, null, 0.7f, 0f, 0f);
                RM.exploder.ExplodeTripwire(explosionOrigin.position + UnityEngine.Random.onUnitSphere * DIEANIMATION_EXPLOSION_SPHERE_RADIUS, UnityEngine.Random.Range(1.25f, 2.25f));
                explosionTimer = 0;
            }

            explosionTimer += 1 * Time.deltaTime;
            yield return null;
        } while (true);
    }

    public override void DieFX()
    {
        bossAnimator.PlayAnimation(EnemyBossAnimator.Animation.DIE);
        base.DieFX();
    }

    /// <summary>
    /// Returns the shield's child colliders together with the body collider.
    /// </summary>
    public override Collider[] GetCollidersToIgnore()
    {
        List<Collider> cols = new List<Collider>();
        cols.AddRange(shieldHolder.GetComponentsInChildren<Collider>());
        cols.Add(_Collider);
        return cols.ToArray();
    }
}
