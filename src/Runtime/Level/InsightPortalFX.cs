/*
 * Tints and animates a level portal: SetPortalActor writes an actor's two portal colours into the
 * portal renderer, and SetOpen drives the animator's OPEN flag and plays an optional open or close
 * sound. Other code can put an actor in the static NextActor before the portal is enabled.
 * OnEnable applies that actor once and clears it, so the handoff serves only the next enable.
 */
using UnityEngine;

public class InsightPortalFX : MonoBehaviour
{
    public Animator portalAnimator;
    public Renderer portalRenderer;

    MaterialPropertyBlock _propertyBlock;
    public static ActorData NextActor;
    public string portalOpenSFX = "";
    public string portalCloseSFX = "";

    /// <summary>
    /// Creates the block on first access and reuses it afterwards, so every colour change writes
    /// through one instance.
    /// </summary>
    public MaterialPropertyBlock PropBlock
    {
        get
        {
            if(_propertyBlock != null)
            {
                return _propertyBlock;
            }

            _propertyBlock = new MaterialPropertyBlock();
            return _propertyBlock;
        }
    }

    private void OnEnable()
    {
        if(NextActor != null)
        {
            SetPortalActor(NextActor);
            NextActor = null;
        }
    }


    public void SetOpen(bool open)
    {
        portalAnimator.SetBool("OPEN", open);
        if (open)
        {
            // An empty sound ID means no sound plays for that transition.
            if(portalOpenSFX != "")
            {
                AudioController.Play(portalOpenSFX);
            }
        }
        else
        {
            if (portalCloseSFX != "")
            {
                AudioController.Play(portalCloseSFX);
            }
        }
    }

    public void SetPortalActor(ActorData actor)
    {
        Debug.Log("Portal set portal actor: " + actor.name);
        SetPortalColors(actor.portalNoiseColor, actor.portalCubemapColor);
    }
    void SetPortalColors(Color noiseColor, Color portalColor)
    {
        // Reading the renderer's current block first keeps any other per-renderer values already
        // on it; only the two colours are overwritten before it is written back.
        portalRenderer.GetPropertyBlock(PropBlock);
        PropBlock.SetColor("_NoiseColor", noiseColor);
        PropBlock.SetColor("_CubemapColor", portalColor);
        portalRenderer.SetPropertyBlock(PropBlock);
    }
}
