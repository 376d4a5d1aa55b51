namespace VCIConfig.ConfigDllApi.Constants
{
    /// <summary>
    /// Vbat quality levels rise from Critical_Low to Critical_High; zero is Unknown.
    /// </summary>
    public enum VbatQualityEnum
    {
        Unknown = 0,
        Critical_Low = 1,
        Low = 2,
        Normal = 3,
        High = 4,
        Critical_High = 5,
    }
}
