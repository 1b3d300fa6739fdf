using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsToTitleAndShowsContinueOnlyWhenASaveExists()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        MenuScreenTitle title = MainMenu.Instance()._screenTitle;
        Assert.True(GameDataManager.saveData.freshFile);
        Assert.False(title.continueGameButton.activeSelf);
        Assert.True(title.newGameButton.activeSelf);

        GameDataManager.SaveGame();
        GameHarness.Boot(data);
        title = MainMenu.Instance()._screenTitle;
        Assert.True(Singleton<Game>.Instance.Initialized);
        Assert.Equal(MainMenu.State.Title, MainMenu.Instance().GetCurrentState());
        Assert.True(title.continueGameButton.activeSelf);
    }
}
