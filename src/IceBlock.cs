/*
 * Breakable ice shell used to freeze an enemy. SetupEnemy sizes the block and stores callbacks for
 * melting and breaking. SetState switches between Hidden, Frozen, Melted and Broken, toggling the
 * collider and model and running those callbacks. OnUpdate counts the melt timer down while
 * Frozen. Setup runs lazily from either Start or SetState, so SetState can be called before Start.
 */
using UnityEngine;
using Unity.Mathematics;

public class IceBlock : Breakable
{
    public Transform iceModelHolder;
    public Transform iceModelTransform;
    /// <summary>
    /// Damage dealt to the frozen enemy when its ice breaks.
    /// </summary>
    const int ICE_BREAK_DAMAGE = 999;
    /// <summary>
    /// Fixed damage that replaces whatever a bomb hit reports.
    /// </summary>
    const int BOMB_DAMAGE = 100;
    /// <summary>
    /// Scale applied to the model holder on freezing; it stays 1 unless SetupEnemy sets it.
    /// </summary>
    float _blockSize = 1.0f;

    Collider _collider;

    System.Action _onBreakAction;
    System.Action _onMeltAction;

    /// <summary>
    /// Melt duration in seconds, defaulting to 1 unless SetupEnemy sets it.
    /// </summary>
    float _meltTimerMax = 1.0f;
    float _meltTimer;

    bool _setup;

    IceBlockState _currentState;

    public enum IceBlockState
    {
        Hidden,
        Frozen,
        Melted,
        Broken,
    }

    // Start is called before the first frame update
    void Start()
    {
        // Start only hides the block if nothing has set it up yet, so a block already frozen by
        // SetState is not reset here.
        if (!_setup)
        {
            Setup();
            SetState(IceBlockState.Hidden, true);
        }
    }

    public override void Setup()
    {
        base.Setup();
        // The collider lives on the model holder, and the states toggle it.
        _collider = iceModelHolder.gameObject.GetComponent<Collider>();
        _setup = true;
    }

    public void SetupEnemy(Enemy myEnemy)
    {
        _blockSize = myEnemy.GetIceBlockSize();
        // On break the enemy is first set to Idle, then hit upward with ICE_BREAK_DAMAGE.
        _onBreakAction = () => {
            myEnemy.SetState(Enemy.State.Idle);
            myEnemy.OnHit(Vector3.up, ICE_BREAK_DAMAGE);
        };
        _onMeltAction = () => {
            myEnemy.OnUnFrozen();
        };
        transform.position = myEnemy.transform.position;
        // The enemy's freeze length becomes the melt duration, applied each time the block enters
        // Frozen.
        _meltTimerMax = myEnemy.GetFreezeLength();
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        if(_currentState == IceBlockState.Frozen)
        {
            // Example: with a freeze length of 3, the timer starts at 3 and reaches 0 after 3
            // seconds of OnUpdate calls; the block then melts.
            _meltTimer -= 1.0f * deltaTime;
            if(_meltTimer <= 0.0f)
            {
                // Passing force as false makes the melt play its shrink animation.
                SetState(IceBlockState.Melted, false);
            }
        }
    }

    public void SetState(IceBlockState s, bool force = false)
    {
        if (!_setup)
        {
            Setup();
        }

        _currentState = s;
        switch (s)
        {
            case IceBlockState.Hidden:
                _collider.enabled = false;
                iceModelTransform.gameObject.SetActive(false);
                break;

            case IceBlockState.Frozen:
                _collider.enabled = true;
                // The holder takes the enemy-specific size; the model itself pops in with an
                // elastic ease over 0.25 s unless force is set.
                iceModelHolder.localScale = Vector3.one * _blockSize;
                iceModelTransform.gameObject.SetActive(true);

                if (force)
                {
                    iceModelTransform.localScale = Vector3.one;
                }
                else
                {
                    iceModelTransform.localScale = Vector3.zero;
                    TorvaBexEasing.EaseLocalScaleTo(iceModelTransform, Vector3.one, 0.25f, TorvaBexEasing.EaseType.EaseOutElastic);
                }

                // Re-entering Frozen always restarts the full melt duration.
                _meltTimer = _meltTimerMax;

                break;

            case IceBlockState.Melted:

                _collider.enabled = false;

                if (force)
                {
                    iceModelTransform.gameObject.SetActive(false);
                }
                else
                {
                    // After a 0.5 s shrink, the model is hidden and the block moves to Hidden. The
                    // melt callback below runs immediately, not after the shrink.
                    TorvaBexEasing.EaseLocalScaleTo(iceModelTransform, Vector3.zero, 0.5f, TorvaBexEasing.EaseType.EaseInOutQuad, () => {
                        iceModelTransform.gameObject.SetActive(false);
                        SetState(IceBlockState.Hidden, false);
                    });
                }

                if(_onMeltAction != null)
                {
                    _onMeltAction();
                }

                break;

            // Breaking skips any animation and hides the model at once before releasing the enemy.
            case IceBlockState.Broken:
                _collider.enabled = false;
                iceModelTransform.gameObject.SetActive(false);
                if(_onBreakAction != null)
                {
                    _onBreakAction();
                }
                break;

            default:
                break;
        }
    }

    public override void OnHitBomb(Vector3 direction, int damage)
    {
        base.OnHitBomb(direction, BOMB_DAMAGE);
    }

    public override void Die(DamageSource damageSource = DamageSource.Unknown)
    {

        // Broken is set before base.Die, so the enemy's break callback runs first.
        SetState(IceBlockState.Broken, false);

        base.Die(damageSource);
    }

}
