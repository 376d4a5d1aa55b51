namespace LorreLor.Data
{
    /// <summary>
    /// Wireless signal quality, rising from Weak to Excellent; zero is Unknown (no wireless link).
    /// The names also name the signal icons, so each value has one name.
    /// </summary>
    public enum WlanQuality
    {
        Unknown = 0,
        Weak = 1,
        Reasonable = 2,
        Good = 3,
        Excellent = 4,
        /// <summary>
        /// The quality could not be determined although there is a wireless link.
        /// </summary>
        ERROR = 5
    }
}
