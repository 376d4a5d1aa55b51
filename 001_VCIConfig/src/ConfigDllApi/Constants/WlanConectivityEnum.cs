namespace VCIConfig.ConfigDllApi.Constants
{
    /// <summary>
    /// Wireless mode; OFF is zero, so an unset value means wireless off.
    /// </summary>
    public enum WlanConectivityEnum
    {
        /* wlan off */
        OFF = 0,

        /* infrastructure mode activated */
        INFRASTRUCTURE = 1,

        /* access point mode activated */
        ACCESSPOINTMODE = 2,

        /* wifi direct mode activated */
        WIFIDIRECT = 3
    }
}
