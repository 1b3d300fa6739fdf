/*
 * Enemy that moves by hopping between waypoints of a node network handed in through
 * SetNodeNetwork. Entering the attacking state makes it jump toward the free waypoint nearest its
 * target, and entering reloading makes it jump to the free waypoint farthest from it, both limited
 * to jumpRadius around the jumper. Jump claims the chosen waypoint, then JumpRoutine carries the
 * transform along a straight line lifted by jumpCurve over jumpTime seconds and arms
 * jumpDelayTimer on landing. EnemyStart must run before any jump, because _height, half the
 * capsule height, offsets landing points, liftoff and landing effects, and dropped cards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EnemyJumper : Enemy
{
    /// <summary>
    /// Aggro picks the node nearest the target, Defense the free node farthest from it, and Random
    /// flips a coin between those two.
    /// </summary>
    public enum JumpType
    {
        Aggro,
        Defense,
        Random,
    }

    [Header("Jumper")]
    public float jumpRadius;
    public float jumpHeight;

    public float jumpTime;
    private float jumpTimer;

    public float jumpDelayTime;
    private float jumpDelayTimer;

    public AnimationCurve jumpCurve;
    /// <summary>
    /// Set only by SetNodeNetwork; FindNode reads its Length without a null check, so it has to be
    /// assigned before the first jump.
    /// </summary>
    private EnemyWaypoint[] nodeNetwork;

    private bool canJump = true;
    /// <summary>
    /// Waypoint this jumper holds; FindNode releases it before searching, Jump registers the new
    /// one, and DropCard uses it as the card's landing spot.
    /// </summary>
    private EnemyWaypoint currentWaypoint;

    public float cardPickupFallTime = 0.5f;

    private float _height;

    public override bool IsStatic
    {
        get
        {
            return _isStatic;
        }
        set
        {
            if (_isStatic != value)
            {
                _isStatic = value;
                TargetPoint tp = GetComponent<TargetPoint>();
                if (tp != null)
                {
                    tp.IsStatic = false;
                }
            }
        }
    }

    public override void EnemyStart()
    {
        // Half the capsule height, the offset between the transform's position and the ground
        // below it; a capsule of height 4 gives 2.
        _height = GetComponent<CapsuleCollider>().height / 2.0f;
    }

    public void SetNodeNetwork(EnemyWaypoint[] nodes)
    {
        nodeNetwork = nodes;
    }

    public override void OnSetReloading()
    {
        // Reloading is answered with a retreat, picking the free node farthest from the target.
        if (canJump)
        {
            Jump(JumpType.Defense);
        }
    }

    public override void OnSetAttacking()
    {
        base.OnSetAttacking();
        if (canJump)
        {
            Jump(JumpType.Aggro);
        }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed timestep, so this counts
        // down in real seconds.
        jumpDelayTimer -= 1f * Time.deltaTime;
        if (jumpDelayTimer <= 0f)
        {
            canJump = true;
        }
    }

    /// <summary>
    /// The current waypoint is released first, so it can be picked again if free, and if nothing
    /// else qualifies it is returned as the fallback for Jump to claim again.
    /// </summary>
    public EnemyWaypoint FindNode(JumpType type, Transform target)
    {
        if (currentWaypoint)
        {
            currentWaypoint.LeaveNode();
        }

        float closestNodeDist = Mathf.Infinity;
        EnemyWaypoint closestNode = null;

        // Despite its name this tracks the farthest free candidate; starting at 0 lets any node at
        // a positive distance win.
        float averageNodeDist = 0f;
        EnemyWaypoint averageNode = null;

        for (int i = 0; i < nodeNetwork.Length; i++)
        {
            // With no target, distances are measured from the jumper itself, so "closest" becomes
            // the node nearest the jumper.
            float distToTarget = Vector3.Distance(nodeNetwork[i].transform.position, target != null ? target.position : transform.position);
            // Only free nodes within jumpRadius of the jumper count; with candidates 3 and 9 units
            // from the target, Aggro takes the 3-unit node and Defense the 9-unit one.
            if (Vector3.Distance(transform.position, nodeNetwork[i].transform.position) < jumpRadius)
            {
                if (distToTarget < closestNodeDist && !nodeNetwork[i].HasOccupant())
                {
                    closestNodeDist = distToTarget;
                    closestNode = nodeNetwork[i];
                }
                if (distToTarget > averageNodeDist && !nodeNetwork[i].HasOccupant())
                {
                    averageNodeDist = distToTarget;
                    averageNode = nodeNetwork[i];
                }
            }
        }
        EnemyWaypoint selectedNode;

        if (type == JumpType.Aggro)
        {
            selectedNode = closestNode;
        }
        else if (type == JumpType.Defense)
        {
            selectedNode = averageNode;
        }
        else
        {
            // The integer overload of Random.Range excludes the upper bound, so this is 0 or 1, an
            // even coin flip.
            int change = UnityEngine.Random.Range(0, 2);
            if (change >= 1)
            {
                selectedNode = closestNode;
            }
            else
            {
                selectedNode = averageNode;
            }
        }

        if (selectedNode != null)
        {
            return selectedNode;
        }

        // Fallback when no node qualifies; on a jumper that has never jumped this is null, and
        // Jump then skips the move.
        return currentWaypoint;
    }

    private void Jump(JumpType type)
    {
        // Cleared before anything else so repeated state hooks don't start a second jump; the
        // animation trigger fires even if no node is found below.
        canJump = false;
        if (GetAnimator() != null)
        {
            GetAnimator().SetTrigger("JUMP");
        }

        EnemyWaypoint nextNode;

        if (attackTarget)
        {
            nextNode = FindNode(type, attackTarget);
        }
        else
        {
            nextNode = FindNode(JumpType.Random, attackTarget);
        }

        if (nextNode != null)
        {
            // Registering before the flight makes other jumpers' FindNode skip this node while
            // this one is still in the air.
            nextNode.RegisterOccupant(this);
            currentWaypoint = nextNode;
            StartCoroutine(JumpRoutine(nextNode.transform.position));
        }
    }
  
    /// <summary>
    /// Each frame t = 1 - jumpTimer / jumpTime rises from 0 toward 1; position is the lerp between
    /// start and landing plus jumpCurve(t) * jumpHeight on y. With jumpTime 1 and 0.5 s left, t is
    /// 0.5, and a curve value of 1 with jumpHeight 3 puts the enemy 3 units above the midpoint of
    /// the line.
    /// </summary>
    private IEnumerator JumpRoutine(Vector3 landingPos)
    {
        jumpTimer = jumpTime;
        // Landing point is raised by _height so the capsule's centre, not its base, ends on the
        // waypoint.
        landingPos += Vector3.up * _height;     // this should be updated in the animation control script

        Vector3 origPos = transform.position;
        Vector3 po = Vector3.zero;

        // Liftoff effect is placed at the jumper's feet, _height below its centre.
        RM.exploder.Liftoff(transform.position - Vector3.up * _height);

        while (jumpTimer > 0f)
        {
            po = Vector3.Lerp(origPos, landingPos, 1 - (jumpTimer / jumpTime));
            po.y += jumpCurve.Evaluate((1 - (jumpTimer / jumpTime))) * jumpHeight;
            transform.position = po;
            jumpTimer -= 1f * Time.deltaTime;
            yield return null;
        }
        // The last loop frame stops short of t = 1, so the final position is set exactly.
        transform.position = landingPos;

        RM.exploder.Landing(transform.position - Vector3.up * _height + Vector3.up * Enemy.ANIMATION_SPEED_VARIABILITY);   // Prevent a AoE radius hazard from constantly jumping on this enemy's landing pad

        // FixedUpdate counts this down and sets canJump again once it reaches zero or below.
        jumpDelayTimer = jumpDelayTime;
        if (GetAnimator() != null)
        {
            // Clears any HIT trigger set during the flight so it doesn't fire after landing.
            GetAnimator().ResetTrigger("HIT");
        }
    }

    public override void DrawGizmosSelected()
    {
        base.DrawGizmosSelected();
    }

    /// <summary>
    /// The card spawns at the jumper's centre and is eased onto its current waypoint, _height above
    /// it, over cardPickupFallTime seconds; without a waypoint it only logs and the card stays
    /// where it spawned.
    /// </summary>
    public override void DropCard(bool autoPickup = false)
    {
        CardPickup pickup;
        if (dropsCard != null)
        {
            if (CardPickup.Spawn(dropsCard, transform.position, out pickup, dropsCardCollectAction, autoPickup))
            {
                if (currentWaypoint != null)
                {
                    TorvaBexEasing.EasePositionTo(pickup.transform, currentWaypoint.transform.position + Vector3.up * _height, cardPickupFallTime);
                }
                else
                {
                    Debug.LogWarning("Jumpers card drop is null?");
                }
            }
        }
    }
}
