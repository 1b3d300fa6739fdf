/*
 * Turns an AlertType into alert text and drives the shared PlayerUIAlert, optionally hiding the
 * alert again after a timer. Start registers this manager on RM and takes the alert object from
 * RM.overlayUI, so SetAlert only works after Start has run. The timer coroutine adds up deltaTime
 * each frame and then calls ClearAlert, which also stops the stored timer.
 */
using UnityEngine;
using System.Collections;

public class PlayerUIAlertManager : MonoBehaviour
{
    public enum AlertType
    {
        None = 0,
        Restart
    }

    public const string ALERT_TEXT_RESTART = "Interface/PLAYERUI_ALERT_TEXT_RESTART";
    public const string ALERT_TEXT_RESTART_OUTOFCARDS = "You dont have enough cards! You can restart at any time by pressing Restart (R)";

    public const float ALERT_TIMER_DURATION_DEFAULT = 8f;

    public PlayerUIAlert uiAlertObject;

    private Coroutine _SetAlertTimer;

    public void Start()
    {
        RM.alertManager = this;
        uiAlertObject = RM.overlayUI.uiAlertObject;
    }

    public void SetAlert(AlertType newAlertType, bool hideAfterTimer = true)
    {
        uiAlertObject.SetAlert(GetAlertContentFromType(newAlertType));

        if (hideAfterTimer)
        {
            _SetAlertTimer = StartCoroutine(SetAlertTimer(ALERT_TIMER_DURATION_DEFAULT));
        }
    }

    public void ClearAlert(bool animate = true)
    {
        uiAlertObject.SetAlertVisible(false, animate);

        if (_SetAlertTimer != null)
        {
            StopCoroutine(_SetAlertTimer);
        }
    }

    private PlayerUIAlert.AlertContent GetAlertContentFromType(AlertType newAlertType)
    {
        // Any type without a case, including None, produces content whose text key is empty.
        PlayerUIAlert.AlertContent newAlertContent = new PlayerUIAlert.AlertContent("");
        switch (newAlertType)
        {
            case AlertType.Restart:
                newAlertContent.text = ALERT_TEXT_RESTART;
                break;
        }

        return newAlertContent;
    }

    private IEnumerator SetAlertTimer(float timerDuration)
    {
        float timer = 0f;
        while (timer < timerDuration)
        {
            // Time.deltaTime is scaled time, so the 8-second default stands still while the time
            // scale is 0.
            timer += 1f * Time.deltaTime;
            yield return null;
        }

        ClearAlert(true);
    }
}
