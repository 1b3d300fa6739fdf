/*
 * Singleton that exposes a back button and switches its navigation between explicit neighbours and
 * automatic mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackButtonAccessor : Singleton<BackButtonAccessor>
{
    [SerializeField] Button _backButton;

    public Button BackButton {get {return _backButton;}}

    public void SetManualNavigation(Selectable upNavItem = null, Selectable downNavItem = null, Selectable leftNavItem = null, Selectable rightNavItem = null)
    {
        // Navigation is a struct, so it is copied, edited and assigned back; editing the
        // property's fields in place would not compile. Any omitted argument sets that direction
        // to null.
        Navigation nav = _backButton.navigation;
        nav.mode = Navigation.Mode.Explicit;
        nav.selectOnUp = upNavItem;
        nav.selectOnDown = downNavItem;
        nav.selectOnLeft = leftNavItem;
        nav.selectOnRight = rightNavItem;
        _backButton.navigation = nav;
    }

    /// <summary>
    /// Only the mode changes; the explicit targets stay stored, but Automatic mode does not use
    /// them.
    /// </summary>
    public void ReturnToAutomaticNavigation()
    {
        Navigation nav = _backButton.navigation;
        nav.mode = Navigation.Mode.Automatic;
        _backButton.navigation = nav;
    }
}
