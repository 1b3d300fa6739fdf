/*
 * Fills a level-details panel from a level's data and its saved stats. SetLevel chooses the normal
 * or sidequest-store layout and sets the best time and medal, the archive medal times, the
 * collectible or sidequest crystal and the dev stamp. When a new score raises the insight level,
 * it also starts reveal coroutines. SetModeLevelRush reuses the same panel to show level rush
 * progress instead. Awake registers the panel as a localized text object, and Localize rebuilds
 * the environment caption for the current level. ResetState stops any pending reveal and sets the
 * three animators back to Idle before the panel is reused.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfo : MonoBehaviour, TorvaBexLocalizedTextObject_Interface
{


    public GameObject _panelLevelNormal;
    public GameObject _panelLevelSidequest;

    public Image _levelPreviewImage;

    /// <summary>
    /// Set by SetLevel; Localize does nothing while it is null, so the caption is only built once a
    /// level has been shown.
    /// </summary>
    private LevelData _currentLevel;

    public TextMeshProUGUI _levelNameText;
    public TorvaBexLocalizedText _levelNameText_Localized;

    public TextMeshProUGUI _levelBestTime;
    public TextMeshProUGUI _levelBestTimeDescription;
    public TorvaBexLocalizedText _levelBestTimeDescription_Localized;
    public TextMeshProUGUI _levelBestTimeNoMedalText;
    public TorvaBexLocalizedText _levelBestTimeNoMedalText_Localized;

    public TextMeshProUGUI _levelEnvironmentNameText;

    public GameObject _bestTimeHolder;
    public GameObject _bestTimeEmptyHolder;

    public Image[] _difficultyStars;

    public TextMeshProUGUI _levelStorePrice;
    public TextMeshProUGUI _levelStoreDescription;

    public Image _levelMedal;
    public GameObject _medalInfoHolder;
    public GameObject _medalLockHolder;

    public TextMeshProUGUI _aceMedalTime;
    public TextMeshProUGUI _goldMedalTime;
    public TextMeshProUGUI _silverMedalTime;
    public GameObject _aceMedalBG;
    public GameObject _goldMedalBG;
    public GameObject _silverMedalBG;

    public GameObject _crystalHolder;

    public GameObject _crystalHolderFilled;
    public Image _crystalHolderFilledImage;
    public Image _crystalHolderEmptyImage;
    public Sprite _crystalSpriteGiftEmpty;
    public Sprite _crystalSpriteGiftFilled;
    public Sprite _crystalSpriteSidequestEmpty;
    public Sprite _crystalSpriteSidequestFilled;
    public GameObject noGift;

    public TextMeshProUGUI _crystalStateDescriptionText;
    public TorvaBexLocalizedText _crystalStateDescriptionText_Localized;
    public TextMeshProUGUI _crystalStateCaptionText;
    public TorvaBexLocalizedText _crystalStateCaptionText_Localized;

    public GameObject _crystalFillBG;

    public UIAnimatorHelper _crystalAnimator;
    public UIAnimatorHelper _timesAnimator;
    public UIAnimatorHelper _insightAniamtor;

    public GameObject _crystalLock;
    public GameObject _timesLock;
    public GameObject _insightLock;

    public GameObject _emptyFrameFiller;

    public Color standardColor;
    public Color bestTimeColor;

    public TextMeshProUGUI devTime;

    public GameObject devStamp;

    /// <summary>
    /// Base font id of the environment caption, -1 until Localize first resolves it; ChangeFont
    /// does nothing while it is negative.
    /// </summary>
    private int m_fontIndex = -1;

    /// <summary>
    /// Localization keys handed to the TorvaBexLocalizedText components rather than translated
    /// here.
    /// </summary>
    private const string TIME_STRING_NO_MEDAL = "Interface/LEVELINFO_TIME_STRING_NO_MEDAL";
    private const string TIME_STRING_NO_MEDAL_SIDEQUEST = "Interface/LEVELINFO_TIME_STRING_NO_MEDAL_SIDEQUEST";
    private const string TIME_STRING_BEST = "Interface/LEVELINFO_TIME_STRING_BEST";
    private const string TIME_STRING_NEW_BEST = "Interface/LEVELINFO_TIME_STRING_NEW_BEST";
    private const string TITLE_STRING_LEVEL_RUSH = "Interface/LEVELINFO_TITLE_STRING_LEVEL_RUSH";

    private const string CRYSTAL_FOUND = "Interface/LEVELINFO_CRYSTAL_FOUND";
    private const string CRYSTAL_NOT_FOUND = "Interface/LEVELINFO_CRYSTAL_NOT_FOUND";
    private const string CRYSTAL_CAPTION_GIFT = "Interface/LEVELINFO_CRYSTAL_CAPTION_GIFT";
    private const string CRYSTAL_CAPTION_SIDEQUEST = "Interface/LEVELINFO_CRYSTAL_CAPTION_SIDEQUEST";

    public void Awake()
    {
        // Registers this panel with the localized text manager as a localized text object.
        TorvaBexLocalizedTextLord.GetInstance().AddText(this);

        // Lets the three animators keep their state while the panel is disabled, which is why
        // ResetState has to play Idle explicitly.
        _crystalAnimator._animator.keepAnimatorControllerStateOnDisable = true;
        _timesAnimator._animator.keepAnimatorControllerStateOnDisable = true;
        _insightAniamtor._animator.keepAnimatorControllerStateOnDisable = true;
    }

    /// <summary>
    /// Required by the localized text interface; left empty because the panel's texts take their
    /// keys through their own localized text components.
    /// </summary>
    public void SetKey(string key)
    {

    }

    public void Localize()
    {
        if (_currentLevel == null)
        {
            return;
        }

        // Resolved only once, from whatever font the caption holds the first time, so later font
        // swaps leave the base id unchanged.
        if (m_fontIndex < 0)
        {
            m_fontIndex = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetBaseId(_levelEnvironmentNameText.font);
        }

        // The caption is the translated district label, a space, then the translated environment
        // name of the current level.
        _levelEnvironmentNameText.text = I2.Loc.LocalizationManager.GetTranslation("Interface/STAGING_DISTRICT") + " " + I2.Loc.LocalizationManager.GetTranslation(_currentLevel.GetLevelEnvironmentDisplayName());
        ChangeFont();
    }

    /// <summary>
    /// Swaps the environment caption to the replacement font for the resolved base id; skipped
    /// until Localize has set it.
    /// </summary>
    public void ChangeFont()
    {
        if (m_fontIndex < 0)
        {
            return;
        }

        _levelEnvironmentNameText.font = TorvaBexLocalizedTextLord.GetInstance().fontLib.GetReplacement_TMP_FONT(m_fontIndex);
    }

    /// <summary>
    /// Reuses the panel for level rush: clears the preview, titles it with the level rush key and
    /// hides the medal, crystal and medal-info areas.
    /// </summary>
    public void SetModeLevelRush()
    {
        _levelPreviewImage.sprite = null;

        _levelNameText_Localized.SetKey(TITLE_STRING_LEVEL_RUSH);
        _levelMedal.gameObject.SetActive(false);
        _crystalHolder.gameObject.SetActive(false);
        _medalInfoHolder.gameObject.SetActive(false);

        // With no rush level reached yet there is no progress to show, so the time line is hidden.
        if (LevelRush.GetCurrentLevelRushLevelIndex() <= 0)
        {

            _levelBestTime.gameObject.SetActive(false);
            return;
        }

        GameData gameData = Singleton<Game>.Instance.GetGameData();
        _levelBestTime.gameObject.SetActive(true);
        // The percent is floored from rush index over rush length; for example, index 3 of 10
        // gives "(%30) " followed by the formatted rush timer.
        _levelBestTime.text = "(%" + Mathf.FloorToInt(((float)LevelRush.GetCurrentLevelRushLevelIndex() / LevelRush.GetNumLevelsInRush(LevelRush.GetCurrentLevelRushType()) * 100)).ToString() + ") " + Game.GetTimerFormatted(LevelRush.GetCurrentLevelRushTimerMicroseconds());
    }

    /// <summary>
    /// Star i shows when i is below the clamped rating; for example, rating 3 shows stars 0, 1 and
    /// 2 and hides the rest, and a rating above 5 shows at most five.
    /// </summary>
    void SetDifficultyStars(int difficulty)
    {
        difficulty = Mathf.Clamp(difficulty, 0, 5);

        for(int i = 0;i < _difficultyStars.Length; i++)
        {
            _difficultyStars[i].gameObject.SetActive(i < difficulty);
        }
    }

    /// <summary>
    /// Fills every part of the panel for one level. fromStore selects the sidequest store layout
    /// and skips the archive and crystal updates. isNewScore enables the new-best highlight and the
    /// insight reveal.
    /// </summary>
    public void SetLevel(LevelData level, bool fromStore, bool isNewScore, bool skipNewScoreInitalDelay)
    {
        // The gift images are re-enabled here because the no-collectible branch further down hides
        // them and the panel is reused between levels.
        noGift.SetActive(false);
        _crystalHolderFilledImage.gameObject.SetActive(true);
        _crystalHolderEmptyImage.gameObject.SetActive(true);

        // Stored before Localize is called, since Localize returns early while the level is null.
        _currentLevel = level;
        _levelNameText_Localized.SetKey(level.GetLevelDisplayName());
        _levelPreviewImage.sprite = level.GetPreviewImage();
        Localize();

        GameData gameData = Singleton<Game>.Instance.GetGameData();

        //Medals
        LevelStats levelStats = gameData.GetLevelStats(level.levelID);

        if (level.isSidequest)
        {
            // The store view of a sidequest shows the sidequest panel with rating, dollar price
            // and description instead of stats.
            if (fromStore)
            {
                _panelLevelNormal.SetActive(false);
                _panelLevelSidequest.SetActive(true);
                SetDifficultyStars(level.difficultyRating);
                _levelStorePrice.text = "$" + level.storePrice;
                _levelStoreDescription.text = level.storeDescription;
            }
            else
            {
                _panelLevelNormal.SetActive(true);
                _panelLevelSidequest.SetActive(false);

                // Outside the store a sidequest shows no medals or insight, so the frame filler
                // takes their place.
                _medalInfoHolder.SetActive(false);
                _insightAniamtor.gameObject.SetActive(false);
                _emptyFrameFiller.SetActive(true);

                _levelMedal.gameObject.SetActive(false);
                _crystalLock.SetActive(false);
            }

            _levelBestTimeNoMedalText_Localized.SetKey(TIME_STRING_NO_MEDAL_SIDEQUEST);
        }
        else
        {
            _panelLevelNormal.SetActive(true);
            _panelLevelSidequest.SetActive(false);

            _medalInfoHolder.SetActive(true);
            _insightAniamtor.gameObject.SetActive(true);
            _levelMedal.gameObject.SetActive(true);
            _emptyFrameFiller.SetActive(false);

            _levelBestTimeNoMedalText_Localized.SetKey(TIME_STRING_NO_MEDAL);
        }

        // The highlight colour needs all three conditions: not from the store, flagged as a new
        // score, and the stats reporting a new best.
        if (!fromStore && isNewScore && levelStats.IsNewBest())
        {
            _levelBestTime.color = bestTimeColor;
        }
        else
        {
            _levelBestTime.color = standardColor;
        }

        _bestTimeEmptyHolder.SetActive(!levelStats.GetCompleted());
        _bestTimeHolder.SetActive(levelStats.GetCompleted());

        if(levelStats.GetCompleted())
        {
            if (level.isSidequest)
            {
                // Sidequests have no medal tiers, so they get the sprite for medal -1.
                _levelMedal.sprite = gameData.GetSpriteForMedal(-1);
            }
            else
            {
                _levelMedal.sprite = gameData.GetSpriteForMedal(levelStats.GetMedalAchieved());

                // A best time strictly below the dev time, compared in microseconds, replaces the
                // achieved medal sprite with the dev medal.
                if (levelStats._timeBestMicroseconds < Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeDev()))
                {
                    _levelMedal.sprite = Singleton<Game>.Instance.GetGameData().medalSprite_Dev;

                }
            }
        }

        if (levelStats.GetCompleted())
        {
            _levelBestTime.gameObject.SetActive(true);

            // Both branches show the same time; only the caption key differs between new best and
            // best.
            if (!fromStore && isNewScore && levelStats.IsNewBest())
            {
                _levelBestTime.text = Game.GetTimerFormatted(levelStats.GetTimeBestMicroseconds());

                _levelBestTimeDescription_Localized.SetKey(TIME_STRING_NEW_BEST);
            }
            else
            {
                _levelBestTime.text = Game.GetTimerFormatted(levelStats.GetTimeBestMicroseconds());

                _levelBestTimeDescription_Localized.SetKey(TIME_STRING_BEST);
            }
        }
        else
        {
            _levelBestTime.gameObject.SetActive(false);
        }

        //Get Stats
        if (!fromStore)
        {

            // Without the archive unlocked, the medal times show as zero behind a lock.
            bool archiveUnlocked = gameData.IsArchiveUnlockedForLevel(level);

            if (archiveUnlocked)
            {
                _medalLockHolder.SetActive(false);
                // Tiers compare against the last achieved medal: above 3 marks ace, above 2 gold
                // and above 1 silver; for example, a value of 3 styles gold and silver but not
                // ace.
                int lastMedal = levelStats.GetMedalAchieved();

                _aceMedalTime.text = StyleMedalTime(Game.GetTimerFormatted(Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeAce())), lastMedal > 3);
                _goldMedalTime.text = StyleMedalTime(Game.GetTimerFormatted(Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeGold())), lastMedal > 2);
                _silverMedalTime.text = StyleMedalTime(Game.GetTimerFormatted(Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeSilver())), lastMedal > 1);

                _aceMedalBG.SetActive(lastMedal > 3);
                _goldMedalBG.SetActive(lastMedal > 2);
                _silverMedalBG.SetActive(lastMedal > 1);
            }
            else
            {
                _medalLockHolder.SetActive(true);
                _aceMedalTime.text = Game.GetTimerFormatted(0);
                _goldMedalTime.text = Game.GetTimerFormatted(0);
                _silverMedalTime.text = Game.GetTimerFormatted(0);

                _aceMedalBG.SetActive(false);
                _goldMedalBG.SetActive(false);
                _silverMedalBG.SetActive(false);
            }
        }

        // Levels with a collectible and all sidequests get the crystal area, but only outside the
        // store.
        if ((level.hasCollectible || level.isSidequest) && !fromStore)
        {
            //{for sidequest, crystalfound means you beat the level}
            bool crystalFound = level.isSidequest ? levelStats.GetCompleted() : levelStats.HasCollectibleBeenFound();

            _crystalHolder.SetActive(true);
            _crystalHolderFilled.SetActive(crystalFound);
            _crystalFillBG.SetActive(crystalFound);
            _crystalStateDescriptionText_Localized.SetKey(crystalFound ? CRYSTAL_FOUND : CRYSTAL_NOT_FOUND);
            _crystalStateCaptionText_Localized.SetKey(level.isSidequest ? CRYSTAL_CAPTION_SIDEQUEST : CRYSTAL_CAPTION_GIFT);

            // Sidequest crystals use white sidequest sprites, while gift crystals are tinted with
            // the gift character's display name colour.
            if(level.isSidequest)
            {
                _crystalHolderFilledImage.sprite = _crystalSpriteSidequestFilled;
                _crystalHolderEmptyImage.sprite = _crystalSpriteSidequestEmpty;
                _crystalHolderFilledImage.color = Color.white;
                _crystalHolderEmptyImage.color = Color.white;
            }
            else if (level.collectibleGiftForCharacter != null)
            {
                _crystalHolderFilledImage.sprite = _crystalSpriteGiftFilled;
                _crystalHolderEmptyImage.sprite = _crystalSpriteGiftEmpty;
                _crystalHolderFilledImage.color = level.collectibleGiftForCharacter.displayNameColor;
                _crystalHolderEmptyImage.color = level.collectibleGiftForCharacter.displayNameColor;
            }
            else
            {
                // Without a gift character, only the filled image is tinted green and a warning is
                // logged.
                _crystalHolderFilledImage.sprite = _crystalSpriteGiftFilled;
                _crystalHolderEmptyImage.sprite = _crystalSpriteGiftEmpty;
                _crystalHolderFilledImage.color = Color.green;
                Debug.LogWarning("No actor set for level collectible!");
            }


            // Plays the crystal animation when the collectible report for the staging screen
            // returns true, otherwise rewinds it.
            if (GameDataManager.OnCollectibleTryReport(level, GameDataManager.CollectibleReportType.Staging))
            {
                _crystalAnimator.Play();
            }
            else
            {
                _crystalAnimator.ResetAnimation();
            }
        }
        else if(!level.isSidequest)
        {
            // A normal level without a collectible hides both crystal images, shows the no-gift
            // object and clears both crystal text keys.
            noGift.SetActive(true);
            _crystalStateDescriptionText_Localized.SetKey("");
            _crystalHolderFilledImage.gameObject.SetActive(false);
            _crystalHolderEmptyImage.gameObject.SetActive(false);
            _crystalStateCaptionText_Localized.SetKey("");
        }

        // The insight level from the current XP is compared with the level from the XP stored
        // before this score; only an increase triggers reveals.
        if (isNewScore && levelStats.GetInsightLevel() > levelStats.GetInsightLevel(levelStats._insightXpLastValue))
        {
            // Crossing from level 0 to 1 or more unlocks crystal and times, and crossing from 1 or
            // less to 2 or more unlocks hints; for example, going from 0 to 2 starts both
            // coroutines.
            if(levelStats.GetInsightLevel(levelStats._insightXpLastValue) <= 0 && levelStats.GetInsightLevel() >= 1)
            {
                // Handles are kept so that ResetState can stop a reveal that is still waiting.
                m_revealLockCoroutine = StartCoroutine(RevealLockedElements(skipNewScoreInitalDelay));
            }
            if (levelStats.GetInsightLevel(levelStats._insightXpLastValue) <= 1 && levelStats.GetInsightLevel() >= 2)
            {
                m_hintsLockCoroutine =  StartCoroutine(RevealLockedElements_HINTS(skipNewScoreInitalDelay));
            }
        }
        
        //Dev time

        if (levelStats._timeBestMicroseconds < Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeDev()))
        {
            // The dev stamp uses the same strictly-less test as the dev medal sprite above.
            devStamp.SetActive(true);
            devTime.text = Game.GetTimerFormatted(Utils.ConvertSeconds_FloatToMicroseconds(level.GetTimeDev()));
        }
        else
        {
            devStamp.SetActive(false);
        }
    }

    /// <summary>
    /// Call before reusing the panel: it stops pending reveals and puts all three animators back in
    /// Idle, a state they would otherwise keep across disable.
    /// </summary>
    public void ResetState()
    {
        if(m_revealLockCoroutine != null)
        {
            StopCoroutine(m_revealLockCoroutine);
            m_revealLockCoroutine = null;
        }

        if (m_hintsLockCoroutine != null)
        {
            StopCoroutine(m_hintsLockCoroutine);
            m_hintsLockCoroutine = null;
        }

        _crystalAnimator._animator.Play("Idle");
        _timesAnimator._animator.Play("Idle");
        _insightAniamtor._animator.Play("Idle");
    }

    private string StyleMedalTime(string time, bool achieved)
    {
        if (achieved)
        {
            // Wraps the time in the MEDAL_ACHIEVED TextMeshPro style tag.
            return "<style=\"MEDAL_ACHIEVED\">" + time + "</style>";
        }
        else
        {
            return time;
        }

    }

    private Coroutine m_revealLockCoroutine = null;
    private Coroutine m_hintsLockCoroutine = null;

    /// <summary>
    /// Shows the crystal and times locks at once and waits 1.3 s of real time (0.3 s when skipping
    /// the delay), unaffected by time scale. It then plays both unlock animations and the sound,
    /// and hides the locks 0.05 s later.
    /// </summary>
    private IEnumerator RevealLockedElements(bool skipInitalDelay)
    {

        _crystalLock.SetActive(true);
        _timesLock.SetActive(true);

        yield return new WaitForSecondsRealtime(skipInitalDelay ? 0.3f : 1.3f);

        _crystalAnimator.Play();
        _timesAnimator.Play();
        AudioController.Play("UI_INSIGHT_UNLOCK");
        yield return new WaitForSecondsRealtime(0.05f);

        _crystalLock.SetActive(false);
        _timesLock.SetActive(false);
    }

    /// <summary>
    /// Runs the same sequence as RevealLockedElements, for the insight hints lock alone.
    /// </summary>
    private IEnumerator RevealLockedElements_HINTS(bool skipInitalDelay)
    {

        _insightLock.SetActive(true);

        yield return new WaitForSecondsRealtime(skipInitalDelay ? 0.3f : 1.3f);

        _insightAniamtor.Play();
        AudioController.Play("UI_INSIGHT_UNLOCK");
        yield return new WaitForSecondsRealtime(0.05f);

        _insightLock.SetActive(false);
    }

}
