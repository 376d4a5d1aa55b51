namespace LorreLor.Data
{
    /// <summary>
    /// Stage of a running firmware update.
    /// </summary>
    public enum UpdateState
    {
        Unknown = 0,
        /// <summary>
        /// The package is being uploaded to the adapter.
        /// </summary>
        UploadPackage = 1,
        Upload = UploadPackage,
        /// <summary>
        /// The adapter installs the firmware.
        /// </summary>
        Update = 2,
        Reboot = 3,
        Error = 4
    }
}
