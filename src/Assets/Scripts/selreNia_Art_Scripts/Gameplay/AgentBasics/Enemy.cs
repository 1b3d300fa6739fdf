using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enemy : BaseDamageable, GameplayAudioManager.IGameplayAudioInstance
{
	public Type _enemyType;

	/// enemies have a list of weapons that they can switch between
	public List<EnemyWeapon> weapons;
	private Dictionary<string,int> _weaponDict = new Dictionary<string, int>();
    private EnemyWeapon _currentWeapon;
    /// <summary>
    /// -1 means no weapon selected.
    /// </summary>
    private int _weaponIndex = -1;
    private bool _hasWeapon = false;

	/// whether or not the enemy is static - meaning it doens't move
	protected bool _isStatic;

	/// alert, lose target distance
	public float alertDist;
	public float loseTargetDist;

	/// time left until the enemy reaches its flying destination
    private float flyTimer;
	/// time in the current AI state
	private float stateTimer;

	/// Sometimes there's a more complex avatar for flying. It can be setup in the Editor
	public GameObject flyingAvatar;
	/// start position when switching to flying state, the ending position (either spawner or player or mouse position)
	private Vector3 _flyingPositionStart, _flyingPositionEnd;

	/// enemies can have a target to attack either overwritten by scripting, targeting the player or the gadget or the mouse
	public Transform attackTarget;
	/// if an enemy is frozen it spawns an IceBlock
	private IceBlock _iceBlock;
	/// determines which script is taking over the enemy. Flying objects can need to be grounded by an external script after their stateTimer ran out
	private bool _isFlying;

	// === Public state 


	public State currentState = State.Idle;
	public State stateOnAlert = State.Attacking;
	/// <summary>
	/// 1 is normal flight speed. Values above 1 speed up flyTimer and fade back to 1.
	/// </summary>
	private float flyTimerMultiplier = 1;
	private float flyTimerMultiplierFade = 3;

	// === Components
	/// the head that will be rotate when rotateHead is set true
	public Transform head;
	public Vector3 headRotateOffset;
	private float _headDriftSeed;
	/// the body overrides Enemy.transform so that we have a pivot on the ground but can manipulate the body transform however
	public Transform bodyHolder;

	/// will let the enemy rotate into the direction of the velocity (for bullet style behaviour)
	public bool rotateToVelocity;
	/// bodies can have a random rotation to look more different
	public bool randomizeStartRotation;

	/// time the enemy spends in alerted state before attacking
	public float alertedDelay = 2;
	/// time the enemy spends stunned after being frozen
	public float stunnedDelay = 1;
	/// how long the enemy attacks when reaching attack state
	[Tooltip("This is the DEFAULT time for attacking. Overridden by weapon!")]
	public float attackLength = 4;
	/// how long the enemy needs to reload after an attack
	[Tooltip("This is the DEFAULT time for reloading. Overridden by weapon!")]
	public float reloadLength = 2;
	/// how long the enemy stays in the ice block after being frozen
	private float freezeLength = 8;
	/// flying enemies travel for this amount of time before switching back to alerted
	public float flyingLength = 5;

	/// if this is turned on the enemy will count towards the wave enemies defeated counter
    public bool countInEnemyTotal = true;
	/// if this is turned on the enemy will have a 'stun' animation where it reloads after being frozen
    public bool canBeStunned = true;
	/// if this is turned on the enemy will rotate its head to the target
    public bool rotateHead = true;
	/// head can drift side to side (x) and side to up (y)
	public Vector3 headDriftValues = Vector2.zero;
	/// this value sets how quickly the enemy slerps back to look forward during the reloading state
	public float headReloadLookBackTime = 3f;

	/// body should rotate to the target
    public bool rotateBody = true;
	public float bodyRotateSpeed;
	private Vector3 _velocity = Vector3.zero;
	private Vector3 _lastPosition = Vector3.zero;

	public bool showStateParticleFX = true;
	public bool attackRequiresLineOfSight = true;

	// === Audio
	public BreakableFractureFX _fractureFX;
	private float _ambientSFXStartVol = 1f;
	public string _ambientSFX = "";
	private bool _canTargetPlayer = true;

	// === Collider
	public LayerMask _lineOfSightMask;

	// === Enemy Wave
	private EnemyWave _enemyWave;

	// === Animation
	private Animator _animator;
	private EnemyAnimationController _enemyAnimation;
	private Enemy.State _stateAfterReload = State.Attacking;
	public const float ANIMATION_SPEED_VARIABILITY = 0.2f;
    private Quaternion lastHeadRot = Quaternion.identity;
	private const TorvaBexEasing.EaseType DEFAULT_FLYING_EASE = TorvaBexEasing.EaseType.EaseInOutQuad;
	private TorvaBexEasing.EaseType _flyingEaseType = DEFAULT_FLYING_EASE;

	// === Dependency
	public Enemy _enemyDependency;

	// === Ambient SFX 
	private ClockStone.AudioObject _ambientAudioObject;

	// === Target tracking
	private bool _lostAttackTargetInAlertMode;
	private const float LOSE_TARGET_TIME = 1.5f;
	private const float REGAIN_TARGET_ATTACK_DELAY = 0.4f;
	private const float SNAP_TO_REGAIN_TARGET_ATTACK_DELAY_THRESHOLD = 0.2f;
	private float _loseTargetTimer;
	private bool _hasPlayerLOS;

	// === ENEMY CODE

	public enum Type
	{
		jock,			// Red 1st enemy with a total counter for the 1st mission
		jumper,			// Red 2nd enemy with a weapon lock on and den growing off of player
		roller,			// Red 3rd enemy with a moving weapon lock on
		frog,			// Red 4th enemy who spawns as creeper
		guardian,		// Red 5th enemy who deflects gadget projectiles
		barnacle,		// Creep who attaches under platforms and slams down
		balloon,		// Creep that floats near player and explodes
		ringer,			// Creep that latches onto walls to lock on and fire
		boxer,			// Creep that goes after player and punches
		bossBasic,		// Boss enemy with state changes where black shield goes down
		mimic,          // Green prism creature that attacks the player with illusions of itself
		shocker,        // Enemy that places shock zones which damage the player over time
		tripwire,       // Enemy that places proximity tripwires as well as reduce player attack speed
		forcefield,     // Enemy that places a shield over half the arena, which can be destroyed to regain health
		shockerAndForcefield,  // combination boss between forcefield and shocker
		demonBall,
		ufo
	}

	public enum State
	{
		Idle,
		Alerted,
		Stunned,
		Attacking,
		Reloading,
		Frozen,
		Flying,
		Hidden
	}

	// === QUERY METHODS


	public EnemyWeapon CurrentWeapon => _currentWeapon;
	public bool HasWeapon => _hasWeapon;

	/// <summary>
	/// TargetPoint is updated only when the value actually changes.
	/// </summary>
	public virtual bool IsStatic 
    {
		get => _isStatic;
		set 
        {
			if (_isStatic != value) 
            {
				_isStatic = value;
				var targetP = this.GetComponent<TargetPoint>();
				if (targetP != null) 
                {
					targetP.IsStatic = value;
				}
			}
		}
    }

    
    /// <summary>
    /// the index of the weapons
    /// </summary>
    /// <value>need to set the displayInGame of the respective EnemyWeapons First, then set the index(-1 for null)</value>
    private int WeaponIndex 
    {
        get => _weaponIndex;
        set 
        {
            // Assigning the current index again returns here, so the line-of-sight override is not
            // reapplied.
            if (_weaponIndex == value) { return; }
            _weaponIndex = value;
            if (_weaponIndex < 0 || _weaponIndex >= weapons.Count) 
            {
                _currentWeapon = null;
                _hasWeapon = false;
            } 
            else 
            {
                _currentWeapon = weapons[_weaponIndex];
                _hasWeapon = true;
                // for now, lineOfSightSetting will override attackRequiresLineOfSight
                // NOTE: attackRequiresLineOfSight is set on Setup, so changing and setting
                // the weapon won't get reflected unless done through SetWeapon(
                if (_currentWeapon.lineOfSightSetting != EnemyWeapon.LineOfSight.FollowDefault) {
                    // A weapon set to FollowDefault leaves attackRequiresLineOfSight as the
                    // previous weapon left it. The value is only ever overwritten by a weapon that
                    // overrides it.
                    attackRequiresLineOfSight = _currentWeapon
                        .lineOfSightSetting ==
                        EnemyWeapon.LineOfSight.OverrideRequireLineOfSight;
                }
            }
        }
    }
    
    /// <summary>
    /// overriden by a weapon if specifics have been set
    /// </summary>
    private float AlertDist
    {
        get
        {
            if (!HasWeapon) { return alertDist; }

            // waypoint can overwrite alert distance
            if (HasCurrentWaypoint && CurrentWaypoint.enemyAlertDistanceOverride > -Mathf.Epsilon) {
                return CurrentWaypoint.enemyAlertDistanceOverride;
            }
            
            if (CurrentWeapon.overrideAlertDist > -Mathf.Epsilon) { return CurrentWeapon.overrideAlertDist; }
            return alertDist;
        }
    }
    
    /// <summary>
    /// overriden by a weapon if specifics have been set
    /// </summary>
    public float LoseTargetDist
    {
        get
        {
            if (!HasWeapon) { return loseTargetDist; }

            // if the alert distance is overriden, let's also add more lose target distance
            if (HasCurrentWaypoint && CurrentWaypoint.enemyAlertDistanceOverride > -Mathf.Epsilon) {
                // This keeps a margin between acquiring and losing, e.g. a waypoint override of 15
                // gives a lose distance of 25. It takes precedence over the weapon's lose
                // distance.
                return CurrentWaypoint.enemyAlertDistanceOverride + 10.0f;
            }
            
            if (CurrentWeapon.overrideLoseTargetDistance > -Mathf.Epsilon) { return CurrentWeapon.overrideLoseTargetDistance; }
            return loseTargetDist;
        }
    }

	public float StateTimer => stateTimer;
	// either set it on the weapon or on the enemy
	private float attackLengthValue
    {
        get
        {
            if (HasWeapon) { return CurrentWeapon.attackLength; }
            return attackLength;
        }
    }

	private float reloadLengthValue
    {
        get
        {
            if (HasWeapon) { return CurrentWeapon.reloadLength; }
            return reloadLength;
        }
    }


	// === ENEMY METHODS

    public void SetCanTargetPlayer(bool canTarget) { _canTargetPlayer = canTarget; }

	// === Gameplay audio instance
	public ClockStone.AudioObject AudioObject => _ambientAudioObject;
	public float TargetVolume => _ambientSFXStartVol;

	public override void Setup()
	{
		SetupEnemyWeapons();

		// make enemy add itself to list of enemies in the ObjectManager for easy attack purposes
		ObjectManager.Instance.RegisterEnemy(this);

		// setup components
		base.Setup();

		// A per-instance seed keeps head drift from lining up across enemies.
		_headDriftSeed = this.GetHashCode() * 0.1f;

		// This runs before EnemySetup falls back to transform. With no bodyHolder assigned in the
		// inspector, no animator or animation controller is found here.
		if (this.bodyHolder != null)
		{
			// see if this body has an Animation Controller, needed to ensure we don't try to play an animation
			// with this component that isn't present
			_enemyAnimation = bodyHolder.GetComponent<EnemyAnimationController>();

			// fallback
			if (_enemyAnimation == null)
			{
				// body animation
				_animator = bodyHolder.GetComponent<Animator>();
			}
		}
		if (_animator && _animator.runtimeAnimatorController != null)
        {
            _animator.ResetTrigger("HIT");
            _animator.Play("IDLE");
            // A random start offset and a speed within ±0.2 keep idle animations from playing in
            // sync.
            _animator.SetFloat("OFFSET", Random.Range(0.0f,_animator.GetCurrentAnimatorStateInfo(0).length));
			_animator.SetFloat("SPEED", 1.0f + Random.Range(-ANIMATION_SPEED_VARIABILITY, ANIMATION_SPEED_VARIABILITY));

		}
		if (randomizeStartRotation)
		{
			// create a starting random rotation of the enemy body
			Random.InitState((int)(transform.position.x + transform.position.z));
			transform.Rotate(new Vector3(0f,Random.Range(0f,360f),0f));
		}

		// look at player on start
		if (rotateBody && RM.drifter != null)
		{
			var targetRot = new Vector3(RM.playerPosition.x,transform.position.y,RM.playerPosition.z) - this.transform.position;
			transform.rotation = Quaternion.LookRotation(targetRot,Vector3.up);
		}

		// per-enemy-type huge amount of code to setup more specific things
		EnemySetup();

		// sets up the weapons, starts in attacking state
		EnemyStart();

		// With the reload shader in use, the enemy starts shown as fully reloaded.
		if (!useReloadShaderProperty)
		{
			SetReloadShaderFXAmount(0.0f);
		}
		else
		{
			SetReloadShaderFXAmount(1.0f);
		}

		// see if this enemy should use an ambient sound
		StartAmbientAudio();
	}

	public virtual void SetupEnemyWeapons() 
	{
		Collider[] collidersToIgnore = GetCollidersToIgnore();

		for (int i = 0; i < weapons.Count; i++) 
		{
			// create lookup for names to weapon index
			_weaponDict.Add(weapons[i].weaponID, i);

			// make sure that attack doesn't collide with the same colliders as the enemy
			weapons[i].SetCollidersToIgnore(collidersToIgnore);
		}
	}

	public virtual Collider[] GetCollidersToIgnore() { return null; }

	public Animator GetAnimator() 
	{
		if (_animator && _animator.runtimeAnimatorController != null) 
		{
			return _animator;
		} 
		else 
		{
			return null;
		}
	}

	public override Type GetEnemyType() {
		return _enemyType;
	}

	/// <summary>
    /// some enemies have dependencies where if one enemy dies another does too
    /// </summary>
    /// <param name="other">the dependent enemy</param>
    public void SetEnemyDependency(Enemy other) 
    {
        _enemyDependency = other;
    }

	/// some enemies might want to random setting during setup
	public virtual void EnemySetup()
	{
		// start with a random stateTimer
        stateTimer = Random.Range(0f, attackLengthValue);
        // body is set to self if not by inspector
        if(bodyHolder == null)
        {
            bodyHolder = transform;
        }
		// let's not have flying objects unless they descent
		if (flyingAvatar != null)
		{
			flyingAvatar.SetActive(false);
		}
        // stateTimer above was drawn before any weapon is set, so it uses the enemy's own
        // attackLength.
        if(weapons.Count > 0)
        {
            SetWeapon(0);
        }
	}
	/// some enemies might want to initialize at a specific state
	public virtual void EnemyStart()
	{
		SetState(State.Idle);
	}

	// === States ===
	
	/// this method controls the beginning of the showStateParticleFX and resetting animations, e.g. triggers
	public void SetState (State newState) 
	{
		// reset state flags
		if (currentState == State.Hidden) 
		{
			OnSetHidden(false);
		}
		
		if (currentState == State.Flying) 
		{
			OnSetFlying(false);
		}

		// reset animations cancel attack
		if (newState != State.Attacking) 
		{
			// cancel attack
			if (_animator != null && _animator.runtimeAnimatorController != null) 
			{
				_animator.logWarnings = false;
				_animator.SetBool("ATTACKING", false);
			}
		}

		currentState = newState;
		// state machine
		switch (currentState) 
		{
			case State.Idle:
				if (HasWeapon) 
				{
					// Entering Idle refills the weapon so the next attack starts loaded.
					CurrentWeapon.Reload();
				}
				OnSetIdle();
				break;						
			case State.Alerted:
				OnSetAlerted();
				stateTimer = alertedDelay;
				break;
			case State.Stunned:
				OnSetStunned();
				stateTimer = stunnedDelay;
				break;
			case State.Attacking:
				// Set animator state or use Enemy Animation Controller if available
                if(_enemyAnimation != null)
                {
                    _enemyAnimation.Attack();
                }else if (_animator != null && _animator.runtimeAnimatorController != null) 
				{
					_animator.logWarnings = false;
					_animator.SetBool("ATTACKING", true);
				}
				
				// particle attack ring
				if (showStateParticleFX) 
				{
					RM.exploder.AttackRing(transform.position);
				}
				if (useReloadShaderProperty) 
				{
					SetReloadShaderFXAmount(0f);
				}

				// enemy attack cue
				AudioController.Play("ENEMY_ATTACK_CUE",transform.position, null);
				OnSetAttacking();

				// start a damage display based on attackLength
				DoDamageDisplayRoutine();
				
				// The timer is set after OnSetAttacking, and the weapon starts last, so the weapon
				// attack length in force at this point decides the duration.
				stateTimer = attackLengthValue;
				if (HasWeapon) 
				{
					CurrentWeapon.StartAttack();
				}
				break;
			case State.Reloading:
				// Set animator
				if (_animator != null && _animator.runtimeAnimatorController != null)
				{
					_animator.logWarnings = false;
					_animator.SetBool("RELOADING",true);
				}
				AudioController.Play("ENEMY_RELOAD",transform.position, null);
				
				OnSetReloading();
				stateTimer = reloadLengthValue;
				break;
			case State.Frozen:
				OnSetFrozen();
				stateTimer = freezeLength;
				break;

			case State.Flying:
				OnSetFlying(true);
				// Flying also sets stateTimer, but flight progress is driven only by flyTimer.
				stateTimer = GetFlyTime();
				break;
			
			case State.Hidden:
				// Hidden sets no timer; it lasts until something else changes state.
				OnSetHidden(true);
				break;
		}
		
		// cancel weapon attack
		if (newState != State.Attacking && HasWeapon) 
		{
			CurrentWeapon.StopAttack();

			// cancel attack on animationController
			if (_animator != null && _animator.runtimeAnimatorController != null) 
			{
				_animator.logWarnings = false;
				_animator.SetBool("ATTACKING", false);
			}
		}

		// cancel reloading on animator
		if (newState != State.Reloading) 
		{
			if (_animator != null && _animator.runtimeAnimatorController != null)
			{
				_animator.logWarnings = false;
				_animator.SetBool("RELOADING",false);
			}
		}

		// game state particle
		if (showStateParticleFX) {
			// Particles spawn 1 unit above the head if there is one, otherwise 1 unit above the
			// pivot.
			RM.exploder.AIStateChange(newState, (head != null ? new Vector3(transform.position.x, head.position.y + 1, transform.position.z) : transform.position + Vector3.up));
		}
	}

	protected override void OnEnable() 
	{
		base.OnEnable();
		// Re-registers only when an audio object already exists. The first registration happens
		// when the object is spawned.
		if (_ambientAudioObject != null) 
		{
			GameplayAudioManager.RegisterGameplayAudioInstance(this);
		}
	}

	protected override void OnDisable() 
	{
		base.OnDisable();
		// Unregisters unconditionally, including when nothing was ever registered.
		GameplayAudioManager.UnregisterGameplayAudioInstance(this);
	}

	/// <summary>
	/// Per-frame update for enemy, updating components and controlling states, as well as determining when to cycle between states.
	/// Super is called first.
	/// </summary>
	/// <param name="deltaTime"></param>
	public override void OnUpdate(float deltaTime)
	{
		base.OnUpdate(deltaTime);
		// for rotateToVelocity, need to keep track of last position
		if (rotateToVelocity) {
			// This is tracked before the alive check so positions stay current. On the first frame
			// _lastPosition is the origin, so the direction points away from world zero.
			_velocity = (transform.position - _lastPosition).normalized;
			_velocity.y = 0.0f;
			_lastPosition = transform.position;
		}
		// make sure we are alive
		if (!GetIsAlive()) { return; }

		// per-enemy type code
		EnemyUpdate();

		// == Determine whether enemy has target

		// search for a target
		attackTarget = SearchForTarget();
		if (attackTarget) {
			// && binds tighter than ||, so this is true when line of sight is not required, or
			// when it is required and the raycast reaches the player. The raycast only runs in the
			// first case.
			_hasPlayerLOS = attackRequiresLineOfSight && GetPlayerLineOfSight() || !attackRequiresLineOfSight;
		} else {
			_hasPlayerLOS = false;
		}
		
		// if enemy has a head (visual component),
		// the head should look at the target and
		// to drift as given by head drift values
		Quaternion headRotDest = Quaternion.identity;
		if (rotateHead && head != null) {
			if (attackTarget != null) {
				headRotDest = Quaternion.LookRotation(
					(Utils.GetShakeOffsetPosition(
						attackTarget.position,
						headDriftValues.x,
						headDriftValues.y,
						1,
						_headDriftSeed
					) - head.position),
					Vector3.up
				);
			} else {
				headRotDest = Quaternion.LookRotation(transform.forward);
			}
		}

		switch (currentState) 
		{
			case State.Idle:
				if (attackTarget != null) 
				{
					if (_hasPlayerLOS) {
						_lostAttackTargetInAlertMode = false;
						// alert the enemy if they have a target
						SetState(State.Alerted);
					}
				}
				if (HasWeapon) 
				{
					CurrentWeapon.Idle();
				}
				break;
			case State.Alerted:
				// check if alerted or not
				if (_canTargetPlayer) 
				{
					// if there is an attack target, stay in alerted state on a while loop
					if (attackTarget && _hasPlayerLOS) 
					{
						if (_lostAttackTargetInAlertMode) {
							_lostAttackTargetInAlertMode = false;
							// give some reprieve before attacking as it catches the player off guard  
							stateTimer = REGAIN_TARGET_ATTACK_DELAY;
						}
						
						// reset this timer so that once lost, won't go into state where reverting
						_loseTargetTimer = LOSE_TARGET_TIME;
						if (stateTimer <= 0) 
						{
							SetState(stateOnAlert);
						}
					} 
					else // else, lose target timer, and back to idle
					{
						_loseTargetTimer -= 1f * deltaTime;
						// 1.5 - 0.2 = 1.3. Once the target has been out of sight for more than 0.2
						// s, regaining it counts as a re-acquire and uses the shorter
						// REGAIN_TARGET_ATTACK_DELAY.
						const float LOSE_TARGET_TRANSITION = LOSE_TARGET_TIME - SNAP_TO_REGAIN_TARGET_ATTACK_DELAY_THRESHOLD;
						if (_loseTargetTimer <= LOSE_TARGET_TRANSITION) {
							_lostAttackTargetInAlertMode = true;
						} else {
							_lostAttackTargetInAlertMode = false;
						}
						
						if (_loseTargetTimer <= 0)
						{
							SetState(State.Idle);
						}
					}
				}
				if (HasWeapon) 
				{
					CurrentWeapon.Idle();
				}
				break;
			case State.Stunned:
				// in stunned state the enemy doesn't do anything but visuals
				if (stateTimer <= 0) 
				{
					// Leaving stun with a visible target goes through Reloading, not straight into
					// an attack.
					if (attackTarget != null && _hasPlayerLOS) 
					{
						SetState(State.Reloading);
					} 
					else 
					{
						SetState(State.Alerted);
					}
					
					if (HasWeapon) 
					{
						CurrentWeapon.Idle();
					}
				}
				break;
			case State.Attacking:
				// Update weapon aiming
				if (HasWeapon) 
				{
					if (attackTarget != null) 
					{
						CurrentWeapon.TrackTarget(attackTarget);
					}
				}

				// after attacking, reload weapon (no matter if the player is visible or not because the enemy does not know)
				if (stateTimer <= 0) 
				{
					// Any target, visible or not, leads to a reload after the attack.
					if (attackTarget != null) 
					{
						SetState(State.Reloading);
					} 
					else 
					{
						SetState(State.Alerted);
					}
				}
				// if we are attacking, we lose target, go back to idle state and stop attacking
				else if (attackTarget == null) {
					if (HasWeapon) 
					{
						CurrentWeapon.StopAttack();
					}
					SetState(State.Idle);
				}
				break;
			case State.Reloading:
				if (HasWeapon) 
				{
					CurrentWeapon.Reload();

					// update head rotation on castObject x offset
					if (rotateHead && head != null && attackTarget != null) {
						headRotDest = Quaternion.LookRotation(
							(Utils.GetShakeOffsetPosition(
								attackTarget.position,
								headDriftValues.x,
								headDriftValues.y,
								1,
								_headDriftSeed
							) - head.position),
							Vector3.up
						);
					}
				}

				if (useReloadShaderProperty) 
				{
					// Shader progress is the fraction of reload elapsed, e.g. reload 2 s with 0.5
					// s left gives 1 - 0.25 = 0.75.
					SetReloadShaderFXAmount(TorvaBexEasing.Linear(0f, 1f, 1f - (stateTimer / reloadLengthValue)));
				}

				// after reloading, attack again
				if (attackTarget && _hasPlayerLOS) {
					if (stateOnAlert == State.Reloading) {
						_stateAfterReload = State.Attacking;
					} else {
						_stateAfterReload = State.Alerted;
					}
					_loseTargetTimer = LOSE_TARGET_TIME;
					// The flag is set while the target is visible. When the enemy then enters
					// Alerted, the first Alerted update swaps alertedDelay (2 by default) for the
					// 0.4 s regain delay, so it re-attacks quickly after a reload.
					_lostAttackTargetInAlertMode = true;
				} else {
					_loseTargetTimer -= 1f * deltaTime;
					_lostAttackTargetInAlertMode = false;
					
					if (_loseTargetTimer <= 0)
					{
						// _stateAfterReload is a field and keeps its last value between reloads.
						// Once it becomes Idle, it stays Idle until a visible target sets it
						// again.
						_stateAfterReload = State.Idle;
					}
				}

				if (stateTimer <= 0)
				{
					SetState(_stateAfterReload);
				}
				break;
			case State.Frozen:
				break;

			case State.Flying:
				break;
		}

		// == Update positions
		// update two state variables that could have been set at another state
        UpdateFlying();

        // update enemy state behaviors/rotations?
        bool isStateUpdateable = currentState != State.Frozen && currentState != State.Stunned;
        // update head
        if (rotateHead && head != null && isStateUpdateable)
        {
            // rotate the head to head destination
            Quaternion headRot = lastHeadRot;
            // Blending starts from the stored lastHeadRot, not head.rotation, so anything else
            // writing to the head between frames does not feed into the blend. At 60 fps the
            // factor is about 0.33.
            head.rotation = Quaternion.Slerp(headRot, headRotDest * Quaternion.Euler(headRotateOffset), 20f * deltaTime);
            lastHeadRot = head.rotation;
        }
		
        // update body
        if (rotateBody && isStateUpdateable && attackTarget != null)
	    {
	        Vector3 newbodyRot =
	            new Vector3(attackTarget.position.x, transform.position.y, attackTarget.position.z) -
	            transform.position;
		    if (rotateToVelocity) {
			    newbodyRot = _velocity;
		    }

		    transform.rotation = Quaternion.Slerp(transform.rotation,
		        Quaternion.LookRotation(newbodyRot, Vector3.up), bodyRotateSpeed * deltaTime);
	    }


		// decrease state timer
		stateTimer -= 1f * deltaTime;
        // flyTimer runs faster while the multiplier is above 1, so flights finish early.
        // stateTimer still counts at normal speed.
        flyTimer -= flyTimerMultiplier * deltaTime;
		// The speed multiplier decays toward 1 at rate 3 per second. E.g. 3 at 60 fps becomes 3 +
		// (1 - 3) * 0.05 = 2.9 after one frame.
		flyTimerMultiplier = Mathf.Lerp(flyTimerMultiplier, 1f, flyTimerMultiplierFade * deltaTime);

		// Spawning is retried every update for as long as no audio object exists.
		if (_ambientAudioObject == null) {
			StartAmbientAudio();
		}
	}

	private void StartAmbientAudio() {
		if (_ambientAudioObject != null) {
			_ambientAudioObject.Play(0f);
			GameplayAudioManager.RegisterGameplayAudioInstance(this);
		} else {
			_ambientAudioObject = GameplayAudioManager.SpawnGameplayAudioObject(
				_ambientSFX,
				transform,
				-1,
				ref _ambientSFXStartVol
			);
			if (_ambientAudioObject != null) {
				GameplayAudioManager.RegisterGameplayAudioInstance(this);
			}
		}
	}

	#region "WEAPON CYCLE"
	
	// Special weapons can have a bunch of different weapons to cycle an order
	private int[] _weaponCycle;
	private int _currentWeaponInCycle;

	/// <summary>
	/// The array must be non-empty, since element 0 is applied at once. It is stored by reference,
	/// not copied.
	/// </summary>
	public void SetWeaponCycle(int[] weaponCycle) {
		_weaponCycle = weaponCycle;
		_currentWeaponInCycle = 0;
		SetWeapon(_weaponCycle[_currentWeaponInCycle]);
	}

	public void CycleWeapon() {
		if (_weaponCycle == null || _weaponCycle.Length == 0) {
			// nothing
		} else {
			// get next index (wrapped)
			int nextIndex = _currentWeaponInCycle + 1;
			// Wraps around, e.g. length 3 at index 2 goes back to 0.
			if (nextIndex >= _weaponCycle.Length) {
				nextIndex = 0;
			}
			
			// save it
			_currentWeaponInCycle = nextIndex;
			
			// assume nextIndex is valid
			SetWeapon(_weaponCycle[_currentWeaponInCycle]);
		}
	}

	public void ClearWeaponCycle() {
		_weaponCycle = null;
		_currentWeaponInCycle = 0;
	}
	
	#endregion
	
	/// <summary>
	/// Get the weapon index given an ID
	/// </summary>
    public int GetWeaponID(string ID)
    {
	    // up to the caller if they want to set it to something
	    if (ID == "") return -1;
	    
        if (_weaponDict.ContainsKey(ID) == true)
        {
            return _weaponDict[ID];
        }

        Debug.LogWarning("Couldn't find Weapon with ID " + ID);
        return -1;
    }

	/// Attacks in scripts should mostly be set through weapon
	public void SetWeapon(string ID)
	{
		// special case - to clear a weapon
		if (ID == "") {
			// An empty ID clears the weapon and hides all weapons.
			SetWeapon(-1);
		} else if (_weaponDict.ContainsKey(ID) == true)
		{
			SetWeapon(_weaponDict[ID]);
		}
		else
		{
			Debug.LogWarning("Couldn't find Weapon with ID " + ID);
		}
	}
	/// Attacks in scripts should mostly be set through weapon
    public void SetWeapon(int index)
    {
		// if index is -1, no weapon
        if (index >= 0 && index < weapons.Count)
        {
			WeaponIndex = index;
            for (int i = 0; i < weapons.Count; i++)
            {
                // only weapon given by index should be visible
                if ( i == index)
                {
                    weapons[i].SetVisible(true);
                }
                else
                {
                    weapons[i].SetVisible(false);
                }
            }
        } 
        else
        {
            // no weapons
            if (index < 0)
            {
	            WeaponIndex = -1;
	            for (int i = 0; i < weapons.Count; i++)
	            {
		            weapons[i].SetVisible(false);
	            }
            }
            else
            {
                // An index past the end only logs. The current weapon and visibility are left
                // unchanged.
                Debug.LogError("Tried to switch to weapon that is out of index");
            }
        }

    }

	public void SetNextWeapon()
	{
		// From -1 (no weapon) this selects 0. With an empty list it still asks for 0 and hits the
		// error log.
		int nextIndex = WeaponIndex + 1;
		if (nextIndex >= weapons.Count)
		{
			nextIndex = 0;
		}

		SetWeapon(nextIndex);
	}

	public virtual void OnSetIdle() {}

	public virtual void OnSetAlerted() {}

	public virtual void OnSetStunned() {}

	public virtual void OnSetAttacking() {}


	public virtual void OnSetReloading() {}

	public virtual void OnSetFlying(bool flying)
	{
		if (flyingAvatar != null)
		{
			flyingAvatar.SetActive(flying);

			// turn off visual elements of enemy when flying
			OnSetHidden(flying);
		}
	}

	public void SetFlySpeedMultiplier(float factor) {
		flyTimerMultiplier = factor;
	}

	/// <summary>
	/// Which waypoint is this enemy going to? Waypoints are important for fly.
	/// </summary>
	private EnemyWaypoint _currentWaypoint;
	private bool _hasCurrentWaypoint;
	public EnemyWaypoint CurrentWaypoint => _currentWaypoint;
	public bool HasCurrentWaypoint => _hasCurrentWaypoint;

	/// <summary>
	/// current waypoint path if taking one
	/// </summary>
	private EnemyWaypointPath _currentWaypointPath;

	public void SetCurrentWaypoint(EnemyWaypoint newWaypoint) {
		_currentWaypoint = newWaypoint;
		// The flag caches the null check used by the distance getters.
		_hasCurrentWaypoint = _currentWaypoint != null;
	}

	#region "FLYING"

	public void SetFlyingEaseType(TorvaBexEasing.EaseType newEase) {
		_flyingEaseType = newEase;
	}

	public void ResetFlyingEaseType() {
		_flyingEaseType = DEFAULT_FLYING_EASE;
	}

	public virtual void UpdateFlying()
    {
	    // nothing to do
	    if (!_isFlying) return;
	    
	    if (flyTimer <= 0) 
        {
		    // done flying
            transform.position = _flyingPositionEnd;

            // could be default or player lock or custom target
		    if (_currentWaypointPath != null && _currentWaypointPath.isLoop) {
			    // reset timer and keep flying
			    flyTimer = GetFlyTime();
		    } else {
			    // only revert back to alerted if valid state
			    if (currentState == Enemy.State.Flying) {
				    OnSetFlying(false);
				    SetState(State.Alerted);
			    }
			    
			    // no longer updating
			    _isFlying = false;
		    }
        }
		// 0 means it's reached the end, 1 means it's just getting started
		else 
        {
			// override travel function if requested
			if (flyingAvatar != null)
			{
				Vector3 tempY = Vector3.Lerp(_flyingPositionStart, _flyingPositionEnd + Vector3.up * GetPositionOffsetHeight(), TorvaBexEasing.Ease(1f, 0f, flyTimer / GetFlyTime(), _flyingEaseType));
				tempY += Utils.GetPerlinNoiseVector3Abs(Time.time * 2, 0.1f);
				flyingAvatar.transform.position = tempY;

				// simple rotation to target
				flyingAvatar.transform.LookAt(_flyingPositionEnd + Vector3.up * GetPositionOffsetHeight());
			}
			// default flying behavior
			else 
			{
				Vector3 newPosition;
				if (_currentWaypointPath != null) {
					// this is a percentage
					float travelAmount = TorvaBexEasing.Ease(1f, 0f, flyTimer / GetFlyTime(), _flyingEaseType);
					newPosition = _currentWaypointPath.spline.GetPoint(travelAmount);
					
					// waypoint paths can also set the curve to rotate the transform by local forward
					// either we don't have an attack target, or we are going to take that curve into account
					if (_currentWaypointPath.turnToFaceVelocityCurve != null) {
						// rotateToVelocity stays at whatever the curve last set after the flight
						// ends, until StopFlying clears it.
						rotateToVelocity = _currentWaypointPath.turnToFaceVelocityCurve.Evaluate(flyTimer / GetFlyTime()) > 0.5f || !attackTarget;
					}
				}
				else {
					newPosition = Vector3.Lerp(_flyingPositionStart, _flyingPositionEnd, TorvaBexEasing.Ease(1f, 0f, flyTimer / GetFlyTime(), _flyingEaseType));
                }
                transform.position = newPosition;
			}
		}
    }

	private float GetFlyTime()
	{
		float flyTime = flyingLength;
		// Only a positive override replaces flyingLength; 0 or negative uses the enemy default.
		if (_currentWaypointPath != null && _currentWaypointPath.travelTimeOverride > 0) {
			flyTime = _currentWaypointPath.travelTimeOverride;
		}
		return flyTime;
	}
	
	public virtual void StopFlying() 
    {
		_isFlying = false;
		// -1 makes any later UpdateFlying treat the flight as already finished.
		flyTimer = -1;

		rotateToVelocity = false;
    }

    public virtual void FlyToPosition(Vector3 position,bool setStateFlying = true) 
    {
        _flyingPositionStart = transform.position;
        _flyingPositionEnd = position;
		_currentWaypointPath = null;

		ResetFlyingEaseType();

        // fly back to start position
        flyTimer = GetFlyTime();
        _isFlying = true;

		if (setStateFlying) {
			SetState(State.Flying);
		}
    }

	public virtual void FlyToPath(EnemyWaypointPath waypointPath, bool setStateFlying = true, float flyTimerMultiplier = 1.0f) {
		_flyingPositionStart = transform.position;
		_flyingPositionEnd = waypointPath.destination.transform.position;
		_currentWaypointPath = waypointPath;
		SetFlyingEaseType(_currentWaypointPath.easeTypeOverride);
		
		// The ease uses flyTimer / GetFlyTime(). A multiplier below 1 therefore starts part-way
		// along the path, e.g. 0.5 starts halfway. This parameter shadows the flyTimerMultiplier
		// field.
		flyTimer = GetFlyTime() * flyTimerMultiplier;
		_isFlying = true;
		
		if (setStateFlying) {
			SetState(State.Flying);
		}
	}
    #endregion
    
	/// <summary>
	/// When enemy is hidden (i.e. for flying), turn off major components
	/// </summary>
	public virtual void OnSetHidden(bool hidden) 
	{
		// visually
		bodyHolder.gameObject.SetActive(!hidden);

		// collision
		_Collider.enabled = !hidden;

		// weapon
		if (HasWeapon) 
		{
			CurrentWeapon.SetVisible(!hidden);
		}

		// and health bar
		if (ShowHealthBar)
		{
			if (HealthBar != null) 
			{
				HealthBar.SetBarVisibility(!hidden);
			}
		}
	}

	// === Frozen Methods

	public virtual void OnSetFrozen() 
	{
		// The ice block is created on the first freeze and reused on later ones.
		if (_iceBlock == null)
		{			
			// create iceblock
			_iceBlock = Utils.CreateObjectFromResources("Abilities/IceBlock",this.name + "_IceBlock",null).GetComponent<IceBlock>();
			_iceBlock.SetupEnemy(this);
		}

		_iceBlock.SetState(IceBlock.IceBlockState.Frozen);
	}
	
	// At the end of the freeze state, do unfreeze
	public virtual void OnUnFrozen() 
	{
		// stun the enemy as part of the unfreeze
		SetState(State.Stunned);
	}

	// === Helper Methods
	
	public virtual void PlaceOnGround() {
		// move pivot above ground
		transform.Translate(0, GetPositionOffsetHeight(), 0);
	}

	public float GetPositionOffsetHeight() {
		float positionHeight;
		// assume we have a capsule
		if (_Collider.GetComponent<CapsuleCollider>()) {
			positionHeight = _Collider.GetComponent<CapsuleCollider>().height * 0.5f;
		} else {
			// just scale on y
			positionHeight = transform.localScale.y * 0.5f;
		}

		return positionHeight;
	}

	public virtual float GetIceBlockSize()
	{
		Collider _collider = GetComponent<Collider>();
		// probably will fit any enemy
		if (_collider)
		{
			// The bounds diagonal is used, so the block covers the collider in every direction.
			return _collider.bounds.size.magnitude;
		}
		// fallback
		else
		{
			return transform.localScale.x;
		}
	}

	public virtual Transform SearchForTarget() 
	{
		// don't search for targets if mech is dead
		if (RM.mechController && !RM.mechController.GetIsAlive()) {
			return null;
		}
		
		// overwritten by scripting: if an enemy already has a target, it should more easily keep it
		if (attackTarget != null) {
			// Hysteresis: a held target is kept out to LoseTargetDist, while a new one is picked
			// up only inside AlertDist. With alert 10 and lose 15, a player at 12 stays targeted
			// but would not be acquired.
			float distSqrToTarget = Vector3.SqrMagnitude(attackTarget.position - this.transform.position);

			float useLoseTargetDist = LoseTargetDist;
			if (distSqrToTarget > (useLoseTargetDist * useLoseTargetDist)) {
				// out of range
				return null;
			} else {
				return attackTarget;
			}
		}
		
		// if the enemy is close to the player, it should always have the player be a target
		float distSqrToPlayer = Vector3.SqrMagnitude(RM.playerPosition - this.transform.position);

		float useAlertDist = AlertDist;
		if (distSqrToPlayer < (useAlertDist * useAlertDist)) {
			// The distance is measured to RM.playerPosition, but the mech's transform is what gets
			// returned as the target.
			return RM.mechController.transform;
		}

		// else, nothing
		return null;
	}
	
	// LOS
	public bool HasLineOfSight => _hasLineOfSight;
	private bool _hasLineOfSight;
	private bool GetPlayerLineOfSight() 
	{
		RaycastHit hit;

		// if while shooting,
		// if the player leaves the alert distance, then still
		// shoot
		if (Physics.Raycast(new Ray(transform.position, RM.playerPosition - transform.position), out hit, LoseTargetDist, _lineOfSightMask, QueryTriggerInteraction.Ignore))
		{
			if (hit.collider != null)
			{
				// hit something in between
				if (hit.collider.gameObject.CompareTag("Player"))
				{
					_hasLineOfSight = true;
					return true;
				}
				else
				{
					_hasLineOfSight = false;
					return false;
				}
			}
		}

		// else, assume no line of sight
		_hasLineOfSight = false;
		return false;
	}

	// can be used to add per-enemy behaviors
	public virtual void EnemyUpdate() {}

	/// <summary>
	/// don't show health bar while flying
	/// </summary>
	public override void UpdateHealthBar() {
		if (currentState != State.Flying && currentState != State.Hidden) {
			base.UpdateHealthBar();
		}
	}

	/// <summary>
	/// player hits the enemy with an ice effect - freezes the enemy
	/// </summary>
	public void OnHitFreeze(Vector3 hitPosition, int damage) {
		Debug.Log(name + " got hit with a Freeze ability");
		SetState(State.Frozen);
	}
	
	// enemy got hit by player attack
	public override bool OnHit (Vector3 hitPosition, int damage, BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
	{
		// don't process hit if dead
		if (!GetIsAlive()) { return false; }
		
		// don't get hit while frozen
		if (currentState == State.Frozen) return false;
		
		// handle health
		bool damageProcessed = base.OnHit(hitPosition,damage,damageSource);
		
		if (_fractureFX && CurrentHealth <= 0)
		{
			// scale up effect based on damage
			float effectMultiplier = 1f + damage * 0.025f;
			_fractureFX.Explode(8f * effectMultiplier, hitPosition, 10f * 1f, 1f);
		}

		// see if this body has an Animation Controller, needed to ensure we don't try to play an animation
		// with this component that isn't present
		if (_enemyAnimation != null) 
		{
			// trigger the animation
			_enemyAnimation.Hit();

			// damage was processed
			return damageProcessed;
		}

		// play a hit on the enemy?
		if (_animator != null && _animator.runtimeAnimatorController != null) 
		{
			// immediately play the hit animation
			_animator.logWarnings = false;
			// special animation for knockback
            _animator.SetTrigger("HIT");
		}

		return damageProcessed;
	}

	/// some enemis are more complex and need extra behavior for dying
	public override void Die(BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown) 
	{
		// runs _Collider.enabled = false
		// plays destroyed animation
		// allows a delay to play death animation by adding to dieAnimation coroutine
		// ends with destroy game object

		if (_ambientAudioObject != null) {
			// Ambient audio is stopped and unregistered before base.Die, while this object is
			// still intact.
			_ambientAudioObject.Stop();
			GameplayAudioManager.UnregisterGameplayAudioInstance(this);
		}

		// pass damageSource for when we want to spawn a health drop
		base.Die(damageSource);

		// If the enemy has a dependent enemy, it should also die at this time
		if (_enemyDependency != null && _enemyDependency.GetIsAlive()) {
			_enemyDependency.Die(damageSource);
		}

		if (HasWeapon) 
		{
			CurrentWeapon.OnDie();
		}
		
		// notify enemy wave system that we have lost an enemy if this is not a special VS enemy
		if (_enemyWave != null && countInEnemyTotal)
		{
			_enemyWave.OnEnemyDead(this);
		}
		// notify game singleton that we have lost an enemy, but like the enemy wave we don't do this for Versus enemies
		// these versus enemies will register when they lose their own wave systems
		if (countInEnemyTotal)
		{
			// UI
			if (RM.ui != null) 
			{
				RM.ui.OnGotKill();
			}

			Singleton<Game>.Instance.OnEnemyKill(_damageableType);
		}

	}
	
	// when the player leaves a trigger area for the enemy, it will be set to inactive
	public override void ForceDie() {
		// notify enemy wave system that we have lost an enemy if this is not a special VS enemy
		if (_enemyWave != null && countInEnemyTotal)
		{
			_enemyWave.OnEnemyDead(this);
		}
		// notify game singleton that we have lost an enemy, but like the enemy wave we don't do this for Versus enemies
		// these versus enemies will register when they lose their own wave systems
		if (countInEnemyTotal)
		{
			// UI
			if (RM.ui != null) 
			{
				RM.ui.OnGotKill();
			}

			Singleton<Game>.Instance.OnEnemyKill(_damageableType);
		}
        base.ForceDie();
    }

	/// <summary>
	/// play an animation while dying?
	/// DieAnimation is a coroutine run on Die
	/// </summary>
	public override IEnumerator DieAnimation() 
	{
		if (_animator)
		{
			// The animator is removed before the base death coroutine runs, so it no longer drives
			// the body during the death animation.
			Destroy(_animator);
		}
		
		return base.DieAnimation();
	}

	public float GetFreezeLength() { return freezeLength; }
	
	public void SetEnemyWave(EnemyWave w) { _enemyWave = w;	}

	// Editor Gizmos
	public override void DrawGizmosSelected() {
		base.DrawGizmosSelected();
		
		// alert and lose
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position, AlertDist);
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, LoseTargetDist);
	}
}
