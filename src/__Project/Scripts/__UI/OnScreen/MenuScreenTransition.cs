/*
 * Runs a black fade between the map and a location each time the screen is shown. After a short
 * delay it sets post-process weights or animates the location out, depending on whether a location
 * is current, and fades to opaque over 0.25 seconds. While the screen is covered, it hides one
 * screen, sets the other's state and resets its buttons. After a 0.5 second hold it animates the
 * location in or drops the map weight, fades out over 0.15 seconds, sets the final Map or Location
 * state and forgets the exit location. SetExitLocation supplies the location whose exit sound
 * GetExitLocationSFX reports until the transition ends.
 */
using System.Collections;

using UnityEngine;

using AiryUIAnimations;

/// <summary>
/// Between-level transition, shows black screen between when entering and leaving locations/overworld
/// </summary>
public class MenuScreenTransition : MenuScreen
{
    float fadeInTime = 0.25f;
    float holdTime = 0.5f;

    float fadeOutTime = 0.15f;

    /// <summary>
    /// Held only so GetExitLocationSFX can report its exit sound. It is cleared when the transition
    /// completes.
    /// </summary>
    LocationData lastLocation;

    Coroutine currentTransition = null;

    public void SetExitLocation(LocationData exitLocationData)
    {
        lastLocation = exitLocationData;
    }

    public string GetExitLocationSFX()
    {
        // Returns an empty string when no exit location has been set.
        if (lastLocation == null) { return ""; }
        return lastLocation.transitionSFXOverride_Exit;
    }

    public override void OnSetVisible(bool animate)
    {
        base.OnSetVisible(animate);
        // Restarts cleanly if the screen is shown again mid-transition, so only one coroutine
        // drives the fade.
        if (currentTransition != null)
        {
            StopCoroutine(currentTransition);
            currentTransition = null;
        }
        currentTransition = StartCoroutine(Transition());
    }

	private IEnumerator Transition()
	{
		// Starts fully transparent, then waits 0.35 seconds of scaled time before any effect.
		_canvasGroup.alpha = 0f;

		yield return new WaitForSeconds(0.35f);
        // A current location means the transition heads into that location, while none means it
        // returns to the map.
        if (MainMenu.Instance().GetCurrentLocation() != null)
        {
            MainMenu.Instance()._screenMap.PPAnim.SetWeightEnterLocation(1f, true);
            MainMenu.Instance()._screenMap.PPAnim.SetWeight(1f);

            MainMenu.Instance()._screenLocation._bgManager.ppAnim.SetWeight(1f, false);
        }
        else
        {
            MainMenu.Instance()._screenMap.PPAnim.SetWeightEnterLocation(0f, false);
            MainMenu.Instance()._screenLocation._bgManager.AnimateLocationOut();
        }
		for (float timer = 0f; timer < fadeInTime; timer += Time.unscaledDeltaTime)
		{
            _canvasGroup.alpha = TorvaBexEasing.EaseOutSine(0f, 1f, timer / fadeInTime);
            yield return null;
		}
        // The loop stops short of the full fade time, so alpha is set to exactly 1 before the
        // screens are swapped.
        _canvasGroup.alpha = 1f;

        // Screens and states are swapped only while the overlay is opaque, so the switch is not
        // visible.
        if (MainMenu.Instance().GetCurrentLocation() == null)
        {
            MainMenu.Instance()._screenLocation.SetVisible(false, false, true);
            MainMenu.Instance().SetState(MainMenu.State.Map, false, true, false);
            MainMenu.Instance()._screenMap.ResetButtons();
            MainMenu.Instance()._screenLocation._bgManager.SetBGActive(false);
        }
        else
        {
            MainMenu.Instance()._screenMap.SetVisible(false, false, true);
            MainMenu.Instance().SetState(MainMenu.State.Location, false, true, false);
            MainMenu.Instance()._screenLocation.ResetButtons();
            MainMenu.Instance()._screenLocation._bgManager.SetBGActive(true);
        }

        yield return new WaitForSeconds(holdTime);

        // Still routed by the current location, which the checks above rely on staying unchanged
        // during the transition.
        if (MainMenu.Instance().GetCurrentLocation() == null)
        {
            MainMenu.Instance()._screenMap.PPAnim.SetWeight(0f);
        }
        else
        {
            MainMenu.Instance()._screenLocation._bgManager.AnimateLocationIn();
        }

        for (float timer = 0f; timer < fadeOutTime; timer += Time.unscaledDeltaTime)
        {
            _canvasGroup.alpha = TorvaBexEasing.EaseInOutSine(1f, 0f, timer / fadeOutTime);
            yield return null;
        }

        // Alpha is set to exactly 0 after the fade loop, then the final menu state matches the
        // direction taken.
        _canvasGroup.alpha = 0f;
        if (MainMenu.Instance().GetCurrentLocation() == null)
        {
            MainMenu.Instance().SetState(MainMenu.State.Map);
        }
        else
        {
            MainMenu.Instance().SetState(MainMenu.State.Location);
        }

        lastLocation = null;
        currentTransition = null;
    }
}
