using System;
using System.Text.RegularExpressions;
using Ink.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonDialogueChoice : MenuButtonLockable
{
    #region Member Variables
    public TextMeshProUGUI _text;
    public TorvaBexLocalizedText _localizedText;
    private Choice _choice;
    private MenuDialogueStage _stage;

    private const string LOCKED_STRING = "<choice_locked>";
    private const string LOC_KEY_STRING = "<loc_key=";
    #endregion

    #region Public Interface

    // Sets the button's text and locked state from the given choice
    public void SetChoice(MenuDialogueStage stage, Choice c)
    {
        // Save all the choice info
        string text = c.text;
        // The lock marker is stripped before the key lookup, so it never reaches the shown text. A
        // choice that contains it is displayed locked.
        bool isLocked = text.Contains(LOCKED_STRING);
        if (isLocked)
            text = text.Replace(LOCKED_STRING, "");

        if (text.Contains(LOC_KEY_STRING))
        {
            // The lazy match stops at the first '>'. For example, "<loc_key=Intro_01>Hello" yields
            // "Intro_01", which is looked up as "Dialogue/Intro_01".
            var regex = new Regex(@"<loc_key=(.*?)>");
            var match = regex.Match(text);
            
            if (match.Success)
            {
                string locKey = match.Groups[1].Value;
                _localizedText.SetKey("Dialogue/" + locKey);
                Debug.Log($"Successfully localized choice with key {locKey}");
            }
            else
            {
                Debug.LogError($"Choice text {text} is not localized!");
                _text.text = text; // If we haven't localized this phrase, just display the raw English text (this would normally occur during testing)
            }           
        }
        else
        {
            Debug.LogError($"Choice text {text} is not localized!");
            _text.text = text; // If we haven't localized this phrase, just display the raw English text (this would normally occur during testing)
        }        
               
        // The choice and stage are stored whether or not the text was localized, so pressing the
        // button still reports the choice.
        _choice = c;
        _stage = stage;

        SetLocked(isLocked);
    }

    public void OnPressButton()
    {
        // Tell our contained Stage that this choice has been selected
        _stage.OnSelectChoice(_choice);
    }
    #endregion
}
