/*
 * Holds the temperature unit chosen for display in static state and keeps it in step with the
 * saved setting. The static constructor builds the two supported units and picks the saved one.
 * SetCurrentTemperatureUnit updates both the field and the setting.
 */
using System.Collections.Generic;
using System.Linq;

namespace VCIConfig.ViewModel
{
    internal static class TemperatureUnitController
    {
        private static TemperatureUnitViewModel ms_lvmCurrentTemperatureUnit;

        public static List<TemperatureUnitViewModel> SupportedTemperatureUnits { get; }

        static TemperatureUnitController()
        {
            SupportedTemperatureUnits = new List<TemperatureUnitViewModel>()
            {
                new TemperatureUnitViewModel('C', "Celsius (°C)"),
                new TemperatureUnitViewModel('F', "Fahrenheit (°F)")
            };

            var unit = Generics.Utils.PropertiesSettingsUtil.CurrentTemperatureUnit;
            // A saved character that matches neither 'C' nor 'F' falls back to the first entry,
            // Celsius.
            ms_lvmCurrentTemperatureUnit = SupportedTemperatureUnits.FirstOrDefault(
                tuVM => tuVM.Unit == unit) ??
                SupportedTemperatureUnits[0];

            Logger.Info("Setting TemperatureUnit " + ms_lvmCurrentTemperatureUnit.DisplayName);
        }

        public static TemperatureUnitViewModel GetCurrentTemperatureUnit()
        {
            return ms_lvmCurrentTemperatureUnit;
        }

        /// <summary>
        /// sets the fahrenheit/celsius settings to the selected and saves it so a restart wont change it..
        /// </summary>
        /// <param name="value"></param>
        public static void SetCurrentTemperatureUnit(TemperatureUnitViewModel value)
        {
            // The value is not checked against SupportedTemperatureUnits; it is stored, and its
            // Unit character is written to the settings.
            ms_lvmCurrentTemperatureUnit = value;
            Generics.Utils.PropertiesSettingsUtil.CurrentTemperatureUnit = ms_lvmCurrentTemperatureUnit.Unit;
        }
    }

    /// <summary>
    /// Pairs the character kept in the settings with the text shown to the user; both are fixed at
    /// construction.
    /// </summary>
    public class TemperatureUnitViewModel
    {

        public TemperatureUnitViewModel(char unit, string displayName)
        {
            Unit = unit;
            DisplayName = displayName;
        }

        public char Unit { get; }

        public string DisplayName { get; }
    }
}
