/*
 * Shows an outro card for a fixed hold time, fades it out, and then leaves for the credits or the
 * hub. Each show stops any running Transition and starts a fresh one, so only one coroutine drives
 * the canvas alpha. The transition stops all audio, holds the card fully opaque, fades it on
 * unscaled time, and then picks the destination.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ATL;

public class MenuScreenOutroCard : MenuScreen
{
	public Animator animatorRef;
	public TextMeshProUGUI titleText;
	public float holdTimeInitial = 3.0f;
	public float fadeOutTime = 0.15f;


	Coroutine currentTransition = null;
	
	public override void OnSetVisible( bool animate )
	{
		base.OnSetVisible(animate);

		if ( currentTransition != null )
		{
			StopCoroutine(currentTransition);
			currentTransition = null;
		}
		currentTransition = StartCoroutine(Transition());
	}

	IEnumerator Transition()
	{
		animatorRef.Rebind();
		Audio.Instance.StopAll();

		if ( titleText != null )
		{
			GameData gameData = Game.Instance.GetGameData();
			string missionIndex = gameData.GetCurrentStoryMission(true);
			var hubContent = gameData.GetMission(missionIndex).hubContentData;
		}
		_canvasGroup.alpha = 1.0f;
		yield return new WaitForSeconds(holdTimeInitial);
		
		// fade out
		for ( float timer = 0.0f; timer < fadeOutTime; timer += Time.unscaledDeltaTime )
		{
			_canvasGroup.alpha = TorvaBexEasing.EaseInOutSine(1.0f, 0.0f, (timer/fadeOutTime));
			yield return null;
		}
		// The loop stops with the last eased value just above zero, so alpha is forced to 0 here.
		_canvasGroup.alpha = 0.0f;
		currentTransition = null;
		
		// return to menu
		Audio.Instance.StopMusic();
		LevelData levelData = Game.Instance.GetCurrentLevel();
		// Credits follow only a final level reached in normal play. Archive replays and level rush
		// go back to the hub instead.
		if ( levelData != null && levelData.isFinalLevel && !Game.Instance.IsLevelPlayedFromArchive() && !LevelRush.IsLevelRush())
		{
			MainMenu.Instance().SetState(MainMenu.State.Credits, true, true);
			yield break;
		}
		MainMenu.Instance().ReturnToHub();
	}
}
