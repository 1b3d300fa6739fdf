/*
 * Central spawner for one-off visual effects, registered as RM.exploder in Start so that other
 * code can call it. Fields typed ParticlePoolable are templates, and SpawnParticlePoolable takes a
 * copy of one from ObjectPool at the requested place. Fields typed ParticleSystem are single
 * shared systems that are moved and told to emit where they are. Explosion methods add camera
 * shake scaled by the player's distance, plus a brief time stun near the player.
 * PrewarmParticlePool preloads pooled copies through the enum-to-template mapping in
 * GetParticlePoolable.
 */
using UnityEngine;

public class Exploder : MonoBehaviour
{
    /// <summary>
    /// Each member maps to exactly one ParticlePoolable field in GetParticlePoolable. A new member
    /// needs a case there, or PrewarmParticlePool receives null.
    /// </summary>
    public enum ExploderPooledParticleType { Smoke, Spark, HitRing, SpecialHit, BulletImpact, Landing, LiftOff, Explosion, ExplosionFire, ExplosionTripwire, ExplosionRocket, LightBeamDeath, SpecialGroundImpact, CharacterTeleport, Pop, Spawn, SpawnIntro, DemonDie, Rapture, Shocker, BulletParry }

    public ParticlePoolable smokeParticles;
    public ParticlePoolable sparkParticles;
    public ParticlePoolable hitRingParticles;
    public ParticlePoolable specialHitParticles;
    public ParticlePoolable bulletImpactParticles;
    public ParticlePoolable landingParticles;
    public ParticlePoolable liftoffParticles;
    public ParticlePoolable explosionParticles;
    public ParticlePoolable explosionFireParticles;
    public ParticlePoolable explosionTripwireParticles;
    public ParticlePoolable explosionRocketParticles;
    public ParticlePoolable lightBeamDeathParticles;
    public ParticlePoolable specialGroundImpactParticles;
    public ParticlePoolable characterTeleportParticles;
    public ParticlePoolable popParticles;
    public ParticlePoolable spawnParticles;
    public ParticlePoolable spawnIntroParticles;
    public ParticlePoolable demonDieParticles;
    /// <summary>
    /// Shared systems, reused by moving them to each emit position instead of spawning copies.
    /// </summary>
    public ParticleSystem telefragTargetParticles, attackRingParticles;
    public ParticlePoolable raptureParticles;
    public ParticlePoolable shockerParticles;
    public ParticleSystem forcefieldEscapeParticles;
    public ParticleSystem forcefieldEscapeParticlesDust;
    public ParticlePoolable bulletParryParticles;
    public ParticleSystem alertParticles, attackParticles, idleParticles, reloadParticles, stunParticles, dieIconParticles;
    /// <summary>
    /// Ranges with x as the minimum and y as the maximum number of particles emitted by SparkSmall
    /// and Spark.
    /// </summary>
    public Vector2 sparkParticlesSmallAmount, sparkParticlesMediumAmount;
    /// <summary>
    /// Explosions farther than this from the player skip the time stun.
    /// </summary>
    public float minPlayerDistForTimeStun = 15f;

    private void Start()
    {
        RM.exploder = this;

        // Effects are switched to non-looping here, before anything spawns or emits them.
        smokeParticles.SetLoop(false);
        sparkParticles.SetLoop(false);
        hitRingParticles.SetLoop(false);
        alertParticles.SetLoop(false);
        bulletImpactParticles.SetLoop(false);
        landingParticles.SetLoop(false);
        liftoffParticles.SetLoop(false);
        explosionParticles.SetLoop(false);
        explosionFireParticles.SetLoop(false);
        explosionTripwireParticles.SetLoop(false);
        explosionRocketParticles.SetLoop(false);
        popParticles.SetLoop(false);
        spawnParticles.SetLoop(false);
        demonDieParticles.SetLoop(false);
        telefragTargetParticles.SetLoop(false);
        attackRingParticles.SetLoop(false);
        specialHitParticles.SetLoop(false);
        lightBeamDeathParticles.SetLoop(false);
        specialGroundImpactParticles.SetLoop(false);
        characterTeleportParticles.SetLoop(false);
        raptureParticles.SetLoop(false);
        shockerParticles.SetLoop(false);
        bulletParryParticles.SetLoop(false);
        alertParticles.SetLoop(false);
        attackParticles.SetLoop(false);
        idleParticles.SetLoop(false);
        reloadParticles.SetLoop(false);
        stunParticles.SetLoop(false);
        dieIconParticles.SetLoop(false);
    }

    public void PrewarmParticlePool(ExploderPooledParticleType type, int count)
    {
        // A zero count returns before the template is looked up, so nothing is preloaded.
        if (count == 0)
        {
            return;
        }

        ObjectPool.Preload(GetParticlePoolable(type).gameObject, count);
    }

    public void ForcefieldEscapeParticles(Vector3 pos, Vector3 forward)
    {
        // The shared system is moved and aimed before emitting one particle, and the next call
        // moves it again.
        forcefieldEscapeParticles.transform.position = pos;
        forcefieldEscapeParticles.transform.forward = forward;
        forcefieldEscapeParticles.Emit(1);
    }

    public void ForcefieldEscapeParticlesDust(Vector3 pos, Vector3 forward)
    {
        forcefieldEscapeParticlesDust.transform.position = pos;
        forcefieldEscapeParticlesDust.transform.forward = forward;
        forcefieldEscapeParticlesDust.Emit(1);
    }

    public void Explode(Vector3 pos)
    {
        // A plain explosion spawns pooled smoke and sparks at the point, then applies shake and a
        // time stun relative to the player.
        SpawnParticlePoolable(smokeParticles.gameObject, pos);
        SpawnParticlePoolable(sparkParticles.gameObject, pos);

        Screenshake(pos);
        TimeStun(pos);
    }

    public void ExplodeBomb(Vector3 pos, float scale)
    {
        // Uses the tripwire explosion template, scaled uniformly. For example, scale 2 gives a
        // local scale of (2, 2, 2).
        ParticlePoolable explosion = SpawnParticlePoolable(explosionTripwireParticles.gameObject, pos);
        explosion.transform.localScale = Vector3.one * scale;

        Screenshake(pos);
        TimeStun(pos);
    }

    public void ExplodeRocket(Vector3 pos, float scale)
    {
        ParticlePoolable explosion = SpawnParticlePoolable(explosionRocketParticles.gameObject, pos);
        explosion.transform.localScale = Vector3.one * scale;

        Screenshake(pos);
        TimeStun(pos);
    }

    public void ExplodeFire(Vector3 pos, float scale)
    {
        ParticlePoolable explosion = SpawnParticlePoolable(explosionFireParticles.gameObject, pos);
        explosion.transform.localScale = Vector3.one * scale;

        Screenshake(pos);
        TimeStun(pos);
    }

    public void ExplodeTripwire(Vector3 pos, float scale)
    {
        ParticlePoolable explosion = SpawnParticlePoolable(explosionTripwireParticles.gameObject, pos);
        explosion.transform.localScale = Vector3.one * scale;

        Screenshake(pos);
        TimeStun(pos);
    }

    public void Rapture(Vector3 pos)
    {
        // Shakes the camera but, unlike the explosions, triggers no time stun.
        SpawnParticlePoolable(raptureParticles.gameObject, pos);

        Screenshake(pos);
    }

    public void TelefragTarget(Vector3 pos, float scale)
    {
        // Scales the shared telefrag system before emitting, and that scale stays for later calls
        // until it is set again.
        telefragTargetParticles.transform.position = pos;
        telefragTargetParticles.transform.localScale = Vector3.one * scale;
        telefragTargetParticles.Emit(1);
    }

    public void CharacterTeleport(Vector3 pos)
    {
        // Passes Quaternion.identity explicitly, so the template's own rotation is ignored; Spawn
        // does the same.
        SpawnParticlePoolable(characterTeleportParticles.gameObject, pos, Quaternion.identity);
    }

    private void Screenshake(Vector3 pos)
    {
        // Shake strength falls linearly from 5 at the explosion point to 0 at 7 units. Example: at
        // 3.5 units, 1 - 0.5 = 0.5 gives a strength of 2.5. At 10 units the value clamps to 0, yet
        // Shake is still called.
        float dist = Vector3.Distance(pos, RM.playerPosition);

        float strength = Mathf.Lerp(0, 5, 1f - Mathf.Clamp01(dist / 7f));

        RM.drifter.headBob.Shake(strength, true);
    }

    private void TimeStun(Vector3 pos)
    {
        // With the default of 15 units, an explosion 10 units away still calls DoTimeStun(.075f)
        // but adds no shake, because shake already reaches 0 at 7 units.
        if (Vector3.Distance(pos, RM.playerPosition) < minPlayerDistForTimeStun)
        {
            RM.time.DoTimeStun(.075f);
        }
    }

    public void SparkSmall(Vector3 pos)
    {
        // Moves the sparkParticles template itself and emits through its _particles, instead of
        // spawning a pooled copy as Explode does.
        sparkParticles.transform.position = pos;
        // Random.Range on floats returns a value from x to y, and the int cast truncates it. So a
        // range of (3, 6) emits 3 to 5 particles, and 6 only when the result is exactly 6.
        sparkParticles._particles.Emit((int)Random.Range(sparkParticlesSmallAmount.x, sparkParticlesSmallAmount.y));
    }

    public void Spark(Vector3 pos)
    {
        sparkParticles.transform.position = pos;
        sparkParticles._particles.Emit((int)Random.Range(sparkParticlesMediumAmount.x, sparkParticlesMediumAmount.y));
    }

    public void BulletParry(Vector3 pos)
    {
        SpawnParticlePoolable(bulletParryParticles.gameObject, pos);
    }

    public void AttackRing(Vector3 pos)
    {
        attackRingParticles.transform.position = pos;
        attackRingParticles.Emit(1);
    }

    public void SpecialHit(Vector3 pos)
    {
        SpawnParticlePoolable(specialHitParticles.gameObject, pos);
    }

    public void LightBeamDeath(Vector3 pos, Quaternion rotation)
    {
        SpawnParticlePoolable(lightBeamDeathParticles.gameObject, pos, rotation);
    }

    public void SpecialGroundImpact(Vector3 pos)
    {
        SpawnParticlePoolable(specialGroundImpactParticles.gameObject, pos);
    }

    public void SpawnIntro(Vector3 pos, float lifetime)
    {
        // SetLifetime runs after SpawnParticlePoolable's OnSpawn(Mathf.Infinity), so the caller's
        // lifetime is applied last.
        SpawnParticlePoolable(spawnIntroParticles.gameObject, pos).SetLifetime(lifetime);
    }

    public void Spawn(Vector3 pos)
    {
        SpawnParticlePoolable(spawnParticles.gameObject, pos, Quaternion.identity);
    }

    public void AIStateChange(Enemy.State state, Vector3 pos)
    {
        // Only Alerted and Attacking show an icon; every other state falls to default and emits
        // nothing.
        switch (state)
        {
            default:
                break;
            case Enemy.State.Alerted:
                alertParticles.transform.position = pos;
                alertParticles.Emit(1);
                break;
            case Enemy.State.Attacking:
                attackParticles.transform.position = pos;
                attackParticles.Emit(1);
                break;
        }
    }

    public void EnemyDieIcon(Vector3 pos)
    {
        dieIconParticles.transform.position = pos;
        dieIconParticles.Emit(1);
    }

    public void BulletImpact(Vector3 normal, Vector3 pos)
    {
        // LookRotation(normal) points the effect's forward axis along the surface normal, and a
        // medium spark burst is added at the same point.
        SpawnParticlePoolable(bulletImpactParticles.gameObject, pos, Quaternion.LookRotation(normal));
        Spark(pos);
    }

    /// <summary>
    /// Landing and Liftoff shake the camera but trigger no time stun.
    /// </summary>
    public void Landing(Vector3 pos)
    {
        SpawnParticlePoolable(landingParticles.gameObject, pos);
        Screenshake(pos);
    }

    public void BalloonPop(Vector3 pos)
    {
        SpawnParticlePoolable(popParticles.gameObject, pos);
    }

    public void Liftoff(Vector3 pos)
    {
        SpawnParticlePoolable(liftoffParticles.gameObject, pos);
        Screenshake(pos);
    }

    public void DemonDie(Vector3 pos)
    {
        SpawnParticlePoolable(demonDieParticles.gameObject, pos);
    }

    public void ShockerParticles(Vector3 pos)
    {
        SpawnParticlePoolable(shockerParticles.gameObject, pos);
    }

    public ParticlePoolable SpawnParticlePoolable(GameObject template, Vector3 position, Quaternion rotation)
    {
        // Every pooled effect starts through OnSpawn with Mathf.Infinity. Callers get the
        // component back so they can adjust scale or lifetime.
        GameObject go = ObjectPool.Spawn(template, position, rotation);
        ParticlePoolable particle = go.GetComponent<ParticlePoolable>();
        particle.OnSpawn(Mathf.Infinity);
        return particle;
    }

    public ParticlePoolable SpawnParticlePoolable(GameObject template, Vector3 position)
    {
        // Without a rotation argument, the spawned copy keeps whatever rotation the template has.
        return SpawnParticlePoolable(template, position, template.transform.rotation);
    }

    private ParticlePoolable GetParticlePoolable(ExploderPooledParticleType type)
    {
        // Covers all 21 enum members. The default case returns null only for a value cast from an
        // integer outside the enum.
        switch (type)
        {
            case ExploderPooledParticleType.Smoke:
                return smokeParticles;
            case ExploderPooledParticleType.Spark:
                return sparkParticles;
            case ExploderPooledParticleType.HitRing:
                return hitRingParticles;
            case ExploderPooledParticleType.SpecialHit:
                return specialHitParticles;
            case ExploderPooledParticleType.BulletImpact:
                return bulletImpactParticles;
            case ExploderPooledParticleType.Landing:
                return landingParticles;
            case ExploderPooledParticleType.LiftOff:
                return liftoffParticles;
            case ExploderPooledParticleType.Explosion:
                return explosionParticles;
            case ExploderPooledParticleType.ExplosionFire:
                return explosionFireParticles;
            case ExploderPooledParticleType.ExplosionTripwire:
                return explosionTripwireParticles;
            case ExploderPooledParticleType.ExplosionRocket:
                return explosionRocketParticles;
            case ExploderPooledParticleType.LightBeamDeath:
                return lightBeamDeathParticles;
            case ExploderPooledParticleType.SpecialGroundImpact:
                return specialGroundImpactParticles;
            case ExploderPooledParticleType.CharacterTeleport:
                return characterTeleportParticles;
            case ExploderPooledParticleType.Pop:
                return popParticles;
            case ExploderPooledParticleType.Spawn:
                return spawnParticles;
            case ExploderPooledParticleType.SpawnIntro:
                return spawnIntroParticles;
            case ExploderPooledParticleType.DemonDie:
                return demonDieParticles;
            case ExploderPooledParticleType.Rapture:
                return raptureParticles;
            case ExploderPooledParticleType.Shocker:
                return shockerParticles;
            case ExploderPooledParticleType.BulletParry:
                return bulletParryParticles;
            default:
                return null;
        }
    }
}
