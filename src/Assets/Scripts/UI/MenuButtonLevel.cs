/*
 * Shows one level in the level list: its localized name, list index, best time with medal, and a
 * collectible or sidequest-completion icon. SetLevelData stores the LevelData first, because
 * UpdateTime and SetHasCollectible both read _levelData. It then reads per-level stats from
 * GameDataManager.levelStats and GameData. DoPlayLevel sends the level to the inspector screen and
 * selects the parent MenuButtonHolder, but only when the button has data and is not locked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButtonLevel : MenuButtonLockable
{
    public Image _imageTimer;
    public TextMeshProUGUI _textTimer;

    public Image _imageLoreBacking;
    public Image _imageLoreFilled;
    public TextMeshProUGUI _textLevelName;
    public TorvaBexLocalizedText _textLevelName_Localized;
    LevelData _levelData;

    public TextMeshProUGUI _textLevelIndex;

    public GameObject _loreHolder;

    public Image _medalBG;
    public GameObject _medalHolder;
    public Image _medal;

    public Sprite _iconBGEmpty;
    public Sprite _iconBGFull;

    public Sprite _iconGiftEmptySprite;
    public Sprite _iconGiftSprite;

    public Sprite _iconSidequestEmptySprite;
    public Sprite _iconSidequestSprite;

    GameData _gameData;

    /// <summary>
    /// Fetched from the Game singleton on first use, then cached.
    /// </summary>
    private GameData GameDataRef
    {
      get
      {
            if (this._gameData != (UnityEngine.Object) null)
                return this._gameData;
            this._gameData = Singleton<Game>.Instance.GetGameData();
            return this._gameData;
        }
    }

    public void SetLevelData(LevelData ld, int displayIndex)
    {
        // Must be assigned before UpdateTime and SetHasCollectible run, since both read it.
        _levelData = ld;

        _textLevelName_Localized.SetKey(ld.GetLevelDisplayName());
        UpdateTime();

        _textLevelIndex.text = displayIndex.ToString();

        // Both lore images start hidden; only SetHasCollectible turns them back on.
        _imageLoreFilled.enabled = false;
        _imageLoreBacking.enabled = false;

        // For sidequests the icon reflects completion; for regular levels it reflects whether the
        // collectible was found.
        if (ld.hasCollectible || ld.isSidequest)
        {
            bool found = false;

            if (ld.isSidequest)
            {
                found = GameDataManager.levelStats[ld.levelID].GetCompleted();
            }
            else
            {
                found = GameDataManager.levelStats[ld.levelID].HasCollectibleBeenFound();
            }

            SetHasCollectible(found, ld.isSidequest);
        }
        else
        {
            _loreHolder.SetActive(false);
        }
    }

    public void UpdateTime()
    {
        // Without the archive unlocked for this level, the timer, its text and the medal are
        // hidden and the method stops. That also skips the new-best coloring below.
        if (!GameDataRef.IsArchiveUnlockedForLevel(_levelData))
        {
            _imageTimer.enabled = false;
            _textTimer.gameObject.SetActive(false);
            _medalHolder.SetActive(false);
            return;
        }

        LevelStats stats = GameDataRef.GetLevelStats(_levelData.levelID);
        // The best time and medal are shown only when a last time above zero is stored.
        if (stats.GetTimeLastMicroseconds() > 0)
        {
            _medalHolder.SetActive(true);

            _imageTimer.enabled = true;

            // The text is the best time plus the medal name. For example, medal 2 gives "<time>
            // Silver", while medal 0 gives the time followed by a trailing space.
            _textTimer.text = Game.GetTimerFormatted(stats.GetTimeBestMicroseconds()) + " " + GetMedalString(stats.GetMedalAchieved());
            _medal.sprite = GameDataRef.GetSpriteForMedal(stats.GetMedalAchieved());

            //Dev is so fast
            if (stats._timeBestMicroseconds < Utils.ConvertSeconds_FloatToMicroseconds(_levelData.GetTimeDev()))
            {
                _medal.sprite = GameDataRef.medalSprite_Dev;
            }

            // Medal values 3 and up (Gold, Ace) get the full background.
            _medalBG.sprite = stats.GetMedalAchieved() >= 3 ? _iconBGFull : _iconBGEmpty;
        }
        else
        {
            _medalHolder.SetActive(false);
            _imageTimer.enabled = false;
            _textTimer.text = "";
        }

        // Runs whenever the archive is unlocked, even when no time is recorded.
        if (stats.IsNewBest())
        {
            _textTimer.color = Color.green;
        }
        else
        {
            _textTimer.color = Color.white;
        }

        // Applied last, so sidequests never show the medal, overriding the activation above.
        if (_levelData.isSidequest)
        {
            _medalHolder.SetActive(false);
        }
    }

    public void SetHasCollectible(bool hasBeenFound, bool isSidequest)
    {
        // The icon always shows for sidequests; for regular levels it shows only once that level
        // is completed.
        bool show = isSidequest || GameDataRef.GetLevelStats(_levelData.levelID).GetCompleted();

        _loreHolder.SetActive(show);

        _imageLoreBacking.enabled = true;
        _imageLoreFilled.enabled = hasBeenFound;

        // Gift sprites are the defaults, replaced by sidequest sprites below. Colors change only
        // for a regular level with a gift character; otherwise the existing colors remain.
        _imageLoreBacking.sprite = _iconGiftEmptySprite;
        _imageLoreFilled.sprite = _iconGiftSprite;

        if (isSidequest)
        {
            _imageLoreBacking.sprite = _iconSidequestEmptySprite;
            _imageLoreFilled.sprite = _iconSidequestSprite;
        }
        else
        {
            if (_levelData.collectibleGiftForCharacter != null)
            {
                _imageLoreBacking.color = _levelData.collectibleGiftForCharacter.displayNameColor;
                _imageLoreFilled.color = _levelData.collectibleGiftForCharacter.displayNameColor;
            }
        }

    }

    /// <summary>
    /// Maps 1–4 to medal names; any other value yields an empty string.
    /// </summary>
    public string GetMedalString(int medal)
    {
        string medalString = "";

        switch (medal)
        {
            case 1:
                medalString = "Bronze";
                break;
            case 2:
                medalString = "Silver";
                break;
            case 3:
                medalString = "Gold";
                break;
            case 4:
                medalString = "Ace";
                break;
            default:
                break;
        }

        return medalString;
    }

    public LevelData GetLevelData()
    {
        return _levelData;
    }

    public void DoPlayLevel()
    {
        if(_levelData != null && !GetLocked())
        {
            MainMenu mm = MainMenu.Instance();
            MenuButtonHolder bh = transform.parent.GetComponent<MenuButtonHolder>();
            // If the holder was not already selected, the main menu is told to ignore the next
            // start input before the holder is selected.
            if (!bh.IsSelected)
            {
                mm.IgnoreNextStartInput = true;
            }
            mm._screenInspector.SetLevel(bh, _levelData, true);
            bh.SetSelected();

            // ButtonHolder looks up the same parent holder as bh.
            mm._screenLevel.HighlightNextInList(this.ButtonHolder);
        }
    }
}
