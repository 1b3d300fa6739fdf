using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is used to call a projectile (prefab, rather than particle system attached to this thing) weapon
/// </summary>
public class ProjectileWeapon : EnemyWeapon
{
    public string projectilePath = "Projectiles/ProjectileBarnacle";

    public int preloadObjectPool;
    public ProjectileFireData fireData;

    /// <summary>
    /// timer used to trigger firing each basic delay
    /// </summary>
    private float _fireTimer;
    private bool _attacking;
    private int _projectileIndex;
    private GameObject projectilePrefab;

    private Vector3 _circularForward; //Used in circular firing patterns to rotate a circle outward from your position. Eg, a spiral.
    private Vector3 _circularUp;

    private ProjectileBase[] _currentProjectiles;
    public bool cancelProjectileBurstOnDamageableDestroy;
   
    public override void WeaponStart()
    {
        // Loaded once per weapon. The path is relative to a Resources folder.
        projectilePrefab = Resources.Load<GameObject>(projectilePath);
        if(preloadObjectPool > 0)
        {
            // preloadDict is static and shared by every ProjectileWeapon, so a path is preloaded
            // once while a weapon using it exists. OnDestroy clears the flag so the next weapon
            // preloads again.
            if (!preloadDict.ContainsKey(projectilePath) || (preloadDict.ContainsKey(projectilePath) && !preloadDict[projectilePath]))
            {
                if (!preloadDict.ContainsKey(projectilePath))
                {
                    preloadDict.Add(projectilePath, true);
                }
                else
                {
                    preloadDict[projectilePath] = true;
                }
                ObjectPool.Preload(projectilePrefab, preloadObjectPool);
            }
        }

        if (fireData.pattern == ProjectileFireData.ShotPattern.Circular)
        {
            // The circle's axes are captured once from the parent, so later parent rotation does
            // not turn the pattern.
            _circularForward = transform.parent.forward;
            _circularUp = transform.parent.up;
        }

        // One slot per shot, used to cancel the burst in TryDestroySiblingProjectiles.
        _currentProjectiles = new ProjectileBase[fireData.shotData.Length];
    }

    private void OnDestroy()
    {
        if(preloadDict.ContainsKey(projectilePath))
        {
            preloadDict[projectilePath] = false;
        }
    }

    public override void StartAttack()
    {
        base.StartAttack();
        _attacking = true;
        _fireTimer = 0f;
        _projectileIndex = 0;

        // Cleared so that a cancel only reaches projectiles from the current burst.
        for (int i = 0; i < _currentProjectiles.Length; i++)
        {
            _currentProjectiles[i] = null;
        }
    }
    
    public override void StopAttack()
    {
        // Base is not called, so IsAttacking stays true. Projectiles already fired are untouched.
        _attacking = false;
    }

    public override void WeaponUpdate()
    {
        base.WeaponUpdate();
        
        // Each shotData entry is compared with time since StartAttack minus delay, so the entries
        // are offsets from the burst start. With delay 0.5 and shotData {0, 0.1, 0.1}, shots fire
        // at 0.5, 0.6 and 0.6.
        if (_attacking && _projectileIndex < fireData.shotData.Length)
        {
            _projectilesPerFrame = 0;
            // Shots fire in order, and the first one not yet due blocks all later ones this step.
            // Because of that, i equals _projectileIndex whenever a shot fires.
            for (int i = _projectileIndex; i < fireData.shotData.Length; ++i)
            {
                // The cap counts loop iterations, whether or not a shot fired, so at most 60 shots
                // are considered per update.
                if (_projectilesPerFrame < PROJECTILES_PER_FRAME_MAX)
                {
                    if (_fireTimer >= fireData.delay + fireData.shotData[_projectileIndex])
                    {
                        if (fireData.pattern == ProjectileFireData.ShotPattern.Straight)
                        {
                            _currentProjectiles[i] = FireProjectile(transform.position,
                                Utils.AddNoiseOnAngle(-fireData.noiseAmount, fireData.noiseAmount) + transform.forward);
                        }
                        else if (fireData.pattern == ProjectileFireData.ShotPattern.Circular)
                        {
                            //Ie, if it's a spiral projectile that has, say, 18 physical shots, you divide the circle equally so that the pieces are periodic
                            //Eg 18 (eg projectile index 35) / 36 = 97.2 -> 97 etc. Basically just a circle.
                            float progress = (float) _projectileIndex / fireData.shotData.Length;
                            _currentProjectiles[i] = FireProjectile(transform.position, Quaternion.AngleAxis(progress * 360, _circularUp) * _circularForward); //This just times it by direction and 360 so we can have open/closed things
                        }
                        
                        _projectileIndex++;
                    }
                }

                _projectilesPerFrame++;
            }
            
            // The timer advances only while shots remain, so it stops once the burst is finished.
            _fireTimer += 1f * Time.deltaTime;
        }
    }
    const int PROJECTILES_PER_FRAME_MAX = 60;
    private int _projectilesPerFrame;

    public ProjectileBase FireProjectile(Vector3 position, Vector3 forward)
    {
        ProjectileBase p = ProjectileBase.CreateProjectile(projectilePrefab, position, forward, this);
        AudioController.Play(SFX_FIRE, transform.position, null);
        // The ignore list is applied only when it holds at least one collider.
        if (_collidersToIgnore != null && _collidersToIgnore.Length > 0)
        {
            p.SetCollidersToIgnore(_collidersToIgnore);
        }
        return p;
    }


    /// <summary>
    /// Static, so it lives for the whole app domain, not per scene.
    /// </summary>
    public static Dictionary<string, bool> preloadDict = new Dictionary<string, bool>();

    /// <summary>
    /// Does nothing unless cancelProjectileBurstOnDamageableDestroy is set.
    /// </summary>
    public void TryDestroySiblingProjectiles(ProjectileBase projectile)
    {
        if (!cancelProjectileBurstOnDamageableDestroy)
        {
            return;
        }

        for (int i = 0; i < _currentProjectiles.Length; i++)
        {
            if (_currentProjectiles[i] != null)
            {
                // Hits each tracked projectile with its own current health so that it is
                // destroyed.
                _currentProjectiles[i].OnHit(_currentProjectiles[i].transform.position, _currentProjectiles[i].CurrentHealth);
            }
        }
        
        _isAttacking = false;
        _fireTimer = 0;
        // int.MaxValue makes WeaponUpdate's index check fail until the next StartAttack resets it.
        _projectileIndex = int.MaxValue;
    }
}

/// <summary>
/// This class holds the data required to tell a projectile weapon how to shoot stuff.
/// </summary>
[System.Serializable]
public class ProjectileFireData
{
    /// <summary>
    /// This stores the array of floats that holds time delay information between subsequent shots
    /// </summary>
    public float[] shotData;

    /// <summary>
    /// This is an amount of noise that is used to spread shots out a small stochastic bit to make shotgun patterns fire differently
    /// </summary>
    public float noiseAmount;

    //Put all the enums here.
    public enum ShotPattern{
        /// <summary>
        /// Serialized as integers, so reordering these values changes what existing assets mean.
        /// </summary>
        Straight,
        Circular,
    }

    /// <summary>
    /// Initial delay before firing
    /// </summary>
    public float delay;

    /// <summary>
    /// Shotgun, straight, etc
    /// </summary>
    public ShotPattern pattern;
}
