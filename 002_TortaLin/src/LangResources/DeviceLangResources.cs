using VocomDevices;
using static TortaLin.Utils.LocalizationHelper;

namespace TortaLin.LangResources
{
    /// <summary>
    /// Passes the tray's localized strings to the device library. Each value is read when
    /// accessed, so it follows the current language. The tray has no texts of its own for the
    /// variant names and the configurator's tooltips; those stay null.
    /// </summary>
    class DeviceLangResources : IDeviceLangResources
    {
        string IDeviceLangResources.Variant1Naming => null;
        string IDeviceLangResources.Variant2Naming => null;
        string IDeviceLangResources.Variant3Naming => null;
        string IDeviceLangResources.ToolTipDeviceConnection => null;
        string IDeviceLangResources.ToolTipDeviceState => null;
        string IDeviceLangResources.PairingNotInfo => null;
        string IDeviceLangResources.Paired => null;
        string IDeviceLangResources.PairingIsOtherInfo => null;
        string IDeviceLangResources.MsgNoDeviceAvailable => LanguageResources.ToolTip_SerialNumber;
    }
}
