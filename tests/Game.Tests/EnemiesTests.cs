/*
 * Drives play scenarios frame by frame and checks enemies, breakables, hazards and traversal
 * objects through the game's public state. PlayLevelWith boots the harness, registers a builder
 * for the GRID_PORT scene that makes a floor and an enemy encounter and then calls the test's
 * placement callback, and plays the level through staging. The callback runs inside that builder,
 * so the locals it assigns are set only once the level has started, and tests read them only after
 * PlayLevelWith returns. Placed, Swing, Wave, KillsThisRun and RunUntilPlayerHurt are the shared
 * steps; each test then advances EngineLoop and asserts on health, wave counts and positions.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class EnemiesTests
{
    // Boots, places GRID_PORT's content as a level designer would (a floor, an enemy encounter and what the
    // test adds under it), starts the level, confirms staging and runs until the first card is drawn.
    static void PlayLevelWith(Action<Transform> place)
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        // The builder runs when PlayLevel loads GRID_PORT, not at registration, so the floor, the
        // encounter and whatever the callback places exist only after PlayLevel below.
        SceneManager.RegisterBuilder("GRID_PORT", scene =>
        {
            EngineLoop.FillBlanks(new GameObject("Setup").AddComponent<Setup>().gameObject);
            GameObject floor = new GameObject("Floor");
            // A 200 by 200 box, 1 thick and centred at y -1.5, puts the walkable top surface at y
            // -1.0 (-1.5 plus half of 1); the rollerball test spawns its ball at that height.
            floor.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            // The callback receives the encounter's transform, so enemies a test spawns through
            // PlayTests.Enemy are parented under the encounter, and the tests rely on the wave
            // that Wave() returns counting them.
            place(new GameObject("Enemy Encounter").AddComponent<EnemyEncounter>().transform);
        });
        Singleton<Game>.Instance.PlayLevel("GRID_PORT", false);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging);
        // Start is pressed, held for one step and released to confirm staging, with the press and
        // the release on separate steps.
        PlayTests.Act(GameInput.GameActions.Start).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.Start).Release();
        // Both conditions must hold, the menu state back to None and RM.acceptInput true, before
        // the start-up frames run.
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.None && RM.acceptInput);
        EngineLoop.Run(120);
    }

    /// <summary>
    /// Creates a named object at the position with a BoxCollider of Unity's default unit size, then
    /// adds T, so T is attached to an object that already carries a collider; callers resize that
    /// collider afterwards through GetComponent&lt;BoxCollider&gt;. FillBlanks is applied to the
    /// whole object before the component is returned.
    /// </summary>
    static T Placed<T>(string name, Vector3 position) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>();
        T component = go.AddComponent<T>();
        EngineLoop.FillBlanks(go);
        return component;
    }

    // One swing of the katana, the default sidearm, at what stands in front of the player.
    static void Swing()
    {
        // FireCard is held for two frames, and 30 frames pass after the release before the caller
        // asserts on the result.
        PlayTests.Act(GameInput.GameActions.FireCard).Press();
        EngineLoop.Run(2);
        PlayTests.Act(GameInput.GameActions.FireCard).Release();
        EngineLoop.Run(30);
    }

    static int KillsThisRun()
    {
        // Reads Game's private _currentPlaythrough by reflection; if that field is renamed,
        // GetField returns null and this throws NullReferenceException instead of returning a
        // count. The result is the length of EnemyKills, so each recorded kill adds one.
        object playthrough = typeof(Game).GetField("_currentPlaythrough", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Singleton<Game>.Instance);
        return ((LevelPlaythrough)playthrough).EnemyKills.Length;
    }

    static EnemyWave Wave()
    {
        // The wave under the empty ID is the one the test enemies are counted in; the demon
        // spawner test points the boss's crystal wave at this same empty ID.
        return RM.enemyEncounter.GetEnemyWave("");
    }

    /// <summary>
    /// Two jocks stand on the player's line: near at 3 units, reached by the swing, and far at 20,
    /// which must survive. Only the near one is given a card to drop, so exactly one CardPickup
    /// proves the drop.
    /// </summary>
    [Fact]
    public void TheKatanaKillsTheEnemyInFrontWhichDropsItsCardAndTheWaveAndRunCountIt()
    {
        EnemySpawner near = null, far = null;
        PlayLevelWith(encounter =>
        {
            near = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 3f));
            far = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 20f));
        });
        Enemy target = near.GetSpawnedEnemy();
        // dropsCard is set on the already spawned enemy, before the swing that kills it.
        target.dropsCard = Singleton<Game>.Instance.GetGameData().GetCard("PISTOL");
        Assert.Equal(2, Wave().GetEnemiesRemaining());

        Swing();

        // Unity's overloaded equality makes a destroyed enemy compare equal to null, so this
        // accepts either an already destroyed object or a dead one; the last assertion then
        // requires destruction.
        Assert.True(target == null || !target.GetIsAlive());
        Assert.True(far.GetSpawnedEnemy().GetIsAlive());
        Assert.Equal(1, Wave().GetEnemiesRemaining());
        // Only this kill is recorded in the run, so the count is 1; the far enemy never died.
        Assert.Equal(1, KillsThisRun());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CardPickup>());
        Assert.True(target == null, "the dead enemy's object is destroyed after its death animation");
    }

    /// <summary>
    /// The barrel at (0,0,3) is what the swing hits. Distances from it: the crate at (3,0,6) about
    /// 4.24, the enemy at (-3,0,5) about 3.61, the far crate and far barrel 30 each; the explosion
    /// must reach the first two and not the last two.
    /// </summary>
    [Fact]
    public void AShotBarrelExplodesAndBreaksWhatIsInItsRadiusOnly()
    {
        BreakableBarrel barrel = null, farBarrel = null;
        Breakable crate = null, farCrate = null;
        EnemySpawner beside = null;
        PlayLevelWith(encounter =>
        {
            barrel = Placed<BreakableBarrel>("Barrel", new Vector3(0f, 0f, 3f));
            // A health override of 1 makes one katana hit enough to set the barrel off.
            barrel.breakableHealthOverride = 1;
            // Centre 1.35 with height 2.7 makes the collider span y 0 to 2.7, standing up from the
            // barrel's base rather than around it.
            barrel.GetComponent<BoxCollider>().center = Vector3.up * 1.35f;
            barrel.GetComponent<BoxCollider>().size = new Vector3(1.2f, 2.7f, 1.2f);
            crate = Placed<Breakable>("Crate", new Vector3(3f, 0f, 6f));
            farCrate = Placed<Breakable>("FarCrate", new Vector3(30f, 0f, 3f));
            farBarrel = Placed<BreakableBarrel>("FarBarrel", new Vector3(-30f, 0f, 3f));
            beside = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(-3f, 0f, 5f));
        });
        // A plain Breakable starts at 40 health here; the far crate keeping 40 later proves the
        // explosion missed it.
        Assert.Equal(40, crate.CurrentHealth);

        Swing();

        Assert.False(barrel.GetIsAlive());
        Assert.False(crate.GetIsAlive());
        Assert.Equal(40, farCrate.CurrentHealth);
        // The enemy beside counts as gone whether its object is already destroyed (null from
        // GetSpawnedEnemy) or still present but dead; it is the wave's only enemy, so 0 remain.
        Assert.False(beside.GetSpawnedEnemy() != null && beside.GetSpawnedEnemy().GetIsAlive());
        Assert.Equal(0, Wave().GetEnemiesRemaining());

        // The far barrel is set off by a direct OnHit for its whole current health, which must
        // report a kill, and Time.timeScale must read 1 both before that explosion and one step
        // after it.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(farBarrel.OnHit(farBarrel.transform.position, farBarrel.CurrentHealth));
        EngineLoop.Step();
        Assert.Equal(1f, Time.timeScale);
    }

    // Damage and death: health drops by each hit, the hit that takes it to zero kills and reports it, and a
    // dead damageable takes no more hits.
    [Theory]
    [InlineData(3, 1, 3)]
    [InlineData(3, 2, 2)]
    [InlineData(1, 5, 1)]
    public void HitsKillOnTheHitThatEmptiesHealth(int health, int damage, int hitsToKill)
    {
        Breakable crate = null;
        PlayLevelWith(encounter =>
        {
            // The crate sits at z 30, away from the player, and its maxHealth is matched to the
            // override so the health under test is exactly the theory's value.
            crate = Placed<Breakable>("Crate", new Vector3(0f, 0f, 30f));
            crate.breakableHealthOverride = health;
            crate.maxHealth = health;
        });
        // Worked cases: (3,1,3): hits one and two leave 2 and 1, the third kills. (3,2,2): the
        // first hit leaves 1, the second kills. (1,5,1): the loop does not run and the first hit
        // kills.
        for (int hit = 1; hit < hitsToKill; hit++)
        {
            Assert.False(crate.OnHit(crate.transform.position, damage));
            Assert.Equal(health - hit * damage, crate.CurrentHealth);
        }
        Assert.True(crate.OnHit(crate.transform.position, damage));
        Assert.False(crate.GetIsAlive());
        // A further hit on the dead crate returns false, so OnHit reports the kill once only.
        Assert.False(crate.OnHit(crate.transform.position, damage));
        // Thirty frames later the broken crate's object is destroyed, which Unity's null
        // comparison detects.
        EngineLoop.Run(30);
        Assert.True(crate == null);
    }

    // A wave counts only the enemies that count in the total; ForceDie counts as a kill; an enemy the wave
    // never registered does not lower it.
    [Fact]
    public void TheWaveCountsOnlyItsCountedEnemies()
    {
        EnemySpawner a = null, b = null, c = null;
        PlayLevelWith(encounter =>
        {
            // All three jocks are placed at z 20 or 25 and die only through the direct calls
            // below.
            a = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(10f, 0f, 20f));
            b = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(-10f, 0f, 20f));
            c = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 25f));
        });
        Assert.Equal(3, Wave().GetEnemiesRemaining());
        a.GetSpawnedEnemy().Die();
        Assert.Equal(2, Wave().GetEnemiesRemaining());
        // ForceDie lowers the count like Die but leaves the enemy's object deactivated rather than
        // destroyed, since it is still reachable through its spawner afterwards.
        b.GetSpawnedEnemy().ForceDie();
        Assert.Equal(1, Wave().GetEnemiesRemaining());
        Assert.False(b.GetSpawnedEnemy().gameObject.activeSelf);
        // This jock is instantiated straight from the enemy manager's prefab, outside any spawner
        // or wave, then reported dead to the wave directly; the count must stay at 1.
        Enemy stranger = UnityEngine.Object.Instantiate(RM.enemyManager.GetEnemy(Enemy.Type.jock)).GetComponent<Enemy>();
        Wave().OnEnemyDead(stranger);
        Assert.Equal(1, Wave().GetEnemiesRemaining());
        Assert.True(Wave().GetHasActiveEnemies());
        // Killing c leaves no active enemies; a, b and c make 3 kills in the run, and the stranger
        // adds none.
        c.GetSpawnedEnemy().Die();
        Assert.False(Wave().GetHasActiveEnemies());
        Assert.Equal(3, KillsThisRun());
    }

    // An enemy within alert distance turns to the player only when its line of sight reaches the player.
    [Theory]
    [InlineData(false, Enemy.State.Alerted)]
    [InlineData(true, Enemy.State.Idle)]
    public void AnEnemyIsAlertedOnlyWithLineOfSight(bool wall, Enemy.State expected)
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter =>
        {
            // The enemy stands 15 units ahead; the optional wall, 10 by 10 by 1 at z 8, lies
            // between it and the player near the origin.
            spawner = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 15f));
            if (wall)
            {
                GameObject block = new GameObject("Wall");
                block.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
                block.transform.position = new Vector3(0f, 0f, 8f);
            }
        });
        Enemy enemy = spawner.GetSpawnedEnemy();
        // The start-up frames may already have moved the enemy's state, so the delay is set and
        // the state reset to Idle; the five frames that follow decide between Alerted and Idle.
        enemy.alertedDelay = 100f;
        enemy.SetState(Enemy.State.Idle);
        EngineLoop.Run(5);
        Assert.Equal(expected, enemy.currentState);
        // HasLineOfSight is checked too, so an Idle result with the wall must coincide with a
        // blocked sight line at the same distance.
        Assert.Equal(!wall, enemy.HasLineOfSight);
    }

    // A forcefield enemy takes no killing hit until its weapon has started its attack; its Forcefield takes
    // no damage at all.
    [Fact]
    public void AForcefieldIsImmuneUntilItsWeaponHasStarted()
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, Enemy.Type.forcefield, new Vector3(0f, 0f, 40f)));
        EnemyForcefield enemy = (EnemyForcefield)spawner.GetSpawnedEnemy();
        Forcefield field = enemy._forcefieldWeapon.forcefield;
        int fieldHealth = field.CurrentHealth;

        // The Forcefield keeps its health through a 99-damage hit and reports no kill.
        Assert.False(field.OnHit(field.transform.position, 99));
        Assert.Equal(fieldHealth, field.CurrentHealth);
        Assert.False(enemy._forcefieldWeapon.StartedAttack);
        // Before the weapon starts its attack, the same 99-damage hit on the enemy reports no kill
        // and leaves it alive.
        Assert.False(enemy.OnHit(enemy.transform.position, 99));
        Assert.True(enemy.GetIsAlive());

        // The drifter is moved 5 units in front of the enemy and RunUntil waits up to 300 frames
        // for StartedAttack; only after that does a 99-damage hit kill it and empty the wave.
        RM.drifter.transform.position = enemy.transform.position + Vector3.forward * 5f;
        GameHarness.RunUntil(() => enemy._forcefieldWeapon.StartedAttack, 300);
        enemy.OnHit(enemy.transform.position, 99);
        Assert.False(enemy.GetIsAlive());
        Assert.Equal(0, Wave().GetEnemiesRemaining());
    }

    // A tripwire's beam that reaches the player trips it and, after the discharge, hurts the player; a beam
    // aimed away never does.
    [Theory]
    [InlineData(180f, true)]
    [InlineData(0f, false)]
    public void ATripwireBeamOnThePlayerTripsAndHurts(float yaw, bool trips)
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter =>
        {
            // The tripwire at z 10 with yaw 180 faces back towards the origin where the player
            // starts; yaw 0 faces away along +z.
            spawner = PlayTests.Enemy(encounter, Enemy.Type.tripwire, new Vector3(0f, 0f, 10f));
            spawner.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        });
        EnemyTripwire tripwire = (EnemyTripwire)spawner.GetSpawnedEnemy();
        Assert.IsType<TripwireWeapon>(tripwire.CurrentWeapon);
        // Steps up to 120 frames and stops at the first frame the mech's health is 0; the mech
        // starts at 1 health, as the ringer test asserts, so one hurt is enough.
        for (int frame = 0; frame < 120 && RM.mechController.currentHealth > 0; frame++)
        {
            EngineLoop.Step();
        }
        Assert.Equal(trips, RM.mechController.currentHealth <= 0);
    }

    // BreakGlass mounts its platform, which breaks a second later and takes the enemy standing on it; the
    // wave counts that kill.
    [Fact]
    public void ABrokenPlatformTakesTheEnemyStandingOnIt()
    {
        BreakablePlatform platform = null;
        EnemySpawner spawner = null;
        PlayLevelWith(encounter =>
        {
            // A 4 by 1 by 4 platform centred at y -0.5 has its top at y 0, where the jock at the
            // same x and z is spawned, so the enemy stands on it; its _damageableType is set to
            // Platform.
            platform = Placed<BreakablePlatform>("Platform", new Vector3(0f, -0.5f, 20f));
            platform.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
            platform._damageableType = BaseDamageable.DamageableType.Platform;
            spawner = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 20f));
        });
        Enemy enemy = spawner.GetSpawnedEnemy();
        Assert.Same(platform, enemy.GetBreakablePlatform());
        Assert.Equal(1, Wave().GetEnemiesRemaining());

        // Adding BreakGlass with the platform assigned starts the break: both are still alive
        // after 30 frames and both dead after 60 more.
        new GameObject("BreakGlass").AddComponent<BreakGlass>().platform = platform;
        EngineLoop.Run(30);
        Assert.True(platform.GetIsAlive());
        Assert.True(enemy.GetIsAlive());
        EngineLoop.Run(60);
        Assert.False(platform.GetIsAlive());
        Assert.False(enemy.GetIsAlive());
        Assert.Equal(0, Wave().GetEnemiesRemaining());
    }

    // A shot that meets a DamageableTransfer lands on its target.
    [Fact]
    public void AShotOnADamageableTransferHurtsItsTarget()
    {
        DamageableTransfer shield = null;
        Breakable target = null;
        PlayLevelWith(encounter =>
        {
            // The target at (20,0,20) is far outside the swing; the shield, 2 wide and 4 tall at z
            // 3, is what the katana meets.
            target = Placed<Breakable>("Target", new Vector3(20f, 0f, 20f));
            shield = Placed<DamageableTransfer>("Shield", new Vector3(0f, 0f, 3f));
            shield.GetComponent<BoxCollider>().size = new Vector3(2f, 4f, 1f);
            shield.transferTarget = target;
        });

        Swing();

        // From the starting 40, one katana hit leaves the target at 39, while the shield's own
        // health stays at its max.
        Assert.Equal(39, target.CurrentHealth);
        Assert.Equal(shield.maxHealth, shield.CurrentHealth);
    }

    /// <summary>
    /// Steps until the mech's health reaches 0 or maxFrames pass, whichever comes first, and
    /// returns whether it reached 0; callers' checks then see the state of the frame the hurt
    /// landed on.
    /// </summary>
    static bool RunUntilPlayerHurt(int maxFrames)
    {
        for (int frame = 0; frame < maxFrames && RM.mechController.currentHealth > 0; frame++)
        {
            EngineLoop.Step();
        }
        return RM.mechController.currentHealth <= 0;
    }

    // The barnacle fires its projectile at the player, which flies and hurts on arrival; the boxer's fist
    // thrusts into the player and hurts.
    [Theory]
    [InlineData(Enemy.Type.barnacle, 12f)]
    [InlineData(Enemy.Type.boxer, 2.5f)]
    public void AnArmedEnemyAimsAtThePlayerAndHurts(Enemy.Type type, float distance)
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, type, new Vector3(0f, 0f, distance)));
        Enemy enemy = spawner.GetSpawnedEnemy();
        Assert.NotNull(enemy.CurrentWeapon);

        Assert.True(RunUntilPlayerHurt(300));
        Assert.Equal(type == Enemy.Type.barnacle, UnityEngine.Object.FindObjectsOfType<ProjectileBase>().Length > 0);
        // The hurt must also come with IMPACT_PROJECTILE_BOUNCE not playing, read from the audio
        // controller on the hurt frame.
        Assert.False(ClockStone.AudioController.IsPlaying("IMPACT_PROJECTILE_BOUNCE"));
    }

    // The ringer's particle weapon starts its particles after its delay when it attacks; its particles reach
    // the player it faces and hurt.
    [Fact]
    public void TheRingersParticlesHurtThePlayerTheyMeet()
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter =>
        {
            spawner = PlayTests.Enemy(encounter, Enemy.Type.ringer, new Vector3(0f, 0f, 8f));
            // Yaw 180 turns the ringer at z 8 to face the origin.
            spawner.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        });
        ParticleWeapon weapon = (ParticleWeapon)spawner.GetSpawnedEnemy().CurrentWeapon;
        // The mech starts with 1 health, so RunUntilPlayerHurt ends on the first hit.
        Assert.Equal(1, RM.mechController.currentHealth);

        Assert.True(RunUntilPlayerHurt(300));
        // GetCollisionEvents fills a fresh list with the weapon particles' collisions with the
        // drifter's object and returns how many there were; exactly one is expected on the hurt
        // frame.
        Assert.Equal(1, weapon.weaponParticles.GetCollisionEvents(RM.drifter.gameObject, new System.Collections.Generic.List<ParticleCollisionEvent>()));
    }

    // The mimic's death attack hurts the player who kills it from within a katana's swing, not one farther off.
    [Theory]
    [InlineData(3f, true)]
    [InlineData(10f, false)]
    public void TheMimicsDeathAttackHurtsThePlayerInItsReach(float distance, bool hurts)
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, Enemy.Type.mimic, new Vector3(0f, 0f, distance)));
        Enemy mimic = spawner.GetSpawnedEnemy();

        // A single 1-damage hit kills the mimic and five frames follow; with the mimic 3 units
        // away the mech must drop to 0 health, at 10 it must not.
        mimic.OnHit(mimic.transform.position, 1);
        EngineLoop.Run(5);

        Assert.False(mimic.GetIsAlive());
        Assert.Equal(hurts, RM.mechController.currentHealth <= 0);
    }

    // The shocker shocks once the player is in its range: the player is thrown off, the shocker dies and its
    // shock breaks what stands within its distance.
    [Fact]
    public void TheShockerShocksThePlayerAwayAndDiesBreakingWhatIsNear()
    {
        EnemySpawner spawner = null;
        Breakable near = null, far = null;
        PlayLevelWith(encounter =>
        {
            spawner = PlayTests.Enemy(encounter, Enemy.Type.shocker, new Vector3(0f, 0f, 6f));
            // The near breakable is 3 units from the shocker at (0,0,6), the far one 30 units
            // away.
            near = Placed<Breakable>("Near", new Vector3(3f, 0f, 6f));
            far = Placed<Breakable>("Far", new Vector3(30f, 0f, 6f));
        });
        EnemyShocker shocker = (EnemyShocker)spawner.GetSpawnedEnemy();

        int health = near.CurrentHealth;

        // RunUntil waits up to 300 frames for the shocker to die; at that point the drifter's
        // speed must exceed 1, and five more frames pass before the breakables are checked.
        GameHarness.RunUntil(() => !shocker.GetIsAlive(), 300);
        Assert.True(RM.drifter.Velocity.magnitude > 1f);
        EngineLoop.Run(5);

        Assert.True(near.CurrentHealth < health);
        Assert.Equal(health, far.CurrentHealth);
        Assert.Equal(0, Wave().GetEnemiesRemaining());
    }

    // The ufo flies on along its heading and takes no damage from a hit; it dies when its lifetime runs out.
    [Fact]
    public void TheUfoIgnoresHitsAndDiesWhenItsFlybyEnds()
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, Enemy.Type.ufo, new Vector3(0f, 5f, 30f)));
        EnemyUFO ufo = (EnemyUFO)spawner.GetSpawnedEnemy();
        Vector3 start = ufo.transform.position;

        // A 99-damage hit reports no kill and the ufo's health stays at its max.
        Assert.False(ufo.OnHit(ufo.transform.position, 99));
        Assert.Equal(ufo.maxHealth, ufo.CurrentHealth);
        EngineLoop.Run(30);
        Assert.True(ufo.GetIsAlive());
        // While still alive after 30 frames, it must have moved more than 0.5 units from its spawn
        // point.
        Assert.True(Vector3.Distance(start, ufo.transform.position) > 0.5f);

        // The frame budget is the lifetime times 60 plus 60 spare, cast to int; a lifetime of 5
        // gives 360 frames.
        GameHarness.RunUntil(() => !ufo.GetIsAlive(), (int)(ufo.UFOLifetime * 60) + 60);
        Assert.Equal(0, Wave().GetEnemiesRemaining());
    }

    // The rollerball rolls along the floor to the player and bumps it.
    [Fact]
    public void TheRollerballRollsToThePlayerAndBumpsIt()
    {
        EnemySpawner spawner = null;
        // Spawned at y -1, the floor's top surface, 12 units ahead of the player.
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, Enemy.Type.roller, new Vector3(0f, -1f, 12f)));
        Enemy ball = spawner.GetSpawnedEnemy();
        float height = ball.transform.position.y;

        // With up to 600 frames allowed, the ball must hurt the player and end nearer than z 3
        // while its height equals the start to two decimal places, so it stays on the floor the
        // whole way.
        Assert.True(RunUntilPlayerHurt(600));
        Assert.True(ball.transform.position.z < 3f);
        Assert.Equal(height, ball.transform.position.y, 2);
    }

    // A frozen enemy sits in an ice block from the game's resources and takes no hits; the ice melts after
    // the freeze and leaves the enemy stunned.
    [Fact]
    public void AFrozenEnemyIsIcedUntilTheIceMelts()
    {
        EnemySpawner spawner = null;
        PlayLevelWith(encounter => spawner = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 35f)));
        Enemy enemy = spawner.GetSpawnedEnemy();

        // OnHitFreeze with 0 damage freezes the enemy; the IceBlock it brings is found by type,
        // and its model and collider must be active while a 99-damage hit kills nothing.
        enemy.OnHitFreeze(enemy.transform.position, 0);
        IceBlock ice = UnityEngine.Object.FindObjectOfType<IceBlock>();
        Assert.True(ice.iceModelTransform.gameObject.activeSelf);
        Assert.True(ice.iceModelHolder.GetComponent<Collider>().enabled);
        Assert.False(enemy.OnHit(enemy.transform.position, 99));

        // The wait is the freeze length times 60 plus 120 frames; a freeze length of 2 gives 240.
        // The enemy must then be Stunned, the ice's collider off and the enemy alive.
        GameHarness.RunUntil(() => enemy.currentState == Enemy.State.Stunned, (int)(enemy.GetFreezeLength() * 60) + 120);
        Assert.False(ice.iceModelHolder.GetComponent<Collider>().enabled);
        Assert.True(enemy.GetIsAlive());
    }

    // Green geometry lies sunk until its breakable breaks; then its chunks rise into place, the wall it names
    // takes the hit, and it stops.
    [Fact]
    public void GreenGeoRisesOnceItsBreakableBreaks()
    {
        RaiseGreenGeo geo = null;
        Breakable trigger = null, wall = null;
        Transform chunk = null;
        PlayLevelWith(encounter =>
        {
            trigger = Placed<Breakable>("GreenTrigger", new Vector3(0f, 0f, 30f));
            wall = Placed<Breakable>("Wall", new Vector3(10f, 0f, 30f));
            chunk = new GameObject("Chunk").transform;
            chunk.position = new Vector3(0f, 0f, 40f);
            GameObject go = new GameObject("GreenGeo");
            // The object stays inactive while its fields are set, and Unity defers Awake and
            // OnEnable on inactive objects, so RaiseGreenGeo first runs with the finished setup.
            go.SetActive(false);
            geo = go.AddComponent<RaiseGreenGeo>();
            geo.onBreakable = trigger;
            geo.chunks = new[] { chunk };
            geo.lowerAmount = new[] { 20f };
            geo.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            geo.cardSpawners = new CardPickupSpawner[0];
            geo.breakableToBreak = wall;
            EngineLoop.FillBlanks(go);
            go.SetActive(true);
        });
        EngineLoop.Run(30);
        // The chunk placed at y 0 with a lower amount of 20 must sit at y -20 after 30 frames.
        Assert.Equal(-20f, chunk.position.y, 3);

        // A 999 hit breaks the trigger at once; 90 frames later the chunk is back at y 0 along the
        // linear curve, the named wall is broken and the component is disabled.
        trigger.OnHit(trigger.transform.position, 999);
        EngineLoop.Run(90);

        Assert.Equal(0f, chunk.position.y, 3);
        Assert.False(wall.GetIsAlive());
        Assert.False(geo.enabled);
    }

    // A boost trigger hides its renderer and refills the boost of the player standing in it.
    [Fact]
    public void ABoostTriggerRefillsThePlayersBoost()
    {
        GameObject pad = null;
        PlayLevelWith(encounter =>
        {
            pad = new GameObject("BoostPad");
            pad.transform.position = new Vector3(0f, 0f, 20f);
            BoxCollider box = pad.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4f, 4f, 4f);
            pad.AddComponent<MeshRenderer>();
            pad.AddComponent<BoostTrigger>();
        });
        // The renderer is already disabled once the level has started.
        Assert.False(pad.GetComponent<Renderer>().enabled);
        // Max boost 10 and recovery 60 with the boost emptied; 10 frames away from the pad must
        // leave it at 0, so any gain after the drifter moves into the 4-unit trigger comes from
        // the pad.
        RM.mechController.maxBoost = 10f;
        RM.mechController.boostRecoverySpeed = 60f;
        RM.mechController.currentBoost = 0f;
        EngineLoop.Run(10);
        Assert.Equal(0f, RM.mechController.currentBoost);

        RM.drifter.transform.position = pad.transform.position;
        EngineLoop.Run(10);

        Assert.True(RM.mechController.currentBoost > 0f);
    }

    // Dark insight spawns its wave, held back from the level's start, when the player walks into it.
    [Fact]
    public void DarkInsightSpawnsItsWaveWhenThePlayerEnters()
    {
        GameObject insight = null;
        EnemyWave wave = null;
        PlayLevelWith(encounter =>
        {
            // This jock belongs to the default wave; only the one under DarkWave is held back.
            PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(20f, 0f, 40f));
            GameObject waveObject = new GameObject("DarkWave");
            // DarkWave stays inactive until its waveID and enemy are set, so its components first
            // run with DarkInsight.WAVE_ID in place.
            waveObject.SetActive(false);
            waveObject.transform.SetParent(encounter);
            wave = waveObject.AddComponent<EnemyWave>();
            wave.waveID = DarkInsight.WAVE_ID;
            PlayTests.Enemy(waveObject.transform, Enemy.Type.jock, new Vector3(0f, 0f, 30f));
            waveObject.SetActive(true);
            insight = new GameObject("DarkInsight");
            insight.transform.position = new Vector3(0f, 0f, 15f);
            insight.AddComponent<BoxCollider>().isTrigger = true;
            insight.AddComponent<DarkInsight>();
            EngineLoop.FillBlanks(insight);
        });
        // Before the player arrives, the dark wave reports 0 enemies; after 120 frames inside the
        // trigger it reports 1 and the insight's activation particles are playing.
        Assert.Equal(0, wave.GetEnemiesRemaining());

        RM.drifter.transform.position = insight.transform.position;
        EngineLoop.Run(120);

        Assert.Equal(1, wave.GetEnemiesRemaining());
        Assert.True(insight.GetComponent<DarkInsight>().activateParticles.isPlaying);
    }

    // A floater bobs by its amplitude and turns; a hellvator floor shows its own name.
    [Fact]
    public void FloatersBobAndTurnAndHellvatorFloorsShowTheirName()
    {
        Floater floater = null;
        HellvatorFloor floor = null;
        PlayLevelWith(encounter =>
        {
            floater = new GameObject("Floater").AddComponent<Floater>();
            floater.transform.position = new Vector3(5f, 2f, 20f);
            // The HellvatorFloor's object is named FLOOR 7, and its text must read that same name.
            floor = new GameObject("FLOOR 7").AddComponent<HellvatorFloor>();
            EngineLoop.FillBlanks(floor.gameObject);
        });
        Assert.Equal("FLOOR 7", floor.text.text);
        float low = float.MaxValue, high = float.MinValue;
        Quaternion turn = floater.transform.rotation;
        // Over 120 steps the lowest and highest y are tracked; from a start of y 2 they must land
        // in 1.5 to 1.6 and 2.4 to 2.5, about 0.4 to 0.5 either side, and the rotation must differ
        // from the start.
        for (int frame = 0; frame < 120; frame++)
        {
            EngineLoop.Step();
            low = Mathf.Min(low, floater.transform.position.y);
            high = Mathf.Max(high, floater.transform.position.y);
        }
        Assert.InRange(low, 1.5f, 1.6f);
        Assert.InRange(high, 2.4f, 2.5f);
        Assert.NotEqual(turn, floater.transform.rotation);
    }

    // A breakable with a fracture effect shows its chunks once it is damaged and throws them loose when it
    // breaks; the loose chunks go after their lifetime.
    [Fact]
    public void AFracturedBreakableShowsItsChunksAndThrowsThemWhenItBreaks()
    {
        Breakable crate = null;
        BreakableFractureFX fx = null;
        PlayLevelWith(encounter =>
        {
            crate = Placed<Breakable>("Crate", new Vector3(0f, 0f, 30f));
            fx = new GameObject("Fracture").AddComponent<BreakableFractureFX>();
            // The effect is parented to the crate and given two chunks half a unit either side of
            // its centre, each with its own collider, renderer and rigidbody, then assigned as the
            // crate's _fractureFX.
            fx.transform.SetParent(crate.transform, false);
            fx._wholeMesh = new GameObject("Whole");
            fx._wholeMesh.transform.SetParent(fx.transform, false);
            fx._chunks = new BreakableFractureChunk[2];
            for (int i = 0; i < fx._chunks.Length; i++)
            {
                GameObject chunk = new GameObject("Chunk" + i);
                chunk.transform.SetParent(fx.transform, false);
                chunk.transform.localPosition = new Vector3(i - 0.5f, 0f, 0f);
                fx._chunks[i] = chunk.AddComponent<BreakableFractureChunk>();
                fx._chunks[i]._collider = chunk.AddComponent<BoxCollider>();
                fx._chunks[i]._renderer = chunk.AddComponent<MeshRenderer>();
                fx._chunks[i]._rigidbody = chunk.AddComponent<Rigidbody>();
            }
            crate._fractureFX = fx;
            EngineLoop.FillBlanks(fx.gameObject);
        });
        Assert.True(fx._wholeMesh.activeSelf);
        Assert.False(fx._chunks[0]._renderer.enabled);

        // Half the current health, 40 / 2 = 20 by integer division, damages without breaking: the
        // whole mesh hides and the chunks show, still attached.
        crate.OnHit(crate.transform.position, crate.CurrentHealth / 2);
        Assert.False(fx._wholeMesh.activeSelf);
        Assert.True(fx._chunks[0]._renderer.enabled);
        Assert.False(fx._chunks[0].Dislodged);

        // Hitting for the remaining health breaks the crate: the chunks come loose and the effect
        // is unparented, so it is not destroyed with the crate; after 120 frames both chunks are
        // destroyed.
        crate.OnHit(crate.transform.position, crate.CurrentHealth);
        Assert.True(fx._chunks[0].Dislodged);
        Assert.Null(fx.transform.parent);
        EngineLoop.Run(120);
        Assert.True(fx._chunks[0] == null && fx._chunks[1] == null);
    }

    // A zipline card's discard pulls the player along the rope to the point aimed at, and lets go there.
    [Fact]
    public void TheZiplineCarriesThePlayerToThePointAimedAt()
    {
        PlayLevelWith(encounter =>
        {
            // The wall at z 20, 1 thick, presents its near face at z 19.5 for the zipline to aim
            // at.
            GameObject wall = new GameObject("Wall");
            wall.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 1f);
            wall.transform.position = new Vector3(0f, 0f, 20f);
        });
        // The card asset is copied with Instantiate so that changing discardAbility does not alter
        // the loaded PISTOL asset itself.
        PlayerCardData card = UnityEngine.Object.Instantiate(Resources.Load<PlayerCardData>("Cards/PISTOL"));
        card.discardAbility = PlayerCardData.DiscardAbility.Zipline;
        RM.mechController.OnPickupCard(card);
        // After the pickup and 100 frames, the showcase's done button is invoked and 10 more
        // frames pass; the drifter must still be near the start, under z 1.
        EngineLoop.Run(100);
        MainMenu.Instance()._screenItemShowcase.doneButton.onClick.Invoke();
        EngineLoop.Run(10);
        Assert.True(RM.drifter.transform.position.z < 1f);

        // FireCardAlt is tapped for one step, which must leave the zipline active five frames
        // later.
        PlayTests.Act(GameInput.GameActions.FireCardAlt).Press();
        EngineLoop.Step();
        PlayTests.Act(GameInput.GameActions.FireCardAlt).Release();
        EngineLoop.Run(5);
        Assert.True(RM.drifter._zipline.GetIsActive());

        // After 120 frames the drifter must be between z 15 and 20, short of the wall's far side,
        // with the zipline no longer active.
        EngineLoop.Run(120);
        Assert.InRange(RM.drifter.transform.position.z, 15f, 20f);
        Assert.False(RM.drifter._zipline.GetIsActive());
    }

    // An environment portal opens, and the player who comes within its radius is teleported to its target and
    // the portal closes.
    [Fact]
    public void AnEnvironmentPortalMovesThePlayerToItsTeleport()
    {
        EnvironmentPortal portal = null;
        PlayLevelWith(encounter =>
        {
            GameObject target = new GameObject("Teleport_ARENA");
            target.transform.position = new Vector3(50f, 0f, 50f);
            target.AddComponent<PlayerTeleport>().id = "ARENA";
            GameObject go = new GameObject("Portal");
            // The portal object stays inactive until its collider, FX and data are set, so it
            // first runs with them in place.
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 0f, 10f);
            portal = go.AddComponent<EnvironmentPortal>();
            portal._c = go.AddComponent<SphereCollider>();
            portal.insightPortalFX = go.AddComponent<InsightPortalFX>();
            // teleportID ARENA matches the id of the PlayerTeleport on Teleport_ARENA at
            // (50,0,50).
            portal.data = new EnvironmentPortal.EnvironmentPortalData { teleportID = "ARENA", environmentIndex = 0, portalActor = ScriptableObject.CreateInstance<ActorData>() };
            EngineLoop.FillBlanks(go);
            go.SetActive(true);
        });
        Assert.True(portal._c.enabled);
        Assert.True(portal.gameObject.activeSelf);

        // The drifter is put 1 unit behind the portal; within five frames it must be within 0.1 of
        // the teleport and the portal's object deactivated.
        RM.drifter.transform.position = portal.transform.position + Vector3.back;
        EngineLoop.Run(5);

        Assert.True(Vector3.Distance(new Vector3(50f, 0f, 50f), RM.drifter.transform.position) < 0.1f);
        Assert.False(portal.gameObject.activeSelf);
    }

    // A level with a second environment: the game loads both and shows the first; an environment portal trigger
    // that the player walks into fades the screen and makes the second environment the active scene, showing
    // its contents and hiding the first's.
    [Fact]
    public void AnEnvironmentPortalTriggerSwitchesToTheOtherEnvironment()
    {
        GameObject heaven = null, alt = null;
        BoxCollider trigger = null;
        PlayLevelWith(encounter =>
        {
            // Setting environmentSceneAlt on the GRID_PORT level data and registering both
            // environment builders happen inside the level builder, before either environment
            // scene is built.
            Singleton<Game>.Instance.GetGameData().GetLevelData("GRID_PORT").environmentSceneAlt = new SceneField { SceneName = "Heaven_Environment_Alt" };
            SceneManager.RegisterBuilder("Heaven_Environment", s => heaven = Environment());
            SceneManager.RegisterBuilder("Heaven_Environment_Alt", s => alt = Environment());
            trigger = new GameObject("PortalTrigger").AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.transform.position = new Vector3(0f, 0f, 20f);
            trigger.gameObject.AddComponent<EnvironmentPortalTrigger>().data = new EnvironmentPortal.EnvironmentPortalData { environmentIndex = 2 };
        });
        Assert.Equal("Heaven_Environment", SceneManager.GetActiveScene().name);
        Assert.True(heaven.activeSelf);
        Assert.False(alt.activeSelf);

        // The drifter is placed inside the trigger and 60 frames pass; the alt scene must then be
        // the active one, its contents shown and the first's hidden.
        RM.drifter.transform.position = trigger.transform.position;
        EngineLoop.Run(60);

        Assert.Equal("Heaven_Environment_Alt", SceneManager.GetActiveScene().name);
        Assert.True(alt.activeSelf);
        Assert.False(heaven.activeSelf);
    }

    // An environment scene: its Setup holding its contents.
    static GameObject Environment()
    {
        Setup setup = new GameObject("Setup").AddComponent<Setup>();
        EngineLoop.FillBlanks(setup.gameObject);
        // sceneContents is assigned after FillBlanks and holds a single Contents object, which is
        // returned so the caller can check whether it is shown.
        setup.sceneContents = new[] { new GameObject("Contents") };
        return setup.sceneContents[0];
    }

    // The flattener comes down at its speed, drops at once to just above a floor that breaks, and stops at its end.
    [Fact]
    public void TheFlattenerComesDownAndDropsToTheFloorsThatBreak()
    {
        DFlattener flattener = null;
        Breakable upper = null, lower = null;
        PlayLevelWith(encounter =>
        {
            // Floors at y 20 and 10 lie below a start of y 40, listed lower first, with the end
            // point at y 5.
            upper = Placed<Breakable>("UpperFloor", new Vector3(0f, 20f, 60f));
            lower = Placed<Breakable>("LowerFloor", new Vector3(0f, 10f, 60f));
            GameObject go = new GameObject("Flattener");
            // The flattener's object stays inactive until its floors and end point are set.
            go.SetActive(false);
            go.transform.position = new Vector3(0f, 40f, 60f);
            flattener = go.AddComponent<DFlattener>();
            flattener.floors = new System.Collections.Generic.List<Transform> { lower.transform, upper.transform };
            flattener.endPosition = new GameObject("End").transform;
            flattener.endPosition.position = new Vector3(0f, 5f, 60f);
            go.SetActive(true);
        });
        float y = flattener.transform.position.y;
        EngineLoop.Run(60);
        // Sixty frames must bring it down between 4 and 6 units, from 40 to roughly 34 to 36.
        Assert.InRange(y - flattener.transform.position.y, 4f, 6f);

        // Breaking the upper floor at y 20 must, within one step, drop it to 26.5 or lower,
        // several units more than its own speed covers in a frame.
        upper.OnHit(upper.transform.position, upper.CurrentHealth);
        EngineLoop.Step();
        Assert.True(flattener.transform.position.y <= 26.5f);

        // It then has up to 600 frames to disable itself and must end below y 5.
        GameHarness.RunUntil(() => !flattener.enabled, 600);
        Assert.True(flattener.transform.position.y < 5f);
    }

    // The player's damageable trigger hurts what it meets in sight while the player dashes, except the types
    // it excludes.
    [Fact]
    public void TheDamageableTriggerHurtsWhatADashMeets()
    {
        Breakable crate = null, wall = null;
        PlayLevelWith(encounter =>
        {
            // Both breakables sit 2.5 units from the origin (1.5 across, 2 ahead), inside the
            // 3-unit sphere; the crate is typed Decoration, the wall keeps its default type.
            crate = Placed<Breakable>("Crate", new Vector3(-1.5f, 0f, 2f));
            crate._damageableType = BaseDamageable.DamageableType.Decoration;
            wall = Placed<Breakable>("Wall", new Vector3(1.5f, 0f, 2f));
        });
        GameObject reach = new GameObject("DamageableTrigger");
        // The trigger is built after the level starts on a child of the drifter, so it moves with
        // the drifter.
        reach.transform.SetParent(RM.drifter.transform, false);
        SphereCollider sphere = reach.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = 3f;
        DamageableTrigger trigger = reach.AddComponent<DamageableTrigger>();
        trigger._collider = sphere;
        trigger.visibilityLayerMask = Physics.DefaultRaycastLayers;
        trigger.excludeTypes = new[] { BaseDamageable.DamageableType.Wall };
        int crateHealth = crate.CurrentHealth, wallHealth = wall.CurrentHealth;
        // Ten frames without a dash must leave the crate untouched, so its later damage comes from
        // the dash.
        EngineLoop.Run(10);
        Assert.Equal(crateHealth, crate.CurrentHealth);

        // After a forward ForceDash and three frames, the crate must be damaged and the wall, with
        // Wall excluded, unchanged.
        RM.drifter.ForceDash(1f, 0.5f, Vector3.forward, Vector3.zero);
        EngineLoop.Run(3);

        Assert.True(crate.CurrentHealth < crateHealth);
        Assert.Equal(wallHealth, wall.CurrentHealth);
    }

    // An object coaster leads the followers it is given along the path it has travelled.
    [Fact]
    public void AnObjectCoasterLeadsItsFollowersAlongItsPath()
    {
        ObjectCoaster coaster = null;
        BreakableCrystal crystal = null;
        PlayLevelWith(encounter =>
        {
            // Coaster and crystal start at the same point, (0,5,30).
            coaster = new GameObject("Coaster").AddComponent<ObjectCoaster>();
            coaster.transform.position = new Vector3(0f, 5f, 30f);
            crystal = Placed<BreakableCrystal>("Crystal", new Vector3(0f, 5f, 30f));
        });
        coaster.AddFollower(crystal.gameObject);
        // The coaster is pushed 0.1 along x on each of 90 steps, ending at x 9.
        for (int frame = 0; frame < 90; frame++)
        {
            coaster.transform.position += Vector3.right * 0.1f;
            EngineLoop.Step();
        }

        // AddFollower must leave a FollowSpring on the crystal, or GetComponent returns null and
        // this throws; its anchor must lie between x 1 and 8.5, behind the coaster, and the
        // crystal itself past x 1.
        Transform anchor = crystal.GetComponent<FollowSpring>().transformToFollow;
        Assert.InRange(anchor.position.x, 1f, coaster.transform.position.x - 0.5f);
        Assert.True(crystal.transform.position.x > 1f);
    }

    // A demon spawner weapon, on the attack, calls demon balls from its spawner into the boss's current wave,
    // no more at once than its limit; the demon balls chase the player.
    [Fact]
    public void ADemonSpawnerWeaponCallsDemonBallsIntoTheWave()
    {
        EnemySpawner spawner = null, demons = null;
        PlayLevelWith(encounter =>
        {
            spawner = PlayTests.Enemy(encounter, Enemy.Type.jock, new Vector3(0f, 0f, 25f));
            // The demon spawner at z 20 may spawn only demonBall.
            demons = new GameObject("DemonSpawner").AddComponent<EnemySpawner>();
            demons.validTypes = new[] { Enemy.Type.demonBall };
            demons.transform.position = new Vector3(0f, 0f, 20f);
            GameObject boss = new GameObject("BossEncounter");
            boss.SetActive(false);
            // The boss encounter is configured while inactive with one crystal wave whose ID is
            // empty, the same ID Wave() uses.
            BossEncounter bossEncounter = boss.AddComponent<BossEncounter>();
            bossEncounter._bossData = ScriptableObject.CreateInstance<BossData>();
            bossEncounter._bossData.crystalWaves = new[] { new BossData.Wave { waveID = "" } };
            boss.SetActive(true);
        });
        Enemy enemy = spawner.GetSpawnedEnemy();
        // The weapon is attached to the jock after the level starts, with a 0.2 spawn delay and at
        // most 2 demons at once; after one step the wave counts the jock alone.
        DemonSpawnerWeapon weapon = new GameObject("DemonSpawnerWeapon").AddComponent<DemonSpawnerWeapon>();
        weapon.transform.SetParent(enemy.transform, false);
        weapon.enemySpawner = demons;
        weapon.enemySpawnDelay = 0.2f;
        weapon.maxEnemiesAtOnce = 2;
        EngineLoop.Step();
        Assert.Equal(1, Wave().GetEnemiesRemaining());

        // Three attacks of 30 frames each call demons; the wave reaches 3, the jock plus 2 demons,
        // because the limit of 2 holds back the third.
        for (int attack = 0; attack < 3; attack++)
        {
            weapon.StartAttack();
            EngineLoop.Run(30);
        }

        Assert.Equal(3, Wave().GetEnemiesRemaining());
        // One of the demon balls must be parented under the wave; once it is Attacking, 30 more
        // frames must bring it nearer RM.playerPosition.
        EnemyDemonBall ball = UnityEngine.Object.FindObjectOfType<EnemyDemonBall>();
        Assert.Same(Wave().transform, ball.transform.parent);
        GameHarness.RunUntil(() => ball.currentState == Enemy.State.Attacking, 300);
        float distance = Vector3.Distance(ball.transform.position, RM.playerPosition);
        EngineLoop.Run(30);
        Assert.True(Vector3.Distance(ball.transform.position, RM.playerPosition) < distance);
    }
}
