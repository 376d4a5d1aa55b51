namespace VocomDevices.ConfigDllApi.Constants
{
    /// <summary>
    /// Return codes of the configuration library; the same numbers as LorreLor.ConfigApiResult.
    /// </summary>
    public enum LibraryErrorEnum
    {
        SUCCESS = 100,
        ERROR = 101,
        UNKNOWN_ERROR = 102,
        /// <summary>
        /// GetCertificateInformation: the device holds no certificate.
        /// </summary>
        ERROR_NO_CERT = 103,
        /// <summary>
        /// RunUpdate: the update was started and reports its progress through the callback.
        /// </summary>
        UPDATE_STARTED = 200
    }
}
