using VocomDevices.LocateDllApi.Constants;
using VCIConfig.LangResources;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// A device a channel can be mapped to: an adapter by its serial number, or one of the special
    /// objects "NO" (no device) and "ANY" (any device), which have no name.
    /// </summary>
    public class ChannelMappingDevice
    {
        public string ApiDeviceParams { get; }
        public string Name { get; }

        public ChannelMappingDevice(string apiDeviceParams, string name)
        {
            ApiDeviceParams = apiDeviceParams;
            Name = name;
        }

        /// <summary>
        /// The text in the device list, e.g. "Workshop (1234567)".
        /// </summary>
        public override string ToString()
        {
            if (ChannelMappingDefines.IsSpecialDeviceParams(ApiDeviceParams))
            {
                return ChannelMappingDefines.SpecialDeviceParams[ApiDeviceParams] == DeviceInformationObjectEnum.ANY ? Resources.ChannelAny : Resources.ChannelNone;
            }

            return string.IsNullOrEmpty(Name) ? ApiDeviceParams : $"{Name} ({ApiDeviceParams})";
        }
    }
}
