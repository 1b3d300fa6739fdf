/*
 * Plays a timed overlay each time the screen is shown. It restarts one coroutine that resets the
 * animator and sets the countdown text from the current story mission's hub content. The overlay
 * then stays fully visible for 2.3 seconds, fades out over 0.15 seconds, switches the main menu to
 * the map, and finally runs the optional completion callback.
 */
using System.Collections;
using UnityEngine;

using AiryUIAnimations;
using TMPro;
using UnityEngine.Profiling;

/// <summary>
/// A cutscene presented between runs, used to show the player traveling around town
/// </summary>
public class MenuScreenTimePassage : MenuScreen
{
    public Animator animatorRef;
    public TextMeshProUGUI countdownText;
    public TorvaBexLocalizedText countdownText_localized;

    /// <summary>
    /// The two hold times are waited with WaitForSeconds, which uses scaled time, while the fade
    /// uses unscaled time.
    /// </summary>
    private float holdTimeInitial = 0.5f;
    private float holdTimeSecondary = 1.8f;
    private float fadeOutTime = 0.15f;

    /// <summary>
    /// Set through SetOnCompleteAction and never cleared here, so it runs again at the end of every
    /// later showing.
    /// </summary>
    private System.Action onCompleteAction;

    Coroutine currentTransition = null;

    public override void OnSetVisible(bool animate)
    {
        base.OnSetVisible(animate);
        // Stops any transition still running, so only one coroutine drives the alpha.
        if (currentTransition != null)
        {
            StopCoroutine(currentTransition);
            currentTransition = null;
        }
        currentTransition = StartCoroutine(Transition());
    }

    public void SetOnCompleteAction(System.Action newAction)
    {
        onCompleteAction = newAction;
    }

    private IEnumerator Transition()
    {
        animatorRef.Rebind();
        
        GameData gameData = Game.Instance.GetGameData();

        MissionData missionData = gameData.GetMission(gameData.GetCurrentStoryMission());

        countdownText_localized.SetKey(missionData.hubContentData.countdownText);

        _canvasGroup.alpha = 1f;

        yield return new WaitForSeconds(holdTimeInitial);
        
        yield return new WaitForSeconds(holdTimeSecondary);
        
        // The alpha follows a sine ease from 1 to 0. With 0.05 second frames, the loop samples at
        // 0, 0.05 and 0.1 seconds.
        for (float timer = 0f; timer < fadeOutTime; timer += Time.unscaledDeltaTime)
        {
            _canvasGroup.alpha = TorvaBexEasing.EaseInOutSine(1f, 0f, timer / fadeOutTime);
            yield return null;
        }

        // The loop exits before reaching the full fade time, so alpha is set to exactly 0 here.
        _canvasGroup.alpha = 0f;
        MainMenu.Instance().SetState(MainMenu.State.Map);

        if (onCompleteAction != null)
        {
            onCompleteAction();
        }

        currentTransition = null;
    }
}
