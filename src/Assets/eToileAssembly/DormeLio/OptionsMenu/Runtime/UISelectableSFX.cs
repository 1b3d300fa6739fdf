/*
 * Plays the hover sound when the pointer enters or when the object becomes selected, but only if
 * its Selectable is interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISelectableSFX : MonoBehaviour, IPointerEnterHandler, ISelectHandler
{
    private Selectable _selectableComponent;
    private string mouseEnterSFX = "UI_Button_MouseEnter";

    void Start()
    {
        // Until Start runs or if no Selectable is found, the reference is null and no sound plays.
        _selectableComponent = GetComponent<Selectable>();
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if(_selectableComponent != null && _selectableComponent.interactable)
        {
			AudioController.Play(mouseEnterSFX);
		}
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (_selectableComponent != null && _selectableComponent.interactable)
        {
            AudioController.Play(mouseEnterSFX);
        }
    }
}
