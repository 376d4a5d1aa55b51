namespace LorreLor.Data
{
    /// <summary>
    /// How an adapter is connected to this computer.
    /// </summary>
    public enum ConnectionType
    {
        Unknown = 0,
        None = Unknown,

        USB = 1,
        Usb = USB,
        Wired = USB,

        /// <summary>
        /// Through the adapter's own access point.
        /// </summary>
        WLANAP = 2,
        WlanAp = WLANAP,
        AccessPoint = WLANAP,

        /// <summary>
        /// Through an infrastructure network.
        /// </summary>
        WLANIF = 3,
        WlanIf = WLANIF,

        WLANDirect = 4,
        WlanDirect = WLANDirect,

        DoIP = 5,

        /// <summary>
        /// Reached by radio, the kind of link not known in detail.
        /// </summary>
        Wireless = 6
    }
}
