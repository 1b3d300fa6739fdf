/*
 * Colours an insight crystal for an actor by writing the actor's crystal colour as _Tint into each
 * renderer's property block. If a shine particle is assigned, it is restarted with that colour as
 * its start colour. A debugActor is applied at Start.
 */
using UnityEngine;

public class InsightCrystalFX : MonoBehaviour
{
    public ActorData debugActor;
    ActorData _currentActor;

    //renderers
    public Renderer[] renderers;

    MaterialPropertyBlock _propBlock;
    int _matColorID = Shader.PropertyToID("_Tint");

    public ParticleSystem shineParticle;
    // Start is called before the first frame update
    void Start()
    {
        if(debugActor)
            SetActor(debugActor);
    }

    public void SetActor(ActorData actor)
    {
        _currentActor = actor;

        if (_propBlock == null)
        {
            _propBlock = new MaterialPropertyBlock();
        }

        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].GetPropertyBlock(_propBlock);

            _propBlock.SetColor(_matColorID, actor.insightCrystalColor);

            renderers[i].SetPropertyBlock(_propBlock);
        }

        if(shineParticle != null)
        {
            // MainModule is a struct that writes through to its particle system, so setting
            // startColor on this local copy changes the system.
            ParticleSystem.MainModule module = shineParticle.main;
            Color c = actor.insightCrystalColor;
            // Full alpha is forced only on the particle colour; the renderers get the colour with
            // its alpha unchanged.
            c.a = 1f;
            module.startColor = c;

            shineParticle.Play();
        }
    }
}
