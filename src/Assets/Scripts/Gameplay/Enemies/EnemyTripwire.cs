/*
 * Configures a tripwire enemy whose behaviour lives in its first weapon, a TripwireWeapon. The
 * spawner calls SetTripwireType to set the variant and SetDynamic to set whether the beam is
 * dynamic. Depending on the variant, SetTripwireType changes the beam, the body scale, the
 * collider size and the material colours. SearchForTarget always returns null, so the enemy never
 * acquires a target. Die hands the trip to the weapon, which is detached first, and calls the base
 * death only if the weapon has not already tripped.
 */
using UnityEngine;

public class EnemyTripwire : Enemy
{
    TripwireType m_tripwireType;

    /// <summary>
    /// The explicit values are spaced by 10 and do not run in sequence.
    /// </summary>
    public enum TripwireType
    {
        Standard,
        Big = 10,
        Prime = 20,
        Turbo = 30,
        Boss = 40
    }

    public bool forceTripwireDynamic;

    public Renderer[] tripRenderers;

    Material[] _tripMats;
    /// <summary>
    /// Lazily caches the second material of each renderer, which takes the base colour.
    /// Renderer.materials returns per-object copies, so recolouring affects only this tripwire.
    /// </summary>
    Material[] TripMats
    {
        get
        {
            if (_tripMats == null)
            {
                _tripMats = new Material[tripRenderers.Length];
                for (int i = 0; i < tripRenderers.Length; i++)
                {
                    _tripMats[i] = tripRenderers[i].materials[1];
                }
                return _tripMats;
            }
            else
            {
                return _tripMats;
            }
        }
    }

    Material[] _tripOutlineMats;
    /// <summary>
    /// Caches the first material of each renderer, which takes the outline colour.
    /// </summary>
    Material[] TripOutlineMats
    {
        get
        {
            if (_tripOutlineMats == null)
            {
                _tripOutlineMats = new Material[tripRenderers.Length];
                for (int i = 0; i < tripRenderers.Length; i++)
                {
                    _tripOutlineMats[i] = tripRenderers[i].materials[0];
                }
                return _tripOutlineMats;
            }
            else
            {
                return _tripOutlineMats;
            }
        }
    }

    public CapsuleCollider capCollider;

    public Color primeColor = Color.yellow;
    public Color primeColorBase = Color.yellow;
    public Color bossColor = Color.yellow;
    public Color bossColorBase = Color.yellow;

    public TripwireType GetTripwireType()
    {
        return m_tripwireType;
    }

    // ---------------------
    //   Start & Init
    // ---------------------

    public const float BIG_TRIPWIRE_SCALE = 1.333f;
    public void SetTripwireType(TripwireType tType)
    {
        // Requires the first weapon to be a TripwireWeapon; the cast throws otherwise.
        TripwireWeapon tripWeapon = (TripwireWeapon)weapons[0];
        m_tripwireType = tType;
        tripWeapon._tripwireBeam.SetTripwireBeamType(tType);

        switch (tType)
        {
            case TripwireType.Standard:
                transform.localScale = Vector3.one;
                break;
            case TripwireType.Turbo:
            case TripwireType.Big:
                // Turbo sets a wider beam, then falls through to the same enlargement as Big.
                if (tType == TripwireType.Turbo)
                {
                    tripWeapon._tripwireBeam.SetBeamWidth(5);
                }
                bodyHolder.localScale = Vector3.one * BIG_TRIPWIRE_SCALE;
                // The collider values are scaled from their current values, so a height of 2
                // becomes 2.666.
                capCollider.height *= BIG_TRIPWIRE_SCALE;
                capCollider.radius *= BIG_TRIPWIRE_SCALE;

                // Called after the body is rescaled, so the weapon's attach point matches the new
                // size.
                tripWeapon.UpdateAttachPoint();
                break;
            case TripwireType.Prime:
                bodyHolder.localScale = Vector3.one * BIG_TRIPWIRE_SCALE;
                capCollider.height *= BIG_TRIPWIRE_SCALE;
                capCollider.radius *= BIG_TRIPWIRE_SCALE;

                tripWeapon.UpdateAttachPoint();

                for (int i = 0; i < TripOutlineMats.Length; i++)
                {
                    TripOutlineMats[i].SetColor("_ColorBottom", primeColor);
                }
                for (int i = 0; i < TripMats.Length; i++)
                {
                    TripMats[i].SetColor("_Color", primeColorBase);
                }
                break;
            case TripwireType.Boss:
                transform.localScale = Vector3.one;

                for (int i = 0; i < TripOutlineMats.Length; i++)
                {
                    TripOutlineMats[i].SetColor("_ColorBottom", bossColor);
                }
                for (int i = 0; i < TripMats.Length; i++)
                {
                    TripMats[i].SetColor("_Color", bossColorBase);
                }
                break;
        }
    }

    public void SetDynamic(bool tripwireIsDynamic)
    {
        if (forceTripwireDynamic)
        {
            // The prefab flag overrides the value the spawner asks for.
            tripwireIsDynamic = true;
        }

        TripwireWeapon tripWeapon = (TripwireWeapon)weapons[0];
        tripWeapon.IsDynamic = tripwireIsDynamic;
    }

    // -------------
    //     Find
    // -------------
    
    public override Transform SearchForTarget()
    {
        return null;    // Tripwire unaffected
    }

    // --------------------
    //   Lod Group Stuff
    // --------------------

    /// <summary>
    /// Copies the LOD transition settings of the given LOD group onto the tripwire's LOD groups.
    /// </summary>
    public void SetLodTransitions(LODGroup tripWireOverrideLodGroup)
    {
        if (tripWireOverrideLodGroup != null)
        {
            LOD[] _overrideLodGroupArray = tripWireOverrideLodGroup.GetLODs();
            LODGroup[] _lodGroups = GetComponentsInChildren<LODGroup>();
            foreach (var item in _lodGroups)
            {
                LOD[] _LODArray = item.GetLODs();
                if (_LODArray.Length != _overrideLodGroupArray.Length)
                {
                    Debug.LogError(string.Format("Invalid LOD length set, expected {0}, got {1}", _LODArray.Length, _overrideLodGroupArray.Length));
                }
                else
                {
                    for (int i = 0; i < _LODArray.Length; i++)
                    {
                        _LODArray[i].fadeTransitionWidth = _overrideLodGroupArray[i].fadeTransitionWidth;
                        _LODArray[i].screenRelativeTransitionHeight = _overrideLodGroupArray[i].screenRelativeTransitionHeight;
                    }
                    item.SetLODs(_LODArray);
                }
            }
        }
    }

    // --------------
    //   Override
    // --------------

    public override void Die(DamageSource damageSource = DamageSource.Unknown)
    {
        // Need to detach particles (if any)
        TripwireWeapon tripWeapon = (TripwireWeapon)CurrentWeapon;
        // Unparented so the weapon stays in the scene when the enemy's object is removed.
        tripWeapon.transform.parent = null;

        // If tripping across two tripwires
        if (RM.drifter.GetIsTelefragging())
        {
            // During a telefrag, runs one weapon update before the trip check, so a trip through
            // two tripwires is caught.
            tripWeapon.WeaponUpdate();
        }

        // If the weapon has already tripped, this method skips both the trip and the base death.
        if (!tripWeapon.HasTripped)
        {
            tripWeapon.OnTripped(false);
            base.Die(damageSource);
        }
    }
}
