using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gamepad aim assist. Each frame it ranks TargetPoints by angle from the view, picks the best
/// visible one and feeds pull, damping and strafe rotation to both MouseLooks. It also runs the
/// lock-on toggle.
/// </summary>
public class TargetAssist : MonoBehaviour
{
  public ParticleSystem lockOnParticle;

  //used for the player's 'view' and scanning to see which target is most centered
  public Transform PlayerView;

  //link in the manipulators of interest.
  public MouseLook MouseLookX;
  public MouseLook MouseLookY;

  public bool LockOnToggle;
  public bool Disable;

  [Range(0, 180)]
  public float Degrees = 45;

  [Range(0, 1)]
  public float DampenIntensity = .5f; //this is the acquisition and void suppression factor

  [Range(0, 1)]
  public float Stickiness = .9f; //Is a lock on factor

  [Range(0, 1)]
  public float AngleAssist = .9f;

  [Range(0, 1)]
  public float MasterAssistIntensity = .5f; //the overall amount of assist. >0 means on obviously

  private class TargetValues
  {
    public TargetPoint Target;
    public Vector3 Direction; //distance
    public float Distance;
    public float DotAngle;
    public float Angle; //angle in radians between direct view and direct to target
    public float AngleToEdge; //angle in radians of the target's 'width'
    public float Metric; //angle - anglefavor operation

    public void Reset(){
      Target = null;
    }
  }
  private List<TargetValues> _targetsInAngle = new List<TargetValues>(128);
  private List<TargetValues> _targetsInView = new List<TargetValues>(128);
  /// <summary>
  /// Reused TargetValues, so the per-frame lists don't allocate. Entries return through
  /// RecycleTargetsToPool.
  /// </summary>
  private List<TargetValues> _targetsValuePool = new List<TargetValues>(128);
  private float _angleDotMax;
  private float _lastInputMag;
  private float _inputMagAccelAvg;
  private float _targetArcSpeedAvg;
  private float _dampenRamp;
  private float _strafeLockRamp;
  private Vector3 _lastTargetDir = Vector3.zero;
  private BaseDamageable m_damageTarget;

  private TargetPoint _highlightedTarget;
  private TargetPoint _targetLocked;
  private bool _targetSelectionReset;
  private bool m_mustReleaseToggleHeld = false;
  private bool m_targetWasLocked = false;

  public TargetPoint GetHighlightedTarget()
  {
    return _highlightedTarget;
  }

  public TargetPoint GetLockedOnTarget()
  {
    return _targetLocked;
  }

  void Start()
  {
    lockOnParticle.gameObject.SetActive(false);
    // Cone threshold as a dot product: Degrees 45 gives cos ≈ 0.707. It is computed only here, so
    // changing Degrees later has no effect.
    _angleDotMax = Mathf.Cos(Degrees * Mathf.Deg2Rad);
    LoadPrefs();
  }

  public void LoadPrefs()
  {
    MasterAssistIntensity = GameDataManager.prefs.aimAssist;
  }

  private TargetValues InstanceTargetFromPool()
  {
    if (_targetsValuePool.Count > 0)
    {
      var target = _targetsValuePool[_targetsValuePool.Count - 1];
      _targetsValuePool.RemoveAt(_targetsValuePool.Count - 1);
      return target;
    }
    return new TargetValues();
  }

  private void RecycleTargetsToPool()
  {
    // Only _targetsInAngle entries are returned to the pool. _targetsInView holds the same objects
    // and is just cleared.
    for (int i = 0; i < _targetsInAngle.Count; i++)
    {
      TargetValues targetValue = _targetsInAngle[i];
      targetValue.Reset();
      _targetsValuePool.Add(targetValue);
    }
    _targetsInAngle.Clear();
    _targetsInView.Clear();
  }

  public void InsertTargetInView(ref Vector3 viewPos, ref Vector3 viewDir, TargetPoint target)
  {
    Vector3 targetPos = target.Center;
    // Angles are measured from a point one viewDir length behind the view position, not from the
    // view position itself.
    Vector3 viewPosPreferredRotation = (viewPos - viewDir);

    Vector3 dirToTarget = targetPos - viewPosPreferredRotation;

    float dirMag = dirToTarget.magnitude;
    // Avoids dividing by zero when the target sits on the origin. The direction stays unnormalised
    // in that case.
    if (dirMag > 0.000001f)
      dirToTarget /= dirMag;

    //angle of view direction to direction to target
    float dot = Vector3.Dot(dirToTarget, viewDir);

    //if its too much off the player's view then skip this.
    if (dot > _angleDotMax)
    {
      // The clamp keeps the angle above zero and Acos inside its domain.
      float targetAngle = Mathf.Acos(Mathf.Clamp(dot, 0.00000001f, 0.999999f));
      float angleToEdge = target.AngleEdge(dirMag);
      // Lower is better. A target 10° off centre with a 4° edge angle scores 6°.
      float targetMetric = targetAngle - angleToEdge; //subtracts the angle to the 'edge' of the target from the angle a target is from the center 'ray' 

      // Insertion keeps _targetsInAngle sorted by ascending Metric, and equal metrics go after
      // existing ones. Index 0 is the best candidate.
      int count = _targetsInAngle.Count;
      bool inserted = false;
      if (count > 0)
      {
        for (int j = 0; j < count; j++)
        {
          if (targetMetric < _targetsInAngle[j].Metric)
          {
            TargetValues targetValues = InstanceTargetFromPool();
            targetValues.Target = target;
            targetValues.Metric = targetMetric;
            targetValues.DotAngle = dot;
            targetValues.Angle = targetAngle;
            targetValues.AngleToEdge = angleToEdge;
            targetValues.Direction = dirToTarget;
            targetValues.Distance = dirMag;
            _targetsInAngle.Insert(j, targetValues);
            inserted = true;
            break;
          }
        }
      }
      if (!inserted)
      {
        TargetValues targetValues = InstanceTargetFromPool();
        targetValues.Target = target;
        targetValues.Metric = targetMetric;
        targetValues.DotAngle = dot;
        targetValues.Angle = targetAngle;
        targetValues.AngleToEdge = angleToEdge;
        targetValues.Direction = dirToTarget;
        targetValues.Distance = dirMag;
        _targetsInAngle.Add(targetValues);
      }
    }
  }

  private void Update()
  {
    List<TargetPoint> allTargets = TargetPoint.Targets;

    if (!GameInput.Instance.GetButton(GameInput.GameActions.FireCard, GameInput.InputType.Game))
    {
      // The toggle counts only after the button has been seen released. The flag is cleared only
      // when a lock is lost, so retrying requires a release.
      m_mustReleaseToggleHeld = true;
    }
    bool lockOnTogglePressed = GameInput.Instance.GetButton(GameInput.GameActions.FireCard, GameInput.InputType.Game) && m_mustReleaseToggleHeld == true && GameDataManager.prefs.lockOnEnabled == true;

    // A lock was lost (target cleared or destroyed), so reset and demand a release before the next
    // attempt.
    if (m_targetWasLocked && _targetLocked == null)
    {
      lockOnParticle.gameObject.SetActive(false);
      ResetTargeting();
      m_mustReleaseToggleHeld = false;
      m_targetWasLocked = false;
    }

    //Only do this when controlling the mech.
    PlayerCard card = null;
    if (RM.mechController.GetCurrentHand() != null && RM.mechController.GetCurrentHand().Count > 0)
    {
      card = RM.mechController.GetCurrentHand()[0];
    }

    // && binds tighter than ||. Low intensity alone disables assist only while the toggle isn't
    // pressed; every other condition disables it on its own.
    if (Disable ||
        ((!lockOnTogglePressed) &&
        MasterAssistIntensity <= 0.01f ||
        !GameInput.Instance.IsUsingGamepad() ||
        card == null ||
        (card.data.discardAbility == PlayerCardData.DiscardAbility.NoDiscard ||
        card.data.discardAbility == PlayerCardData.DiscardAbility.Miracle)))
    {

      lockOnParticle.gameObject.SetActive(false);
      ResetTargeting();
      return;
    }

    Vector3 aimForward = PlayerView.forward;
    Vector3 aim_pos = PlayerView.position;

    //move all these targets into sorted screen view ranks
    for (int i = 0; i < allTargets.Count; i++)
    {
      if (allTargets[i].GetComponent<EnemyBalloon>() || allTargets[i].GetComponent<Forcefield>() || allTargets[i].GetComponent<EnemyShocker>())
      {
        // i-- revisits this index after RemoveAt shifts the rest of the list down.
        allTargets.RemoveAt(i);
        i--;
      }
    }

    for (int i = 0; i < allTargets.Count; i++)
    {
      TargetPoint tp = allTargets[i];
      if (tp.isActiveAndEnabled)
        InsertTargetInView(ref aim_pos, ref aimForward, allTargets[i]);
    }

    TargetValues lastViewTarget = null;
    int latestFrameViewed = Time.frameCount;

    // Finds the entry with the oldest LastFrameViewed, so only one IsViewable call is made per
    // frame.
    for (int i = 0; i < _targetsInAngle.Count; i++)
    {
      TargetValues targetValue = _targetsInAngle[i];
      int framesViewed = targetValue.Target.LastFrameViewed;

      //find the last target viewed the longest ago.
      if (framesViewed < latestFrameViewed)
      {
        lastViewTarget = targetValue;
        latestFrameViewed = framesViewed;
      }
    }

    //find the least viewed target and give it a check on if it is in view - SSU only does the valid check which has a view check inside it.
    if (lastViewTarget != null)
    {
      //ray cast forward from the player's perspective to test if it is occluded (resolution SSU)
      lastViewTarget.Target.IsViewable(aim_pos + (aimForward * 2f) + (Vector3.up * 0.5f));
    }

    //build the in-view list and compute the 'in view factor' which will be used for modifying things.
    for (int i = 0; i < _targetsInAngle.Count; i++)
    {
      TargetValues targetValues = _targetsInAngle[i];
      if (targetValues.Target.InView)
      {
        _targetsInView.Add(targetValues);
      }
    }

    //the power of in-view factors (cached for repeated use after the for loop)
    float targetsInViewCount = -5; //-5 to smooth situations where there are more visible targets and want to facilicate faster (but dont just want to lower sensitivity)
    for (int i = 0; i < _targetsInView.Count; i++)
    {
      TargetValues targetValues = _targetsInView[i];

      float dampInView = 1.0f - Mathf.Clamp01(targetValues.Angle * Mathf.Rad2Deg / 30.0f); //relatively close to 'aiming' at it
      float anglePortion = targetValues.AngleToEdge * Mathf.Rad2Deg + 1; //add 1 so its not zero
      float modifier = dampInView * anglePortion;
      targetsInViewCount += modifier;
    }
    if (targetsInViewCount < 0) targetsInViewCount = 0; //if there are no targets in view then this should be 0, the other 5 are just so there is at least some magnitude to negative and positive.
    // Maps the sum s to 1 - s/(10+s): s=0 gives 1, s=10 gives 0.5, s=30 gives 0.25. A crowded view
    // weakens the assist.
    targetsInViewCount = 1 - Mathf.Clamp01(targetsInViewCount / ((10.0f + targetsInViewCount))); //clamp down to 0-1 and invert so if its a lot it turns down.


    //lock on to the most centered target if the player is holding the lock on button
    Vector2 rightStickInput = new Vector2(GameInput.Instance.GetAxisRaw(GameInput.GameActions.LookHorizontal, GameInput.InputType.Game), GameInput.Instance.GetAxisRaw(GameInput.GameActions.LookVertical, GameInput.InputType.Game));

    // Latches once the right stick is near rest (magnitude under 0.1) and stays set while the lock
    // holds.
    bool pulsingLockOn = _targetSelectionReset || rightStickInput.sqrMagnitude < 0.01f;
    _targetSelectionReset = pulsingLockOn;
    // A lock persists only while the toggle is held or LockOnToggle is set, and the target is
    // active and InView.
    bool lockedOnTarget = (lockOnTogglePressed || LockOnToggle) && _targetLocked != null && _targetLocked.isActiveAndEnabled && _targetLocked.InView;

    TargetValues activeTarget = null;
    if (!lockedOnTarget)
    {
      pulsingLockOn = false; //dont pulse the lock on indicator if not really locked onto somethign
      _targetSelectionReset = false;
      _targetLocked = null;

      //get the most viewed and about to be targetempt target
      if (_targetsInView.Count > 0)
      {
        // _targetsInView keeps the Metric order, so index 0 is the best-ranked visible target.
        TargetValues targetValues = _targetsInView[0];
        activeTarget = targetValues;
        if (lockOnTogglePressed)
        {
          int mask = -21025;
          bool isObstructed = false;
          var ray = new Ray(aim_pos, aimForward);
          Debug.DrawRay(ray.origin, ray.direction, Color.red, 10);
          if (Physics.Raycast(ray, out var hit, 999, mask))
          {
            Debug.DrawLine(ray.origin, hit.point, Color.yellow, 10);
            // Blocked only if something other than the target is hit nearer than the target's
            // surface (centre distance minus Extents).
            isObstructed = hit.transform != targetValues.Target.transform && hit.distance < (targetValues.Target.Center - aim_pos).magnitude - targetValues.Target.Extents;
          }
          // Set even when the lock fails. With _targetLocked still null, the next frame's reset
          // block then requires a release before retrying.
          m_targetWasLocked = true;
          if (IsInLockOnRange(_targetsInView[0].Target) && _targetsInView[0].Distance < 75f && !isObstructed)
          {
            _targetLocked = activeTarget.Target;
          }
        }
      }
    }
    else
    {
      for (int i = 0; i < _targetsInView.Count; i++)
      {
        TargetValues tip = _targetsInView[i];
        if (tip.Target == _targetLocked)
        {
          activeTarget = tip;
          break;
        }
      }

      // ResetTargeting also recycles the pool, so returning here skips nothing that must run.
      if (activeTarget == null)
      { //just throw out of lock mode.
        ResetTargeting();
        return;
      }

    }
    // Maps an angle of 0..PI to 1..0, so 45° gives 0.75.
    float isInRange = activeTarget != null ? Mathf.Clamp01(1.0f - activeTarget.Angle / Mathf.PI) : 0;

    if (activeTarget != null && IsInLockOnRange(activeTarget.Target) && activeTarget.Distance < 75f && GameDataManager.prefs.lockOnEnabled)
    {
      // The indicator shows only after a release since the last lost lock, or while a lock is
      // held.
      if (m_mustReleaseToggleHeld || _targetLocked != null)
      {
        lockOnParticle.transform.position = activeTarget.Target.Center;
        lockOnParticle.gameObject.SetActive(true);
        _highlightedTarget = activeTarget.Target;
      }
      else
      {
        lockOnParticle.gameObject.SetActive(false);
        _highlightedTarget = null;
      }
    }
    else
    {
      lockOnParticle.gameObject.SetActive(false);
      _highlightedTarget = null;
    }

    // Unity's bool conversion, which is false for destroyed objects as well as null.
    if (!!_targetLocked)
    {
      m_targetWasLocked = true;
    }

    //no assist, grr.
    if (activeTarget == null || (isInRange <= 0.0001f && !lockedOnTarget))
    {
      ResetTargeting();
      return;
    }

    //control
    float dt = Mathf.Clamp01(Time.deltaTime + 0.000001f); //frame rate accommodations

    //I hate magic numbers
    Vector2 arcSpeedDegreesPerSec = MouseLookX.JoystickAdjustedInputArcSpeed(rightStickInput); // current arc degrees per second in each axis
    // The epsilon keeps the vector non-zero, so normalising with no stick input yields a diagonal
    // rather than zero.
    Vector2 arcSpeedDegrees = arcSpeedDegreesPerSec * new Vector2(dt, dt) + new Vector2(0.00001f, 0.00001f); //arc speed per half frame at current frame rate
    Vector2 joyBefore = MouseLookX.JoystickCurveAdjusted(rightStickInput);
    float inputMag = joyBefore.magnitude;
    joyBefore.Normalize();

    //average the acceleration of the magnitude of input, negative values == decceleration
    float avg = Mathf.Clamp01(dt * 10f); //avg value.
    float moveHoriz = GameInput.Instance.GetAxisRaw(GameInput.GameActions.MoveHorizontal, GameInput.InputType.Game);
    float moveVert = GameInput.Instance.GetAxisRaw(GameInput.GameActions.MoveVertical, GameInput.InputType.Game);
    float strafeSpeed = Mathf.Clamp01(Mathf.Max(Mathf.Abs(moveHoriz), Mathf.Abs(moveVert)));

    Vector3 playerUp = PlayerView.up;
    Vector3 playerRight = PlayerView.right;


    float angleTarget = activeTarget.Angle * Mathf.Rad2Deg;
    // 1 at the view centre, 0 at the cone edge, negative outside. A target 9° off with Degrees 45
    // gives 0.8.
    float angleInward = 1.0f - angleTarget / (Degrees + 0.0001f);

    float angleEdge = activeTarget.AngleToEdge * Mathf.Rad2Deg; //'width' of the target
    angleEdge = Mathf.Max(angleEdge, 0f);
    // Positive inside the target's angular width, negative outside. 2° off a target with a 4° edge
    // angle gives 0.5.
    float angleEdgeInward = 1.0f - angleTarget / (angleEdge + 0.0001f); //angle to the edge


    //note of interest - if these were acccelerometer values directly applied then this would hit magnitudes of around +/- 30.
    float inputMagAccel = (inputMag - _lastInputMag) / dt;
    float inputMagAccelSmooth = Mathf.Lerp(_inputMagAccelAvg, inputMagAccel, avg);
    _inputMagAccelAvg = inputMagAccelSmooth;
    _lastInputMag = inputMag;

    float decceleration = Mathf.Clamp01(-inputMagAccelSmooth);

    //Magnitude of the acceleration of the direction of the input
    Vector2 joyNormalized = arcSpeedDegrees.normalized;
    Vector3 moveDir = ((joyNormalized.x * playerRight) + (joyNormalized.y * playerUp)).normalized;

    Vector3 assistedLocation = aimForward * activeTarget.Distance + aim_pos;

    Vector3 targetCenter = activeTarget.Direction * activeTarget.Distance + aim_pos;
    Vector3 targetToAssisted = targetCenter - assistedLocation;
    // The closest point to the target on the line the stick is steering along, with its component
    // along the target direction removed.
    Vector3 edgePoint = Vector3.Dot(moveDir, targetToAssisted) * moveDir + assistedLocation - targetCenter;
    edgePoint = edgePoint - (Vector3.Dot(edgePoint, activeTarget.Direction) * activeTarget.Direction); //project out the target direction axis
    Vector3 edgePointPos = edgePoint + targetCenter;

    // Locked-on with the secretSauce pref: the view turns directly toward the target instead of
    // using pull and damping.
    if (GameDataManager.prefs.secretSauce && lockedOnTarget)
    {
      //https://en.wikipedia.org/wiki/Circular_sector as a definition of an angle and a cicurlar arc we can use to add a point on a target using speed.

      Vector3 tgtDir = (activeTarget.Direction - aimForward).normalized;

      float x = Vector3.Dot(tgtDir, playerRight);
      float y = Vector3.Dot(tgtDir, playerUp);

      Vector2 tgt = new Vector2(x, y).normalized;
      Vector3 arcMotion = activeTarget.Direction - _lastTargetDir; // this average has a frame delay

      float arcSpeed = Mathf.Clamp01(Vector3.Dot(activeTarget.Direction, _lastTargetDir));
      arcSpeed = (Mathf.Acos(Mathf.Clamp(arcSpeed, -0.999999f, 0.999999f)) * Mathf.Rad2Deg) / dt;

      //scale input by degrees measurement scaled properly
      Vector2 magicMove = MouseLook.GetJoyStickDegreesPerSecondSensitivity() + new Vector2(arcSpeed, arcSpeed);
      magicMove *= dt;

      // Caps the turn so one frame never goes past the target centre.
      if (magicMove.magnitude > angleTarget)
      {
        magicMove = magicMove.normalized * angleTarget;
      }
      tgt *= magicMove;

      MouseLookX.DampenFrame = 0;
      MouseLookY.DampenFrame = 0;
      MouseLookX.AddFrameRotation(tgt.x, 0);
      MouseLookY.AddFrameRotation(0f, tgt.y);
    }
    else
    {
      //find a point on the target the player would be aiming for if they are aiming near it.
      //I used some cross-ish multiplication as a way to skew the 'targeting' line used for guidance (point on a line problem)
      float lengthToCenter = edgePoint.magnitude;
      float edgeLimit = activeTarget.Target.Extents;
      // Keeps the aim point within Extents of the centre, so the pull aims at the target's body.
      if (lengthToCenter > edgeLimit)
      {
        lengthToCenter = edgeLimit;
      }

      Vector3 edgePointLimited = edgePoint.normalized * lengthToCenter;
      Vector3 edgePointDir = (targetCenter + edgePointLimited - assistedLocation).normalized;
      float xPointE = Vector3.Dot(edgePointDir, playerRight);
      float yPointE = Vector3.Dot(edgePointDir, playerUp);

      Vector2 edgeVector = new Vector2(xPointE, yPointE).normalized;

      MouseLookX.AssistedTargetDirFrame = edgeVector;
      MouseLookY.AssistedTargetDirFrame = edgeVector;

      //target assist is basically the assist how much the user is inside the target angle vs how close they are to the outside, 1 is outside, 0 is inside
      float assistIntensityX = Mathf.Clamp01(angleInward);
      // Every factor is in 0..1, so any zero cancels the pull. Stick input reaches full weight at
      // magnitude 0.5.
      assistIntensityX = MasterAssistIntensity * AngleAssist * targetsInViewCount * assistIntensityX * Mathf.Clamp01(inputMag * 2f) * isInRange;

      MouseLookX.AssistIntensity = assistIntensityX;
      MouseLookY.AssistIntensity = assistIntensityX;

      if (inputMag > 0)
      {
        //shared
        Vector3 arcChange = activeTarget.Direction - _lastTargetDir;

        float arcSpeed = Mathf.Clamp01(Vector3.Dot(activeTarget.Direction, _lastTargetDir));
        // Directions this close (dot above 0.9999, about 0.8°) count as no motion, avoiding noisy
        // Acos results.
        if (arcSpeed > 0.9999f)
        {
          arcSpeed = 0;
        }
        else
        {
          arcSpeed = (Mathf.Acos(Mathf.Clamp(arcSpeed, -0.999999f, 0.999999f)) * Mathf.Rad2Deg) / dt;
        }

        arcSpeed = Mathf.Lerp(_targetArcSpeedAvg, arcSpeed, avg);
        _targetArcSpeedAvg = arcSpeed;

        // Stored only when there is stick input, so arc speed is measured against the last frame
        // that had input.
        _lastTargetDir = activeTarget.Direction;

        //strafe lock
        Vector3 edgeToAssisted = (edgePointPos - assistedLocation).normalized;
        float angleTargetOutAssistedAngle = Vector3.Dot(aimForward, (edgePointPos - aim_pos).normalized);
        angleTargetOutAssistedAngle = Mathf.Acos(Mathf.Clamp(angleTargetOutAssistedAngle, 0.00000001f, 0.999999f)) * Mathf.Rad2Deg;

        float x = Vector3.Dot(edgeToAssisted, playerRight);
        float y = Vector3.Dot(edgeToAssisted, playerUp);

        Vector2 arc = new Vector2(x, y).normalized;

        // Maps the dot product -1..1 to 0..4, then clamps. Full weight unless the stick opposes
        // the target's motion by more than 120°.
        float arcStrafe = Mathf.Clamp01((Vector2.Dot(joyNormalized, arcChange.normalized) * 0.5f + 0.5f) * 4f);
        // Target arc speed as a fraction of the stick's full degrees-per-second rate.
        float strafeMagnitude = Mathf.Clamp01(Mathf.Clamp01(arcSpeed / (MouseLook.GetJoyStickDegreesPerSecondSensitivity().magnitude + 0.0001f)) * arcStrafe);

        float inwardPower = Mathf.Clamp01(angleEdgeInward + 1); //need the player's speed towards or away from the target scaled up a bit to be more... useful.
        float strafeLockIntensity = MasterAssistIntensity * Stickiness * strafeMagnitude * targetsInViewCount * inwardPower;
        // The ramp rises instantly but decays toward 0 by avg*0.5 of the gap each frame.
        strafeLockIntensity = Mathf.Max(strafeLockIntensity, Mathf.Lerp(_strafeLockRamp, 0f, avg * 0.5f));
        _strafeLockRamp = strafeLockIntensity;

        Vector2 strafe = strafeLockIntensity * arcSpeedDegrees;
        if (strafe.magnitude > angleTargetOutAssistedAngle * 0.5f)
        {
          // At most half the angle to the aim point, so strafing can't overshoot it.
          strafe = strafe.normalized * angleTargetOutAssistedAngle * 0.5f;
        }

        arc *= strafe;

        //dampener - in reaction to arc speed, player acceleration, position in the angle widget
        //DampenIntensity simulates acquisition so the player can go 'inward' before being dampened
        float dampenIntensity = Mathf.Clamp01((angleEdgeInward + .1f) * 10f);
        dampenIntensity *= MasterAssistIntensity * ((DampenIntensity) + decceleration) * isInRange * (1 - strafeLockIntensity);

        // Deceleration speeds up the blend, so damping reacts quickly when the player slows the
        // stick.
        dampenIntensity = Mathf.Lerp(_dampenRamp, dampenIntensity, Mathf.Clamp01(avg + decceleration));
        _dampenRamp = dampenIntensity;

        float strafeDamp = Mathf.Clamp01(strafeLockIntensity + dampenIntensity);//preclamp

        MouseLookX.DampenFrame = 1 - strafeDamp;
        MouseLookY.DampenFrame = 1 - strafeDamp;
        MouseLookX.AddFrameRotation(arc.x, 0);
        MouseLookY.AddFrameRotation(0f, arc.y);
      }

    }
    // Early exits instead recycle through ResetTargeting, so the lists are empty at the start of
    // every frame.
    RecycleTargetsToPool();
  }

  private bool IsInLockOnRange(TargetPoint tar)
  {
    Vector3 onScreen = RM.mechController.playerCamera.cam.WorldToViewportPoint(tar.Center);
    Vector3 max = RM.mechController.playerCamera.cam.WorldToViewportPoint(tar.Center + RM.mechController.playerCamera.transform.right * tar.Extents);
    float viewExtent = max.x - onScreen.x;
    float distFromCenter = Vector2.Distance(new Vector2(onScreen.x, onScreen.y), new Vector2(0.5f, 0.5f));

    // Viewport units, where the centre is (0.5, 0.5). In range when within the target's projected
    // horizontal radius plus a 0.035 margin.
    return distFromCenter < viewExtent + 0.035f;
  }

  private void ResetTargeting()
  {
    RecycleTargetsToPool();
    MouseLookX.ResetAimAssist();
    MouseLookY.ResetAimAssist();
    _targetLocked = null;
    _targetSelectionReset = false;
  }
}
