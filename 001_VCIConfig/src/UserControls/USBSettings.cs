using Generics.Utils;
using VocomViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// General USB settings
    /// </summary>
    public class USBSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// USB Settings
        /// </summary>
        public ViewSettingsSection USBSettingsSection
        { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public USBSettings()
        {
            // The section heading is read from the localized resources, so it follows the UI
            // language and not a fixed string.
            USBSettingsSection = new ViewSettingsSection { Description = LangResources.Resources.USBSettings };
        }
        /// <summary>
        /// Notify changed
        /// </summary>
        public void NotifyChangedState()
        { }
    }
}
