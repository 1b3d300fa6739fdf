/*
 * Asset holding a list of option entries for an options panel. Each entry pairs a setting type
 * with slider bounds, step size, clamp limits, a numeric format string and a localisation key. Its
 * two private properties ask MenuScreenOptionsPanel whether that setting is slider based or text
 * based.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "OptionsMenuPanelInformation.asset", menuName = "Options Menu Information")]
public class OptionsMenuPanelInformation : ScriptableObject
{
    [SerializeField] private List<OptionEntry> _columnSettings;

    public List<OptionEntry> ColumnSettings => _columnSettings;

    [Serializable]
    public class OptionEntry
    {
        
        public OptionMenuSetting SettingType;
        public float SliderMinimum;
        private bool IsMenuSettingSliderBased => MenuScreenOptionsPanel.IsMenuSettingSliderBased(SettingType);
        
        private bool IsMenuSettingTextBased => MenuScreenOptionsPanel.IsMenuSettingTextBased(SettingType);
        public float SliderMaximum = 1f;
        public float StepSize = .1f;
        public float SliderClampMinimum = -1f;
        public float SliderClampMaximum = -1f;
        /// <summary>
        /// Standard .NET numeric format with one decimal place, so 0.25 is shown as "0.3" and 1 as
        /// "1.0".
        /// </summary>
        public string SliderValueFormatString = "F1";
        public string TextLocalisationKey = "";
    }
}
