/*
 * Each LateUpdate, moves this object to a spring-smoothed copy of the target's position. When it
 * trails by more than the limit, it snaps and zeroes the spring velocity.
 */
using UnityEngine;

public class FollowSpring : MonoBehaviour
{
	public Transform transformToFollow;

	public SpringVector3 spring = new SpringVector3(50, 1.2f, false);
	public bool followRotation = false;

	const float SPRING_MAX_DISTANCE = 15.0f;
	float SPRING_MAX_DISTANCE_OVERRIDE = -1.0f;

	void Start()
	{
		// Starting the spring at the target avoids an initial swoop from the origin.
		spring.CurrentPos = transformToFollow.position;
	}
	
	void LateUpdate()
	{
		spring.TargetValue = transformToFollow.position;
		spring.Update();
        transform.position = spring.CurrentPos;
		if (followRotation) {
			transform.rotation = transformToFollow.rotation;
		}

		// The limit is 15 unless a positive override was set; any override of zero or less
		// restores 15.
		if (Vector3.Distance(spring.TargetValue, spring.CurrentPos) > (SPRING_MAX_DISTANCE_OVERRIDE > 0 ? SPRING_MAX_DISTANCE_OVERRIDE : SPRING_MAX_DISTANCE)) {
			spring.CurrentPos = spring.TargetValue;
			spring.CurrentVelocity = Vector3.zero;
            transform.position = spring.CurrentPos;
		}
	}

	public void SetMaxSpringDistanceOverride(float newOverride) {
		SPRING_MAX_DISTANCE_OVERRIDE = newOverride;
	}
}
