/*
 * Shows or hides a debug text panel for dialogue, starting from the GS.dialogueDebug flag on
 * Awake. SetDebugDisplayText sets its text.
 */
using UnityEngine;
using TMPro;

public class MenuDialogueDebugDisplay : MonoBehaviour
{

    public GameObject holder;
    public TextMeshProUGUI displayText;

    bool _showDebugDisplay = false;

    private void Awake()
    {
        ShowDebugDisplay(GS.dialogueDebug);
    }

    public void ShowDebugDisplay(bool show)
    {
        holder.SetActive(show);
        _showDebugDisplay = show;
    }

    public void SetDebugDisplayText(string text)
    {
        displayText.text = text;
    }
}
