/*
 * Sets up a UI insight ball for an actor: picks the actor's normal or large sprite, scales the
 * particle image to 1.3 or 2.25, and tints the particles with the actor's ball colour. A
 * debugActor is applied at Start with the inspector's ballMode.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsightBallFXUI : MonoBehaviour
{
    public ActorData debugActor;
    ActorData _currentActor;
    public RawImage uiParticleImage;
    public Image uiBallImage;

    const float PARTICLE_SCALE_NORMAL = 1.3f;
    const float PARTICLE_SCALE_LARGE = 2.25f;
    public enum BallMode
    {
        Normal = 0,
        Large = 1,
    }
    public BallMode ballMode;

    void Start()
    {
        if(debugActor)
        SetActor(debugActor, ballMode);
    }

    public void SetActor(ActorData actor, BallMode newBallMode)
    {
        _currentActor = actor;
        ballMode = newBallMode;

        Color tintColor = actor.insightBallColor;
        // The normal scale and sprite are applied first and replaced only in Large mode, so
        // switching back from Large restores them.
        uiParticleImage.transform.localScale = Vector3.one * PARTICLE_SCALE_NORMAL;
        uiBallImage.sprite = actor.insightBallSprite;

        if (ballMode == BallMode.Large)
        {
            uiBallImage.sprite = actor.insightBallLargeSprite;
            uiParticleImage.transform.localScale = Vector3.one * PARTICLE_SCALE_LARGE;
        }

        uiParticleImage.color = tintColor;
    }
}
