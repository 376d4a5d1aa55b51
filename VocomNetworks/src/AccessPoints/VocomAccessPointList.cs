/*
 * Takes one snapshot of a WLAN interface's available networks and current connection, then picks
 * out the adapters' access points by serial number. Enumeration is lazy and re-runs over the
 * snapshot each time; the public enumerations project serial numbers or graded signal qualities
 * from it.
 */
using System.Collections.Generic;
using System.Linq;
using LorreLor.Data;
using NativeWifi;

namespace VocomNetworks.AccessPoints
{
    /// <summary>
    /// An adapter's access point seen by the WLAN radio.
    /// </summary>
    public class VocomAccessPoint
    {
        internal VocomAccessPoint(int serialNumber, string ssid, int signalQuality, bool isConnected)
        {
            SerialNumber = serialNumber;
            Ssid = ssid;
            SignalQuality = signalQuality;
            IsConnected = isConnected;
        }

        public int SerialNumber { get; }
        public bool IsConnected { get; }
        public string Ssid { get; }
        /// <summary>
        /// Raw radio quality, kept internal; the public enumeration hands it out only graded.
        /// </summary>
        internal int SignalQuality { get; }

        public override string ToString() => $"{SerialNumber} <{Ssid}>{(IsConnected ? " connected" : "")}";
    }

    /// <summary>
    /// The networks the WLAN radio saw in its last scan, read once on construction.
    /// </summary>
    public class VocomAccessPointList
    {
        private readonly WlanAvailableNetwork[] networks;
        private readonly string currentConnection;

        public VocomAccessPointList() : this(VocomAccessPointHelper.GetWlanInterface())
        {
        }

        internal VocomAccessPointList(WlanInterface wlanInterface)
        {
            // A missing interface gives an empty array, so a PC without WLAN yields no access
            // points instead of failing.
            networks = wlanInterface?.GetAvailableNetworkList() ?? new WlanAvailableNetwork[0];
            currentConnection = wlanInterface?.CurrentConnection;
        }

        /// <summary>
        /// The adapters' access points among the networks, one for each serial number.
        /// </summary>
        internal IEnumerable<VocomAccessPoint> EnumerateVocomAccessPoints(PreferredDevice preferredDevice)
        {
            // Fresh per enumeration; when networks share a serial number, only the first in scan
            // order is yielded, with its SSID and quality.
            var serialNumbers = new HashSet<int>();
            foreach (WlanAvailableNetwork network in networks)
            {
                // Add runs only after a match, so other networks never enter the set.
                if (VocomAccessPointHelper.TryGetSerialNumber(network.Ssid, preferredDevice, out int serialNumber) && serialNumbers.Add(serialNumber))
                    yield return new VocomAccessPoint(serialNumber, network.Ssid, network.SignalQuality, network.Ssid == currentConnection);
            }
        }

        public IEnumerable<int> EnumerateDeviceSerialNumbers(PreferredDevice preferredDevice) =>
            EnumerateVocomAccessPoints(preferredDevice).Select(item => item.SerialNumber);

        /// <summary>
        /// Serial numbers are unique here, so the pairs can fill a dictionary without key clashes.
        /// </summary>
        public IEnumerable<KeyValuePair<int, WlanQuality>> EnumerateDeviceWlanQualities(PreferredDevice preferredDevice) =>
            EnumerateVocomAccessPoints(preferredDevice).Select(item => new KeyValuePair<int, WlanQuality>(item.SerialNumber, VocomAccessPointHelper.ToWlanQuality(item.SignalQuality)));
    }
}
