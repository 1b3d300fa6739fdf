/*
 * Moves values toward targets with a damped spring that is solved exactly for each step.
 * SpringFloat and SpringVector3 each keep a target, a current value, a velocity and their tuning.
 * Each Update call advances that state by one frame of scaled or unscaled time through
 * Spring.CalcDampedSimpleHarmonicMotion. Spring runs the same solve per axis on a Rigidbody and
 * writes back only the velocity, so physics moves the position. The static CalcSpring overloads
 * are simpler explicit-step approximations that take their whole state as arguments.
 */
using UnityEngine;

/// <summary>
/// Serializable so the inspector can edit its fields. Velocity carries over between Update calls,
/// so the spring only moves while something calls Update every frame.
/// </summary>
[System.Serializable]
public class SpringFloat
{
	public float TargetValue;
	public float CurrentValue;
	public float CurrentVelocity;
	/// <summary>
	/// When true, the spring steps by unscaled delta time, so it keeps settling while
	/// Time.timeScale is 0.
	/// </summary>
	public bool useUnscaledTime;

	/// <summary>
	/// Angular frequency is in radians per second. A damping ratio of 1 settles fastest without
	/// overshoot, below 1 it overshoots and oscillates, and above 1 it creeps in more slowly.
	/// </summary>
	public float AngularFrequency = 10;
	public float DampingRatio = 1;
	
	public SpringFloat()
	{
		// Empty constructor for inspector settings.
	}
	
	public SpringFloat(float angularFrequency, float dampingRatio = 1, bool unscaledTime = false)
	{
		AngularFrequency = angularFrequency;
		DampingRatio = dampingRatio;
		useUnscaledTime = unscaledTime;
	}
	
	public SpringFloat(float angularFrequency, float dampingRatio, float targetValue, float currentValue, bool unscaledTime = false)
	{
		AngularFrequency = angularFrequency;
		DampingRatio = dampingRatio;
		TargetValue = targetValue;
		CurrentValue = currentValue;
		useUnscaledTime = unscaledTime;
	}
	
	public void Update()
	{
		float deltaTime = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
		Spring.CalcDampedSimpleHarmonicMotion(CurrentValue, CurrentVelocity, TargetValue, deltaTime, AngularFrequency, DampingRatio, out CurrentValue, out CurrentVelocity);
	}

	/// <summary>
	/// Snaps both the value and the target with zero velocity, so the next Update leaves the spring
	/// at rest instead of springing from the old position.
	/// </summary>
	public void ForceFloat(float newValue)
	{
		TargetValue = newValue;
		CurrentValue = newValue;
		CurrentVelocity = 0;
	}
}

/// <summary>
/// Vector3 counterpart of SpringFloat. All three axes share one frequency and damping ratio.
/// </summary>
[System.Serializable]
public class SpringVector3
{
	public Vector3 TargetValue;
	public Vector3 CurrentPos;
	public Vector3 CurrentVelocity;
	public bool useUnscaledTime;

	public float AngularFrequency = 10;
	public float DampingRatio = 1;
	
	public SpringVector3()
	{
		// Empty constructor for inspector settings.
	}
	
	public SpringVector3(float angularFrequency, float dampingRatio, bool unscaledTime = false)
	{
		AngularFrequency = angularFrequency;
		DampingRatio = dampingRatio;
		useUnscaledTime = unscaledTime;
	}
	
	public SpringVector3(float angularFrequency, float dampingRatio, Vector3 targetValue, Vector3 currentPos, bool unscaledTime = false)
	{
		AngularFrequency = angularFrequency;
		DampingRatio = dampingRatio;
		TargetValue = targetValue;
		CurrentPos = currentPos;
		useUnscaledTime = unscaledTime;
	}
	
	public void Update()
	{
		float deltaTime = Time.deltaTime;
		if (useUnscaledTime)
		{
			deltaTime = Time.unscaledDeltaTime;
		}
		Spring.CalcDampedSimpleHarmonicMotion(CurrentPos, CurrentVelocity, TargetValue, deltaTime, AngularFrequency, DampingRatio, out CurrentPos, out CurrentVelocity);
	}

	public void ForcePosition(Vector3 newPos)
	{
		TargetValue = newPos;
		CurrentPos = newPos;
		CurrentVelocity = Vector3.zero;
	}
}
	
/// <summary>
/// Drives a Rigidbody toward springPos by replacing its velocity each call. body must be assigned
/// before the parameterless UpdateSpring runs.
/// </summary>
public class Spring
{
	public Vector3 springPos;	
	public Rigidbody body;
	/// <summary>
	/// Velocity from the last UpdateSpring call, kept whether or not it was applied to the body.
	/// </summary>
	private Vector3 currentVelocity;

	public float AngularFrequency = 10;
	public float DampingRatio = 1;
	
	public void SetVelocity(Vector3 v)
	{
		currentVelocity = v;
	}
	
	public Vector3 GetVelocity()
	{
	    return currentVelocity;
	}
	
	/// <summary>
	/// The predicted position is discarded and only the velocity reaches the body. Passing false
	/// computes the velocity without touching the body.
	/// </summary>
	public void UpdateSpring(bool applyVelocity = true)
	{
		Vector3 newPos;
		UpdateSpring(body.position, body.velocity, out newPos, out currentVelocity);
		if(applyVelocity)
			body.velocity = currentVelocity;
	}
	
	public void UpdateSpring(Vector3 pos, Vector3 velocity, out Vector3 newPos, out Vector3 newVelocity)
	{
		CalcDampedSimpleHarmonicMotion(pos.x, velocity.x, springPos.x, Time.deltaTime, AngularFrequency, DampingRatio, out newPos.x, out newVelocity.x);
		CalcDampedSimpleHarmonicMotion(pos.y, velocity.y, springPos.y, Time.deltaTime, AngularFrequency, DampingRatio, out newPos.y, out newVelocity.y);
		CalcDampedSimpleHarmonicMotion(pos.z, velocity.z, springPos.z, Time.deltaTime, AngularFrequency, DampingRatio, out newPos.z, out newVelocity.z);
	}
	 	
    /// <summary>
    /// Explicit step whose rate comes from timeToReach90Percent. Position moves with the old
    /// velocity first, then the velocity moves toward the pull term.
    /// </summary>
    public static void CalcSpring(float currentPos, float targetPos, float currentVel, float timeToReach90Percent, float dt, out float newPos, out float newVel)
    {
        // For dt 0.02 and timeToReach90Percent 0.25, lerp is 0.02 * 3.75 / 0.25 = 0.3. Once dt
        // reaches timeToReach90Percent / 3.75, the step snaps to the target and zeroes velocity.
        float lerp = dt*(3.75f)/timeToReach90Percent;
        if( lerp >= 1f )
        {
            newPos = targetPos;
            newVel = 0f;
        }
        else
        {
            float accel = (targetPos - currentPos - 2f*currentVel);
            
            newPos = currentPos + currentVel*lerp;
            newVel = currentVel + accel*lerp;
        }
    }
    
    /// <summary>
    /// Returns only the new velocity after one explicit step with stiffness f squared and drag 2f.
    /// damping * dt is added to the result as a flat amount.
    /// </summary>
    public static float CalcSpring(float offsetFromTarget, float currentVelocity, float dt, float springFrequency, float damping)
    {
        float f             = springFrequency * 1f;
        float accel         = -f * f * offsetFromTarget - 2f * f * currentVelocity;
        
        return currentVelocity + accel * dt + damping * dt;
    }
    
    public static float CalcSpring(float offsetFromTarget, float currentVelocity, float dt)
    {
        float damping           = 0f;
        // Frequency grows with distance only beyond 27 units: an offset of 30 gives 10, and
        // anything within 27 gives the floor of 9.
        float springFrequency   = Mathf.Max( Mathf.Abs(offsetFromTarget / 3f), 9f );
        
        return CalcSpring(offsetFromTarget, currentVelocity, dt, springFrequency, damping);
    }
    
    /// <summary>
    /// Exact solution of a damped oscillator over deltaTime toward a fixed equilibriumPos, so large
    /// steps stay stable where an explicit step can blow up. It works in offsets from equilibrium
    /// and adds equilibriumPos back at the end.
    /// </summary>
    public static void CalcDampedSimpleHarmonicMotion(float currentPos, float currentVel, float equilibriumPos, float deltaTime, float angularFrequency, float dampingRatio, out float pPos, out float pVel)
    {
        // A frequency below 0.0001 returns the input unchanged, which also keeps zb, used as a
        // divisor below, from being zero.
        if (angularFrequency < 0.0001f)
        {
            pPos = currentPos;
            pVel = currentVel;
            return;
        }
        if (dampingRatio < 0.0f)
        {
            dampingRatio = 0.0f;
        }
        
        float newPos = currentPos - equilibriumPos;
        float newVel = currentVel;
        // Overdamped case: two decaying exponentials with rates z1 and z2, with c1 and c2 fitted
        // to the starting offset and velocity. The 0.0001 bands around 1 keep zb away from zero.
        if (dampingRatio > 1.0001f)
        {
            float za = -angularFrequency * dampingRatio;
            float zb = angularFrequency * Mathf.Sqrt(dampingRatio * dampingRatio - 1.0f);
            float z1 = za - zb;
            float z2 = za + zb;
            float e1 = Mathf.Exp(z1 * deltaTime);
            float e2 = Mathf.Exp(z2 * deltaTime);
            float inv2Zb = 1.0f / (2f * zb);
            float c2 = (newVel - newPos * z1) * inv2Zb;
            float c1 = newPos - c2;
            newPos = c1 * e1 + c2 * e2;
            newVel = c1 * z1 * e1 + c2 * z2 * e2;
        }
        else if (dampingRatio > 0.9999f)
        {
            // Critically damped case, offset = (c1*t + c2)*e^(-w*t). With w 10, offset 1, velocity
            // 0 and dt 0.1: e = 0.368, c1 = 10, ce = 2 * 0.368 = 0.736, and velocity = 3.68 - 7.36
            // = -3.68.
            float e = Mathf.Exp(-angularFrequency * deltaTime);
            float c1 = newVel + angularFrequency * newPos;
            float c2 = newPos;
            float ce = (c1 * deltaTime + c2) * e;
            newPos = ce;
            newVel = c1 * e - ce * angularFrequency;
        }
        else
        {
            // Underdamped case: a cosine and sine at frequency zb that decay at rate za. With
            // damping 0, e stays 1 and the value oscillates forever.
            float za = angularFrequency * dampingRatio;
            float zb = angularFrequency * Mathf.Sqrt(1.0f - dampingRatio * dampingRatio);
            float e = Mathf.Exp(-za * deltaTime);
            float c = Mathf.Cos(zb * deltaTime);
            float s = Mathf.Sin(zb * deltaTime);
            float c1 = newPos;
            float c2 = (newVel + za * newPos) / zb;
            newPos = e * (c1 * c + c2 * s);
            newVel = -e * ((c1 * za - c2 * zb) * c + (c1 * zb + c2 * za) * s);
        }
        
        pPos = equilibriumPos + newPos;
        pVel = newVel;
    }
    
    /// <summary>
    /// Same three cases as the float version, with scalar coefficients shared by all components, so
    /// it matches three separate float calls.
    /// </summary>
    public static void CalcDampedSimpleHarmonicMotion(Vector3 currentPos, Vector3 currentVel, Vector3 equilibriumPos, float deltaTime, float angularFrequency, float dampingRatio, out Vector3 pPos, out Vector3 pVel)
    {
        if (angularFrequency < 0.0001f)
        {
            pPos = currentPos;
            pVel = currentVel;
            return;
        }
        if (dampingRatio < 0.0f)
        {
            dampingRatio = 0.0f;
        }
        
        Vector3 newPos = currentPos - equilibriumPos;
        Vector3 newVel = currentVel;
        if (dampingRatio > 1.0001f)
        {
            float za = -angularFrequency * dampingRatio;
            float zb = angularFrequency * Mathf.Sqrt(dampingRatio * dampingRatio - 1.0f);
            float z1 = za - zb;
            float z2 = za + zb;
            float e1 = Mathf.Exp(z1 * deltaTime);
            float e2 = Mathf.Exp(z2 * deltaTime);
            float inv2Zb = 1.0f / (2f * zb);
            Vector3 c2 = (newVel - newPos * z1) * inv2Zb;
            Vector3 c1 = newPos - c2;
            newPos = c1 * e1 + c2 * e2;
            newVel = c1 * z1 * e1 + c2 * z2 * e2;
        }
        else if (dampingRatio > 0.9999f)
        {
            float e = Mathf.Exp(-angularFrequency * deltaTime);
            Vector3 c1 = newVel + angularFrequency * newPos;
            Vector3 c2 = newPos;
            Vector3 ce = (c1 * deltaTime + c2) * e;
            newPos = ce;
            newVel = c1 * e - ce * angularFrequency;
        }
        else
        {
            float za = angularFrequency * dampingRatio;
            float zb = angularFrequency * Mathf.Sqrt(1.0f - dampingRatio * dampingRatio);
            float e = Mathf.Exp(-za * deltaTime);
            float c = Mathf.Cos(zb * deltaTime);
            float s = Mathf.Sin(zb * deltaTime);
            Vector3 c1 = newPos;
            Vector3 c2 = (newVel + za * newPos) / zb;
            newPos = e * (c1 * c + c2 * s);
            newVel = -e * ((c1 * za - c2 * zb) * c + (c1 * zb + c2 * za) * s);
        }
        
        pPos = equilibriumPos + newPos;
        pVel = newVel;
    }
}
