/*
 * Shows trophy images on a menu screen according to two stored relationship levels, and keeps the
 * trophy holder in step with a background camera. Start hides the display. Making it visible
 * refreshes the trophies first. While it is visible and a bgManager is assigned, LateUpdate scales
 * and moves the holder every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScreenLocationTrophyDisplay : MonoBehaviour
{
    /// <summary>
    /// Records the last value passed to SetTrophyDisplayVisible and decides whether LateUpdate
    /// repositions the holder.
    /// </summary>
    private bool _isVisible = true;

    public LocationBGManager bgManager;

    public RectTransform trophyHolder;

    public LocationData locationWhitesRoom;

    public Image trophySpriteMikey_Yellow;
    public Image trophySpriteMikey_Red;
    public Image trophySpriteMikey_Violet;
    public Image trophySpriteMikey_Green;
    public Image trophySpriteMikey_Raz;

    public Image trophySpriteRaz_FlowerBottle;
    public Image trophySpriteRaz_PaperMask;
    public Image trophySpriteRaz_PeridotCrystal;
    public Image trophySpriteRaz_RedDoll;
    public Image trophySpriteRaz_ShotGlass;

    public Image trophySprite_Notebook;

    private const string ID_MIKEY = "MIKEY";
    private const string ID_RAZ = "RAZ";

    private const float CAM_ORTHO_DEFAULT = 4.5f;
    private const float SHAKYCAM_MULTIPLIER = -100f;

    private void Start()
    {
        SetTrophyDisplayVisible(false);
    }

    public void SetTrophyDisplayVisible(bool visible)
    {
        if (visible)
        {
            // Refreshing before activation means the holder appears with the current levels
            // already applied.
            RefreshTrophies();
        }

        trophyHolder.gameObject.SetActive(visible);
        _isVisible = visible;
    }

    private void LateUpdate()
    {
        if (_isVisible && bgManager != null)
        {
            UpdateTrophyScalePosition();
        }
    }

    private void UpdateTrophyScalePosition()
    {
        float camOrtho = bgManager.springCameraOrthoSize.CurrentValue;
        // The negative multiplier scales the camera parent's local offset and reverses its sign
        // before it is added to the spring position.
        Vector3 pos = bgManager.springCameraPosition.CurrentPos + bgManager.bgCamera.transform.parent.localPosition * SHAKYCAM_MULTIPLIER;
        pos.z = 0f;

        // With camOrtho 9, delta is 4.5 / 9 = 0.5, so the holder is drawn at half size.
        float delta = CAM_ORTHO_DEFAULT / camOrtho;

        trophyHolder.localScale = Vector3.one * delta;
        trophyHolder.localPosition = pos;
    }

    private void RefreshTrophies()
    {
        int mikeyLvl = GameDataManager.GetRelationshipLevel(ID_MIKEY);
        int trophyLvl = GameDataManager.GetRelationshipLevel(ID_RAZ);

        // The thresholds are 3, 6, 9, 12 and 14, so level 10 shows the first three images.
        trophySpriteMikey_Yellow.gameObject.SetActive(mikeyLvl >= 3);
        trophySpriteMikey_Red.gameObject.SetActive(mikeyLvl >= 6);
        trophySpriteMikey_Violet.gameObject.SetActive(mikeyLvl >= 9);
        trophySpriteMikey_Green.gameObject.SetActive(mikeyLvl >= 12);
        trophySpriteMikey_Raz.gameObject.SetActive(mikeyLvl >= 14);

        trophySpriteRaz_ShotGlass.gameObject.SetActive(trophyLvl >= 3);
        trophySpriteRaz_FlowerBottle.gameObject.SetActive(trophyLvl >= 6);
        trophySpriteRaz_PeridotCrystal.gameObject.SetActive(trophyLvl >= 9);
        trophySpriteRaz_PaperMask.gameObject.SetActive(trophyLvl >= 12);
        trophySpriteRaz_RedDoll.gameObject.SetActive(trophyLvl >= 14);

        // The notebook is shown whatever the levels are.
        trophySprite_Notebook.gameObject.SetActive(true);
    }
}
