/*
 * Runs the control-rebinding screen. Showing the screen opens the embedded ControlMapper, and
 * hiding it closes it. When the screen closes, pending rebinds are committed and prefs are saved
 * and applied. The prefs are then pushed to the mech controller, all player cameras and input
 * before the menu backs out.
 */
using UnityEngine;
using UnityEngine.UI;
using ATL;
using I2.Loc;

public class MenuScreenOptionsRebind : MenuScreen
{
	public UI.ControlMapper ControlMapper;
	
	private void Start()
	{
		
	}

	public override void OnSetVisible( bool animate )
	{
		base.OnSetVisible(animate);
		ControlMapper.Open();
	}

	public override void OnSetInvisible( bool animate )
	{
		base.OnSetInvisible(false);
		if ( ControlMapper.IsOpen )
		{
			ControlMapper.Close();
		}
	}

	public void OnScreenClosed()
	{
		// Does nothing unless the screen is visible, so a late close callback neither saves nor
		// navigates.
		if ( GetIsVisible() )
		{
			ApplyChanges();
			MainMenu.Instance().OnPressBackButton();
		}
	}

	public void ApplyChanges()
	{
		
		// apply control changes
		if ( ControlMapper.IsRebindsDirty )
		{
			ControlMapper.OnApplyChanges();
		}

		// update prefs
		{
			GameDataManager.SavePrefs();
			GameDataManager.ApplyPrefs();

			// reflect prefs to the game
			if ( RM.mechController != null )
			{
				RM.mechController.LoadPrefs();
			}
			PlayerCamera.LoadPrefsForAllPlayerCameras();
			GameInput.Instance.LoadPrefs();
		}
	}
}
