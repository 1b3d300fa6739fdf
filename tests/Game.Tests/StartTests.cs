/*
 * Drives the boot path through the title menu. Each test boots the harness on a data folder,
 * presses title buttons through their onClick events, and steps the engine loop with RunUntil
 * until the menu reaches the state it expects. Booting twice on the same folder acts as a
 * relaunch, so what the first boot saved decides what the second one shows.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsToTitleAndShowsContinueOnlyWhenASaveExists()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        MenuScreenTitle title = MainMenu.Instance()._screenTitle;
        // A new folder holds no save, so saveData is marked freshFile and only New Game is
        // offered.
        Assert.True(GameDataManager.saveData.freshFile);
        Assert.False(title.continueGameButton.activeSelf);
        Assert.True(title.newGameButton.activeSelf);

        // Saving and then booting the same folder is what brings Continue up; the title screen is
        // fetched again afterwards instead of reusing the reference taken before the reboot.
        GameDataManager.SaveGame();
        GameHarness.Boot(data);
        title = MainMenu.Instance()._screenTitle;
        Assert.True(Singleton<Game>.Instance.Initialized);
        Assert.Equal(MainMenu.State.Title, MainMenu.Instance().GetCurrentState());
        Assert.True(title.continueGameButton.activeSelf);
    }

    [Fact]
    public void NewGamePlaysTheFirstConversationIntoStagingAndQuittingThereSaves()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        MainMenu.Instance()._screenTitle.newGameButton.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);
        // The opening conversation is expected to run exactly three lines before the menu moves on
        // to staging.
        Assert.Equal(3, StoryTests.AdvanceToEnd().Count);
        GameHarness.RunUntil(() => MainMenu.Instance().GetCurrentState() == MainMenu.State.Staging, 600);
        Assert.Equal("TUT_MOVEMENT", Singleton<Game>.Instance.GetCurrentLevel().levelID);
        // Removing every .dat file under the folder clears all earlier saves, so a Continue button
        // after the next boot can only come from what quitting from staging wrote.
        foreach (string file in Directory.GetFiles(data, "*.dat", SearchOption.AllDirectories)) File.Delete(file);

        Application.Quit();
        Assert.True(EngineLoop.QuitRequested);
        GameHarness.Boot(data);
        Assert.True(MainMenu.Instance()._screenTitle.continueGameButton.activeSelf);
        MainMenu.Instance()._screenTitle.newGameButton.GetComponent<Button>().onClick.Invoke();
        GameHarness.RunUntil(() => MainMenu.Instance().GetIsPlayingDialogue(), 600);

        // Quit pressed on the title while the new game's dialogue plays must also ask the engine
        // loop to stop.
        MainMenu.Instance()._screenTitle.quitButton.GetComponent<Button>().onClick.Invoke();
        Assert.True(EngineLoop.QuitRequested);
    }
}
