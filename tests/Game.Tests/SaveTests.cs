/*
 * Boots the game on a fresh data folder, changes options, key bindings and progress through the
 * menus or GameDataManager, then checks both the files written under that folder and that a second
 * Boot of the same folder reads the values back. OpenOptions opens the options screen from a given
 * menu screen, Items picks components out of one options panel by index, and SaveFile finds one
 * named file anywhere under the data folder. Further cases cover reverting unapplied options,
 * missing or unreadable saves, the two delete calls, and the unencrypted save chosen through power
 * prefs.
 */
using System.IO;
using System.Linq;
using allaVia.Narrativee.DataModels;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// Works from any screen with a child named OptionsButton; the three frames let the options
    /// screen open before its state is checked.
    /// </summary>
    static OptionsMenuTabManager OpenOptions(MenuScreen from)
    {
        MainMenu menu = MainMenu.Instance();
        from.transform.Find("OptionsButton").GetComponent<Button>().onClick.Invoke();
        EngineLoop.Run(3);
        Assert.Equal(MainMenu.State.Options, menu.GetCurrentState());
        return menu._screenOptions;
    }

    static T[] Items<T>(OptionsMenuTabManager options, int panel) where T : Component
    {
        // Inactive objects are included so panels of tabs not on show are found. Indexes follow
        // the hierarchy, so sliders[1] and the like depend on the panel's layout; panel 0 is the
        // first tab and panel 1 the Video tab.
        return options.GetComponentsInChildren<MenuScreenOptionsPanel>(true)[panel].GetComponentsInChildren<T>(true);
    }

    static string SaveFile(string data, string name)
    {
        // Single fails the test if the file is missing or appears in more than one folder under
        // the data folder.
        return Directory.GetFiles(data, name, SearchOption.AllDirectories).Single();
    }

    [Fact]
    public void OptionsChangeIsAppliedSavedAndReverted()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        OptionsMenuTabManager options = OpenOptions(MainMenu.Instance()._screenTitle);
        SliderUIPrefab[] sliders = Items<SliderUIPrefab>(options, 0);
        ToggleUIPrefab[] toggles = Items<ToggleUIPrefab>(options, 0);
        ((Slider)sliders[1].SelectableItem).value = 39;
        ((Toggle)toggles[1].SelectableItem).isOn = true;
        // One frame lets the slider and toggle changes reach the panel before Apply.
        EngineLoop.Step();
        options.GetComponentsInChildren<MenuScreenOptionsPanel>(true)[0]._applyButton.ButtonRef.onClick.Invoke();

        // The slider's raw value 39 is stored as sensitivity 2, so the pref is not the slider
        // position.
        Assert.Equal(2f, GameDataManager.prefs.mouseSensitivity);
        Assert.True(GameDataManager.prefs.invertY);
        // Apply writes prefs.dat as readable JSON at once, before any reboot.
        string saved = File.ReadAllText(SaveFile(data, "prefs.dat"));
        Assert.Contains("\"mouseSensitivity\": 2.0", saved);
        Assert.Contains("\"invertY\": true", saved);

        ((Slider)sliders[0].SelectableItem).value = 30;
        // Setting the field of view slider to 30 shows 90, but the change is not applied.
        Assert.Equal(90f, sliders[0].Value);
        // Changing tabs with an unapplied change brings up the popup, and its No puts slider and
        // pref back to the applied 78.
        options.OnRightTabButton();
        MainMenu.Instance()._popup._buttonNo.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(78f, sliders[0].Value);
        Assert.Equal(78f, GameDataManager.prefs.fieldOfView);

        // The reboot shows that only the applied changes were kept.
        GameHarness.Boot(data);
        Assert.Equal(2f, GameDataManager.prefs.mouseSensitivity);
        Assert.True(GameDataManager.prefs.invertY);
    }

    [Theory]
    [InlineData(GameInput.GameActions.Jump, "Space", 0)]
    [InlineData(GameInput.GameActions.FireCard, "F", 2)]
    public void RebindingAKeyIsReadAndKeptAcrossBoots(GameInput.GameActions action, string before, int keyboardBinding)
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        OptionsMenuTabManager options = OpenOptions(MainMenu.Instance()._screenTitle);
        ((Button)Items<ButtonUIPrefab>(options, 0)[0].SelectableItem).onClick.Invoke();
        // The first button of the first panel opens the rebind screen; three frames let it come
        // up.
        EngineLoop.Run(3);
        MenuScreenOptionsRebind rebind = MainMenu.Instance()._screenOptionsRebind;
        Assert.Equal(MainMenu.State.OptionsRebind, MainMenu.Instance().GetCurrentState());
        // Rows are named after the GameActions value, and the case's before text is the default
        // key.
        RebindAction jump = rebind.ControlMapper.KeyboardLabelColumn.GetComponentsInChildren<RebindAction>().Single(r => r.name == action.ToString());
        Assert.Equal(before, jump.bindingText.text);

        jump.GetComponent<Button>().onClick.Invoke();
        Assert.True(rebind.ControlMapper.IsRebindPopupOpen);
        // Handing the K control to the running rebinding operation completes it and closes the
        // popup.
        Assert.True(InputActionRebindingExtensions.RebindingOperation.current.HandControl("<Keyboard>/k"));
        Assert.False(rebind.ControlMapper.IsRebindPopupOpen);
        Assert.Equal("K", jump.bindingText.text);
        // The binding index passed differs per case: 0 for Jump, 2 for FireCard.
        Assert.Equal("K", Singleton<GameInput>.Instance.GetKey(action, 20, keyboardBinding));
        rebind.transform.Find("CloseButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(MainMenu.State.Options, MainMenu.Instance().GetCurrentState());
        // The override path is in prefs.dat once the rebind screen closes.
        Assert.Contains("<Keyboard>/k", File.ReadAllText(SaveFile(data, "prefs.dat")));

        GameHarness.Boot(data);
        Assert.Equal("K", Singleton<GameInput>.Instance.GetKey(action, 20, keyboardBinding));
    }

    // The Video tab builds every setting it lists, the frame caps worded from their term.
    [Fact]
    public void TheVideoTabBuildsAllItsSettings()
    {
        GameHarness.Boot(GameHarness.NewDataFolder());
        OptionsMenuTabManager options = OpenOptions(MainMenu.Instance()._screenTitle);
        options.OnRightTabButton();
        EngineLoop.Run(3);
        // Toggles and list selectors are counted together: eight in all.
        Assert.Equal(8, Items<ToggleUIPrefab>(options, 1).Length + Items<StringListSelectorPrefab>(options, 1).Length);
        Assert.Contains(Items<StringListSelectorPrefab>(options, 1), s => s.GetCurrentSelectionString().EndsWith(" FPS") || s.GetCurrentSelectionString() == "Unlimited");
    }

    // The back input on changed options asks first, and its no reverts them and goes back; on the rebind
    // screen it keeps the new binding, saved.
    [Fact]
    public void BackFromChangedOptionsAsksAndFromRebindKeepsTheBinding()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        MainMenu menu = MainMenu.Instance();
        OptionsMenuTabManager options = OpenOptions(menu._screenTitle);
        SliderUIPrefab fieldOfView = Items<SliderUIPrefab>(options, 0)[0];
        ((Slider)fieldOfView.SelectableItem).value = 30;
        // Back with an unapplied change keeps the Options state and shows the popup.
        MenusTests.Tap(GameInput.GameActions.UICancel);
        Assert.True(menu._popup.GetIsPopupActive());
        Assert.Equal(MainMenu.State.Options, menu.GetCurrentState());
        // No reverts the slider to 78 and goes on to the title.
        menu._popup._buttonNo.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(78f, fieldOfView.Value);
        Assert.Equal(MainMenu.State.Title, menu.GetCurrentState());

        options = OpenOptions(menu._screenTitle);
        ((Button)Items<ButtonUIPrefab>(options, 0)[0].SelectableItem).onClick.Invoke();
        EngineLoop.Run(3);
        MenuScreenOptionsRebind rebind = menu._screenOptionsRebind;
        rebind.ControlMapper.KeyboardLabelColumn.GetComponentsInChildren<RebindAction>().Single(r => r.name == "Jump").GetComponent<Button>().onClick.Invoke();
        Assert.True(InputActionRebindingExtensions.RebindingOperation.current.HandControl("<Keyboard>/k"));
        // No popup follows here: one back returns straight to Options.
        MenusTests.Tap(GameInput.GameActions.UICancel);
        Assert.Equal(MainMenu.State.Options, menu.GetCurrentState());
        Assert.Contains("<Keyboard>/k", File.ReadAllText(SaveFile(data, "prefs.dat")));
    }

    [Fact]
    public void ProgressIsSavedAndReadBackOnTheNextBoot()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.levelStats["TUT_MOVEMENT"].UpdateTimeMicroseconds(12_340_000);
        GameDataManager.levelStats["TUT_MOVEMENT"].SetMedalAchieved(3);
        GameDataManager.missionStats["M_MISSION1"].SetFarthestLevel(0);
        GameDataManager.campaignStats["C_MAINQUEST"].SetFarthestMission(0);
        GameDataManager.cardShowcase["PISTOL"] = true;
        GameDataManager.ModifyRelationshipXP("RED", 7);
        GameDataManager.saveData.levelRushes[0].bestTime_HeavenMicroseconds = 99_000_000;
        GameDataManager.SetHubVariable("HAS_MET_GREEN");
        // No explicit save is called, yet the file read right after the setters holds the first
        // change. Read through GetStringWithEncryption it contains the field; the raw file does
        // not, so the save is not stored as plain JSON.
        string saved = FileManagement.GetStringWithEncryption(SaveFile(data, "savedata.dat"));
        Assert.Contains("\"_timeBestMicroseconds\": 12340000", saved);
        Assert.DoesNotContain("_timeBestMicroseconds", File.ReadAllText(SaveFile(data, "savedata.dat")));

        GameHarness.Boot(data);
        // freshFile false shows the boot read an existing save.
        Assert.False(GameDataManager.saveData.freshFile);
        Assert.Equal(12_340_000, GameDataManager.levelStats["TUT_MOVEMENT"].GetTimeBestMicroseconds());
        Assert.Equal(3, GameDataManager.levelStats["TUT_MOVEMENT"].GetMedalAchieved());
        Assert.Equal(0, GameDataManager.missionStats["M_MISSION1"].GetFarthestLevel());
        Assert.Equal(0, GameDataManager.GetFarthestMission());
        Assert.True(GameDataManager.cardShowcase["PISTOL"]);
        Assert.Equal(7, GameDataManager.GetRelationshipXP("RED"));
        Assert.Equal(1, GameDataManager.GetHubVariable("HAS_MET_GREEN"));
        Assert.Equal(99_000_000, GameDataManager.saveData.levelRushes[0].bestTime_HeavenMicroseconds);
        // Booting also leaves a powerprefs.txt in the data folder.
        Assert.True(File.Exists(SaveFile(data, "powerprefs.txt")));

        GameDataManager.DeleteSaveGameData();
        // After the delete the medal is 0, written as medal minus 1 equal to -1, and relationship
        // XP is back to 0.
        Assert.Equal(-1, GameDataManager.levelStats["TUT_MOVEMENT"].GetMedalAchieved() - 1);
        Assert.Equal(0, GameDataManager.GetRelationshipXP("RED"));
        // DeleteSaveGameData keeps rush best times; only DeleteSaveAndLevelRushData resets them to
        // -1.
        Assert.Equal(99_000_000, GameDataManager.saveData.levelRushes[0].bestTime_HeavenMicroseconds);
        GameDataManager.DeleteSaveAndLevelRushData();
        Assert.Equal(-1, GameDataManager.saveData.levelRushes[0].bestTime_HeavenMicroseconds);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not a save")]
    public void AMissingOrUnreadableSaveStartsFresh(string content)
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        GameDataManager.SetHubVariable("HAS_MET_GREEN");
        string path = SaveFile(data, "savedata.dat");
        File.Delete(path);
        // The null case leaves no save; the other replaces it with text that is not a save.
        if (content != null)
        {
            File.WriteAllText(path, content);
        }

        GameHarness.Boot(data);
        // Either way the boot starts a fresh save: hub variable 0, farthest mission -1, and five
        // level rush entries built.
        Assert.True(GameDataManager.saveData.freshFile);
        Assert.Equal(0, GameDataManager.GetHubVariable("HAS_MET_GREEN"));
        Assert.Equal(-1, GameDataManager.GetFarthestMission());
        Assert.Equal(5, GameDataManager.saveData.levelRushes.Count(r => r != null));
    }

    [Fact]
    public void PowerPrefsChooseThePlainSaveFile()
    {
        string data = GameHarness.NewDataFolder();
        GameHarness.Boot(data);
        // With DMG_saveUnencrypted set, the next write also goes to savedata_NoEncryption.dat as
        // plain JSON.
        GameDataManager.powerPrefs.DMG_saveUnencrypted = true;
        GameDataManager.SetHubVariable("HAS_MET_GREEN", 4);
        string plain = SaveFile(data, "savedata_NoEncryption.dat");
        Assert.Contains("\"HAS_MET_GREEN\": 4", File.ReadAllText(plain));
        // Only the plain file is edited to 9, so the two save files now disagree.
        File.WriteAllText(plain, File.ReadAllText(plain).Replace("\"HAS_MET_GREEN\": 4", "\"HAS_MET_GREEN\": 9"));
        // powerprefs.txt is replaced with a file that sets only DMG_useNonEncryptedSave, which
        // makes the next boot read the plain file.
        File.WriteAllText(SaveFile(data, "powerprefs.txt"), "{ \"DMG_useNonEncryptedSave\": true }");

        GameHarness.Boot(data);
        Assert.True(GameDataManager.powerPrefs.DMG_useNonEncryptedSave);
        // The edited 9 shows that the plain file was read.
        Assert.Equal(9, GameDataManager.GetHubVariable("HAS_MET_GREEN"));

        // With the plain file gone, the boot falls back to the encrypted save rather than a fresh
        // one, and that save still holds 4.
        File.Delete(plain);
        GameHarness.Boot(data);
        Assert.False(GameDataManager.saveData.freshFile);
        Assert.Equal(4, GameDataManager.GetHubVariable("HAS_MET_GREEN"));
    }
}
