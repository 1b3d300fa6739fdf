/*
 * Fills one leaderboard row from a ScoreData value: the rank, name, formatted time, an optional
 * completion percentage, the medal sprite and the profile picture, coloured to highlight the
 * user's own row. SetNewBestScore then overlays the rank gain, so it must follow SetScore, which
 * would overwrite its text and colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public struct ScoreData
{
    public int _ranking;
    public int _oldRanking;
    public Texture2D _profilePicture;
    public string _username;
    public long _scoreValueMilliseconds;
    public bool _userScore;
    public int _medalValue;
    public int _numLevelsCompleted;
    
    public bool _init;

    /// <summary>
    /// numLevelsCompleted defaults to -1, which SetScore treats as no percentage; found is stored
    /// as _init.
    /// </summary>
    public ScoreData(int ranking, int oldRanking, Texture2D profilePicture, string username, long scoreValueInMilliseconds, int medalValue, bool userScore, int numLevelsCompleted = -1, bool found = true)
    {
        _init = found;
        _ranking = ranking;
        _oldRanking = oldRanking;
        _profilePicture = profilePicture;
        _username = username;
        _scoreValueMilliseconds = scoreValueInMilliseconds;
        _userScore = userScore;
        _medalValue = medalValue;
        _numLevelsCompleted = numLevelsCompleted;
    }
}


public class LeaderboardScore : MonoBehaviour
{
    public TextMeshProUGUI _ranking;
    public RawImage _profilePicture;
    public Text _username;
    public Image _medal;
    public TextMeshProUGUI _scoreValue;
    public Color defaultColor;
    public Color highlightedColor;
    public Color newBestScoreColor;
    

    public async void SetScore(ScoreData newData)
    {
        _ranking.text = newData._ranking.ToString();
        _username.text = newData._username;
        Debug.LogWarning(newData._scoreValueMilliseconds);
        // The millisecond score is converted to microseconds before formatting.
        _scoreValue.text = Game.GetTimerFormattedMillisecond(Utils.ConvertMillisecondsToMicroseconds(newData._scoreValueMilliseconds));

        if (newData._numLevelsCompleted >= 0)
        {
            // The percentage is truncated toward zero: 7 of 20 levels gives 35, shown as '(35%) '
            // before the time.
            _scoreValue.text = "(" + ((int)((float)newData._numLevelsCompleted / (float)Singleton<Game>.Instance.GetGameData().GetNumLevels(true, true) * 100)).ToString() + "%) " + _scoreValue.text;
        }

        Color textColor = newData._userScore ? highlightedColor : defaultColor;
        SetTextColor(textColor);

        // A medal value of -1 hides the medal image.
        if (newData._medalValue == -1)
        {
            _medal.gameObject.SetActive(false);
        }
        else
        {
            _medal.gameObject.SetActive(true);
            _medal.sprite = Singleton<Game>.Instance.GetGameData().GetSpriteForMedal(newData._medalValue);
        }
        _profilePicture.texture = newData._profilePicture;
    }

    public void SetNewBestScore(ScoreData newData)
    {
        // Lower rank numbers are better, so a move from 12 to 9 gives 3 and the text '(+3) 9'; a
        // zero or negative change leaves the row unchanged.
        int improvementUnits = newData._oldRanking - newData._ranking;

        if (improvementUnits <= 0)
            return;

        SetTextColor(newBestScoreColor);

        _ranking.text = "(+" + improvementUnits.ToString() + ") " + newData._ranking.ToString();
    }

    private void SetTextColor(Color textColor)
    {
        _ranking.color = textColor;
        _username.color = textColor;
        _scoreValue.color = textColor;
    }
}
