// The program's start, the ghosts' part: the personal ghost's playback that the Player scene held beside the
// recorder, and the insight screens' ghost and hint toggles wired to their handlers.
using UnityEngine;

public static partial class GameStart
{
    static void PlaceGhosts()
    {
        GhostPlayback playback = new GameObject("PersonalGhostPlayback").AddComponent<GhostPlayback>();
        playback.ghostType = GhostUtils.GhostType.PersonalGhost;
        playback.actor = GhostPlayback.Actor.White;
    }

    static void BuildGhostSettings(MainMenu menu)
    {
        foreach (InsightInfo info in menu.GetComponentsInChildren<InsightInfo>(true))
        {
            info.personalGhostToggle.onValueChanged.AddListener(info.TogglePersonalGhost);
            info.insightToggle.onValueChanged.AddListener(info.ToggleInsight);
        }
    }
}
