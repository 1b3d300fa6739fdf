/*
 * Makes a damageable prop whose health comes from a default of 40 or an inspector override. Each
 * hit drives an optional fracture effect, and the prop plays a category-chosen break sound on
 * death in place of the base death effect. When manualBreakOnly is set, ordinary hits are refused.
 * Only OnHitManual and OnHitBombManual get through, by raising a bypass flag for the length of the
 * call. Bombs ignore their passed damage and always deal 40.
 */
using UnityEngine;

public class Breakable : BaseDamageable
{
	/// <summary>
	/// Bomb damage equals the default health, so a single bomb breaks a breakable that has no
	/// health override.
	/// </summary>
	private const int BREAKABLE_HEALTH		= 40;
	private const int BOMB_DAMAGE			= 40;

	public string breakSound = "EXPLOSION_SMALL";
	public string _ambientSFX = "";
	/// <summary>
	/// This squash is milder than the base class's 1.1/0.8 shape.
	/// </summary>
	private Vector3 BREAKABLE_SQUASH_SCALE = new Vector3(1.05f, 0.95f, 1.05f);

	[Header("Breakable")]
	public BreakSFXCategory onBreakSFXType;
	public enum BreakSFXCategory{
		None			= 0,
		Rock			= 10,
		Wood			= 20,
		Chest			= 30,
		Glass			= 40,
		ExplosiveBarrel	= 50
	}
	public string BreakSFX
	{
		get
		{
			// Category None falls back to the free breakSound string; any other category uses the
			// fixed table below.
			return (int)onBreakSFXType == 0 ? breakSound : GetBreakSFXByType(onBreakSFXType);
		}
	}
	public bool OverrideBreakable() 
	{
		return onBreakSFXType != BreakSFXCategory.None;
	}
	/// <summary>
	/// None, and any value not listed, map to an empty sound name.
	/// </summary>
	public string GetBreakSFXByType(BreakSFXCategory cat)
	{
		string result;
		switch(cat)
		{
			case BreakSFXCategory.None:
				result = "";
				break;
			case BreakSFXCategory.Rock:
				result = "ITEM_BREAKABLE_ROCK";
				break;
			case BreakSFXCategory.Wood:
				result = "ITEM_BREAKABLE_WOOD";
				break;
			case BreakSFXCategory.Chest:
				result = "ITEM_BREAKABLE_CHEST";
				break;
			case BreakSFXCategory.Glass:
				result = "ITEM_BREAKABLE_PLATFORM";
				break;
			case BreakSFXCategory.ExplosiveBarrel:
				result = "ITEM_BREAKABLE_BARREL";
				break;
			default:
				result = "";
				break;
		}
		return result;
	}

	/// <summary>
	/// A value of zero or less keeps the default health of 40.
	/// </summary>
	public int breakableHealthOverride = 0;
	
	

	[Tooltip("Manual Break Only means this breakable cannot be damaged without a direct function call")]
	public bool manualBreakOnly;
	/// <summary>
	/// This flag is true only while one of the two Manual methods is running.
	/// </summary>
	private bool _manualBreakBypass;

	public BreakableFractureFX _fractureFX;
	public const float FRACTURE_EXPLODE_FORCE = 8f;
	public const float FRACTURE_EXPLODE_RADIUS = 10f;
	public const float FRACTURE_EXPLODE_UP_MODIFIER = 1f;
	public const float FRACTURE_DAMAGE_SCALE = 0.025f;

	public override void Setup()
	{
		// For example, an override of 100 gives maxHealth 100, while 0 or -5 gives 40.
		if(breakableHealthOverride <= 0)
		{
			maxHealth = BREAKABLE_HEALTH;
		}
		else
		{
			maxHealth = breakableHealthOverride;
		}

		// The base Setup copies maxHealth into current health, so maxHealth must be set before
		// this call.
		base.Setup();
	}

	public bool OnHitManual(Vector3 hitPosition, int damage)
	{
		_manualBreakBypass = true;
		bool died = OnHit(hitPosition, damage);

		// The flag is cleared right after the call, so later ordinary hits are refused again.
		_manualBreakBypass = false;

		return died;
	}

	public void OnHitBombManual(Vector3 direction, int damage)
	{
		_manualBreakBypass = true;
		// The flag must stay raised across the whole chain: this class's OnHitBomb checks it, and
		// the base then routes into OnHit, which checks it again.
		OnHitBomb(direction, damage);
		_manualBreakBypass = false;
	}

	public override bool OnHit(Vector3 hitPosition, int damage, DamageSource damageSource = DamageSource.Unknown)
	{
		if(!manualBreakOnly || _manualBreakBypass)
		{
			if(_fractureFX)
			{
				// The fraction uses health before the hit, because the base subtracts afterwards.
				// With 40 health and 10 damage, 30/40 = 0.75 gives FractureAmount 0.25; 50 damage
				// clamps to 0 and gives full fracture.
				float amount = (float)(CurrentHealth-damage)/(float)maxHealth;
				amount = Mathf.Clamp01(amount);
				_fractureFX.FractureAmount = 1f-amount;
				if(CurrentHealth-damage <= 0)
				{
					// With 50 damage the force scale is 1 + 50*0.025 = 2.25, so the pieces are
					// pushed with force 8*2.25 = 18.
					float forceScale = 1f+damage*FRACTURE_DAMAGE_SCALE;
					_fractureFX.Explode(FRACTURE_EXPLODE_FORCE*forceScale, hitPosition, FRACTURE_EXPLODE_RADIUS, FRACTURE_EXPLODE_UP_MODIFIER);
				}
			}
			return base.OnHit(hitPosition, damage, damageSource);
		}
		// A refused hit applies nothing and reports that the prop is not dead.
		return false;
	}

	public override void OnHitBomb(Vector3 direction, int damage)
	{
		if(!manualBreakOnly || _manualBreakBypass)
		{
			base.OnHitBomb(direction, BOMB_DAMAGE);
		}
	}

	public override Vector3 GetSquashScale()
	{
		return BREAKABLE_SQUASH_SCALE;
	}

	/// <summary>
	/// The empty body suppresses the base demon death effect, so only the fracture and sound
	/// remain.
	/// </summary>
	public override void DieFX()
	{
	}

	public override void DieSFX()
	{
		AudioController.Play(BreakSFX, transform.position, null);
	}
}
