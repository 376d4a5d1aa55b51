using System.Collections.Generic;
using VocomDevices.LocateDllApi.Constants;
using VCIConfig.LangResources;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// A connection mode a channel can use; the mapping stores its ApiMode name ("USB",
    /// "WIRELESS", "AUTO").
    /// </summary>
    public class ChannelMappingMode
    {
        /// <summary>
        /// One shared instance per mode, so the rows' lists and selections compare by reference.
        /// </summary>
        public static IReadOnlyList<ChannelMappingMode> All { get; } = new[]
        {
            new ChannelMappingMode(DeviceInformationModeEnum.USB),
            new ChannelMappingMode(DeviceInformationModeEnum.WIRELESS),
            new ChannelMappingMode(DeviceInformationModeEnum.AUTO),
        };

        public DeviceInformationModeEnum ApiMode { get; }

        private ChannelMappingMode(DeviceInformationModeEnum apiMode)
        {
            ApiMode = apiMode;
        }

        public override string ToString()
        {
            switch (ApiMode)
            {
                case DeviceInformationModeEnum.USB:
                    return Resources.ChannelUSB;
                case DeviceInformationModeEnum.WIRELESS:
                    return Resources.ChannelWLAN;
                default:
                    return Resources.ChannelAuto;
            }
        }
    }
}
