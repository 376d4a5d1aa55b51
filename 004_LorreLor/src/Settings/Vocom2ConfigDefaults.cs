using LorreLor.Data;

namespace LorreLor.Settings
{
    /// <summary>
    /// Rules for writing a configuration back to an adapter.
    /// </summary>
    public static class Vocom2ConfigDefaults
    {
        /// <summary>
        /// The WLAN page edits only the wireless values (WlanType, FactoryWirelessMode, WlanInfra*,
        /// WlanAP*); the others are taken from the configuration just read from the adapter, so a
        /// change made elsewhere meanwhile is not overwritten.
        /// </summary>
        public static void PreserveNonWiFiValues(DeviceConfig target, DeviceConfig source)
        {
            target.DeviceName = source.DeviceName;
            target.DeviceId = source.DeviceId;
        }
    }
}
