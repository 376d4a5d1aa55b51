namespace LorreLor
{
    /// <summary>
    /// Result of a call into the adapter's configuration library, or of the device gate around it.
    /// 100..199 are the library's own codes (100 is success), 200 means a started update still
    /// runs, 400..599 come from the gate, 600..699 from the configurator's file handling.
    /// Every error value has one name only, because its name is shown as "ResultStatus{name}".
    /// </summary>
    public enum ConfigApiResult
    {
        /// <summary>
        /// The gate could not address the device: no address for the serial number, no item or,
        /// for configuration and update calls, no configuration library.
        /// </summary>
        INVALID_DEVICE_ID = -100,

        Success = 100,
        SUCCESS = Success,
        Ok = Success,
        Passed = Success,
        Successful = Success,
        General_Error = 101,
        UnknownError = 102,
        /// <summary>
        /// The device holds no certificate.
        /// </summary>
        CERTIFICATE_NOT_INSTALLED = 103,
        CERT_DATA_NOT_READABLE = 104,
        CERT_INPUT_PARAMETER_INVALID = 105,
        CERT_STORE_NOT_INITIALIZED = 106,
        /// <summary>
        /// A configuration value was refused.
        /// </summary>
        InvalidValue = 107,

        /// <summary>
        /// An update was started, or is still running.
        /// </summary>
        InProgress = 200,

        /// <summary>
        /// The configuration library is not loaded.
        /// </summary>
        ConfigApiNotLoaded = 400,
        /// <summary>
        /// The device left the device list before its reboot was requested.
        /// </summary>
        DeviceNotFound = 501,
        /// <summary>
        /// The device did not come back after a reboot in time.
        /// </summary>
        RebootFailed = 502,

        FileAccessError = 601,
        DiskFullError = 602,
        MaxRetryError = 603
    }
}
