/*
 * Plays the end-of-game credits sequence when its menu screen becomes visible. The content fades
 * in, the credits player's own routine runs, and the content fades out. Completion flags are then
 * written to save data, and the dialogue scene loads to play an epilogue chosen by whether the
 * true ending was reached. When that dialogue ends, FinishCredits starts a second coroutine that
 * marks the game complete and chains level-rush unlock popups, each callback leading to the next,
 * before returning to the title. Each coroutine handle is stopped before it is restarted.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using I2.Loc;

public class MenuScreenCredits : MenuScreen
{
    #region Variables

    [Header("Components")]
    public CanvasGroup creditsContent;
    public CanvasGroup finalLogo;
    public CreditsPlayer creditsPlayer;

    [Header("Settings")]
    [SerializeField] private float fadeInTime = 1.0f;
    [SerializeField] private float holdTime = 3.0f;
    [SerializeField] private float fadeOutTime = 1.0f;

    [Header("Logo Settings")]
    [SerializeField] private float logoFadeInTime = 3.0f;
    [SerializeField] private float logoHoldTime = 3.0f;
    [SerializeField] private float logoFadeOutTime = 1.0f;
    [SerializeField] private float finalWaitTime = 1.0f;

    /// <summary>
    /// Epilogue dialogue IDs, chosen after the credits by the save flag _lastWroteInBookOfLife.
    /// </summary>
    private string bonusCreditsDialogueIDForTrueEnding = "main.memory_11";
    private string bonusCreditsDialogueIDForNormalEnding = "main.mission12_normal_end_epilogue";
    private Coroutine creditsRoutine;
    private Coroutine finalRoutine;

    #endregion

    #region Methods

    /*----------------------------------------------*\
        OVERRIDES
    \*----------------------------------------------*/

    // On Set Visible
    public override void OnSetVisible(bool animate)
    {
        base.OnSetVisible(animate);

        // Stopping the old routine makes showing the screen again restart the sequence from alpha
        // 0, rather than leaving two fades writing the same alpha.
        if (creditsRoutine != null)
            StopCoroutine(creditsRoutine);

        creditsRoutine = StartCoroutine(CreditsRoutine());
    }


    // Credits Routine
    private IEnumerator CreditsRoutine()
    {
        var initCreditsPlayer = false;

        var timer = 0.0f;

        creditsContent.alpha = 0.0f;
        finalLogo.alpha = 0.0f;

        // The timer counts down, so alpha rises from 0 to 1; with fadeInTime 1.0 and 0.25 seconds
        // left, alpha is 1 - 0.25 = 0.75.
        timer = fadeInTime;

        while (timer > 0.0f)
        {
            creditsContent.alpha = 1.0f - (timer / fadeInTime);

            // Unscaled time keeps the fade moving regardless of the current timescale, which is
            // only reset to 1 later.
            timer -= Time.unscaledDeltaTime;

            yield return null;

            // Runs once, after the first yielded frame of the fade-in.
            if (!initCreditsPlayer)
            {
                initCreditsPlayer = true;
                creditsPlayer.InitCreditsPlayer();
            }
        }

        // The loop ends with alpha last set from a positive timer, so it is snapped to fully
        // opaque here.
        creditsContent.alpha = 1.0f;

        // Blocks until the credits player's routine finishes.
        yield return StartCoroutine(creditsPlayer.PlayCreditsRoutine());

        timer = fadeOutTime;

        while (timer > 0.0f)
        {
            creditsContent.alpha = timer / fadeOutTime;

            timer -= Time.unscaledDeltaTime;

            yield return null;
        }

        creditsContent.alpha = 0.0f;

        // Reaching the true ending also records the bonus ending conversation and saves at once.
        var unlockedTrueEnding = false;
        if (GameDataManager.saveData._lastWroteInBookOfLife)
        {
            unlockedTrueEnding = true;

            GameDataManager.saveData.playerAchievementData.bonusEndingConversation = true;
            GameDataManager.SaveGame();
        }
        // Only the first completion sets beatGame, saves and syncs mission achievements.
        if (!GameDataManager.saveData.playerAchievementData.beatGame) {
            GameDataManager.saveData.playerAchievementData.beatGame = true;
            GameDataManager.SaveGame();
            Achievements.SyncMissionCompleteAchievements(true);
        }

        // The yield gives the scene load a frame before input and timescale are restored.
        SceneManager.LoadScene("DialogueScene");
        yield return null;

        RM.acceptInput = true;

        if (RM.time != null)
            RM.time.SetTargetTimescale(1.0f, true);

        // FinishCredits is the callback run once the chosen epilogue dialogue ends.
        if (unlockedTrueEnding)
        {
            MainMenu.Instance().PlayDialogue(bonusCreditsDialogueIDForTrueEnding, FinishCredits);
        }
        else
        {
            MainMenu.Instance().PlayDialogue(bonusCreditsDialogueIDForNormalEnding, FinishCredits);
        }
    }

    /// <summary>
    /// Returns the menu to the Credits state and stops any still-running routine before starting
    /// the final one.
    /// </summary>
    void FinishCredits()
    {
        MainMenu.Instance().SetState(MainMenu.State.Credits);
        if (creditsRoutine != null)
            StopCoroutine(creditsRoutine);
        if (finalRoutine != null)
            StopCoroutine(finalRoutine);

        // The bonus ending achievement requires every memory to be unlocked.
        if (GameDataManager.GetHasUnlockedAllMemories()) Achievements.SyncBonusEndingAchievement(true);
        finalRoutine = StartCoroutine(FinalCreditsRoutine());
    }

    IEnumerator FinalCreditsRoutine()
    {
        creditsContent.alpha = 0.0f;
        finalLogo.alpha = 0.0f;
        // Both canvases stay hidden for finalWaitTime of real time before completion is recorded.
        yield return new WaitForSecondsRealtime(finalWaitTime);
        finalRoutine = null;
        GameDataManager.saveData.gameCompleted = true;
        GameDataManager.SetHubVariable("GAME_COMPLETE", 1);
        Game.Instance.GetGameData().UnlockArchiveForPreviousMission();
        // The first time through, the WhiteRush unlock popup is shown first and its callback then
        // tries the Hell Rush unlock; otherwise the Hell Rush attempt happens straight away.
        if (!LevelRush.IsLevelRushUnlocked(LevelRush.LevelRushType.WhiteRush))
        {
            LevelRush.UnlockLevelRush(LevelRush.LevelRushType.WhiteRush);
            MainMenu.Instance()._popup.SetPopup("Interface/INTERFACE_POPUP_008", () => {
                if (!TryUnlockHellRush())
                {
                    CompleteCredits();
                }
            });
        }
        else
        {
            if (!TryUnlockHellRush())
            {
                GameDataManager.SaveGame();
                CompleteCredits();
            }
        }

        // Returns true when it has taken over the flow by showing a popup whose callbacks end in
        // CompleteCredits; on false the caller must call CompleteCredits itself.
        bool TryUnlockHellRush()
        {
            if (!LevelRush.IsHellRushUnlocked(LevelRush.LevelRushType.WhiteRush) && GameDataManager.GetHasUnlockedAllMemories())
            {
                LevelRush.UnlockHellRush();
                string levelRushUnlocked = LocalizationManager.GetTranslation("Interface/INTERFACE_POPUP_008");
                string whiteRushHell = LocalizationManager.GetTranslation("Interface/LEVELRUSH_13_WHITE_TITLE_HELL");
                string yellowRushHell = LocalizationManager.GetTranslation("Interface/LEVELRUSH_17_YELLOW_TITLE_HELL");
                string redRushHell = LocalizationManager.GetTranslation("Interface/LEVELRUSH_09_RED_TITLE_HELL");
                string violetRushHell = LocalizationManager.GetTranslation("Interface/LEVELRUSH_21_VIOLET_TITLE_HELL");
                string hellRushMikey = LocalizationManager.GetTranslation("Interface/LEVELRUSH_25_MIKEY_TITLE_HELL");

                // Bold header, then two rows of two Hell Rush titles separated by tabs; the Mikey
                // title gets a second popup only when MikeyRush is unlocked.
                string label = "<b>" + levelRushUnlocked + "</b>" + "\n" + whiteRushHell + "\t" + yellowRushHell + "\t" + "\n" + redRushHell + "\t" + violetRushHell;
                MainMenu.Instance()._popup.SetPopup(label, () =>
                {
                    if (LevelRush.IsLevelRushUnlocked(LevelRush.LevelRushType.MikeyRush))
                    {
                        label = "<b>" + levelRushUnlocked + "</b>" + "\n" + hellRushMikey;
                        MainMenu.Instance()._popup.SetPopup(label, () =>
                        {
                            CompleteCredits();
                        });
                    }
                    else
                    {
                        CompleteCredits();
                    }
                });
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Leaves the dialogue state and quits to the title screen, the end point of every popup chain.
    /// </summary>
    void CompleteCredits()
    {
        MainMenu.Instance().OnDialogueEnd();
        
        Game.Instance.QuitToTitle(MainMenu.State.Title);
    }

    #endregion
}
