/*
 * Sets an image to the button's selected color on submit and back to its normal color on deselect,
 * so a pressed button stays marked until focus leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPressedColorHandler : MonoBehaviour, ISubmitHandler, IDeselectHandler
{
    [SerializeField] private Button _buttonReference;
    [SerializeField] private Image _imageReference;

    void Start()
    {
        // Unassigned references fall back to components on the same object. If either is still
        // missing, both handlers do nothing.
        if (_buttonReference == null)
        {
            _buttonReference = GetComponent<Button>();
        }

        if (_imageReference == null)
        {
            _imageReference = GetComponent<Image>();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (_imageReference != null && _buttonReference != null)
        {
            _imageReference.color = _buttonReference.colors.selectedColor;
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (_imageReference != null && _buttonReference != null)
        {
            _imageReference.color = _buttonReference.colors.normalColor;
        }
    }
}
