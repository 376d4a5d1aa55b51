namespace LorreLor.Data
{
    /// <summary>
    /// Wireless mode of an adapter; Off is zero, so an unset value means wireless off.
    /// </summary>
    public enum WlanType
    {
        Off = 0,
        Infrastructure = 1,
        AccessPoint = 2,
        WiFiDirect = 3
    }
}
