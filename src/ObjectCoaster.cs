/*
 * Records a trail of this transform's recent positions and spaces follower objects along it. Each
 * FixedUpdate optionally moves to the boss, then records a trail point or resets the trail. It
 * then drops destroyed or dead followers, which sets the boss's speed multiplier. Finally it
 * chains crystal line goals and places each follower's anchor at a fraction of the way down the
 * trail. AddFollower attaches a FollowSpring that pulls the object toward that anchor.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectCoaster : MonoBehaviour
{
    public bool followBoss = false;

    List<Follower> _followers = new List<Follower>();
    /// <summary>
    /// Number of trail samples; index 0 holds the most recent position.
    /// </summary>
    const int PATH_POSITION_COUNT = 150;
    Vector3[] _pathPositions;
    /// <summary>
    /// Created lazily with every point at the origin, so the first FixedUpdate's distance from the
    /// origin decides between a full reset and a shift.
    /// </summary>
    Vector3[] PathPositions
    {
        get
        {
            if (_pathPositions == null)
            {
                _pathPositions = new Vector3[PATH_POSITION_COUNT];
                for (int i = 0; i < PATH_POSITION_COUNT; ++i)
                {
                    _pathPositions[i] = Vector3.zero;
                }
            }
            return _pathPositions;
        }
    }
    /// <summary>
    /// Minimum movement since the last sample before a new trail point is recorded.
    /// </summary>
    const float PATH_POSITION_DIST_INTERVAL = 0.01f;
    /// <summary>
    /// A jump larger than this refills the whole trail with the current position, so followers do
    /// not stretch across the gap.
    /// </summary>
    const float PATH_POSITION_RESET_INTERVAL = 20;
    /// <summary>
    /// Sets the spacing of follower anchors along the trail; AddFollower does not enforce it as a
    /// limit.
    /// </summary>
    public int maxFollowers = 10;

    public struct Follower
    {
        public GameObject followerObject;
        public FollowSpring followSpring;
        public Transform followAnchorTransform;
        public BreakableCrystal crystal;

        public Follower(GameObject newFollowerObject, FollowSpring newFollowSpring, Transform newFollowAnchorTransform)
        {
            followerObject = newFollowerObject;
            followSpring = newFollowSpring;
            followAnchorTransform = newFollowAnchorTransform;
            // crystal stays null when the object has no BreakableCrystal component.
            crystal = newFollowerObject.GetComponent<BreakableCrystal>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void FixedUpdate()
    {

        if (followBoss && RM.bossEncounter != null && RM.bossEncounter.Boss != null)
        {
            transform.position = RM.bossEncounter.Boss.transform.position;
        }

        //Add path points.
        float itemDist = Vector3.Distance(transform.position, PathPositions[0]);
        if (itemDist > PATH_POSITION_RESET_INTERVAL)
        {
            //Overwrite entire path
            for (int i = 0; i < PathPositions.Length; ++i)
            {
                PathPositions[i] = transform.position;
            }
        }
        else if(itemDist > PATH_POSITION_DIST_INTERVAL)
        {
            //Shift path
            Utils.ArrayShiftRight(PathPositions, 1);
            // Index 0 is rewritten with the current position after the shift, so lower indices
            // hold more recent points.
            PathPositions[0] = transform.position;
        }

        //Remove destroyed followers.
        for (int i=0; i < _followers.Count; ++i)
        {
            // --i below re-checks the element that moved into the removed slot.
            if(_followers[i].followerObject == null || _followers[i].crystal.GetIsAlive() == false)
            {
                _followers.RemoveAt(i);
                --i;

                //Increase boss speed.
                if (followBoss && RM.bossEncounter != null && RM.bossEncounter.Boss != null)
                {
                    // The multiplier is set to 2.5 on each removal, not multiplied further.
                    RM.bossEncounter.Boss.SetFlySpeedMultiplier(2.5f);
                }
            }
        }

        //Set Line Goals.
        for (int i=0; i <  _followers.Count; ++i)
        {
            if (_followers[i].crystal) 
            {
                // The first crystal links to the coaster itself; each later crystal links to the
                // follower ahead of it.
                if (i <= 0)
                {
                    //Set to first follower
                    _followers[i].crystal.SetLineGoal(transform);
                }
                else
                {
                    //Set to previous follower crystal
                    _followers[i].crystal.SetLineGoal(_followers[i-1].followerObject.transform);
                }
            }

            // Example: with maxFollowers = 10, follower 0 gets t = 1/11, giving index (int)(0.0909
            // * 149) = 13; follower 9 gets 10/11, giving index 135. Follower 10 and beyond clamp
            // to t = 1, so they share index 149.
            _followers[i].followAnchorTransform.position = GetPosition(((i+1) / (float)(maxFollowers + 1)));
        }
    }

    public void AddFollower(GameObject obj)
    {

        // The anchor is a new child of the coaster; the spring drags the follower toward it rather
        // than snapping.
        FollowSpring spring = obj.AddComponent<FollowSpring>();
        Transform anchor = new GameObject("Follower").transform;
        anchor.parent = transform;
        _followers.Add(new Follower(obj, spring, anchor));
        spring.transformToFollow = anchor;
        spring.spring.AngularFrequency = 4.0f;
        spring.spring.DampingRatio = 0.25f;
        spring.SetMaxSpringDistanceOverride(30.0f);
    }

    /// <summary>
    /// Maps t in [0, 1] to a trail index by truncation; out-of-range t is clamped first.
    /// </summary>
    Vector3 GetPosition(float t)
    {
        t = Mathf.Clamp01(t);
        int index = (int)(t * (PATH_POSITION_COUNT - 1));
        return PathPositions[index];
    }

    private void OnDrawGizmos()
    {
        for (int i = 0; i < PATH_POSITION_COUNT; ++i)
        {
            // Ray length shrinks with age, from 1 at index 0 to about 0.007 at index 149.
            Gizmos.DrawRay(PathPositions[i], Vector3.up * (1.0f - (i / (float)PATH_POSITION_COUNT)));
        }
    }
}
