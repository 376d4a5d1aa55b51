namespace LorreLor.Data
{
    /// <summary>
    /// Authentication of an adapter in an infrastructure network. WpaPsk is zero, so an unset value
    /// means a pre-shared key, which needs no certificate (None).
    /// </summary>
    public enum WlanAuthType
    {
        WpaPsk = 0,
        WPA_PSK = WpaPsk,
        PSK = WpaPsk,
        None = WpaPsk,

        /// <summary>
        /// User name and password; the adapter checks the server against a CA certificate
        /// (a PEM/CER/CRT file).
        /// </summary>
        EapPeap = 1,
        EAP_PEAP = EapPeap,
        ENTERPRISE = EapPeap,
        Tls = EapPeap,
        EapTlsPsk = EapPeap,

        /// <summary>
        /// Client certificate (a PFX/P12 file with password) besides the CA certificate.
        /// </summary>
        EapTls = 2,
        EAP_TLS = EapTls,
        Ttls = EapTls
    }
}
