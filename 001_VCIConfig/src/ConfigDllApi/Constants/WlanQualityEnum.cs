namespace VCIConfig.ConfigDllApi.Constants
{
    /// <summary>
    /// Wireless signal quality rises from Weak to Excellent; zero is Unknown.
    /// </summary>
    public enum WlanQualityEnum
    {
        Unknown = 0,
        Weak = 1,
        Reasonable = 2,
        Good = 3,
        Excellent = 4
    }
}
