/*
 * Prepares the title menu when shown. With an existing save that is not fresh, Continue appears,
 * and total playtime appears once the game has been beaten. Otherwise Continue is hidden and New
 * Game is activated. Level Rush appears when any rush is unlocked or the override flag is set.
 * Quit is always activated.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class MenuScreenTitle : MenuScreen
{
    public GameObject levelRushButton;
    public GameObject continueGameButton;
	public GameObject newGameButton;
    public GameObject quitButton;
    public string titleMusic;

    public string jingleID;
    public TorvaBexLocalizedText time;
    public override void OnSetVisible(bool animate)
    {
        // Playtime is hidden first and only shown again for a save that has beaten the game.
        time.gameObject.SetActive(false);
        if (GameDataManager.saveData != null && !GameDataManager.saveData.freshFile)
        {
            if (GameDataManager.saveData.playerAchievementData.beatGame)
            {
                time.gameObject.SetActive(true);
                // Fills the "[{0}]" placeholder of the playtime key with the saved play time,
                // converted by Utils.LongToTime.
                time.SetKey("Interface/PLAYTIME", new TorvaBexReplacementPair("[{0}]", Utils.LongToTime(GameDataManager.saveData._playTime)));
            }
            continueGameButton.SetActive(true);
        }
        else
        {
            continueGameButton.SetActive(false);
            // With an existing save, New Game is not touched and keeps whatever active state it
            // already had.
            newGameButton.SetActive(true);
        }
        levelRushButton.SetActive(LevelRush.IsAnyLevelRushUnlocked()||GS.levelRushUnlockedOverride);
        quitButton.SetActive(true);

        base.OnSetVisible(animate);
    }
}
