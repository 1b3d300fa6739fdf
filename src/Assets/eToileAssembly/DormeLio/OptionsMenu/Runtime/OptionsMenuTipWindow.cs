/*
 * Shows a title and description tip from localisation keys. ResetWindow clears both texts and
 * hides the window with alpha 0, and SetWindowTip fills them and sets alpha to 1.
 */
using UnityEngine;

public class OptionsMenuTipWindow : MonoBehaviour
{
    public TorvaBexLocalizedText textWindowTitle;
    public TorvaBexLocalizedText textWindowDescription;
    public CanvasGroup windowCanvas;

    void Start()
    {
        ResetWindow();
    }

    public void ResetWindow()
    {
        textWindowTitle.textMeshProUGUI.text = "";
        textWindowDescription.textMeshProUGUI.text = "";
        windowCanvas.alpha = 0;
    }

    public void SetWindowTip(string titleLocKey, string descriptionLocKey)
    {
        // The title's "[{0}]" placeholder is replaced with an empty string.
        textWindowTitle.SetKey(titleLocKey, new TorvaBexReplacementPair("[{0}]", "", false));
        textWindowDescription.SetKey(descriptionLocKey);
        windowCanvas.alpha = 1;
    }
}
