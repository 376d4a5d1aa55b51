using System.Collections.Generic;

namespace VocomDevices.LocateDllApi.Constants
{
    public static class ChannelMappingDefines
    {
        /// <summary>
        /// Mapping objects that name no single adapter: no device, or any device. They are always
        /// offered, whether or not an adapter is connected.
        /// </summary>
        public static readonly Dictionary<string, DeviceInformationObjectEnum> SpecialDeviceParams = new Dictionary<string, DeviceInformationObjectEnum>
        {
            { DeviceInitInformationDefines.InformationObjectNo, DeviceInformationObjectEnum.NO },
            { DeviceInitInformationDefines.InformationObjectAny, DeviceInformationObjectEnum.ANY },
        };

        public static bool IsSpecialDeviceParams(string deviceParams)
        {
            return deviceParams != null && SpecialDeviceParams.ContainsKey(deviceParams);
        }
    }
}
