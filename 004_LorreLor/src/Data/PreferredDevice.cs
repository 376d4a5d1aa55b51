using LorreLor.Settings;

namespace LorreLor.Data
{
    /// <summary>
    /// The preferred adapter as stored in the registry: serial number and, once known, the SSID and
    /// key of its access point.
    /// </summary>
    public class PreferredDevice
    {
        public PreferredDevice(int serialNumber, string ssid, string psk)
        {
            SerialNumber = serialNumber;
            Ssid = ssid ?? string.Empty;
            Psk = psk ?? string.Empty;
        }

        public int SerialNumber { get; }
        public string Ssid { get; }
        public string Psk { get; }

        public bool IsSet => SerialNumber > 0;
        public bool IsEmpty => !IsSet;

        /// <summary>
        /// The access point name the adapter has out of the factory.
        /// </summary>
        public string DefaultSsid => IsSet ? Vocom2Helper.BuildDefaultVocomApSsid(SerialNumber) : string.Empty;

        private bool HasKey => !string.IsNullOrEmpty(Psk);

        /// <summary>
        /// The access point was renamed and given its own key.
        /// </summary>
        public bool IsProtectedVocomAP => IsSet && HasKey && Ssid != DefaultSsid;

        /// <summary>
        /// The adapter has an individual key that the user has not entered yet.
        /// </summary>
        public bool IsIndividualRedPskRequired => IsSet && !HasKey && Vocom2Helper.HasIndividualPsk(SerialNumber);
        public bool IsIndividualPskRequired => IsIndividualRedPskRequired;

        /// <summary>
        /// The access point keeps its factory name, with the individual key entered by the user.
        /// </summary>
        public bool IsUnprotectedVocomAPWithIndividualRedPsk => IsSet && HasKey && !IsProtectedVocomAP && Vocom2Helper.HasIndividualPsk(SerialNumber);
        public bool IsUnprotectedVocomAPWithIndividualPsk => IsUnprotectedVocomAPWithIndividualRedPsk;

        public override string ToString() => IsSet ? $"{SerialNumber} <{Ssid}>" : "none";
    }
}
