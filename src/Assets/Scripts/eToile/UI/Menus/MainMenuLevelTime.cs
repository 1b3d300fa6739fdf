/*
 * Fills a UI Text with a level's best and last times once the game's level stats can be read, and
 * tints it green when the stats flag a new best. Start caches the Text and launches Setup, which
 * waits one frame before reading the stats.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// This component is responsible for automatically fetching and setting a level's timer information.
/// </summary>
public class MainMenuLevelTime : MonoBehaviour
{
    #region Inspector Variables
    public string levelID;
    #endregion

    #region Member Variables
    private Text _text;
    #endregion

    #region Mono
    private void Start()
    {
        _text = gameObject.GetComponent<Text>();
        StartCoroutine(Setup());
    }

    IEnumerator Setup()
    {
        // Defers the stats lookup to the next frame, after every Start call of this frame has run.
        yield return null;
        LevelStats levelStats = Singleton<Game>.Instance.GetGameData().GetLevelStats(levelID);

        // A last time of zero or less counts as never played, so the label is cleared instead of
        // showing formatted times.
        if (levelStats.GetTimeLastMicroseconds() > 0)
        {
            _text.text = String.Format("Best: {0} / Last: {1}",
                Game.GetTimerFormatted(levelStats.GetTimeBestMicroseconds()), 
                Game.GetTimerFormatted(levelStats.GetTimeLastMicroseconds()));
        }
        else
        {
            _text.text = "";
        }

        if (levelStats.IsNewBest())
        {
            _text.color = Color.green;
        }
        else
        {
            _text.color = Color.white;
        }
    }
    #endregion
}
