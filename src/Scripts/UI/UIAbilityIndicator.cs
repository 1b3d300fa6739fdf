/*
 * Shows an on or off ability indicator whose scale follows a spring toward a size set by amount.
 * Objects are toggled only when their state differs. The spring advances only on calls where
 * active is true.
 */
using UnityEngine;

public class UIAbilityIndicator : MonoBehaviour
{
    public GameObject indicatorUIHolder;
    public GameObject indicatorUIOn;
    public GameObject indicatorUIOff;
    private SpringFloat _indicatorScaleSpring = new SpringFloat(50f, 1f, 0f, 0f, false);
    private Vector3 _indicatorUIHolderStartScale;

    private void Start()
    {
        _indicatorUIHolderStartScale = indicatorUIHolder.transform.localScale;
    }

    public void SetIndicatorUI(bool active, bool targetAvailable, float amount)
    {
        if (indicatorUIHolder.gameObject.activeSelf != active)
        {
            indicatorUIHolder.gameObject.SetActive(active);
        }

        if (indicatorUIOn.gameObject.activeSelf != targetAvailable)
        {
            indicatorUIOn.gameObject.SetActive(targetAvailable);
        }

        // Off must end up as the negation of targetAvailable, so it is toggled when its current
        // state equals targetAvailable.
        if (indicatorUIOff.gameObject.activeSelf == targetAvailable)
        {
            indicatorUIOff.gameObject.SetActive(!targetAvailable);
        }

        if (!active)
        {
            return;
        }

        // The target scale runs from 0.5 to 1 over an ease-out of amount: amount 0 gives 0.5 and
        // amount 1 gives 1.
        _indicatorScaleSpring.TargetValue = Mathf.Lerp(0.5f, 1f, TorvaBexEasing.EaseOutExpo(0f, 1f, amount));
        _indicatorScaleSpring.Update();
        indicatorUIHolder.transform.localScale = _indicatorUIHolderStartScale * _indicatorScaleSpring.CurrentValue;
    }
}
