// The level rush's part of the start: the rush screen's face buttons, toggles and start button wired to
// their handlers, the hell toggle's label, the rush's texts, the complete screen's back and restart buttons
// and the miracle screen's choices, as the MenuHolder scene held them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildLevelRush(MainMenu menu)
    {
        MenuScreenLevelRush rush = menu._screenLevelRush;
        // each face has its own button, which its image pairs with when the screen wakes
        rush.heavenButton = NewHolder(rush.transform, "HeavenButton");
        rush.redButton = NewHolder(rush.transform, "RedButton");
        rush.violetButton = NewHolder(rush.transform, "VioletButton");
        rush.yellowButton = NewHolder(rush.transform, "YellowButton");
        rush.mikeyButton = NewHolder(rush.transform, "MikeyButton");
        rush.Awake();
        rush.heavenButton.onClickEvent.AddListener(rush.OnSelectRush_White);
        rush.redButton.onClickEvent.AddListener(rush.OnSelectRush_Red);
        rush.violetButton.onClickEvent.AddListener(rush.OnSelectRush_Violet);
        rush.yellowButton.onClickEvent.AddListener(rush.OnSelectRush_Yellow);
        rush.mikeyButton.onClickEvent.AddListener(rush.OnSelectRush_Mikey);
        // heaven and hell share a toggle group: turning one on turns the other off
        rush.heavenToggle.onValueChanged.AddListener(on => rush.hellToggle.SetIsOnWithoutNotify(!on));
        rush.hellToggle.onValueChanged.AddListener(on => rush.heavenToggle.SetIsOnWithoutNotify(!on));
        rush.heavenToggle.onValueChanged.AddListener(rush.OnHardModeToggle);
        rush.hellToggle.onValueChanged.AddListener(rush.OnHardModeToggle);
        rush.shuffleToggle.SetIsOnWithoutNotify(true);
        rush.shuffleToggle.onValueChanged.AddListener(rush.OnShuffleLevelsToggle);
        rush.startRushButton.onClick.AddListener(rush.StartLevelRush);
        Child(rush.hellToggle.transform, "Label", typeof(TextMeshProUGUI));
        // the rush's own texts: its title and description, and the complete screen's rush name
        rush.titleText = LocalizedText(rush.infoHolder, "Title");
        rush.infoText = LocalizedText(rush.infoHolder, "Info");
        menu._screenLevelRushComplete._rushName = LocalizedText(menu._screenLevelRushComplete.transform, "RushName");
        // the complete screen's own buttons: back to the rush screen, or the same rush again
        MenuScreenLevelRushComplete complete = menu._screenLevelRushComplete;
        complete.buttonsToLoad.Add(WiredHolder(complete.transform, "BackButton", complete.OnBackButtonPressed));
        complete.buttonsToLoad.Add(WiredHolder(complete.transform, "RestartButton", complete.OnRestartButtonPressed));

        // the miracle screen's choices: each button heals and hands over its card
        foreach (string cardID in new[] { "PISTOL", "RIFLE" })
        {
            MiracleButton choice = (MiracleButton)Child(menu._screenMiracle.transform, "MiracleButton_" + cardID, typeof(MiracleButton));
            choice.cardToShowcase = Resources.Load<PlayerCardData>("Cards/" + cardID);
            choice.gameObject.AddComponent<Button>().onClick.AddListener(choice.OnMiracleSelected);
            Wire(choice.gameObject);
        }
    }
}
