/*
 * Fills a lockable menu button with either a sidearm card or a sidequest, and tints it by state.
 * SetCard and SetSidequest record which kind the button shows in _buttonInventoryType, write its
 * name, image and a "$"-prefixed price, and keep the data for GetCardData and GetSidequestData.
 * They show the price holder only in store modes. SetMode and SetEquipped recolor the button by
 * copying its ColorBlock, changing normalColor and assigning the block back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = eToile.Debug;

[ExecuteInEditMode]
public class MenuButtonInventoryItem : MenuButtonLockable
{
    public Type _buttonInventoryType;
    public RawImage _cardIcon;
    public TextMeshProUGUI _cardNameText;

    /// <summary>
    /// Set only by SetCard, so GetCardData returns null on a button filled by SetSidequest.
    /// </summary>
    PlayerCardData _cardData;

    public GameObject _cardPriceHolder;
    public TextMeshProUGUI _cardPriceText;

    public Image _sidequestPreviewImage;
    public TextMeshProUGUI _sidequestNameText;

    /// <summary>
    /// Set only by SetSidequest, so GetSidequestData returns null on a button filled by SetCard.
    /// </summary>
    LevelData _sidequestData;

    public GameObject _sidequestPriceHolder;
    public TextMeshProUGUI _sidequestPriceText;
    public Image _sidequestDifficultyCounter;

    public Color _storeUnavailableColor;
    public Color _equippedColor;
    public Color _selectedColor;
    public Color _startColor;

    public void SetCard(PlayerCardData cardData, MenuScreenInventory.Mode mode)
    {
        _buttonInventoryType = Type.Sidearm;
        _cardNameText.text = cardData.cardName;
        this._cardIcon.texture = cardData.cardDesignTexture;
        _cardPriceText.text = "$" + cardData.storePrice.ToString();
        this._cardData = cardData;

        // Modes other than Inventory and Store leave the price holder's active state as it was.
        switch (mode)
        {
            case MenuScreenInventory.Mode.Inventory:
                _cardPriceHolder.SetActive(false);
                break;
            case MenuScreenInventory.Mode.Store:
                _cardPriceHolder.SetActive(true);
                break;
        }
    }

    public void SetSidequest(LevelData sidequestData, MenuScreenInventory.Mode mode)
    {
        _buttonInventoryType = Type.Sidequest;

        _sidequestPreviewImage.sprite = sidequestData.previewImage;

        _sidequestNameText.text = sidequestData.GetLevelDisplayName();
        _sidequestPriceText.text = "$" + sidequestData.storePrice.ToString();

        // A rating of 0 or below hides the template image, and a rating of exactly 1 shows only
        // the template. A rating N above 1 clones the template N-1 times. For example, 3 gives the
        // template plus clones suffixed 1 and 2, three counters in all.
        if (sidequestData.difficultyRating <= 0)
        {
            // display nothing!
            _sidequestDifficultyCounter.enabled = false;
        }
        else if (sidequestData.difficultyRating > 1)
        {
            // add a counter for each extra difficulty point
            for (int i = 1; i < sidequestData.difficultyRating; i++)
            {
                // Each clone is placed under the template's parent, named after the template with
                // the loop index appended.
                Utils.InstantiateUI(_sidequestDifficultyCounter.gameObject, _sidequestDifficultyCounter.name + i.ToString(), _sidequestDifficultyCounter.transform.parent);
            }
        }

        // Only SidequestStore shows the sidequest price; plain Store mode hides it.
        if (mode == MenuScreenInventory.Mode.SidequestStore)
        {
            _sidequestPriceHolder.SetActive(true);
        }
        else
        {
            _sidequestPriceHolder.SetActive(false);
        }

        this._sidequestData = sidequestData;
    }

    public void SetMode(Mode newMode)
    {
        // ColorBlock is a struct, so the edited copy must be assigned back to _button.colors for
        // the tint to change.
        ColorBlock colors = _button.colors;
        switch (newMode)
        {
            case Mode.Normal:
                colors.normalColor = _startColor;
                break;
            case Mode.Selected:
                colors.normalColor = _selectedColor;
                break;
            case Mode.Equipped:
                colors.normalColor = _equippedColor;
                break;
            case Mode.Unavailable:
                colors.normalColor = _storeUnavailableColor;
                break;
        }
        _button.colors = colors;
    }

    /// <summary>
    /// A two-state shortcut for SetMode: the equipped color or the start color.
    /// </summary>
    public void SetEquipped(bool equipped)
    {
        ColorBlock colors = _button.colors;
        if (equipped)
            colors.normalColor = _equippedColor;
        else
            colors.normalColor = _startColor;
        _button.colors = colors;
    }

    public PlayerCardData GetCardData()
    {
        return _cardData;
    }

    public LevelData GetSidequestData()
    {
        return _sidequestData;
    }

    public void OnPressButton()
    {
    }


    /// <summary>
    /// The four visual states that SetMode maps onto the color fields.
    /// </summary>
    public enum Mode
    {
        Normal,
        Selected,
        Equipped,
        Unavailable
    }

    public enum Type
    {
        Sidearm,
        Sidequest
    }

}
