/*
 * A relationship status entry that wraps the given actor in a new HubActorData and hands it, with
 * the met flag, to its MenuActorDisplay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonRelationshipStatusActor : MenuButtonLockable
{
    public Image actorImage;
    ActorData _currentActor;
    public TextMeshProUGUI _actorNameText;
    public MenuActorDisplay actorDisplay;

    public void SetActor(ActorData actor, bool hasMetActor = true)
    {
        actorDisplay.SetHubActorData(new HubActorData(actor), hasMetActor);
    }
}
