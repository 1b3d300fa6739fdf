/*
 * Scrolls a credits roll upward until an end token passes a set height. InitCreditsPlayer stops
 * all audio, starts the music track and resets the mover. PlayCreditsRoutine, run as a coroutine,
 * then scrolls each frame and fades the music out at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ClockStone;

public class CreditsPlayer : MonoBehaviour
{
    public Transform creditsMover;
    public Transform creditsEndToken;
    public float creditsStartYPosition;
	public float endWhenTokenReachesYValue = 50;
	public float scrollSpeed = 1f;
	public float scrollSpeedFastForward = 5f;
    public string musicID;

    void ResetCredits()
    {
        var v = creditsMover.localPosition;
        v.y = creditsStartYPosition;
        creditsMover.localPosition = v;
    }

    public void InitCreditsPlayer() {        
        if (AudioController.Instance != null)
        {
            AudioController.StopAll();
            if (musicID != null)
            {
                AudioController.PlayMusic(musicID, 1f, 0f, 0f);
            }
        }
        ResetCredits();
    }

    public IEnumerator PlayCreditsRoutine()
    {
        bool fastForward = false;
        creditsMover.gameObject.SetActive (true);
        // The token's world y is tested, so the loop ends once the mover has carried it up to 50
        // by default.
        while (creditsEndToken.position.y < endWhenTokenReachesYValue )
        {
            if (GameInput.Instance.GetButtonDown(GameInput.GameActions.Pause, GameInput.InputType.Menu)
				|| GameInput.Instance.GetButtonDown(GameInput.GameActions.DialogueFastForward, GameInput.InputType.Menu))
            {
                // Each press toggles speed, so with the defaults a second press drops from 5 back
                // to 1.
                fastForward = !fastForward;
            }

            // Unscaled delta time keeps the scroll moving even when Time.timeScale is zero.
            creditsMover.Translate(Vector3.up * (fastForward ? scrollSpeedFastForward : scrollSpeed) * Time.unscaledDeltaTime);
            yield return null;
        }

        AudioController.StopMusic(1.5f);
        creditsMover.gameObject.SetActive (false);
    }
}
