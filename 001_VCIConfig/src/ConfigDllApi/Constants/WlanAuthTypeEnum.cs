namespace VCIConfig.ConfigDllApi.Constants
{
    /// <summary>
    /// WPA_PSK is zero, so an unset value of this type means WPA_PSK.
    /// </summary>
    public enum WlanAuthTypeEnum
    {
        WPA_PSK = 0,
        EAP_PEAP = 1,
        EAP_TLS = 2
    }
}
