/*
 * An enemy that runs ChasePath legs. Run sets Running and flies for chasePathTime; when the flying
 * timer ends, UpdateFlying calls Wait. Wait moves it to the wait point and starts a chaseWaitTime
 * countdown. While Waiting, a hit or the player entering the radius sets ReadyToRun, and the
 * countdown going below zero sets OutranPlayer. Run must come first, because the rest reads
 * _currentChasePath.
 */
using UnityEngine;

public class EnemyChaser : Enemy
{
    public enum ChaseState
    {
        None,
        /// <summary>
        /// Same value as None.
        /// </summary>
        Deactivated = None,
        Waiting,
        Running,
        OutranPlayer,
        ReadyToRun
    }

    private ChaseState _currentChaseState;
    
    private float _waitTimer;

    private ChasePath _currentChasePath;

    private const float FLYING_AVATAR_LOOKAHEAD = 0.1f;
    private const float FLYING_AVATAR_NOISE_AMOUNT = 2f;
    private const float FLYING_AVATAR_NOISE_SPEED = 4f;

    public ChaseState GetCurrentChaseState()
    {
        return _currentChaseState;
    }

    public override void EnemyStart()
    {
        maxHealth = int.MaxValue;

        base.EnemyStart();
    }

    public float GetWaitTimerValue()
    {
        // Goes from 1 at the start of the wait toward 0; it needs a path from Run.
        return _waitTimer / _currentChasePath.chaseWaitTime;
    }

    public override void EnemyUpdate()
    {
        base.EnemyUpdate();

        switch (_currentChaseState)
        {
            case ChaseState.Waiting:
                // Outran is set only after the timer drops below zero. With chaseWaitTime 5, that
                // takes about 5 seconds.
                if (_waitTimer >= 0)
                {
                    _waitTimer -= 1 * Time.deltaTime;

                    if (_currentChasePath.GetIsPositionWithinWaitRadius(RM.playerPosition))
                    {
                        _currentChaseState = ChaseState.ReadyToRun;
                        Debug.Log("Player got within Wait radius");
                    }
                } else
                {
                    Debug.Log("Chaser outran the player");
                    _currentChaseState = ChaseState.OutranPlayer;
                }
                break;
            default:
                break;
        }
    }

    public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
    {
        if(_currentChaseState == ChaseState.Waiting)
        {
            _currentChaseState = ChaseState.ReadyToRun;
        }

        return base.OnHit(hitPosition, damage, damageSource);
    }

    public void Wait()
    {
        _currentChaseState = ChaseState.Waiting;

        //set position and such
        transform.position = _currentChasePath.GetWaitPosition();
        PlaceOnGround();
        // Grounds the chaser at the wait point, no longer flying, in the Alerted state.
        OnSetFlying(false);
        SetState(State.Alerted);
        _waitTimer = _currentChasePath.chaseWaitTime;
    }

    public void Run(ChasePath path)
    {
        _currentChaseState = ChaseState.Running;
        _currentChasePath = path;

        //follow path
        flyingLength = path.chasePathTime;
        SetState(State.Flying);
    }

    public override void UpdateFlying()
    {
        // Used as the spline parameter; the leg ends, calling Wait, once StateTimer is zero or
        // below.
        float path = StateTimer / flyingLength;
        if (StateTimer <= 0)
        {

            Wait();
            return;
        }

        if (flyingAvatar != null)
        {
            Vector3 point = _currentChasePath.GetPositionAtParam(path);
            // Adds Perlin noise to the path point so the avatar wobbles around it.
            point += Utils.GetPerlinNoiseVector3Abs(Time.time * FLYING_AVATAR_NOISE_SPEED, FLYING_AVATAR_LOOKAHEAD) * FLYING_AVATAR_NOISE_AMOUNT;

            flyingAvatar.transform.position = point;
            // Faces the path point 0.1 further in parameter, with the sign flipped for reversed
            // splines and clamped to the range 0 to 1.
            flyingAvatar.transform.LookAt(_currentChasePath.GetPositionAtParam(Mathf.Clamp01(path + (_currentChasePath.splineIsReversed ? -FLYING_AVATAR_LOOKAHEAD : FLYING_AVATAR_LOOKAHEAD))));
        }
    }
}
