/*
 * Plays one-shot emote effects for a menu actor, each pairing a particle burst with a sound.
 * PlayEmoteFX maps an EmoteFX member, through a switch, to one particle system field, and asks
 * AudioController for a sound whose key is built from the member's name. Start first stops every
 * system and calls SetLoop(false) on it, so effects run only when PlayEmoteFX fires them.
 * PlayEmoteFX records which side the actor stands on before PlayParticles reads that flag to
 * mirror the effect for the left actor. SetHeadPosition moves the holder RectTransform.
 */
using UnityEngine;

public class MenuScreenActorEmoteFX : MonoBehaviour
{
    public enum EmoteFX
    {
        /// <summary>
        /// None has no particle case in PlayEmoteFX, but it still builds the sound key
        /// "EMOTEFX_NONE" and passes it to AudioController.Play.
        /// </summary>
        None = 0,
        Devastated = 10,
        Frustrated = 20,
        Nervous = 30,
        Sigh = 40,
        SurprisedMild = 50,
        SurprisedIntense = 60,
        Sweatdrop = 70,
        Vein = 80,
        Dagger = 90,
        Haha = 100,
        Hearts = 110,
        Beaming = 120,
        Glint = 130,
        Flirt = 140,
        Sparkle = 150,
        Ellipsis = 160,
        Question = 170,
        Panting = 180,
        Song = 190,
        Gloomy = 200,
        Defeated = 210,
        Sleepy = 220,
        AngrySteam = 230,
        Sick = 240,
        Blush = 250,
        Demon = 260,
        Holy = 270,
    }

    /// <summary>
    /// Only SetHeadPosition touches this transform.
    /// </summary>
    public RectTransform holder;
    /// <summary>
    /// Every one of these slots must be assigned in the inspector, because Start passes each one to
    /// SetupParticles, which calls Stop on it without a null check.
    /// </summary>
    public ParticleSystem P_Devastated;
    public ParticleSystem P_Frustrated;
    public ParticleSystem P_Nervous;
    public ParticleSystem P_Sigh;
    public ParticleSystem P_SurprisedMild;
    public ParticleSystem P_SurprisedIntense;
    public ParticleSystem P_Sweatdrop;
    public ParticleSystem P_Vein;
    public ParticleSystem P_Dagger;
    public ParticleSystem P_Haha;
    public ParticleSystem P_Hearts;
    public ParticleSystem P_Beaming;
    public ParticleSystem P_Glint;
    public ParticleSystem P_Flirt;
    public ParticleSystem P_Sparkle;
    public ParticleSystem P_Ellipsis;
    public ParticleSystem P_Question;
    public ParticleSystem P_Panting;
    public ParticleSystem P_Song;
    public ParticleSystem P_Gloomy;
    public ParticleSystem P_Defeated;
    public ParticleSystem P_Sleepy;
    public ParticleSystem P_AngrySteam;
    public ParticleSystem P_Sick;
    public ParticleSystem P_Blush;
    public ParticleSystem P_Demon;
    public ParticleSystem P_Holy;

    /// <summary>
    /// Written by each PlayEmoteFX call and read by PlayParticles straight after, so it always
    /// reflects the most recent call.
    /// </summary>
    private bool _isLeftActor;

    private void Start()
    {
        SetupParticles(P_Devastated);
        SetupParticles(P_Frustrated);
        SetupParticles(P_Nervous);
        SetupParticles(P_Sigh);
        SetupParticles(P_SurprisedMild);
        SetupParticles(P_SurprisedIntense);
        SetupParticles(P_Sweatdrop);
        SetupParticles(P_Vein);
        SetupParticles(P_Dagger);
        SetupParticles(P_Haha);
        SetupParticles(P_Hearts);
        SetupParticles(P_Beaming);
        SetupParticles(P_Glint);
        SetupParticles(P_Flirt);
        SetupParticles(P_Sparkle);
        SetupParticles(P_Ellipsis);
        SetupParticles(P_Question);
        SetupParticles(P_Panting);
        SetupParticles(P_Song);
        SetupParticles(P_Gloomy);
        SetupParticles(P_Defeated);
        SetupParticles(P_Sleepy);
        SetupParticles(P_AngrySteam);
        SetupParticles(P_Sick);
        SetupParticles(P_Blush);
        SetupParticles(P_Demon);
        SetupParticles(P_Holy);
    }

    /// <summary>
    /// Leaves the system stopped and calls SetLoop(false) on it, so each Play gives one burst
    /// instead of a repeating effect.
    /// </summary>
    private void SetupParticles(ParticleSystem p)
    {
        p.Stop();
        p.SetLoop(false);
    }

    /// <summary>
    /// For the left actor, a non-positive x scale is negated before playing. For example, -1
    /// becomes 1, and the effect stays at 1 on later left plays. A right-actor play never changes
    /// the scale, so once flipped, the system stays flipped for both sides.
    /// </summary>
    private void PlayParticles(ParticleSystem p)
    {
        if (_isLeftActor && p.transform.localScale.x <= 0)
        {
            Vector3 ls = p.transform.localScale;
            ls.x *= -1;
            p.transform.localScale = ls;
        }
        p.Play();
    }

    /// <summary>
    /// The sound key is "EMOTEFX_" plus the upper-cased member name, so SurprisedMild gives
    /// "EMOTEFX_SURPRISEDMILD". A value outside the enum formats as its number, such as
    /// "EMOTEFX_5", and matches no case, so only the sound request happens.
    /// </summary>
    public void PlayEmoteFX(EmoteFX newFX, bool isLeftActor)
    {
        _isLeftActor = isLeftActor;
        AudioController.Play("EMOTEFX_" + newFX.ToString().ToUpperInvariant());
        switch (newFX)
        {
            case EmoteFX.Devastated:
                PlayParticles(P_Devastated);
                break;

            case EmoteFX.Frustrated:
                PlayParticles(P_Frustrated);
                break;

            case EmoteFX.Nervous:
                PlayParticles(P_Nervous);
                break;

            case EmoteFX.Sigh:
                PlayParticles(P_Sigh);
                break;

            case EmoteFX.SurprisedMild:
                PlayParticles(P_SurprisedMild);
                break;

            case EmoteFX.SurprisedIntense:
                PlayParticles(P_SurprisedIntense);
                break;

            case EmoteFX.Sweatdrop:
                PlayParticles(P_Sweatdrop);
                break;

            case EmoteFX.Vein:
                PlayParticles(P_Vein);
                break;

            case EmoteFX.Dagger:
                PlayParticles(P_Dagger);
                break;

            case EmoteFX.Haha:
                PlayParticles(P_Haha);
                break;

            case EmoteFX.Hearts:
                PlayParticles(P_Hearts);
                break;

            case EmoteFX.Beaming:
                PlayParticles(P_Beaming);
                break;

            case EmoteFX.Glint:
                PlayParticles(P_Glint);
                break;

            case EmoteFX.Flirt:
                PlayParticles(P_Flirt);
                break;

            case EmoteFX.Sparkle:
                PlayParticles(P_Sparkle);
                break;

            case EmoteFX.Ellipsis:
                PlayParticles(P_Ellipsis);
                break;

            case EmoteFX.Question:
                PlayParticles(P_Question);
                break;

            case EmoteFX.Panting:
                PlayParticles(P_Panting);
                break;

            case EmoteFX.Song:
                PlayParticles(P_Song);
                break;

            case EmoteFX.Gloomy:
                PlayParticles(P_Gloomy);
                break;

            case EmoteFX.Defeated:
                PlayParticles(P_Defeated);
                break;

            case EmoteFX.Sleepy:
                PlayParticles(P_Sleepy);
                break;

            case EmoteFX.AngrySteam:
                PlayParticles(P_AngrySteam);
                break;

            case EmoteFX.Sick:
                PlayParticles(P_Sick);
                break;

            case EmoteFX.Blush:
                PlayParticles(P_Blush);
                break;

            case EmoteFX.Demon:
                PlayParticles(P_Demon);
                break;

            case EmoteFX.Holy:
                PlayParticles(P_Holy);
                break;
        }
    }

    /// <summary>
    /// The Vector3 is implicitly converted to Vector2 for anchoredPosition, so its z component is
    /// dropped.
    /// </summary>
    public void SetHeadPosition(Vector3 headPosition)
    {
        holder.anchoredPosition = headPosition;
    }
}
