using System;
using System.Linq;
using System.Security.Cryptography;
using LorreLor.Data;
using LorreLor.Settings;
using NativeWifi;

namespace VocomNetworks.AccessPoints
{
    /// <summary>
    /// Names and keys of the adapters' access points, and what the WLAN radio says about them.
    /// </summary>
    public static class VocomAccessPointHelper
    {
        /// <summary>
        /// The common key of the access points that keep their factory name and have no
        /// individual key.
        /// </summary>
        public const string DefaultVocomApPsk = "VOCOM2-default";

        private const string ProtectedVocomApSsidPrefix = "VOCOM-";
        private const int ProtectedVocomApPskLength = 16;
        private const string ProtectedVocomApPskCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

        public static string BuildDefaultVocomApSsid(int serialNumber) => Vocom2Helper.BuildDefaultVocomApSsid(serialNumber);

        /// <summary>
        /// The name proposed for a protected access point. It is also the device name, so it
        /// fits <see cref="Limits.DeviceName"/> for every serial number, and it is never a
        /// default name.
        /// </summary>
        public static string BuildProtectedVocomApSsid(int serialNumber) => ProtectedVocomApSsidPrefix + serialNumber;

        public static bool IsDefaultVocomApSsid(string ssid) => TryGetSerialNumberOfDefaultVocomApSsid(ssid, out _);

        /// <summary>
        /// A default name is the one <see cref="BuildDefaultVocomApSsid"/> gives for the serial
        /// number it ends with.
        /// </summary>
        internal static bool TryGetSerialNumberOfDefaultVocomApSsid(string ssid, out int serialNumber)
        {
            serialNumber = 0;
            if (string.IsNullOrEmpty(ssid))
                return false;
            string digits = new string(ssid.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return int.TryParse(digits, out serialNumber) && serialNumber > 0 &&
                   BuildDefaultVocomApSsid(serialNumber) == ssid;
        }

        /// <summary>
        /// A random individual key of printable ASCII letters and digits.
        /// </summary>
        public static string GenerateProtectedVocomApPsk()
        {
            byte[] random = new byte[ProtectedVocomApPskLength];
            using (var generator = new RNGCryptoServiceProvider())
                generator.GetBytes(random);
            return new string(random.Select(b => ProtectedVocomApPskCharacters[b % ProtectedVocomApPskCharacters.Length]).ToArray());
        }

        /// <summary>
        /// The SSID under which the preferred adapter's access point appears: its protected name,
        /// else its default name.
        /// </summary>
        internal static string GetVocomApSsid(PreferredDevice preferredDevice) =>
            preferredDevice.IsProtectedVocomAP ? preferredDevice.Ssid : preferredDevice.DefaultSsid;

        /// <summary>
        /// The key of the preferred adapter's access point: the stored one, else the common key;
        /// null while an individual key is still required.
        /// </summary>
        internal static string GetVocomApPsk(PreferredDevice preferredDevice)
        {
            if (!string.IsNullOrEmpty(preferredDevice.Psk))
                return preferredDevice.Psk;
            return preferredDevice.IsIndividualPskRequired ? null : DefaultVocomApPsk;
        }

        /// <summary>
        /// The serial number of an adapter access point: one with a default name, or the preferred
        /// adapter's under its stored name.
        /// </summary>
        internal static bool TryGetSerialNumber(string ssid, PreferredDevice preferredDevice, out int serialNumber)
        {
            if (TryGetSerialNumberOfDefaultVocomApSsid(ssid, out serialNumber))
                return true;
            serialNumber = preferredDevice.IsProtectedVocomAP && ssid == preferredDevice.Ssid ? preferredDevice.SerialNumber : 0;
            return serialNumber > 0;
        }

        /// <summary>
        /// The WLAN interface to use: the preferred adapter if it is present, else the first one;
        /// null without any.
        /// </summary>
        internal static WlanInterface GetWlanInterface()
        {
            WlanInterface[] interfaces = new WlanClient().Interfaces;
            Guid preferredAdapter = Vocom2Registry.PreferredWiFiAdapter;
            return interfaces.FirstOrDefault(item => item.InterfaceGuid == preferredAdapter) ?? interfaces.FirstOrDefault();
        }

        /// <summary>
        /// The signal quality of the network the interface is connected to; Unknown when it is
        /// not connected.
        /// </summary>
        public static WlanQuality GetDeviceWlanQuality(Guid interfaceGuid)
        {
            WlanInterface wlanInterface = new WlanClient().Interfaces.FirstOrDefault(item => item.InterfaceGuid == interfaceGuid);
            string ssid = wlanInterface?.CurrentConnection;
            WlanAvailableNetwork network = ssid == null ? null : wlanInterface.GetAvailableNetworkList().FirstOrDefault(item => item.Ssid == ssid);
            return network == null ? WlanQuality.Unknown : ToWlanQuality(network.SignalQuality);
        }

        /// <summary>
        /// Grades a signal quality (0-100) by the registry thresholds.
        /// </summary>
        internal static WlanQuality ToWlanQuality(int signalQuality) =>
            signalQuality >= Vocom2Registry.VocomApExcellent ? WlanQuality.Excellent :
            signalQuality >= Vocom2Registry.VocomApGood ? WlanQuality.Good :
            signalQuality >= Vocom2Registry.VocomApReasonable ? WlanQuality.Reasonable :
            WlanQuality.Weak;

        public static string GetWiFiAdapterFriendlyName(Guid interfaceGuid) =>
            new WlanClient().Interfaces.FirstOrDefault(item => item.InterfaceGuid == interfaceGuid)?.InterfaceDescription;

        /// <summary>
        /// Whether a WLAN interface is connected to the preferred adapter's access point, under
        /// its stored or its default name.
        /// </summary>
        public static bool IsPreferredDeviceConnected(PreferredDevice preferredDevice)
        {
            if (!preferredDevice.IsSet)
                return false;
            return new WlanClient().Interfaces.Select(item => item.CurrentConnection)
                .Any(ssid => ssid != null && (ssid == preferredDevice.Ssid || ssid == preferredDevice.DefaultSsid));
        }
    }
}
