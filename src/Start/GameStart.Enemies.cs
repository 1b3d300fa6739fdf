// The enemy prefabs that the Enemies scene's EnemyManager holds, as the scene held them: each kind's body
// with its class, kind, collider and line-of-sight mask, and the forcefield's, shocker's, tripwire's and
// mimic's own weapons, the barnacle's projectile, the boxer's fist and the ringer's particles, the rollerball's,
// demon ball's and ufo's bodies; the player rig's layer, aim masks and zipline.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameStart
{
    static readonly Dictionary<string, (Type type, Enemy.Type kind)> EnemyKinds = new Dictionary<string, (Type, Enemy.Type)>
    {
        { "rollerBall", (typeof(EnemyRollerball), Enemy.Type.roller) },
        { "jock", (typeof(Enemy), Enemy.Type.jock) },
        { "angel", (typeof(EnemyJumper), Enemy.Type.jumper) },
        { "frog", (typeof(Enemy), Enemy.Type.frog) },
        { "guardian", (typeof(EnemyGuardian), Enemy.Type.guardian) },
        { "barnacle", (typeof(Enemy), Enemy.Type.barnacle) },
        { "balloon", (typeof(EnemyBalloon), Enemy.Type.balloon) },
        { "ringer", (typeof(Enemy), Enemy.Type.ringer) },
        { "boxer", (typeof(Enemy), Enemy.Type.boxer) },
        { "bossBasic", (typeof(EnemyBoss), Enemy.Type.bossBasic) },
        { "mimic", (typeof(EnemyMimic), Enemy.Type.mimic) },
        { "shocker", (typeof(EnemyShocker), Enemy.Type.shocker) },
        { "tripwire", (typeof(EnemyTripwire), Enemy.Type.tripwire) },
        { "forcefield", (typeof(EnemyForcefield), Enemy.Type.forcefield) },
        { "demonBall", (typeof(EnemyDemonBall), Enemy.Type.demonBall) },
        { "ufo", (typeof(EnemyUFO), Enemy.Type.ufo) },
    };

    static Enemy PlaceEnemy(Transform manager, string name)
    {
        (Type type, Enemy.Type kind) = EnemyKinds[name];
        Enemy enemy = (Enemy)Child(manager, name, type);
        enemy._enemyType = kind;
        enemy._damageableType = BaseDamageable.DamageableType.Enemy;
        enemy.maxHealth = 1;
        enemy.alertDist = 30f;
        enemy.loseTargetDist = 40f;
        enemy._lineOfSightMask = ~0;
        enemy.gameObject.AddComponent<CapsuleCollider>().height = 2f;
        enemy.weapons = new List<EnemyWeapon>();
        if (enemy is EnemyForcefield forcefieldEnemy)
        {
            ForcefieldWeapon weapon = (ForcefieldWeapon)Child(enemy.transform, "ForcefieldWeapon", typeof(ForcefieldWeapon));
            weapon.forcefieldEnemy = enemy;
            weapon.forcefield = (Forcefield)Child(weapon.transform, "Forcefield", typeof(Forcefield));
            weapon.forcefield._damageableType = BaseDamageable.DamageableType.Forcefield;
            forcefieldEnemy._forcefieldWeapon = weapon;
            forcefieldEnemy._forcefieldCollider = weapon.forcefield.gameObject.AddComponent<SphereCollider>();
            ((SphereCollider)forcefieldEnemy._forcefieldCollider).radius = EnemyForcefield.RADIUS_DEFAULT;
            enemy.weapons.Add(weapon);
        }
        if (enemy is EnemyShocker shocker)
        {
            shocker._shockWeapon = (ShockWeapon)Child(enemy.transform, "ShockWeapon", typeof(ShockWeapon));
            shocker._shockWeapon._enemyShocker = shocker;
            shocker._shockWeapon.shockLineOfSightMask = Physics.DefaultRaycastLayers & ~(1 << PlayerLayer);
            shocker._shockWeapon.shockDistanceCurve = AnimationCurve.Constant(0f, 1f, 1f);
            enemy.weapons.Add(shocker._shockWeapon);
        }
        if (enemy is EnemyTripwire tripwire)
        {
            TripwireWeapon weapon = (TripwireWeapon)Child(enemy.transform, "TripwireWeapon", typeof(TripwireWeapon));
            weapon._tripwireEnemy = tripwire;
            weapon._tripwireLayerMask = ~0;
            weapon._tripwireLayerMaskNoPlayer = Physics.DefaultRaycastLayers & ~(1 << PlayerLayer);
            tripwire.capCollider = enemy.GetComponent<CapsuleCollider>();
            tripwire.rotateBody = false;
            weapon._tripwireBeam = (TripwireBeam)Child(weapon.transform, "TripwireBeam", typeof(TripwireBeam));
            EngineLoop.FillBlanks(weapon._tripwireBeam.gameObject);
            weapon._tripwireBeam.rendererBeam.materials = new[] { new Material(), new Material() };
            weapon._tripwireBeam.rendererHitPoint.materials = weapon._tripwireBeam.rendererBeam.materials;
            enemy.weapons.Add(weapon);
        }
        if (name == "barnacle")
        {
            ProjectileWeapon weapon = (ProjectileWeapon)Child(enemy.transform, "ProjectileWeapon", typeof(ProjectileWeapon));
            weapon.holdDist = 1.5f;
            weapon.fireData = new ProjectileFireData { shotData = new[] { 0f }, delay = 0.5f };
            enemy.weapons.Add(weapon);
        }
        if (name == "boxer")
        {
            EnemyWeaponMelee weapon = (EnemyWeaponMelee)Child(enemy.transform, "MeleeWeapon", typeof(EnemyWeaponMelee));
            weapon.holdDist = 1f;
            SphereCollider fist = weapon.gameObject.AddComponent<SphereCollider>();
            fist.isTrigger = true;
            fist.radius = 0.5f;
            enemy.weapons.Add(weapon);
        }
        if (name == "ringer")
        {
            ParticleWeapon weapon = (ParticleWeapon)Child(enemy.transform, "ParticleWeapon", typeof(ParticleWeapon));
            weapon.weaponParticles = weapon.gameObject.AddComponent<ParticleSystem>();
            enemy.weapons.Add(weapon);
        }
        if (enemy is EnemyRollerball rollerball)
        {
            // It rolls on the ground under its own forces: no fall and no hop, which only the engine's solver would land.
            rollerball.GetComponent<Rigidbody>().useGravity = false;
            rollerball.rollSpeed = 20f;
            rollerball.bumpDamage = 1;
            rollerball.groundDrag = 1f;
        }
        if (enemy is EnemyDemonBall demonBall)
        {
            demonBall._r = demonBall.gameObject.AddComponent<Rigidbody>();
            demonBall._r.isKinematic = true;
            demonBall.chaseSpeedMultiplierByDistanceRange = new Vector2(5f, 20f);
            demonBall.movementNoiseByDistanceToTargetCurve = AnimationCurve.Constant(0f, 1f, 0f);
        }
        if (enemy is EnemyUFO ufo)
        {
            ufo._rigidbody = ufo.gameObject.AddComponent<Rigidbody>();
            ufo._rigidbody.isKinematic = true;
        }
        if (enemy is EnemyMimic mimic)
        {
            mimic.weapon = (EnemyWeapon)Child(enemy.transform, "Weapon", typeof(EnemyWeapon));
            mimic.weapon2 = (EnemyWeapon)Child(enemy.transform, "Weapon2", typeof(EnemyWeapon));
            // Its death attack reaches the player who kills it from as far as the katana's swing (4 m).
            mimic.hitBounds = new Bounds(Vector3.zero, new Vector3(8f, 4f, 8f));
        }
        if (enemy is EnemyBoss boss)
        {
            PlaceBoss(boss);
        }
        return enemy;
    }

    // The prefabs leave each enemy's dependency and target empty: only the EnemyManager pairs its shocker and
    // forcefield, and an enemy finds its target in play.
    static void UnpairEnemies(EnemyManager manager)
    {
        foreach (Enemy enemy in manager.GetComponentsInChildren<Enemy>(true))
        {
            enemy._enemyDependency = null;
            enemy.attackTarget = null;
        }
    }

    // The player's body has a layer of its own, which default raycasts see and the shocker's sight passes through.
    const int PlayerLayer = 6;

    // The project's layer collision matrix: the card pickups' layer (OnlyPlayer) meets only the player's.
    static void SetLayerCollisions()
    {
        int pickups = LayerMask.NameToLayer("OnlyPlayer");
        for (int layer = 0; layer < 32; layer++)
        {
            Physics.IgnoreLayerCollision(pickups, layer, layer != PlayerLayer);
        }
    }

    // What the player's shots and aim test against: everything a raycast sees by default; the zipline's
    // crosshair anchor and rope curves.
    static void PlacePlayerAim(MechController mech)
    {
        mech.gameObject.layer = PlayerLayer;
        UIAbilityIndicator_Zipline zipline = mech.GetComponentInChildren<UIAbilityIndicator_Zipline>(true);
        if (zipline != null && zipline.secondZiplineCrosshair.transform.childCount == 0)
        {
            // The range finder sits on the zipline crosshair's first child.
            new GameObject("RangeFinderAnchor").transform.SetParent(zipline.secondZiplineCrosshair.transform, false);
        }
        Zipline rope = mech.GetComponentInChildren<Zipline>(true);
        if (rope != null)
        {
            rope.ropeNoiseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            rope.ropeNoiseCurveOverTime = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        }
        mech.weaponLayerMask = Physics.DefaultRaycastLayers;
        mech.criticalHitLayerMask = Physics.DefaultRaycastLayers;
        mech.ziplineLayerMask = Physics.DefaultRaycastLayers;
        mech._stompLayerMask = Physics.DefaultRaycastLayers;
    }
}
