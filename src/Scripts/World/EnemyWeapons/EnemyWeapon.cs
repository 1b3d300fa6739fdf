using UnityEngine;

/// <summary>
/// Weapon that's meant for a boss to use. All bosses should inherit from this.
/// </summary>
public class EnemyWeapon : MonoBehaviour, IManagedFixedUpdateBehaviour
{
    public const string SFX_FIRE = "ENEMY_FIRE";
    public EnemyBossAnimator.Animation bossAnimation; //This enum is used to pretend this is a frankenstien-ish of the boss's animation like aggro or whatever, plus their weapon component (only supports one for now).
    public Animator _weaponAnimator;
    public EnemyAnimationController _weaponAnimation;

    public GameObject weaponHolder; //This is just for cosmetics. Hold your weapon model etc in this subsection so we can disable it if we wanna when dead.
    public Transform reloadSpot; //The position the pico arm (the thing this script is on) will attempt to go to.
    
    public float holdDist;
    public Vector3 holdOffset; //Where relative to the center of the boss the position will be held.
    public SpringVector3 weaponSpring;
    public SpringVector3 weaponRotSpring;
    private Quaternion targetRot;

    public string weaponID = "";
    public int weaponDamage = 1;

    public float attackLength = 2f;
    public float reloadLength = 4f;
    
    public LineOfSight lineOfSightSetting;
    /// <summary>
    /// A negative value means no override. Both override distances are drawn only when they are
    /// zero or more.
    /// </summary>
    public float overrideAlertDist = -1;
    public float overrideLoseTargetDistance = -1;
    public bool overrideLineOfSight = true;

    private Material[] mats;
    private bool _hasWeaponHolder;
    private bool _hasReloadSpot;
    public bool trackTarget = true;

    public Collider[] _collidersToIgnore;

    protected bool _isAttacking;
    [HideInInspector]public bool _reloading;

    public enum LineOfSight
    {
        UseEnemySetting = 0,
        /// <summary>
        /// An alias of UseEnemySetting with the same value 0, so the two cannot be told apart.
        /// </summary>
        FollowDefault = UseEnemySetting,
        OverrideRequireLineOfSight = 10,
        OverrideDoesNotRequireLineOfSight = 20
    }

    // Start is called before the first frame update
    void Start()
    {
        // The subclass hook runs before the holder and reload-spot caches are filled, so overrides
        // cannot rely on mats or _hasReloadSpot.
        WeaponStart();
        _hasWeaponHolder = weaponHolder != null;
        if (_hasWeaponHolder)
        {
            Renderer[] rends = weaponHolder.GetComponentsInChildren<Renderer>();
            mats = new Material[rends.Length];
            for (int i = 0; i < rends.Length; i++)
            {
                // Renderer.material returns a per-renderer instance, so fading this weapon does
                // not change the shared material.
                mats[i] = rends[i].material;
            }
        }
        
        _hasReloadSpot = reloadSpot != null;
        if (_hasReloadSpot)
        {
            weaponSpring.TargetValue = reloadSpot.position;
            // Snaps the current position to the target so the spring does not travel from its
            // default position on the first update.
            weaponSpring.CurrentPos = weaponSpring.TargetValue;
            targetRot = reloadSpot.rotation;
        }
    }

    public virtual void WeaponStart()
    {
        
    }

    public bool IsAttacking => _isAttacking;

    public virtual void StartAttack()
    {
        _reloading = false;
        _isAttacking = true;
        
        // The animation controller takes priority, and the Animator trigger is used only when
        // there is none.
        if (_weaponAnimation)
        {
            _weaponAnimation.Attack();
        }
        else if (_weaponAnimator)
        {
            _weaponAnimator.SetTrigger("ATTACK");
        }
    }
    
    public virtual void StopAttack()
    {
        _reloading = false;
        _isAttacking = false;
    }

    protected virtual void OnEnable()
    {
        // OnFixedUpdate is driven only while this component is enabled.
        UpdateManager.SubscribeToFixedUpdate(this);
    }

    protected virtual void OnDisable()
    {
        UpdateManager.UnsubscribeFromFixedUpdate(this);
    }

    public void OnFixedUpdate(float fixedDeltaTime)
    {
        WeaponUpdate();
    }

    public virtual void WeaponUpdate()
    {
        // While the holder is hidden, neither position nor rotation is updated.
        if (_hasWeaponHolder && weaponHolder.activeInHierarchy)
        {
            weaponSpring.Update();
            transform.position = weaponSpring.CurrentPos;
            // The blend factor is 30 × deltaTime. At 0.02 s that closes 60% of the remaining angle
            // per step.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, 30 * Time.deltaTime);
        }
    }

    public void TrackTarget(Transform target)
    {
        if (trackTarget)
        {
            // Aims from the hold centre (parent plus holdOffset) at the target, offset by the
            // camera's local position and lowered 0.3. The spring target lies holdDist along that
            // direction, e.g. 2 units away for holdDist 2.
            Vector3 spot = ((target.position + RM.mechController.playerCamera.transform.localPosition + (Vector3.up * -.3f)) -
                            (transform.parent.position + holdOffset)).normalized;
            targetRot = Quaternion.LookRotation(spot, Vector3.up);
            spot *= holdDist;
            spot += transform.parent.position + holdOffset;
            weaponSpring.TargetValue = spot;
        }
        else
        {
            Idle();
        }
    }

    public virtual void SetVisible(bool visible)
    {
        if (_hasWeaponHolder)
        {
            weaponHolder.SetActive(visible);

            // On becoming visible, the weapon jumps to the reload spot instead of springing there
            // from wherever it was hidden.
            if (visible && _hasReloadSpot)
            {
                weaponSpring.TargetValue = reloadSpot.position;
                weaponSpring.CurrentPos = weaponSpring.TargetValue;
                targetRot = reloadSpot.rotation;
            }
        }

    }

    public virtual void Idle()
    {
        if (_hasReloadSpot)
        {
            weaponSpring.TargetValue = reloadSpot.position;
            targetRot = reloadSpot.rotation;
        }
        _reloading = false;
    }

    public virtual void Reload()
    {
        // The ATTACK trigger is cleared only on the first Reload of a cycle. Repeated calls just
        // keep steering toward the reload spot.
        if (!_reloading)
        {
            if (_weaponAnimator)
            {
                _weaponAnimator.ResetTrigger("ATTACK");
            }
            _reloading = true;
        }

        if (_hasReloadSpot)
        {
            weaponSpring.TargetValue = reloadSpot.position;
            targetRot = reloadSpot.rotation;
        }
    }

    public void OnDie()
    {
        StopAttack();
        StartCoroutine(DieRoutine());
        Collider c = gameObject.GetComponent<Collider>();
        if (c != null) { c.enabled = false; } //We do this so the weapon can't block player shots. Never enable this component again, as the collider is gone at this point.
        _reloading = false;
    }
    
    const float DIE_TIME = .4f;
    System.Collections.IEnumerator DieRoutine()
    {
        
        //Dissolve the lil' weapony
        for (float timer = 0; timer <= DIE_TIME; timer += 1f * Time.deltaTime)
        {
            if (mats != null)
            {
                for (int i = 0; i < mats.Length; i++)
                {
                    mats[i].SetFloat("_Opacity", TorvaBexEasing.EaseOutExpo(1, 0, timer / DIE_TIME));
                }
            }
            yield return null;
        }

        if (mats != null)
        {
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i].SetFloat("_Opacity", 0);
            }
        }
    }

    public void SetCollidersToIgnore(Collider[] newCollidersToIgnore)
    {
        _collidersToIgnore = newCollidersToIgnore;
    }

    public virtual void OnDrawGizmosSelected()
    {
        if (overrideAlertDist >= 0)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position, overrideAlertDist);
        }
        
        if (overrideLoseTargetDistance >= 0)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, overrideLoseTargetDistance);
        }
    }
}
