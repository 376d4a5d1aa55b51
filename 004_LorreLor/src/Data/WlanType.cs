namespace LorreLor.Data
{
    /// <summary>
    /// Wireless mode of an adapter; Off is zero, so an unset value means wireless off.
    /// </summary>
    public enum WlanType
    {
        Off = 0,
        OFF = Off,
        Infrastructure = 1,
        INFRASTRUCTURE = Infrastructure,
        AccessPoint = 2,
        ACCESSPOINTMODE = AccessPoint,
        WiFiDirect = 3,
        WIFIDIRECT = WiFiDirect
    }
}
