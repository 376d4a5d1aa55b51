namespace VCIConfig.ConfigDllApi.Constants
{
    /// <summary>
    /// BOTH equals TKIP | CCMP numerically: 1 | 2 = 3.
    /// </summary>
    public enum WlanEncryptionEnum
    {
        Unknown = 0,
        TKIP = 1,
        CCMP = 2,
        BOTH = 3,
    }
}
