// The options and rebind screens as the MenuHolder scene held them: the tab manager with its panels (each
// with its settings asset, its item prefabs and its buttons), the buttons that open options from the title
// and pause screens, and the control mapper with its grid templates, popup and data assets.
using System;
using System.Collections;
using System.Reflection;
using allaVia.Narrativee.DataModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameStart
{
    static void BuildOptions(MainMenu menu)
    {
        OptionsMenuTabManager options = menu._screenOptions;
        // Holder for the options item templates; it is made inactive so the templates under it are
        // not shown and act only as sources for the panels.
        GameObject prefabs = new GameObject("OptionsPrefabs");
        prefabs.transform.SetParent(options.transform, false);
        prefabs.SetActive(false);
        // The order of this array is relied on below: index 0 is the slider, 1 the toggle, 2 the
        // string list and 3 the button template.
        Component[] templates =
        {
            Child(prefabs.transform, "SliderPrefab", typeof(SliderUIPrefab)),
            Child(prefabs.transform, "TogglePrefab", typeof(ToggleUIPrefab)),
            Child(prefabs.transform, "StringListPrefab", typeof(StringListSelectorPrefab)),
            Child(prefabs.transform, "ButtonPrefab", typeof(ButtonUIPrefab)),
        };
        // The sub-header and spacer templates are not kept in the array; each panel looks them up
        // later by these exact names, so renaming one here breaks those Find calls.
        Child(prefabs.transform, "SubHeaderPrefab", typeof(TorvaBexLocalizedText));
        new GameObject("SpacerPrefab").transform.SetParent(prefabs.transform, false);
        // Only the four array templates are passed to Wire; the sub-header and spacer templates
        // are not.
        foreach (Component template in templates)
        {
            Wire(template.gameObject);
        }
        // There is a single tip window, and every panel gets this same one through its _TipWindow
        // field.
        OptionsMenuTipWindow tipWindow = (OptionsMenuTipWindow)Child(options.transform, "TipWindow", typeof(OptionsMenuTipWindow));
        Wire(tipWindow.gameObject);
        // This is the manager's own revert button, separate from the per-panel RevertToDefaults
        // buttons made in the loop.
        SetField(options, "_revertToDefaultsButton", Child(options.transform, "RevertToDefaultsButton", typeof(MenuButtonHolder)));

        // _panels is private, so it is reached by reflection; its declared type is instantiated
        // empty below and cast to IList, so it must be a list type with a parameterless
        // constructor.
        FieldInfo panelsField = typeof(OptionsMenuTabManager).GetField("_panels", BindingFlags.NonPublic | BindingFlags.Instance);
        // Each entry of this nested type wraps one panel through its public panel field, and the
        // entries are created by reflection.
        Type entryType = typeof(OptionsMenuTabManager).GetNestedType("OptionsMenuPanel", BindingFlags.NonPublic);
        IList panels = (IList)Activator.CreateInstance(panelsField.FieldType);
        // Each name yields every lookup for its panel; for Audio that is AudioTabButton,
        // AudioApplyButton, AudioRevertToDefaultsButton, PanelAudio and the asset at
        // Options/Audio. Panels enter the list in this order.
        foreach (string name in new[] { "Gameplay", "Video", "Audio" })
        {
            // The panel's buttons wake before the panel, which reads them as it is enabled.
            Component[] buttons = Array.ConvertAll(new[] { "Tab", "Apply", "RevertToDefaults" }, b => Child(options.transform, name + b + "Button", typeof(MenuButtonHolder)));
            foreach (Component button in buttons)
            {
                Wire(button.gameObject);
            }
            MenuScreenOptionsPanel panel = (MenuScreenOptionsPanel)Child(options.transform, "Panel" + name, typeof(MenuScreenOptionsPanel));
            // These indices follow the suffix order Tab, Apply, RevertToDefaults that was used to
            // make the buttons.
            panel._tabButton = (MenuButtonHolder)buttons[0];
            panel._applyButton = (MenuButtonHolder)buttons[1];
            panel._revertToDefaultsButton = (MenuButtonHolder)buttons[2];
            // Resources.Load returns null when no asset exists at the path, and that null would
            // then be stored as the panel's settings information.
            SetField(panel, "_PCSettingsInformation", Resources.Load<OptionsMenuPanelInformation>("Options/" + name));
            SetField(panel, "_sliderPrefab", templates[0]);
            SetField(panel, "_togglePrefab", templates[1]);
            SetField(panel, "_stringListPrefab", templates[2]);
            SetField(panel, "_buttonPrefab", templates[3]);
            // The sub-header and spacer are found by name on every pass, so all three panels share
            // the same two template objects.
            SetField(panel, "_subHeaderPrefab", prefabs.transform.Find("SubHeaderPrefab").gameObject);
            SetField(panel, "_spacerPrefab", prefabs.transform.Find("SpacerPrefab").gameObject);
            // Each panel gets a fresh column; the next line reads it back through GetField so it
            // can be parented under this panel.
            SetField(panel, "_settingsColumn", new GameObject("SettingsColumn"));
            ((GameObject)GetField(panel, "_settingsColumn")).transform.SetParent(panel.transform, false);
            SetField(panel, "_TipWindow", tipWindow);
            // The panel is wired only after every private field above is set and after its own
            // buttons were wired.
            Wire(panel.gameObject);
            // Apply leads to the manager's OnApplyChanges, not to a handler on the panel.
            panel._applyButton.onClickEvent.AddListener(options.OnApplyChanges);
            object entry = Activator.CreateInstance(entryType);
            entryType.GetField("panel").SetValue(entry, panel);
            panels.Add(entry);
        }
        // The filled list replaces whatever _panels held, and it is assigned only once all three
        // entries are in it.
        panelsField.SetValue(options, panels);

        // The menu's back button, which the panels navigate to and which steps back from options and rebind.
        Button back = (Button)Child(menu.transform, "BackButton", typeof(Button));
        menu._backButton = back.gameObject;
        // The accessor gets the same Button through its private _backButton field.
        SetField(back.gameObject.AddComponent<BackButtonAccessor>(), "_backButton", back);
        // MainMenu.Instance() is looked up when the button is clicked, not taken from the menu
        // argument.
        back.onClick.AddListener(() => MainMenu.Instance().OnPressBackButton());

        // The title and pause screens each get their own OptionsButton, and both switch the menu
        // to the Options state.
        foreach (MenuScreen screen in new MenuScreen[] { menu._screenTitle, menu._screenPause })
        {
            Child(screen.transform, "OptionsButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => MainMenu.Instance().SetState(MainMenu.State.Options));
        }
    }

    /// <summary>
    /// Builds the rebind screen around one control mapper: its two data assets from Resources, the
    /// hidden grid templates, a hidden popup, and then the apply, defaults and close buttons.
    /// </summary>
    static void BuildRebind(MainMenu menu)
    {
        MenuScreenOptionsRebind rebind = menu._screenOptionsRebind;
        UI.ControlMapper mapper = (UI.ControlMapper)Child(rebind.transform, "ControlMapper", typeof(UI.ControlMapper));
        rebind.ControlMapper = mapper;
        mapper.PreferredBindingData = Resources.Load<InputActionPreferredBindingData>("Options/PreferredBindingData");
        mapper.LocalisationData = Resources.Load<ControlMapperRebindLocalisationData>("Options/RebindLocalisationData");
        mapper.CanvasGroup = mapper.gameObject.AddComponent<CanvasGroup>();
        // This is the parent of the grid templates; it gets a RectTransform to sit in the UI and
        // is made inactive so the templates are not shown.
        GameObject templates = new GameObject("GridTemplates");
        templates.AddComponent<RectTransform>();
        templates.transform.SetParent(mapper.transform, false);
        templates.SetActive(false);
        mapper.InputGridLabel = (TorvaBexLocalizedText)Child(templates.transform, "GridLabel", typeof(TorvaBexLocalizedText));
        mapper.InputGridHeaderLabel = (TorvaBexLocalizedText)Child(templates.transform, "GridHeaderLabel", typeof(TorvaBexLocalizedText));
        // The bind label template needs a Button and a BindingText child to hold the text it
        // displays.
        mapper.InputGridBindLabel = (RebindAction)Child(templates.transform, "GridBindLabel", typeof(RebindAction));
        mapper.InputGridBindLabel.gameObject.AddComponent<Button>();
        mapper.InputGridBindLabel.bindingText = (TextMeshProUGUI)Child(mapper.InputGridBindLabel.transform, "BindingText", typeof(TextMeshProUGUI));
        mapper.RebindPopup = (RebindPopup)Child(mapper.transform, "RebindPopup", typeof(RebindPopup));
        mapper.RebindPopup.gameObject.SetActive(false);
        // Wire runs before the mapper's private apply and return-to-defaults buttons are read
        // below, and this method assigns neither field itself.
        Wire(mapper.gameObject);
        ((Button)GetField(mapper, "m_applyChangesButton")).onClick.AddListener(rebind.ApplyChanges);
        ((Button)GetField(mapper, "m_returnToDefaultsButton")).onClick.AddListener(mapper.ResetToDefaults);
        Child(rebind.transform, "CloseButton", typeof(Button)).GetComponent<Button>().onClick.AddListener(rebind.OnScreenClosed);
    }

    /// <summary>
    /// Sets a private instance field by name on the target's runtime type, so a private field
    /// declared only on a base class is not found. For an unknown name GetField returns null and
    /// SetValue throws, and a value of the wrong type throws as well.
    /// </summary>
    static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>
    /// Uses the same lookup as SetField and returns the value as object for the caller to cast, as
    /// is done with a panel's _settingsColumn.
    /// </summary>
    static object GetField(object target, string name)
    {
        return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }
}
