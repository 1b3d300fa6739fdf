/*
 * A mission list button. SetMissionData stores the mission, sets its localized name key and shows
 * its list index. DoPlayMission flags the main menu to ignore the next start input and selects the
 * mission by ID, or logs an error when no mission is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButtonMission : MenuButtonLockable
{
    public TextMeshProUGUI _textMissionName;
    public TorvaBexLocalizedText _textMissionNameLocalizedText;
    MissionData _missionData;

    public TextMeshProUGUI _textMissionIndex;

    public void SetMissionData(MissionData d, int displayIndex)
    {
        _missionData = d;

        _textMissionNameLocalizedText.SetKey(d.missionDisplayName);

        _textMissionIndex.text = displayIndex.ToString();
    }


    public void DoPlayMission()
    {
        if (_missionData != null)
        {
            MainMenu.Instance().IgnoreNextStartInput = true;
            MainMenu.Instance().SelectMission(_missionData.missionID, true);
        }
        else
        {
            Debug.LogError("No mission assigned!");
        }
    }
}
