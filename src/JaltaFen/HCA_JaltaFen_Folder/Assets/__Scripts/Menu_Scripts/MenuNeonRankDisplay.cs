using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Shows the neon rank number. Hero displays keep the IDLE animation playing, and OnRankUp runs a
/// rank-up sequence that is paced by animation events.
/// </summary>
public class MenuNeonRankDisplay : MonoBehaviour
{
	public enum DisplayType
	{
		HUD = 10,
		Hero = 20,
	}

	//HOLDERS
	public DisplayType dType = DisplayType.HUD;
	public GameObject holder;

	//COMPONETS
	public TextMeshProUGUI textRank;
	public Image imgBG;
	public Image imgInsert;

	//ANIMATION
	public Animator animator;

	//STORE VALS
	private bool _rankUpTextChange           = false;
	private bool _rankUpAnimationComplete    = false;

	//
	// Start
	// ---------------------------------------------
	/// <summary>
	/// Plays the idle animation for the hero display.
	/// </summary>
	/// ---------------------------------------------
	void Start()
	{
		if (dType == DisplayType.Hero)
		{
			// Only Hero displays force IDLE here, while HUD displays stay in the animator's
			// default state.
			animator.Play("IDLE");
		}
	}

	//
	// Refresh
	// ---------------------------------------------
	/// <summary>
	/// Refresh rank to input rank
	/// </summary>
	/// ---------------------------------------------
	public void Refresh(int rank)
	{
		textRank.text = rank.ToString();

		if (dType == DisplayType.Hero)
		{
			animator.Play("IDLE");
		}
	}

	//
	// Refresh
	// ---------------------------------------------
	/// <summary>
	/// Refresh rank from Game Data
	/// </summary>
	/// ---------------------------------------------
	public void Refresh()
	{
		var rank = Game.Instance.GetGameData().GetNeonRankForDisplay();

		Refresh(rank);
	}

	//
	// OnRankUp
	// ---------------------------------------------
	/// <summary>
	/// Ons the rank up from start rank to end rank.
	/// </summary>
	/// <param name="startRank">Start rank.</param>
	/// <param name="endRank">End rank.</param>
	/// ---------------------------------------------
	public IEnumerator OnRankUp(int startRank, int endRank, bool speedUp)
	{
		// At 5x speed the animation events fire five times sooner, so the coroutine finishes
		// faster as well.
		animator.speed = speedUp ? 5f : 1f;

		//DEFAULT VALS
		_rankUpTextChange        = false;
		// Reset before playing so that flags left set by an earlier rank-up cannot skip the waits
		// below.
		_rankUpAnimationComplete = false;

		//RESET BACK TO START
		animator.Play("IDLE");

		//ANIAMTE
		animator.Play("RANKUP");

		//START SOUND
		AudioController.Stop        ("UI_RELATIONSHIP_SHOW");
		AudioController.Play        ("UI_RANKUP_CHARGE");

		//SET INTIAL RANK
		textRank.text = startRank.ToString ();

		//WAIT UNTIL FIRST DOWN
		while (!_rankUpTextChange)
		{
			// The loop exits only when OnRankNumberChangeEvent is called. If the RANKUP clip lacks
			// that event, this coroutine never ends.
			yield return null;
		}

		//SET FINAL RANK
		textRank.text = endRank.ToString ();

		//WAIT UNTIL COMPLETE
		while(!_rankUpAnimationComplete)
		{
			yield return null;
		}
	}

	//
	// OnRankNumberChangeEvent
	// ---------------------------------------------
	/// <summary>
	/// Events the rank number change event from animator.
	/// </summary>
	/// ---------------------------------------------
	public void OnRankNumberChangeEvent()
	{
		// Ends the charge sound that OnRankUp started.
		AudioController.Stop        ("UI_RANKUP_CHARGE");
		AudioController.Play        ("UI_RELATIONSHIP_LEVEL_UP");

		_rankUpTextChange = true;
	}

	//
	// OnAnimationCompleteEvent
	// ---------------------------------------------
	/// <summary>
	/// Ons the animation complete event.
	/// </summary>
	/// ---------------------------------------------
	public void OnAnimationCompleteEvent()
	{
		// Called by an animation event. It releases the final wait in OnRankUp.
		_rankUpAnimationComplete = true;
	}
}
