/*
 * Turns look input into yaw or pitch for the player controller, one axis per component as set by
 * axes. Each Update reads the look axes and adds them to a pending amount, which AddFrameRotation
 * can also feed. For a gamepad, the axes are first shaped by a response curve, a hold-time speed
 * ramp, aim assist and a one-frame dampening, then scaled by deltaTime. UpdateRotation consumes
 * the pending amount into rotationX or rotationY, optionally averages it through a smoothing
 * buffer, and writes the result as rotations into RM.drifter.
 */
using UnityEngine;
using System.Collections.Generic;

public class MouseLook : MonoBehaviour
{
	public enum ResponseCurve
	{
		None,
		Precise,
		Mixed,
		Agressive,

		MAX
	}

	public enum RotationAxes
    {
        MouseX = 1,
        MouseY = 2
    }

    public RotationAxes axes = RotationAxes.MouseX;
    
    public float minimumX = -360F;
    public float maximumX = 360F;
    public float minimumY = -85F;
    public float maximumY = 85F;

    public bool invertY = false;

	private bool mouseSmoothing = false;
    private float rotationX = 0F;
	private float rotationY = 0F;
    private List <float> rotArrayX = new List <float> ();
    private List <float> rotArrayY = new List <float> ();
	
    float rotAverageX = 0F;	
	float rotAverageY = 0F;
	
    public int framesOfSmoothing = 9;

    private Quaternion originalRotation;
	private bool _initialized = false;
	/// <summary>
	/// Static, so every instance shares the curve last loaded by LoadPrefs.
	/// </summary>
	static ResponseCurve _joystickResponse = ResponseCurve.Mixed;

    public float RotationX
    {
        get { return rotationX; }
    }

    public float RotationY
    {
        get { return rotationY; }
    }

    /// <summary>
    /// Reports 0 when smoothing is off, so SetRotationX and SetRotationY then seed a single sample.
    /// </summary>
    public int FramesOfSmoothing
    {
        get
        {
			if (!mouseSmoothing)
				return 0;

            return framesOfSmoothing;
        }
    }

	/// <summary>
	/// Aim-assist inputs set by callers. DampenFrame is reset to 1 after each gamepad Update, so a
	/// value lasts one frame.
	/// </summary>
	public Vector2 AssistedTargetDirFrame = Vector2.zero;
	public float AssistIntensity;
	public float DampenFrame = 1f;

    void Start ()
    {
		Init();
		LoadPrefs();
    }

	public void LoadPrefs()
    {
		invertY = GameDataManager.prefs.invertY;
		mouseSmoothing = GameDataManager.prefs.mouseSmoothing;

        // _joystickAcceleration sets how much of the hold-time ramp applies: 1 for Precise, 0.75
        // for Mixed, and 0 otherwise, which means constant full speed.
        _joystickResponse = (ResponseCurve)GameDataManager.prefs.joystickResponseCurve;
        switch (_joystickResponse)
        {
			case ResponseCurve.Precise:
				_joystickAcceleration = 1;
				break;
        	case ResponseCurve.Mixed:
				_joystickAcceleration = 0.75f;
				break;
			case ResponseCurve.Agressive:
				_joystickAcceleration = 0f;
				break;
			default:
				_joystickAcceleration = 0f;
				break;
        }
    }

	/// <summary>
	/// Runs its body once. SetRotationX and SetRotationY also call it, so they work before Start
	/// has captured originalRotation.
	/// </summary>
	void Init()
	{
		if (!_initialized)
		{
			if (GetComponent<Rigidbody>())
				GetComponent<Rigidbody>().freezeRotation = true;
		
			originalRotation = transform.localRotation;

			_initialized = true;
		}
	}

	public void SetRotationX(float rotX)
	{
		Init();

		// Clear the mouse smoothing buffer
		rotArrayX.Clear();
		// Filling the buffer with the new angle makes the smoothed average jump straight to it
		// instead of easing from old samples.
		for(int i = 0; i < FramesOfSmoothing + 1; i++)
		{
			rotArrayX.Add (rotX);
		}

		rotationX = rotX;
		Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);

		RM.drifter.m_motorRotation = originalRotation * xQuaternion;
	}

	public void SetRotationY(float rotY)
	{
		Init();

		// Clear the mouse smoothing buffer
		rotArrayY.Clear();
		for(int i = 0; i < FramesOfSmoothing + 1; i++)
		{
			rotArrayY.Add (rotY);
		}

		rotationY = rotY;
		Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.right);

		RM.drifter.m_cameraRotationY = originalRotation * yQuaternion;
	}
	
    float rotAmountX = 0f;
    float rotAmountY = 0f;

    public void AddFrameRotation (float x, float y)
    {
        rotAmountX += x;
        rotAmountY += y;
    }
	
	/// <summary>
	/// Blends each axis toward its cube, which keeps the sign and shrinks small deflections. With
	/// 0.5 and Mixed, the cube 0.125 and a of 0.75 give 0.21875. None leaves a at 0, so input stays
	/// linear.
	/// </summary>
	public Vector2 JoystickCurveAdjusted(Vector2 axesRaw)
	{
		Vector2 newAxis = axesRaw;
		
		Vector2 scaledTarget = axesRaw * axesRaw * axesRaw;
		float a = 0f;
        switch (_joystickResponse)
        {
        	case ResponseCurve.Precise:
				a = 1f;
				break;
        	case ResponseCurve.Mixed:
				a = 0.75f;
				break;
			case ResponseCurve.Agressive:
				a = 1f;
				break;
        }
		newAxis.x = Mathf.Lerp(axesRaw.x, scaledTarget.x, a);
		newAxis.y = Mathf.Lerp(axesRaw.y, scaledTarget.y, a);
		
		return newAxis;
	}

    void Update()
    {
        bool playerAlive = RM.mechController != null && RM.mechController.GetIsAlive();
        if (playerAlive)
        {
            Vector2 axesDir =  new Vector2(
				GameInput.Instance.GetAxisRaw(GameInput.GameActions.LookHorizontal, GameInput.InputType.Game),
				GameInput.Instance.GetAxisRaw(GameInput.GameActions.LookVertical, GameInput.InputType.Game));
            Vector2 axes = axesDir;

            if (GameInput.Instance.IsUsingGamepad())
            {
                // The ramp target is how far the raw magnitude exceeds 0.75, divided by 4, so a
                // magnitude of 1 gives 0.0625. Min lets the ramp rise gradually through the Lerp
                // but drop at once when the stick eases.
                float targetDirMagnitude     = Mathf.Clamp01((axesDir.magnitude - 0.75f) / (4f));
                _accelRamp              = Mathf.Min(Mathf.Lerp(_accelRamp, targetDirMagnitude, Time.deltaTime * 2f), targetDirMagnitude);

                Vector2 axesAdjusted = JoystickAdjustedInputArcSpeed(axesDir);
				Vector2 axesAdjustedDir = axesAdjusted;

				float axesMagnitude = axesAdjustedDir.magnitude;
				axesAdjustedDir.Normalize();

				// Maps the dot of the aim and target directions from [-1,1] to [0,1], so aiming
				// along the target gives full weight. That weight is then scaled by intensity and
				// stick magnitude.
				float aimDirToTargetDir = Mathf.Clamp01(Vector2.Dot(axesAdjustedDir, AssistedTargetDirFrame) * 0.5f + 0.5f);
				aimDirToTargetDir *= AssistIntensity * axesMagnitude;

				/// We don't want to cancel our original intent, so only pull as much as is impacted 
				Vector2 assistDirVector = (AssistedTargetDirFrame - axesAdjustedDir) * aimDirToTargetDir;
				// The aim direction keeps only the magnitude the assist did not take, so the
				// assist replaces part of the stick's push rather than adding to it.
				axesAdjustedDir *= (axesMagnitude - assistDirVector.magnitude);
				axesAdjusted = axesAdjustedDir + assistDirVector;

                axesAdjusted *= DampenFrame;
                DampenFrame = 1f;

                // Multiply by deltaTime after every other input effect
				axesAdjusted *= Time.deltaTime;

                axes = axesAdjusted;
            }

			rotAmountX += axes.x;
		    rotAmountY += axes.y;

		    // Near-paused time discards pending rotation, so input gathered then is not applied
		    // later.
		    if (Time.timeScale <= 0.10f)
		    {
		        rotAmountX = 0.0f;
		        rotAmountY = 0.0f;
		    }
		}
        else
        {
        	rotAmountX = 0.0f;
			rotAmountY = 0.0f;

            // When the player is not alive, the pitch component sets a 20 degree roll.
            if (axes == RotationAxes.MouseY)
            {
                Vector3 tempEuler6 = transform.localEulerAngles;
                tempEuler6.z = 20.0f;
                transform.localEulerAngles = tempEuler6;
            }
        }

        UpdateRotation(playerAlive);
    }

    public Vector2 JoystickAdjustedInputArcSpeed(Vector2 axesRaw)
    {
        return JoystickCurveAdjusted(axesRaw) * GetJoyStickDegreesPerSecondAdjusted();
    }

    public static Vector2 GetJoyStickSensitivity()
    {
        return new Vector2(GameDataManager.prefs.joystickSensitivityX, GameDataManager.prefs.joystickSensitivityY);
    }

    public static Vector2 GetJoyStickDegreesPerSecondSensitivity()
    {
        return GetJoyStickSensitivity() * 180.0f;
    }

    float _joystickAcceleration, _accelRamp;
    
    /// <summary>
    /// Sensitivity 1 with Precise and no ramp gives 180 * 0.5 = 90 degrees per second. With
    /// acceleration 0, the factor is always 1.
    /// </summary>
    public Vector2 GetJoyStickDegreesPerSecondAdjusted()
    {
        return GetJoyStickDegreesPerSecondSensitivity() * Mathf.Lerp(
            1.0f, (_accelRamp * 0.5f + 0.5f), //<-- Ramps from 50% to 100% of the speed based on how long you hold the joystick.
            _joystickAcceleration
        );
    }

    public void ResetAimAssist()
    {
        AssistedTargetDirFrame = Vector2.zero;
        AssistIntensity = 0;
        DampenFrame = 1;
    }

	bool _wasPaused = false;
    void UpdateRotation(bool playerAlive)
    {
		if (axes == RotationAxes.MouseX)
		{
			rotAverageX = 0f;

            // Pending yaw is held, not dropped, while input is refused, and is applied on the next
            // frame that accepts input.
            if (RM.acceptInput)
            {
                rotationX += rotAmountX;
	            rotAmountX = 0f;
            }

			if (Time.timeScale > 0f)
			{
				if (mouseSmoothing)
				{
					rotArrayX.Add (rotationX);
					// The oldest sample is dropped once the buffer reaches FramesOfSmoothing, so
					// the output is a moving average that trails rotationX.
					if(rotArrayX.Count >= FramesOfSmoothing)
					{
						rotArrayX.RemoveAt(0);
					}
					for(int j = 0; j < rotArrayX.Count; j++)
					{
						rotAverageX += rotArrayX[j];
					}
					rotAverageX /= rotArrayX.Count;
		            rotAverageX = ClampAngle(rotAverageX, minimumX, maximumX);
        		}
				else
				{
					rotAverageX = rotationX;
				}
		
				Quaternion xQuaternion = Quaternion.AngleAxis(rotAverageX, Vector3.up);

				RM.drifter.m_motorRotation = originalRotation * xQuaternion;
				RM.drifter.m_cameraRotationX = originalRotation * xQuaternion;
			}
		}
		else
		{
			rotAverageY = 0f;
			float invertFactor = 1.0f;

			if (invertY)
				invertFactor = -1.0f;

			if (RM.acceptInput && _wasPaused == false)
			{
				rotationY += rotAmountY * invertFactor;
				rotAmountY = 0f;
			}

			// Pitch is clamped before smoothing, so the buffer never holds angles outside minimumY
			// to maximumY.
			rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

			if (Time.timeScale > 0f)
			{
				if (mouseSmoothing)
				{
					rotArrayY.Add (rotationY);
					if(rotArrayY.Count >= FramesOfSmoothing)
					{
						rotArrayY.RemoveAt(0);
					}
					for(int j = 0; j < rotArrayY.Count; j++)
					{
						rotAverageY += rotArrayY[j];
					}
					rotAverageY /= rotArrayY.Count;
				}
				else
				{
					rotAverageY = rotationY;
				}
							
				Quaternion yQuaternion = Quaternion.AngleAxis (rotAverageY, Vector3.left);

				RM.drifter.m_cameraRotationY = originalRotation * yQuaternion;
			}
		}

		_wasPaused = false;
    }

    /// <summary>
    /// Takes the remainder modulo 360, which keeps the sign, then clamps: -370 with limits -360 and
    /// 360 gives -10.
    /// </summary>
    public static float ClampAngle (float angle, float min, float max)
    {
		angle = angle % 360;
		if ((angle >= -360F) && (angle <= 360F)) {
			if (angle < -360F) {
				angle += 360F;
			}
			if (angle > 360F) {
				angle -= 360F;
			}			
		}
        return Mathf.Clamp (angle, min, max);
    }
}
