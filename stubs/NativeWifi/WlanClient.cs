// Stand-in for the Windows Native Wifi service (wlanapi.dll: WlanEnumInterfaces, WlanScan,
// WlanGetAvailableNetworkList, WlanSetProfile, WlanConnect, WlanDisconnect, WlanDeleteProfile)
// as the access point code uses it through a managed wrapper.
//
// The radio is one WLAN interface whose visible networks come from a text file named by the
// environment variable NATIVEWIFI_NETWORKS; without that file there is no WLAN interface.
// One network a line, "SSID;signal quality 0-100;authentication[;key]", where authentication is
// a Dot11AuthAlgorithm name and the key is the one the access point accepts (none: open network).
// Blank lines and lines starting with '#' are ignored. Profiles and the connection are kept in
// memory for the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NativeWifi
{
    /// <summary>
    /// The values of the native DOT11_AUTH_ALGORITHM.
    /// </summary>
    public enum Dot11AuthAlgorithm
    {
        IEEE80211_Open = 1,
        IEEE80211_SharedKey = 2,
        WPA = 3,
        WPA_PSK = 4,
        WPA_None = 5,
        RSNA = 6,
        RSNA_PSK = 7,
    }

    public class WlanAvailableNetwork
    {
        public string Ssid { get; internal set; }
        public int SignalQuality { get; internal set; }
        public Dot11AuthAlgorithm AuthAlgorithm { get; internal set; }
        internal string Key { get; set; }
    }

    public class WlanClient
    {
        public const string NetworksFileVariable = "NATIVEWIFI_NETWORKS";

        private static readonly Dictionary<string, WlanInterface> interfaces = new Dictionary<string, WlanInterface>();

        /// <summary>
        /// The interfaces present now: one for an existing networks file, kept with its state
        /// for as long as the variable names that file.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(NetworksFileVariable);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return new WlanInterface[0];
                path = Path.GetFullPath(path);
                lock (interfaces)
                {
                    if (!interfaces.TryGetValue(path, out WlanInterface wlanInterface))
                        interfaces[path] = wlanInterface = new WlanInterface(path);
                    return new[] { wlanInterface };
                }
            }
        }
    }

    public class WlanInterface
    {
        private readonly string networksFile;
        private readonly Dictionary<string, string> profiles = new Dictionary<string, string>();
        private List<WlanAvailableNetwork> networks;
        private string currentConnection;

        internal WlanInterface(string networksFile)
        {
            this.networksFile = networksFile;
            using (MD5 md5 = MD5.Create())
                InterfaceGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(networksFile)));
            InterfaceDescription = "WLAN stand-in (" + Path.GetFileName(networksFile) + ")";
        }

        public Guid InterfaceGuid { get; }
        public string InterfaceDescription { get; }

        /// <summary>
        /// The SSID of the connected network, or null.
        /// </summary>
        public string CurrentConnection
        {
            get { lock (profiles) { EnsureScanned(); return currentConnection; } }
        }

        /// <summary>
        /// Reads the visible networks anew. A connection to a network no longer visible is lost.
        /// </summary>
        public void Scan()
        {
            lock (profiles)
            {
                networks = ReadNetworks();
                if (currentConnection != null && networks.All(network => network.Ssid != currentConnection))
                    currentConnection = null;
            }
        }

        /// <summary>
        /// The networks of the last scan.
        /// </summary>
        public WlanAvailableNetwork[] GetAvailableNetworkList()
        {
            lock (profiles)
            {
                EnsureScanned();
                return networks.ToArray();
            }
        }

        /// <summary>
        /// Stores or replaces the profile of a network; its name is the SSID.
        /// </summary>
        public void SetProfile(string ssid, string key)
        {
            lock (profiles)
                profiles[ssid] = key ?? string.Empty;
        }

        public bool DeleteProfile(string profileName)
        {
            lock (profiles)
                return profileName != null && profiles.Remove(profileName);
        }

        /// <summary>
        /// Connects with a stored profile to its network, if the network is in range and takes
        /// the profile's key. A failed attempt leaves the interface disconnected.
        /// </summary>
        public bool Connect(string profileName)
        {
            lock (profiles)
            {
                currentConnection = null;
                if (profileName == null || !profiles.TryGetValue(profileName, out string key))
                    return false;
                WlanAvailableNetwork network = ReadNetworks().FirstOrDefault(item => item.Ssid == profileName);
                if (network == null || (network.Key.Length > 0 && network.Key != key))
                    return false;
                currentConnection = profileName;
                return true;
            }
        }

        public void Disconnect()
        {
            lock (profiles)
                currentConnection = null;
        }

        private void EnsureScanned()
        {
            if (networks == null)
                Scan();
        }

        private List<WlanAvailableNetwork> ReadNetworks()
        {
            var result = new List<WlanAvailableNetwork>();
            if (!File.Exists(networksFile))
                return result;
            foreach (string line in File.ReadAllLines(networksFile))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                string[] parts = line.Split(';');
                if (parts.Length < 3)
                    throw new FormatException($"{networksFile}: \"{line}\" is not SSID;quality;authentication[;key]");
                result.Add(new WlanAvailableNetwork
                {
                    Ssid = parts[0],
                    SignalQuality = Math.Max(0, Math.Min(100, int.Parse(parts[1].Trim()))),
                    AuthAlgorithm = (Dot11AuthAlgorithm)Enum.Parse(typeof(Dot11AuthAlgorithm), parts[2].Trim(), true),
                    Key = parts.Length > 3 ? parts[3] : string.Empty,
                });
            }
            return result;
        }
    }
}
