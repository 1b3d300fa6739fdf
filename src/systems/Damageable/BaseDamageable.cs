/*
 * Gives props and enemies shared health, a floating health bar, hit flash and squash, a death
 * animation, card drops and a link to the platform beneath them. Start registers the object and
 * calls Setup, and subclasses set maxHealth before Setup copies it into health. OnHit subtracts
 * damage, calls Die at zero or below, and restarts the display routine. Die disables the collider,
 * drops a card, plays a sound and runs a flatten-and-dissolve ease whose callback destroys the
 * object. Each managed update kills the object once the platform under it dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseDamageable : MonoBehaviour, IManagedUpdateBehaviour
{
	/// <summary>
	/// The property IDs are looked up once and shared by every instance.
	/// </summary>
	public static int shaderIDDissolve = Shader.PropertyToID("_Dissolve");
	public static int shaderIDFlash = Shader.PropertyToID("_Flash");
	public static int shaderIDReload = Shader.PropertyToID("_ReloadAmount");
	public static int shaderIDVendAmount = Shader.PropertyToID("_VendAmount");
	public enum DamageableType
	{
		Wall				= 10,
		Platform			= 20,
		Chest				= 30,
		Vendor				= 40,
		Barrel				= 50,
		Decoration			= 60,
		Enemy				= 70,
		Projectile			= 80,
		Crystal				= 90,
		CrystalForcefield	= 95,
		CrystalExplosive	= 97,
		Barricade			= 100,
		EnvironmentPortal	= 110,
		Forcefield			= 120,
	};
	/// <summary>
	/// The type decides, for example, that projectiles show no damage numbers and that only
	/// Platform counts in GetBreakablePlatform.
	/// </summary>
	public DamageableType _damageableType = DamageableType.Wall;

	public int maxHealth = 1;

	private int currentHealth;
	/// <summary>
	/// The setter refreshes the bar only when the value actually changes.
	/// </summary>
	public int CurrentHealth 
	{
		get 
		{
			return currentHealth;
		}
		set
		{
			if(currentHealth != value)
			{
				currentHealth = value;
				UpdateHealthBar();
			}
		}
	}

	[Header("Damage FX")]
	public bool flashOnHit		= true;
	public bool scaleOnHit		= true;
	public bool useReloadShaderProperty = true;
	private Vector3 _startScale;

	/// <summary>
	/// The bar is created only if this is true at Setup. Turning it on later does nothing visible,
	/// because _hasHealthBar stays false.
	/// </summary>
	[SerializeField] private bool showHealthBar	= true;
	public bool ShowHealthBar 
	{
		get 
		{
			return showHealthBar;
		}
		set
		{
			if(showHealthBar != value)
			{
				showHealthBar = value;
				UpdateHealthBar();
			}
		}
	}

	public bool displayDamageCounterText = true;

	public float healthBarHeight = 2.0f;

	public HitSFXCategory onHitSFXType;
	public string onHitSFX = "";
	public string HitSFX
	{
		get 
		{
			// Category None falls back to the onHitSFX string; any other category uses the table
			// at the end of the class.
			return (int)onHitSFXType == 0 ? onHitSFX : GetHitSFXByType(onHitSFXType);
		}
	}

	private ProgressBar _healthBar;
	public ProgressBar HealthBar{ get { return _healthBar; } }
	private bool _hasHealthBar;

	public PlayerCardData dropsCard;
	protected CardPickup _droppedCard;
	public CardPickup GetDroppedCard(){ return _droppedCard; }
	public System.Action dropsCardCollectAction;

	private Vector3 SQUASH_SCALE = new Vector3(1.1f, 0.8f, 1.1f);
	private const float FLASH_TIME = 0.4f;
	private const float SQUASH_TIME = 0.4f;
	private const float DEATH_SCALE_TIME = 0.3f;
	private const float DEATH_SCALE_AMOUNT = 3f;
	private bool _isDead;

	private const float FIND_BREAKABLE_PLATFORM_RAYCAST_DISTANCE = 4f;
	private BaseDamageable _breakablePlatform;

	private bool OverrideOnHitSFX{ get { return onHitSFXType == HitSFXCategory.None; } }

	private Collider _collider;
	/// <summary>
	/// The collider is fetched lazily and cached. Setup also assigns the field directly.
	/// </summary>
	public Collider _Collider
	{
		get
		{
			if(_collider)
				return _collider;

			_collider = GetComponent<Collider>();
			return _collider;
		}
	}

	private Renderer[] _renderers;
	/// <summary>
	/// The renderers are cached on the first call, so child renderers added afterwards are never
	/// included.
	/// </summary>
	public virtual Renderer[] GetRenderers()
	{
		if(_renderers == null)
		{
			_renderers = transform.GetComponentsInChildren<Renderer>();
		}
		return _renderers;
	}

	private Material[] _materials;
	/// <summary>
	/// This flattens every renderer's materials into one cached array. Renderer.materials gives
	/// per-renderer instances, so later property writes affect only this object.
	/// </summary>
	public virtual Material[] GetMaterials()
	{
		if(_materials == null)
		{
			Renderer[] renderers = GetRenderers();
			List<Material> matList = new List<Material>();
			for(int i=0; i<renderers.Length; ++i)
			{
				matList.AddRange(renderers[i].materials);
			}
			_materials = matList.ToArray();
		}

		return _materials;
	}

	private Coroutine _playingCoroutine;
	private Coroutine squashEase;
	private IEnumerator damageRoutine;

	public System.Action<CardPickup> SpawnCardAction;
	public event System.Action OnDestroyed;

	void Start()
	{
		ObjectManager.Instance.RegisterDamageable(this);
		Setup();
	}

	public DamageableType GetDamageableType()
	{
		return _damageableType;
	}

	/// <summary>
	/// Setup instantiates the health bar from the EnemySpawner.ProgressBar prefab hidden, captures
	/// the start scale, fills health and finds the platform underneath.
	/// </summary>
	public virtual void Setup()
	{
		_collider = GetComponent<Collider>();

		if(showHealthBar)
		{
			GameObject healthBar = GameObject.Instantiate(EnemySpawner.ProgressBar);
			_healthBar = healthBar.GetComponent<ProgressBar>();
			_healthBar.SetParent(transform);
			_hasHealthBar = true;
			_healthBar.SetBarVisibility(false, true);
		}

		// Squash and death animations both start from this captured scale.
		_startScale = transform.localScale;

		// This writes the backing field, which skips UpdateHealthBar, so a full-health bar stays
		// hidden.
		currentHealth = maxHealth;

		_breakablePlatform = FindBreakablePlatform();
	}

	protected virtual void OnEnable()
	{
		// The update subscription follows the enabled state, so disabled objects receive no
		// OnUpdate.
		UpdateManager.SubscribeToUpdate(this);
	}

	protected virtual void OnDisable()
	{
		UpdateManager.UnsubscribeFromUpdate(this);

		// Running eases are stopped so they do not keep driving this transform while it is
		// disabled.
		if(squashEase != null)
		{
			TorvaBexEasing.StopEaseStatically (squashEase);
			squashEase = null;
		}

		if(_playingCoroutine != null)
		{
			TorvaBexEasing.StopEaseStatically (_playingCoroutine);
			_playingCoroutine = null;
		}
	}

	public virtual BaseDamageable FindBreakablePlatform()
	{
		RaycastHit hit;
		// The ray starts 0.25 above the pivot and goes 4 units straight down against layer mask 1,
		// which is the Default layer. The first collider hit counts only if it has a
		// BaseDamageable of any type.
		if(Physics.Raycast(transform.position+Vector3.up*0.25f, -Vector3.up*1f, out hit, FIND_BREAKABLE_PLATFORM_RAYCAST_DISTANCE, 1) && hit.collider.GetComponent<BaseDamageable>())
		{
			return hit.collider.GetComponent<BaseDamageable>();
		}
		return null;
	}

	/// <summary>
	/// Both the reload and the vend properties get the same value on every material.
	/// </summary>
	public void SetReloadShaderFXAmount(float amount)
	{
		Material[] materials = GetMaterials();
		for(int i=0; i<materials.Length; ++i)
		{
			materials[i].SetFloat (shaderIDReload, amount);
			materials[i].SetFloat (shaderIDVendAmount, amount);
		}
	}

	public BreakablePlatform GetBreakablePlatform()
	{
		// This returns null unless the damageable underneath has type Platform and is still
		// referenced.
		return (_breakablePlatform != null && _breakablePlatform.GetDamageableType() == DamageableType.Platform) ? _breakablePlatform.GetComponent<BreakablePlatform>() : null;
	}

	public virtual void OnUpdate(float deltaTime)
	{
		//when the break platform dies do damage/kill me
		if(GetIsAlive() && _breakablePlatform != null && !_breakablePlatform.GetIsAlive())
		{
			// Damage equal to the current health brings it to zero. If an override refuses that
			// damage, Die is called directly. Because Die sets the dead flag, this block runs at
			// most once.
			OnHit(transform.position, CurrentHealth, DamageSource.Unknown);
			if(GetIsAlive())
			{
				Die();
			}
			DoDamageDisplayRoutine();
		}
	}

	/// <summary>
	/// Full health hides the bar, and damaged but alive health shows it labelled "Integrity".
	/// Either way, the position and fill are refreshed; for example, 30 of 40 health fills the bar
	/// to 0.75.
	/// </summary>
	public virtual void UpdateHealthBar()
	{
		if(showHealthBar && _hasHealthBar)
		{
			if(currentHealth >= maxHealth && _healthBar.GetVisible())
			{
				_healthBar.SetBarVisibility(false, true);
			}
			else if(currentHealth < maxHealth && currentHealth > 0 && !_healthBar.GetVisible())
			{
				_healthBar.SetBarVisibility(true, false);
				_healthBar.SetBarText("Integrity");
			}
			_healthBar.SetPosition(GetHealthBarPosition());
			float value = (float)currentHealth/(float)maxHealth;
			_healthBar.SetBarValue(value, true);
		}
		else if(_hasHealthBar)
		{
			HealthBar.SetBarVisibility(false, false);
		}
	}

	public void SetNewHealth(int newMaxHealth, int newCurrentHealth)
	{
		// maxHealth is assigned first so the bar refresh triggered by CurrentHealth uses the new
		// ratio.
		maxHealth = newMaxHealth;
		CurrentHealth = newCurrentHealth;
	}

	private Vector3 GetHealthBarPosition()
	{
		return transform.position + Vector3.up * healthBarHeight;
	}

	/// <summary>
	/// The flash is reset to 0 before the routine restarts. On an inactive object the routine is
	/// created but never started.
	/// </summary>
	public void DoDamageDisplayRoutine()
	{
		if(damageRoutine != null)
		{
			StopCoroutine(damageRoutine);
		}
		if(flashOnHit)
		{
			this.SetMaterialPropertyFloat(shaderIDFlash, 0f);
		}
		damageRoutine = DamageDisplayRoutine();
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(damageRoutine);
		}
	}

	public virtual Vector3 GetSquashScale()
	{
		return SQUASH_SCALE;
	}

	/// <summary>
	/// The squash snaps the scale to the squashed shape and eases elastically back over 0.4 s. The
	/// flash fades its property from 1 toward 0 over the same time, one step per frame.
	/// </summary>
	private IEnumerator DamageDisplayRoutine()
	{
		float t = 0f;

		if(scaleOnHit)
		{
			if(squashEase != null)
			{
				TorvaBexEasing.StopEaseStatically (squashEase);
				squashEase = null;
			}

			this.transform.localScale = _startScale;
			Vector3 squashScale = Vector3.Scale(_startScale, GetSquashScale());
			squashEase = TorvaBexEasing.EaseLocalScaleFromStatically(this.transform, squashScale, SQUASH_TIME, TorvaBexEasing.EaseType.EaseOutElastic);
		}

		if(flashOnHit)
		{
			float flashTimer = FLASH_TIME;
			while(flashTimer >= 0f)
			{
				t = flashTimer/FLASH_TIME;
				this.SetMaterialPropertyFloat(shaderIDFlash, t);
				flashTimer -= 1f*Time.deltaTime;
				yield return null;
			}
			this.SetMaterialPropertyFloat(shaderIDFlash, t);
		}
	}

	/// <summary>
	/// Hits on a dead object are ignored and return false. Negative damage raises health. The
	/// return value reports whether this hit left the object dead.
	/// </summary>
	public virtual bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource=DamageSource.Unknown)
	{
		if(_isDead)
			return false;

		if(_damageableType != DamageableType.Projectile && displayDamageCounterText)
		{
			Guirao.UltimateTextDamage.UltimateTextDamageManager.Instance.Add(damage.ToString(), hitPosition, "default");
		}

		// Going through the property keeps the health bar in sync.
		CurrentHealth -= damage;

		if(CurrentHealth <= 0)
		{
			Die(damageSource);
		}

		DoDamageDisplayRoutine();
		return _isDead;
	}

	/// <summary>
	/// The hit point is the collider bounds centre offset back along the direction. The call goes
	/// through the virtual OnHit, so subclass overrides apply to bombs too.
	/// </summary>
	public virtual void OnHitBomb(Vector3 hitDirection, int damage)
	{
		Vector3 dmgPos = transform.position;
		if(_collider)
		{
			dmgPos = _collider.bounds.center;
		}
		OnHit(dmgPos - hitDirection, damage);
	}

	public bool GetIsAlive()
	{
		return !_isDead;
	}

	/// <summary>
	/// This deactivates the object without Die, so no card, sound or OnDestroyed event happens, and
	/// the dead flag is cleared.
	/// </summary>
	public virtual void ForceDie()
	{
		_isDead = false;
		gameObject.SetActive(false);
	}

	public enum DamageSource
	{
		Unknown,
		Dash
	}

	public virtual void Die(DamageSource damageSource = DamageSource.Unknown)
	{
		_isDead = true;

		Destroy(gameObject.GetComponent<TargetPoint>());

		if(_collider != null)
		{
			_collider.enabled = false;
		}

		// The death animation holds the only Destroy call, so an inactive object that dies is
		// never destroyed here.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine(DieAnimation());
		}

		if(HealthBar)
		{
			HealthBar.SetBarVisibility(false, false);
		}

		// Resetting the scale before the ease makes the flatten start from the original size, even
		// in the middle of a squash.
		transform.localScale = _startScale;

		if(damageRoutine != null)
		{
			StopCoroutine(damageRoutine);
		}

		// A kill by dash makes the dropped card pick itself up.
		DropCard(damageSource == DamageSource.Dash);

		DieSFX();
	}

	public virtual void DropCard(bool autoPickup = false)
	{
		if(dropsCard != null)
		{
			// SpawnCardAction is raised only when Spawn reports success.
			if(CardPickup.Spawn(dropsCard, transform.position, out _droppedCard, dropsCardCollectAction, autoPickup, -1))
			{
				if(SpawnCardAction != null)
				{
					SpawnCardAction(_droppedCard);
				}
			}
		}
	}

	public virtual IEnumerator DieAnimation()
	{
		if(_playingCoroutine != null)
		{
			TorvaBexEasing.StopEaseStatically (_playingCoroutine);
			_playingCoroutine = null;
		}

		// The ease flattens the object to three times its width and zero height over 0.3 s. Its
		// callback raises OnDestroyed, destroys the object and the bar, and clears _hasHealthBar.
		_playingCoroutine = TorvaBexEasing.EaseLocalScaleToStatically(this.transform, new Vector3(_startScale.x*DEATH_SCALE_AMOUNT, 0f, _startScale.z*DEATH_SCALE_AMOUNT), DEATH_SCALE_TIME, TorvaBexEasing.EaseType.EaseOutCirc,
			delegate() 
			{
				if(OnDestroyed != null)
				{
					OnDestroyed();
				}
				Destroy(gameObject);

				Destroy(_healthBar);
				_hasHealthBar = false;
			}
		);

		bool playedDieFX = false;
		float timer = 0f;
		// Dissolve rises from 0 to 1 with an ease-out, and DieFX fires once after a quarter of the
		// time, about 0.075 s.
		while(timer < DEATH_SCALE_TIME)
		{
			SetMaterialPropertyFloat(shaderIDDissolve, TorvaBexEasing.EaseOutQuad(0f, 1f, timer/DEATH_SCALE_TIME));
			yield return null;
			timer += 1f*Time.deltaTime;

			if(!playedDieFX && timer >= DEATH_SCALE_TIME*0.25f)
			{
				playedDieFX = true;
				DieFX();
			}
		}
	}

	private string _dieSFX = "ENEMY_DIE";
	public void SetDieSFX(string newDieSFX)
	{
		_dieSFX = newDieSFX;
	}
	public virtual void DieSFX()
	{
		// An empty name silences the death sound; the default is ENEMY_DIE.
		if(_dieSFX != "")
			AudioController.Play(_dieSFX, transform.position, null);
	}

	public virtual void DieFX()
	{
		RM.exploder.DemonDie(transform.position);
	}

	public virtual void OnTelefragStart()
	{}
	public virtual void OnTelefragEnd()
	{}

	public virtual Enemy.Type GetEnemyType()
	{
		// Objects that are not enemies report balloon by default.
		return Enemy.Type.balloon;
	}

	void OnDrawGizmosSelected()
	{
		DrawGizmosSelected();
	}
	public virtual void DrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawRay(GetHealthBarPosition(), Vector3.right);
	}
	public enum HitSFXCategory{
		None			= 0,
		Demon			= 10,
		Concrete		= 20,
		Wood			= 30,
		Glass			= 40,
		Metal			= 50,
		Forcefield		= 60
	}
	public string GetHitSFXByType(HitSFXCategory newSFX){
		string result;
		switch(newSFX)
		{
			case HitSFXCategory.None:
				result = "";
				break;
			case HitSFXCategory.Demon:
				result = "";
				break;
			case HitSFXCategory.Concrete:
				result = "IMPACT_BREAKABLE_CONCRETE";
				break;
			case HitSFXCategory.Wood:
				result = "IMPACT_BREAKABLE_WOOD";
				break;
			case HitSFXCategory.Glass:
				result = "IMPACT_BREAKABLE_GLASS";
				break;
			case HitSFXCategory.Metal:
				result = "IMPACT_BULLET_METAL";
				break;
			case HitSFXCategory.Forcefield:
				result = "IMPACT_FORCEFIELD";
				break;
			default:
				result = "";
				break;
		}
		return result;
	}

	public void SetMaterialPropertyFloat(int propertyID, float value)
	{
		Material[] materials = GetMaterials();
		for(int i=0, count=materials.Length; i<count; ++i)
		{
			materials[i].SetFloat(propertyID, value);
		}
	}

	/// <summary>
	/// This lets subclasses raise OnDestroyed without going through DieAnimation.
	/// </summary>
	protected void TriggerOnDestroyed()
	{
		if(OnDestroyed != null)
		{
			OnDestroyed();
		}
	}
}
