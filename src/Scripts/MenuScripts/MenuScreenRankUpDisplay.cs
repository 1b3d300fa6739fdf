/*
 * Plays a rank-up banner. PlayRankUp sets the header and description by RankUpType, plays the
 * RANKUP animation, and waits until OnDisplayRevealed is called. It then runs the rank display's
 * own rank-up, holds in real time, and plays OUT. OnHidden hides the holder and the screen;
 * nothing in this class calls it or OnDisplayRevealed. While the sequence runs, any of four menu
 * inputs triggers a one-time speed-up that makes the animator run five times faster.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ATL;
using I2.Loc;

public class MenuScreenRankUpDisplay : MenuScreen
{
	public MenuNeonRankDisplay rankDisplay;
	public TextMeshProUGUI textHeader;
	public TorvaBexLocalizedText textHeader_Localized;
	public TextMeshProUGUI textDescription;
	public TorvaBexLocalizedText textDescription_Localized;
	public Animator animator;
	public GameObject holder;
	
	public float revealDurationNormal = 2.0f;
	public float revealDurationSpecial = 2.0f;

	bool m_speedUp = false;

	public enum RankUpType
	{
		Normal = 0,
		DisplayRanksRequiredForNextMission = 10,
		MissionUnlocked = 20
	}

	const string ANIM_RANKUP = "RANKUP";
	const string ANIM_OUT = "OUT";

	bool _revealed = false;
	bool m_running = false;

	void Start()
	{
		// The holder stays hidden until a rank-up plays.
		holder.SetActive(false);
	}

	public void SpeedUp()
	{
		if (m_speedUp)
		{
			return;
		}

		m_speedUp = true;
		// The speed-up is one-way within a run; PlayRankUp resets the speed to 1 on the next call.
		animator.speed = 5;
	}

	public void DebugPlay()
	{
		Debug.Log("Nice try");
		StartCoroutine(PlayRankUp(88, 87, RankUpType.DisplayRanksRequiredForNextMission, 3));
	}

	public void Update()
	{
		if (m_running)
		{
			if (GameInput.Instance.GetButtonDown(GameInput.GameActions.Jump, GameInput.InputType.Menu) || GameInput.Instance.GetButtonDown(GameInput.GameActions.FireCard, GameInput.InputType.Menu) || GameInput.Instance.GetButtonDown(GameInput.GameActions.UISubmit, GameInput.InputType.Menu) || GameInput.Instance.GetButtonDown(GameInput.GameActions.UICancel, GameInput.InputType.Menu))
			{
				SpeedUp();
			}
		}
	}

	public IEnumerator PlayRankUp( int rankStart, int rankEnd, RankUpType rankUpType, int ranksUntilNextMission = -1 )
	{
		// Resetting the per-run state here lets the coroutine be replayed after an earlier run.
		m_running = true;
		m_speedUp = false;
		animator.speed = 1;

		gameObject.SetActive(true);
		SetVisible(true, animate: true);
		_revealed = false;
		holder.SetActive(true);
		animator.Play(ANIM_RANKUP);
		rankDisplay.Refresh(rankStart);
		
		float revealDuration = revealDurationNormal;
		switch(rankUpType)
		{
			case RankUpType.Normal:
				
				textHeader_Localized.SetKey("Interface/NEONRANK_RANK_RANKUP");
				textDescription.text = "";
				
                break;
			case RankUpType.DisplayRanksRequiredForNextMission:

                textHeader_Localized.SetKey("Interface/NEONRANK_RANK_RANKUP");
				// The "[{0}]" placeholder in the text is replaced with ranksUntilNextMission.
				textDescription_Localized.SetKey("Interface/NEONRANK_RANK_RANKSNEEDED", new TorvaBexReplacementPair("[{0}]", ranksUntilNextMission));
                revealDuration = revealDurationSpecial;
                break;
			case RankUpType.MissionUnlocked:

				textHeader_Localized.SetKey("Interface/NEONRANK_RANK_RANKUP_MISSION");
				textDescription_Localized.SetKey("Interface/NEONRANK_RANK_RANKUP_CENTRAL");
                revealDuration = revealDurationSpecial;
                break;
		}
		AudioController.Play("UI_RELATIONSHIP_SHOW");

		// The loop waits frame by frame for OnDisplayRevealed. If it is never called, the sequence
		// never reaches OUT.
		while ( !_revealed )
		{
			yield return null;
		}	

		// m_speedUp is passed by value when the rank display starts. A press during that step only
		// shortens the following hold.
		yield return rankDisplay.OnRankUp(rankStart, rankEnd, m_speedUp);

		// The hold uses real time, so timescale does not affect it. For example, a 2 s hold after
		// a speed-up lasts 2 / 5 = 0.4 s.
		yield return new WaitForSecondsRealtime(revealDuration / (m_speedUp ? 5 : 1));

		// Clearing m_running before OUT stops input from triggering a speed-up during the exit
		// animation.
		m_running = false;
		animator.Play(ANIM_OUT);
	}

	public void OnDisplayRevealed()
	{
		_revealed = true;
	}

	public void OnHidden()
	{
		holder.SetActive(false);
		SetVisible(false, true, true);
	}
}
