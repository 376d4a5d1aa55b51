/*
 * Fills the device library's IDeviceLangResources interface with the application's localized
 * strings. Each explicitly implemented property forwards to the resource entry that has the same
 * name.
 */
using VocomDevices;
using static VCIConfig.LangResources.Resources;

namespace VCIConfig
{
    class DeviceLangResources : IDeviceLangResources
    {
        /// <summary>
        /// These members are explicit, so they can only be reached through an IDeviceLangResources
        /// reference. Each read is forwarded to the resource class again, and nothing is cached
        /// here.
        /// </summary>
        string IDeviceLangResources.Variant1Naming => VCIConfig.LangResources.Resources.Variant1Naming;
        string IDeviceLangResources.Variant2Naming => VCIConfig.LangResources.Resources.Variant2Naming;
        string IDeviceLangResources.Variant3Naming => VCIConfig.LangResources.Resources.Variant3Naming;
        string IDeviceLangResources.ToolTipDeviceConnection => VCIConfig.LangResources.Resources.ToolTipDeviceConnection;
        string IDeviceLangResources.ToolTipDeviceState => VCIConfig.LangResources.Resources.ToolTipDeviceState;
        string IDeviceLangResources.PairingNotInfo => VCIConfig.LangResources.Resources.PairingNotInfo;
        string IDeviceLangResources.Paired => VCIConfig.LangResources.Resources.Paired;
        string IDeviceLangResources.PairingIsOtherInfo => VCIConfig.LangResources.Resources.PairingIsOtherInfo;
        string IDeviceLangResources.MsgNoDeviceAvailable => VCIConfig.LangResources.Resources.MsgNoDeviceAvailable;
    }
}
