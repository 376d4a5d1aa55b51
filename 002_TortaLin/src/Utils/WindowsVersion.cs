namespace TortaLin.Utils
{
    /// <summary>
    /// Enumeration of Known Windows Versions
    /// </summary>
    public enum WindowsVersion
    {
        /// <summary>
        /// Values are ordered by release, so greater values mean newer versions.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Legacy (Windows 95, 98, ME, 3.1, etc...)
        /// </summary>
        Legacy = 1,

        /// <summary>
        /// Vista
        /// </summary>
        WindowsVista = 2,

        /// <summary>
        /// Windows 7
        /// </summary>
        Windows7 = 3,

        /// <summary>
        /// Windows 8
        /// </summary>
        Windows8 = 4,

        /// <summary>
        /// Windows 8.1
        /// </summary>
        Windows81 = 5,

        /// <summary>
        /// Windows 10
        /// </summary>
        Windows10 = 6
    }

}
