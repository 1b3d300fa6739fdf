/*
 * Shows a full-screen episode title card each time the screen is shown. A single coroutine resets
 * the animator, makes the card opaque, and stops all audio before starting the next-episode music
 * from the beginning. It then sets the episode title and neon countdown texts, each on a main and
 * an echo label, from the current story mission's hub content. After holdTimeSecondary seconds of
 * scaled time it runs the optional completion callback. The card never fades itself out; alpha
 * stays at 1.
 */
using System.Collections;

using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

using AiryUIAnimations;

/// <summary>
/// Shows a full-screen title card used to signal to the player they've entered a new episode
/// </summary>
public class MenuScreenTitleCard : MenuScreen
{
    public Animator animatorRef;
    public TextMeshProUGUI titleText;
    public TorvaBexLocalizedText titleText_Localized;
    public TextMeshProUGUI titleTextEcho;
    public TorvaBexLocalizedText titleTextEcho_Localized;

    public TextMeshProUGUI neonsRemainingText;
    public TorvaBexLocalizedText neonsRemainingText_Localized;
    public TextMeshProUGUI neonsRemainingTextEcho;
    public TorvaBexLocalizedText neonsRemainingTextEcho_Localized;

    public float holdTimeInitial = 1f;
    public float holdTimeSecondary = 2f;

    string episodeTitleCardSFXID = "TITLE_CARD";
    string episodeTitleCardMusicID = "MUSIC_NEXTEPISODE";

    private System.Action onCompleteAction;

    Coroutine currentTransition = null;

    public override void OnSetVisible(bool animate)
    {
        base.OnSetVisible(animate);
        // Stops any transition still running, so only one coroutine drives the card.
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

        _canvasGroup.alpha = 1f;

        // Stops every sound before the episode music begins.
        Audio.Instance.StopAll();
        Audio.Instance.PlayMusic(episodeTitleCardMusicID, 1f, 0f, Audio.AudioMusicPlaybackMode.PlayFromStart);

        GameData gameData = Game.Instance.GetGameData();
        
        MissionData missionData = gameData.GetMission(gameData.GetCurrentStoryMission());

        titleText_Localized.SetKey(missionData.hubContentData.episodeTitleText);
        // The echo label uses the same key as the main title.
        titleTextEcho_Localized.SetKey(missionData.hubContentData.episodeTitleText);

        neonsRemainingText_Localized.SetKey(missionData.hubContentData.neonCountdownText);
        neonsRemainingTextEcho_Localized.SetKey(missionData.hubContentData.neonCountdownText);
        
        // Only holdTimeSecondary is waited here, using scaled time.
        yield return new WaitForSeconds(holdTimeSecondary);
        
        // Cleared before the callback runs. If the callback shows this screen again, a new
        // coroutine starts without this finishing one being stopped.
        currentTransition = null;

        if (onCompleteAction != null)
        {
            onCompleteAction();
        }
    }
}
