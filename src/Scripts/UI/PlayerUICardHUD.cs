/*
 * Shows the current card's ammo, weapon icon and discard-ability pips. When the current level
 * locks that card's discard, a lock display replaces the pips. Setup must run before UpdateHUD,
 * because it creates the weapon material and each icon's material that UpdateHUD writes to.
 * TryDiscard plays the lock animation only when the last state set was locked.
 */
using UnityEngine;
using TMPro;

public class PlayerUICardHUD : MonoBehaviour
{
    public TextMeshPro textAmmo;
    public Renderer weaponIconRenderer;
    private Material _weaponIconMat;

    public PlayerUICardHUDAbilityIcon[] abilityIcon;

    public GameObject abilityIconHolder;
    public GameObject abilityIconLockHolder;
    public Animator abilityIconLockHolderAnimator;

    private const string ANIMATOR_ID_TRY = "TRY";
    private const string ANIMATOR_ID_IDLE = "IDLE";

    private bool _isLocked;

    public void Setup()
    {
        // Renderer.material returns a per-renderer instance, so the texture changes below leave
        // the shared asset untouched.
        _weaponIconMat = weaponIconRenderer.material;

        for (int i = 0; i < abilityIcon.Length; i++)
        {
            abilityIcon[i].Initialize();
        }

        SetDiscardLock(false);
    }

    public void UpdateHUD(PlayerCard card)
    {
        textAmmo.text = card.GetCurrentAmmo().ToString();
        _weaponIconMat.SetTexture("_BaseMap", card.data.weaponIconTexture);

        if (card.data.discardAbility == PlayerCardData.DiscardAbility.Miracle)
        {
            // For Miracle cards the pips count remaining miracles: with 2 left, icons 0 and 1 are
            // lit and the rest are disabled.
            int currentMiracleCount = LevelRush.MiraclesLeft();
            for (int i = 0; i < abilityIcon.Length; i++)
            {
                abilityIcon[i].SetAbility(card, (currentMiracleCount > i));
            }
        }
        else
        {
            for (int i = 0; i < abilityIcon.Length; i++)
            {
                // Otherwise icon i is lit when rank >= i, so rank 0 lights one icon and rank 2
                // lights three.
                abilityIcon[i].SetAbility(card, card.GetRank() >= i);
            }
        }

        LevelData currentRushLevelData = Singleton<Game>.Instance.GetCurrentLevel();
        if (currentRushLevelData != null)
        {
            SetDiscardLock(currentRushLevelData.GetIsDiscardLocked(card.data));
        }
    }

    public void SetDiscardLock(bool isLocked)
    {
        abilityIconHolder.SetActive(!isLocked);
        abilityIconLockHolder.SetActive(isLocked);
        _isLocked = isLocked;
        if (!isLocked && abilityIconLockHolderAnimator.isActiveAndEnabled)
        {
            abilityIconLockHolderAnimator.Play(ANIMATOR_ID_IDLE);
        }
    }

    public void TryDiscard()
    {
        if (_isLocked)
        {
            abilityIconLockHolderAnimator.Play(ANIMATOR_ID_TRY);
        }
    }
}
