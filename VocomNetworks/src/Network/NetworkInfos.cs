using System.Collections.Generic;
using System.Linq;
using NativeWifi;

namespace BRIVEFEN.Network
{
    /// <summary>
    /// The values of the native DOT11_AUTH_ALGORITHM.
    /// </summary>
    public enum e_DOT11_AUTH_ALGORITHM
    {
        IEEE80211_OPEN = 1,
        IEEE80211_SHARED_KEY = 2,
        WPA = 3,
        WPA_PSK = 4,
        WPA_NONE = 5,
        RSNA = 6,
        RSNA_PSK = 7,
    }

    /// <summary>
    /// A wireless network the PC sees.
    /// </summary>
    public class NetworkData
    {
        public string NetworkSSID { get; set; }
        public e_DOT11_AUTH_ALGORITHM AuthAlgorithm { get; set; }
        /// <summary>
        /// The PC is connected to this network.
        /// </summary>
        public bool IsConnected { get; set; }

        public override string ToString() => NetworkSSID;
    }

    public interface INetwork
    {
        /// <summary>
        /// The networks all WLAN interfaces saw in their last scan; null without a WLAN interface.
        /// </summary>
        List<NetworkData> GetAllWirelessNetworks();
    }

    public class NetworkInfos : INetwork
    {
        public List<NetworkData> GetAllWirelessNetworks()
        {
            WlanInterface[] interfaces = new WlanClient().Interfaces;
            if (interfaces.Length == 0)
                return null;
            return interfaces.SelectMany(wlanInterface => wlanInterface.GetAvailableNetworkList().Select(network => new NetworkData
            {
                NetworkSSID = network.Ssid,
                AuthAlgorithm = (e_DOT11_AUTH_ALGORITHM)network.AuthAlgorithm,
                IsConnected = network.Ssid == wlanInterface.CurrentConnection,
            })).ToList();
        }
    }
}
