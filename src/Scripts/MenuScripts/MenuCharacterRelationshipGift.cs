using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Brief: Allows driving relationship gift UI animation by coroutine.
/// </summary>
public class MenuCharacterRelationshipGift : MonoBehaviour
{
	public static float GIFT_ANIMATION_DURATION = 1.4f;

	public Image giftSprite;
	public Animator giftAnimator;
	public ParticleSystem giftParticles;

	public Sprite sidequestGiftSprite;

	public InsightBallFXUI uiInsightBall;

	/// <summary>
	/// The achievement flag is saved only the first time, but it is synced on every non-sidequest
	/// gift. Sidequests show the insight ball instead of the gift sprite. onGiftHit runs after
	/// GIFT_ANIMATION_DURATION, together with the particles and sound.
	/// </summary>
	public IEnumerator PlayGiftRoutine( ActorData actor, System.Action onGiftHit, bool isFromSidequest )
	{
		// Update our Achievements
		if(!isFromSidequest )
        {
			if (!GameDataManager.saveData.playerAchievementData.firstGift)
			{
				GameDataManager.saveData.playerAchievementData.firstGift = true;
				GameDataManager.SaveGame();
			}
			Achievements.SyncFirstGift(true);
		}

		if( isFromSidequest )
		{
			// Turn off gift; turn on insight ball
			giftSprite.gameObject.SetActive( false );
			uiInsightBall.gameObject.SetActive( true );

			// Assign colors to insight ball gradient
			uiInsightBall.SetActor( actor, InsightBallFXUI.BallMode.Normal );
		}
		else
		{
			// Enable gifts
			giftSprite.gameObject.SetActive( true );
			uiInsightBall.gameObject.SetActive( false );

			// Always gift if we're not at a sidequest
			giftSprite.sprite = actor.relationshipGift; 
		}

		giftAnimator.SetTrigger( "PLAY" );

		// Static, so changing it affects every instance.
		yield return new WaitForSeconds( GIFT_ANIMATION_DURATION );

		if( giftParticles )
		{
			giftParticles.Play();
		}

		AudioController.Play( "UI_RELATIONSHIP_GIFT", 1f, 0.2f, 0f );

		if(onGiftHit != null)
		{
			onGiftHit();
		}
	}
}
