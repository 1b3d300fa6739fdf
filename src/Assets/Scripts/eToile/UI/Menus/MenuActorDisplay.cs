/*
 * Draws an actor card from a HubActorData: the portrait, the frame sprite and colour, and the gift
 * and conversation icons. The data arrives either through SetHubActorData or, when
 * forceDisplayActor is assigned, from Start with both flags cleared. UpdateActorDisplay reads
 * _actorData directly, so it needs that data set first. In the editor, the portrait transform is
 * reapplied every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuActorDisplay : MonoBehaviour
{
    #region Member Variables
    private MenuButtonLockable.HubActorData _actorData;
    #endregion

    #region Inspector Variables
    public Image actorImage;
    public Image giftImage;
    public Image conversationImage;
    public Image frameBG;
    public Image frame;
    public Sprite frameSpriteNormal;
    public Sprite frameSpriteGift;
    public ActorData forceDisplayActor;
    #endregion

    #region Actor Setup Functions
    void Start()
    {
        // Without a forced actor, the card stays empty until SetHubActorData is called.
        if (forceDisplayActor == null)
            return;

        _actorData = new MenuButtonLockable.HubActorData(forceDisplayActor);
        _actorData.hasGiftAvailable = false;
        _actorData.hasNewContent = false;

        UpdateActorDisplay();
    }


    public void SetHubActorData(MenuButtonLockable.HubActorData newActorData, bool hasMetActor = true)
    {
        _actorData = newActorData;
        UpdateActorDisplay(hasMetActor);
    }

    public void UpdateActorDisplay(bool hasMetActor = true)
    {
        // An actor not yet met is drawn as a black silhouette.
        actorImage.color = hasMetActor ? Color.white : Color.black;
        actorImage.sprite = _actorData.actor.actorCardThumbnail;

        giftImage.enabled = _actorData.hasGiftAvailable;

        if(_actorData.hasGiftAvailable)
            frame.sprite = frameSpriteGift;
        else
            frame.sprite = frameSpriteNormal;

        conversationImage.enabled = _actorData.hasNewContent;

        // The card uses actorCardBGColorOverride when overrideCardBGColor is set, and
        // displayNameColor otherwise; unmet actors always get white.
        Color actorColor = hasMetActor ? (_actorData.actor.overrideCardBGColor ? _actorData.actor.actorCardBGColorOverride : _actorData.actor.displayNameColor) : Color.white;
        frameBG.color = actorColor;
        frame.color = actorColor;

        UpdateActorThumbnail();
    }

    private void Update()
    {
        // Reapplying each frame in the editor makes edits to the actor's portrait position or
        // scale appear while playing.
        if (Application.isEditor)
            if (_actorData != null)
                UpdateActorThumbnail();
    }

    private void UpdateActorThumbnail()
    {
        actorImage.transform.localPosition = _actorData.actor.actorCardPortraitPosition;
        // actorCardPortraitScale is a single factor and x is negated to mirror the portrait, e.g.
        // 1.5 gives (-1.5, 1.5, 1.5).
        actorImage.transform.localScale = _actorData.actor.actorCardPortraitScale * new Vector3(-1, 1, 1);
    }
    #endregion
}
