/*
 * A reusable popup with Yes, No and Cancel buttons. SetPopup shows the popup, stores up to three
 * callbacks, and shows only the buttons that have a callback, Yes aside. It also picks which
 * callback a gamepad cancel runs, applies a visual style and sound, and sets the text. Each press
 * handler clears the active flag and hides the popup before invoking its callback, so a callback
 * that opens another popup is not undone by that hide. SetVisible saves the selected UI object on
 * show and restores it on hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using ATL;
using I2.Loc;

public class MenuScreenPopup : MenuScreen
{
	public enum Style
	{
		Default,
		Store,
		Info,
		Relationship
	};
	public enum YesButtonStyle
	{
		Yes,
		Accept
	};

	public GameObject _buttonYes;
	System.Action _onPressButtonYes;
	public GameObject _buttonNo;
	System.Action _onPressButtonNo;
	public GameObject _buttonCancel;
	System.Action _onPressButtonCancel;

	public TextMeshProUGUI _descriptionText;

	bool _isPopupActive = false;
	
	System.Action _onGamepadCancel;
	
	public GameObject[] _activePopupStyleDefault;
	public GameObject[] _activePopupStyleStore;
	public GameObject[] _activePopupStyleInfo;
	public GameObject[] _activePopupStyleRelationship;
	public Animator _animator;
	public string _sfxPopupDefault = "";
	public string _sfxPopupStore = "";
	public string _sfxPopupInfo = "";
	public string _sfxPopupRelationship = "";


	public TorvaBexLocalizedText yesButtonLocalizedText;
	public TorvaBexLocalizedText descriptionTextLocalizedText;

	GameObject _previouslySelectedGameObject;


	public void SetYesButtonStyle(YesButtonStyle newStyle)
	{
		switch(newStyle)
		{
			case YesButtonStyle.Yes:
				yesButtonLocalizedText.SetKey("Interface/INTERFACE_LABEL_008_YES");
				break;
			case YesButtonStyle.Accept:
				yesButtonLocalizedText.SetKey("Interface/INTERFACE_LABEL_009_ACCEPT");
				break;
		}
	}

	public void SetPopup( string label, System.Action onPressButtonYes, System.Action onPressButtonNo = null, System.Action onPressButtonCancel = null, Style popupStyle = Style.Default )
	{
		gameObject.SetActive(true);
		SetVisible(true, true, interactable: true); 
		_onPressButtonYes = onPressButtonYes;
		_onPressButtonNo = onPressButtonNo;
		_onPressButtonCancel = onPressButtonCancel;

		ForceButtonsVisible();
		SetPopupStyle(popupStyle);
			
		_buttonYes.SetActive(true);
		// Yes is always shown. No appears only when a No callback is given.
		_buttonNo.SetActive(onPressButtonNo != null);
		
		// Gamepad cancel runs the Cancel callback if one exists. Otherwise it runs the No
		// callback, and with neither it runs the Yes callback.
		if ( onPressButtonCancel != null )
		{
			_buttonCancel.SetActive(true);
			_onGamepadCancel = _onPressButtonCancel;
		}
		else
		{
			_buttonCancel.SetActive(false); 
			_onGamepadCancel = _onPressButtonNo;
		}

		// Without a No callback the Yes button reads Accept, even when Cancel is shown.
		if(onPressButtonNo == null)
		{
			if ( onPressButtonCancel == null )
				_onGamepadCancel = _onPressButtonYes;
			SetYesButtonStyle(YesButtonStyle.Accept);
		}
		else
			SetYesButtonStyle(YesButtonStyle.Yes);

        // A null translation result makes the label display as literal text. Otherwise the label
        // is used as a localization key.
        if (LocalizationManager.GetTranslation(label, true, 0, true, false, null, null, true) == null)
			descriptionTextLocalizedText.textMeshProUGUI.text = label;
		else 
			descriptionTextLocalizedText.SetKey(label);
		
		_isPopupActive = true;
	}

	public void SetPopupStyle(Style newStyle)
	{
		// The IN animation restarts on every style change. All style object sets are hidden first,
		// so exactly one set ends up enabled.
		_animator.StopPlayback();
		_animator.Play("IN");
		
		SetAllGameObjectsActive(_activePopupStyleDefault, false);	
		SetAllGameObjectsActive(_activePopupStyleStore, false);
		SetAllGameObjectsActive(_activePopupStyleInfo, false);
		SetAllGameObjectsActive(_activePopupStyleRelationship, false);

		// The Default sound is the fallback, and an empty sound name plays nothing.
		string newStyleSFX = _sfxPopupDefault;
		switch(newStyle)
		{
			case Style.Default:
				SetAllGameObjectsActive(_activePopupStyleDefault, true);
				break;
			case Style.Store:
				SetAllGameObjectsActive(_activePopupStyleStore, true);
				newStyleSFX = _sfxPopupStore;
				break;
			case Style.Info:
				SetAllGameObjectsActive(_activePopupStyleInfo, true);
				newStyleSFX = _sfxPopupInfo;
				break;
			
			case Style.Relationship:
				SetAllGameObjectsActive(_activePopupStyleRelationship, true);
				newStyleSFX = _sfxPopupRelationship;
				break;
				
		}

		if ( newStyleSFX != "" )
		{
			AudioController.Play(newStyleSFX);
		}
	}
	
	void SetAllGameObjectsActive( GameObject[] goArray, bool state )
	{
		for ( int i = 0; i < goArray.Length; ++i )
		{
			// Null array entries are skipped rather than failing the loop.
			if ( goArray[i] != null )
			{
				goArray[i].gameObject.SetActive(state);
			}
		}
	}
	
	public void OnGamepadCancel()
	{
		// Ignored unless a popup is active, so a repeated cancel runs the callback once. Unlike
		// the button presses, it hides without animation and calls OnSetVisible(false) directly.
		if (_isPopupActive)
		{
			_isPopupActive = false;
			SetVisible(false, false);
			OnSetVisible(false);
			_onGamepadCancel();
		}
		
	}

	public bool GetIsPopupActive()
	{
		return _isPopupActive;
	}

	public override void SetVisible( bool vis, bool animate, bool interactable = true )
	{
		// The selection is captured before base.SetVisible can move focus, so hiding returns to
		// the pre-popup selection.
		if(vis)
			_previouslySelectedGameObject = EventSystem.current.currentSelectedGameObject;

		base.SetVisible(vis, animate, interactable: interactable);

		if(!vis)
			EventSystem.current.SetSelectedGameObject(_previouslySelectedGameObject);
	}

	/// <summary>
	/// Clearing the active flag first makes a later gamepad cancel a no-op. A missing callback is
	/// allowed.
	/// </summary>
	public void OnPressButtonYes()
	{
		_isPopupActive = false;
		SetVisible(false, true, true);
		if ( _onPressButtonYes != null )
		{
			_onPressButtonYes();
		}
		Utils.DeselectClickedButton(_buttonYes);
	}

	public void OnPressButtonNo()
	{
		_isPopupActive = false;
		SetVisible(false, true, true);
		if ( _onPressButtonNo != null )
		{
			_onPressButtonNo();
		}
		Utils.DeselectClickedButton(_buttonNo);
	}

	public void OnPressButtonCancel()
	{
		_isPopupActive = false;
		SetVisible(false, true, true);
		if ( _onPressButtonCancel != null )
		{
			_onPressButtonCancel();
		}
		Utils.DeselectClickedButton(_buttonCancel);
	}
}
