/*
 * A breakable whose dropped card, once spawned, points its insight-ball effect at the current
 * level's side-quest giver; setup and death defer to the base class.
 */
using UnityEngine;

public class BreakableLoreCollectible : Breakable {
    public override void Setup() {
        base.Setup();
    }

    public override void Die(DamageSource damageSource = DamageSource.Unknown) {
        base.Die(damageSource);
    }

    public override void DropCard(bool autoPickup = false) {
        // Nothing happens without a card or if spawning fails. SpawnCardAction runs before the
        // actor is assigned.
        if (dropsCard != null && CardPickup.Spawn(dropsCard, transform.position, out _droppedCard, dropsCardCollectAction, autoPickup)) {
            SpawnCardAction?.Invoke(_droppedCard);
            _droppedCard.insightBallFX.SetActor(Singleton<Game>.Instance.GetCurrentLevel().sidequestGiver);
        }
    }
}
