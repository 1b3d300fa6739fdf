/*
 * Shows an image while its Selectable is selected or hovered and hides it on deselect or pointer
 * exit. Each of these transitions also invokes an optional callback and plays a sound. Events only
 * take effect after Initialize has fetched the Selectable and found it interactable. Initialize
 * runs on its own in Start only when automaticallyInitialize is set; otherwise an owner such as
 * the slider, toggle or selector prefab calls it with its callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISelectableSpriteDisplay : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] public Image displaySpriteWhenSelected;

    private string mouseExitSFX = "UI_Button_MouseExit";
    private string mouseEnterSFX = "UI_Button_MouseEnter";
    private Selectable _selectableComponent;

    public Action onSelectOrPointerEnter;
    public Action onSelectOrPointerExit;
    public bool automaticallyInitialize = false;

    private void Start()
    {
        if(automaticallyInitialize)
        {
			Initialize();
        }
    }

    /// <summary>
    /// Starts with the image hidden. Calling it without arguments clears any callbacks set earlier.
    /// </summary>
    public void Initialize(Action onEnter = null, Action onExit = null)
	{
		_selectableComponent = GetComponent<Selectable>();

        displaySpriteWhenSelected.SetAlpha(0);

		onSelectOrPointerEnter = onEnter;
		onSelectOrPointerExit = onExit;
	}

	public void OnSelect(BaseEventData pointerEventData)
    {
        if (_selectableComponent != null && _selectableComponent.interactable)
        {
            Internal_Enter();
        }
    }

    public void OnDeselect(BaseEventData pointerEventData)
    {
        if (_selectableComponent != null && _selectableComponent.interactable)
        {
            Internal_Exit();
		}
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (_selectableComponent != null && _selectableComponent.interactable)
        {
            Internal_Enter();
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (_selectableComponent != null && _selectableComponent.interactable)
        {
            Internal_Exit();
        }
    }

    /// <summary>
    /// Callbacks run before the sound, and silent skips only the sound.
    /// </summary>
    void Internal_Enter(bool silent = false)
    {
        displaySpriteWhenSelected.SetAlpha(1);

        if (onSelectOrPointerEnter != null)
        {
            onSelectOrPointerEnter();
        }

        if (silent)
        {
            return;
        }

        AudioController.Play(mouseEnterSFX);
    }

    void Internal_Exit(bool silent = false)
    {
        displaySpriteWhenSelected.SetAlpha(0);

        if (onSelectOrPointerExit != null)
        {
            onSelectOrPointerExit();
        }

        if (silent)
        {
            return;
        }

        AudioController.Play(mouseExitSFX);
    }

    /// <summary>
    /// Hides the image and runs the exit callback without a sound whenever the object is disabled,
    /// even if it was never selected or hovered, so nothing stays highlighted after disabling.
    /// </summary>
    private void OnDisable()
    {
        Internal_Exit(true);
    }
}
