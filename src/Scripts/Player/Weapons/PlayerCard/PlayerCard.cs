/*
 * Runtime state of one card: ammo, rank and an overheat value. OnFire raises the overheat and
 * Update decays it, and the overheat in turn widens the hitscan spread taken from the data asset.
 */
using UnityEngine;

public class PlayerCard {
    public PlayerCardData data;
    public int currentAmmo;
    public int rank;

    public float overheatAmount;

    private bool _isInitialized = false;

    /// <summary>
    /// Runs only once, so later calls keep the current ammo; an override above zero replaces the
    /// clipSize default.
    /// </summary>
    public void Initialize(int overrideAmmo = -1) {
        if (!_isInitialized) { 
            if (overrideAmmo > 0) {
                currentAmmo = overrideAmmo;
            }
            else {
                currentAmmo = data.clipSize;
            }
            _isInitialized = true;
        }
    }

    public int GetMaxAmmo() {
        // Each rank adds one more clip; for example, clipSize 10 at rank 2 gives 30.
        return data.clipSize * (rank + 1);
    }

    public void Update() {
        // Decays by overheatDecaySpeed per second and clamps to the range 0 to 1. OnFire adds
        // without clamping, so the value can exceed 1 until the next Update.
        overheatAmount -= data.overheatDecaySpeed * Time.deltaTime;
        overheatAmount = Mathf.Clamp01(overheatAmount);
    }

    public void OnFire() {
        overheatAmount += data.overheatPerShot;
    }

    public float GetOverheatAmount() {
        return overheatAmount;
    }

    public float GetOverheatAmountModified() {
        // For example, an overheat of 0.5 with a minimum spread of 1 and a maximum of 3 gives 2.
        return Mathf.Lerp(data.hitScanSpreadMin, data.hitScanSpread, GetOverheatAmount());
    }

    public int GetRank() {
        return rank;
    }

    public int GetCurrentAmmo() {
        return currentAmmo;
    }
}
