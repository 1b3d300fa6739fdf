/*
 * Slides an alert panel in and out. Start records the holder's resting anchored position and then
 * hides the panel instantly. SetAlert fills the localized text, putting the Restart binding in
 * place of its token, and then shows the panel. SetAlertVisible handles both showing and hiding.
 * It ignores a repeat of the current state, cancels any running slide, and deactivates the holder
 * only after it has moved off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerUIAlert : MonoBehaviour
{
    public class AlertContent
    {
        public string text;

        public AlertContent(string newText)
        {
            text = newText;
        }
    }

    public float slideDist = -5f;
    public float easeTime = 0.66f;

    public TextMeshPro textBox;
    public TorvaBexLocalizedText textBox_Localized;
    public RectTransform internalHolder;

    private Vector3 _startPos;
    private Coroutine _internalHolderMoveRoutine;
    /// <summary>
    /// Starts true so that the hide call in Start is not swallowed by the early return in
    /// SetAlertVisible.
    /// </summary>
    private bool _isVisible = true;

    private void Start()
    {
        _startPos = internalHolder.anchoredPosition3D;
        SetAlertVisible(false, false);
    }

    public void SetAlert(AlertContent newContent)
    {
        string restartKey = Singleton<GameInput>.Instance.GetKey(GameInput.GameActions.Restart, textBox_Localized.GetFontSize());
        // The [{Restart}] token is replaced with the key text from GameInput. The third argument
        // is true when that text contains "Interface".
        textBox_Localized.SetKey(newContent.text, new TorvaBexReplacementPair("[{Restart}]", restartKey, restartKey.Contains("Interface")));
        SetAlertVisible(true, true);
    }

    public void SetAlertVisible(bool visible, bool animate)
    {
        if (visible == _isVisible)
        {
            return;
        }

        _isVisible = visible;

        Vector3 targetPos = _startPos;
        if (!visible)
        {
            // With the default slideDist of -5, Vector3.left * -5 is (5,0,0), so the hidden
            // position sits 5 units to the left (lower x) of the start.
            targetPos = _startPos - (Vector3.left * slideDist);
        }

        if (_internalHolderMoveRoutine != null)
        {
            StopCoroutine(_internalHolderMoveRoutine);
        }

        if (visible)
        {
            // The holder is activated before the move starts so that the slide-in is seen.
            internalHolder.gameObject.SetActive(true);
        }

        if (animate)
        {
            if (visible)
            {
                AudioController.Play("UI_ALERT");
            }

            _internalHolderMoveRoutine = TorvaBexEasing.EaseAnchoredPositionTo(internalHolder, targetPos, easeTime, TorvaBexEasing.EaseType.EaseInOutExpo, () =>
            {
                if (!visible)
                {
                    // Deactivation waits for the ease to finish, so the slide-out plays before the
                    // panel disappears.
                    internalHolder.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            internalHolder.anchoredPosition3D = targetPos;
            if (!visible)
            {
                internalHolder.gameObject.SetActive(false);
            }
        }
    }

    
}
