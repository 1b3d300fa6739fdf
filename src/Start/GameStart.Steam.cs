// The leaderboards' scene content that the game's code reads: each board's score row prefab, its own
// localized texts, its page and filter buttons wired to their handlers, and the buttons' navigation helpers;
// the global neon score screen's actor displays, each showing its own actor.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    /// <summary>
    /// For each Leaderboards under the menu, including inactive ones, this sets a score row
    /// template, three localized texts, seven button handlers and the navigation helpers; the
    /// global neon score screen is built once afterwards.
    /// </summary>
    static void BuildLeaderboards(MainMenu menu)
    {
        foreach (Leaderboards board in menu.GetComponentsInChildren<Leaderboards>(true))
        {
            board.scoreObject = ScoreRow(board.transform);
            // These calls use this file's one-argument LocalizedText, which adds the localized
            // component to the Text child under each given transform.
            board.globalButtonTextLocalised = LocalizedText(board.globalButton.transform);
            board.friendsButtonTextLocalised = LocalizedText(board.friendsButton.transform);
            board.messageText_Localized = LocalizedText(board.messageHolder.transform);
            // messageText is the same TextMeshProUGUI that the localized component was given, so
            // both fields point at one text object.
            board.messageText = board.messageText_Localized.textMeshProUGUI;

            board.startButton.onClick.AddListener(board.OnFirstPageButtonPressed);
            board.leftArrowButton.onClick.AddListener(board.OnLeftArrowPressed);
            board.userButton.onClick.AddListener(board.OnUserButtonPressed);
            board.rightArrowButton.onClick.AddListener(board.OnRightArrowPressed);
            board.endButton.onClick.AddListener(board.OnLastPageButtonPressed);
            board.globalButton.onClick.AddListener(board.OnGlobalButtonPressed);
            board.friendsButton.onClick.AddListener(board.OnFriendsButtonPressed);

            // The header helper sits on the board itself and is given only the global and friends
            // buttons.
            LeaderboardHeaderButtonNavHelper header = board.gameObject.AddComponent<LeaderboardHeaderButtonNavHelper>();
            SetField(header, "_globalButton", board.globalButton);
            SetField(header, "_friendsButton", board.friendsButton);
            // Each of the five paging buttons gets its own helper, which holds that button
            // together with the board's shared global and friends buttons.
            foreach (Button button in new[] { board.startButton, board.leftArrowButton, board.userButton, board.rightArrowButton, board.endButton })
            {
                LeaderboardButtonNavHelper helper = button.gameObject.AddComponent<LeaderboardButtonNavHelper>();
                SetField(helper, "_button", button);
                SetField(helper, "_globalButton", board.globalButton);
                SetField(helper, "_friendsButton", board.friendsButton);
            }
        }
        // This runs once after the loop, even when the menu holds no leaderboards.
        BuildGlobalNeonScore(menu);
    }

    static void BuildGlobalNeonScore(MainMenu menu)
    {
        MenuScreenGlobalNeonScore screen = menu._screenGlobalNeonScore;
        // Each display is forced to the actor that its name gives in the game's dialogue data; for
        // example, the red display gets the actor named Red.
        DialogueData dialogue = Singleton<Game>.Instance.GetDialogueData();
        screen.redActorDisplay.forceDisplayActor = dialogue.GetActor("Red");
        screen.yellowActorDisplay.forceDisplayActor = dialogue.GetActor("Yellow");
        screen.violetActorDisplay.forceDisplayActor = dialogue.GetActor("Violet");
        screen.razActorDisplay.forceDisplayActor = dialogue.GetActor("Raz");
        screen.mikeyActorDisplay.forceDisplayActor = dialogue.GetActor("Mikey");
    }

    // The score row prefab: rank, avatar, name, medal and time; it lives outside the scene's hierarchy.
    static GameObject ScoreRow(Transform board)
    {
        // The row is made under an inactive Prefabs child of the board, so the template itself is
        // not shown; the board keeps it as its scoreObject.
        GameObject prefabs = Child(board, "Prefabs", typeof(RectTransform)).gameObject;
        prefabs.SetActive(false);
        LeaderboardScore row = (LeaderboardScore)Child(prefabs.transform, "LeaderboardScore", typeof(LeaderboardScore));
        row._ranking = (TextMeshProUGUI)Child(row.transform, "Ranking", typeof(TextMeshProUGUI));
        row._profilePicture = (RawImage)Child(row.transform, "ProfilePicture", typeof(RawImage));
        row._username = (Text)Child(row.transform, "Username", typeof(Text));
        row._medal = (Image)Child(row.transform, "Medal", typeof(Image));
        row._scoreValue = (TextMeshProUGUI)Child(row.transform, "ScoreValue", typeof(TextMeshProUGUI));
        row.defaultColor = Color.white;
        row.highlightedColor = Color.yellow;
        row.newBestScoreColor = Color.green;
        // The method returns the row's GameObject, not the LeaderboardScore component.
        return row.gameObject;
    }

    /// <summary>
    /// Unlike the two-argument overload, this one makes a TextMeshProUGUI child named Text, adds
    /// the localized component to it and links the two through textMeshProUGUI, and it does not
    /// call Wire.
    /// </summary>
    static TorvaBexLocalizedText LocalizedText(Transform parent)
    {
        TextMeshProUGUI text = (TextMeshProUGUI)Child(parent, "Text", typeof(TextMeshProUGUI));
        TorvaBexLocalizedText localized = text.gameObject.AddComponent<TorvaBexLocalizedText>();
        localized.textMeshProUGUI = text;
        return localized;
    }
}
