/*
 * Blends two post-processing volumes with springs. The main volume follows the pause menu: it
 * slides to full weight when MainMenu enters Pause and back to zero when it leaves. The optional
 * location volume follows the targets set by the location weight calls. Each frame the springs
 * advance, their values are clamped into 0 to 1 and snapped at the ends, and the results become
 * the volume weights. With no MainMenu instance, the main weight is set to zero at once and
 * nothing else updates.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PostProcessingAnimator : MonoBehaviour
{
    public enum Type
    {
        Map = 10,
        Location = 20,
    }
    public Type _type = Type.Map;

    public Volume _volume;
	public SpringFloat _weightSpring = new SpringFloat(); 

	public Volume _locationVolume;
	public SpringFloat _enterLocationSpring = new SpringFloat();

    /// <summary>
    /// Holds the pause state seen last frame, so targets change only on entering or leaving pause,
    /// not every frame.
    /// </summary>
    bool _paused;

    void Update()
    {
        if (MainMenu.Instance() == null)
        {
            SetWeight(0f, false);
            return;
        }

        if (MainMenu.Instance().GetCurrentState() == MainMenu.State.Pause)
        {
            // The target is set only on the transition into pause, so a call such as
            // AnimateWeightOut made during pause stays in effect until pause ends.
            if(!_paused)
            {
                SetWeight(1f, true);
            }
        }
        else if(_paused)
        {
            SetWeight(0f, true); //off
        }

        _weightSpring.Update();
        
        float clampedCurrentWeight = Mathf.Clamp01(_weightSpring.CurrentValue);

        //clamp extremes to 0 and 1
        if (clampedCurrentWeight <= 0.001f)
        {
            // Values within 0.001 of an end are snapped and the velocity is zeroed, so the spring
            // settles instead of pushing past the clamp.
            clampedCurrentWeight = 0f;
            _weightSpring.CurrentVelocity = 0f;
        }
        else if (clampedCurrentWeight >= 0.999f)
        {
            clampedCurrentWeight = 1f;
            _weightSpring.CurrentVelocity = 0f;
        }

        _volume.weight = clampedCurrentWeight;

        if(_locationVolume)
        {
            _enterLocationSpring.Update();

            clampedCurrentWeight = Mathf.Clamp01(_enterLocationSpring.CurrentValue);

            //clamp extremes to 0 and 1
            if (clampedCurrentWeight <= 0.001f)
            {
                clampedCurrentWeight = 0f;
                _enterLocationSpring.CurrentVelocity = 0f;
            }
            else if (clampedCurrentWeight >= 0.999f)
            {
                clampedCurrentWeight = 1f;
                _enterLocationSpring.CurrentVelocity = 0f;
            }

            _locationVolume.weight = clampedCurrentWeight;
        }

        // Recorded after the blend, so next frame's comparison sees this frame's state.
        _paused = MainMenu.Instance().GetCurrentState() == MainMenu.State.Pause;
    }

    /// <summary>
    /// Setting both the target and the current value jumps at once; setting only the target lets
    /// the spring move there.
    /// </summary>
    public void SetWeight(float weight, bool animate = true)
    {
        if(animate)
        {
            _weightSpring.TargetValue = weight;
        }
        else
        {
            _weightSpring.TargetValue = weight;
            _weightSpring.CurrentValue = weight;
        }
    }
    public void SetWeightEnterLocation(float weight, bool animate)
    {
        if(animate)
        {
            _enterLocationSpring.TargetValue = weight;
        }
        else
        {
            _enterLocationSpring.TargetValue = weight;
            _enterLocationSpring.CurrentValue = weight;
        }
    }

    /// <summary>
    /// Setting the current value to the start value first makes the blend always run the full way
    /// from 0 to 1, whatever the weight was before.
    /// </summary>
    public void AnimateWeightIn()
    {
        SetWeight(0f, animate: false);
        SetWeight(1f, animate: true);
    }
    public void AnimateWeightOut()
    {
        SetWeight(1f, animate: false);
        SetWeight(0f, animate: true);
    }
    public void AnimateLocationWeightIn()
    {
        SetWeightEnterLocation(0f, animate: false);
        SetWeightEnterLocation(1f, animate: true);
    }

    public void AnimateLocationWeightOut()
    {
        SetWeightEnterLocation(1f, animate: false);
        SetWeightEnterLocation(0f, animate: true);
    }

}
