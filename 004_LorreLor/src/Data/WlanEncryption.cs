namespace LorreLor.Data
{
    /// <summary>
    /// Wireless encryption: WPA is TKIP, WPA2 is CCMP (AES), and WpaWpa2 allows both (1 | 2 = 3).
    /// </summary>
    public enum WlanEncryption
    {
        Unknown = 0,
        TKIP = 1,
        Wpa = TKIP,
        CCMP = 2,
        AES = CCMP,
        Wpa2 = CCMP,
        BOTH = 3,
        WpaWpa2 = BOTH
    }
}
