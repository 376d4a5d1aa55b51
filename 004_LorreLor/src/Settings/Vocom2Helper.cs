using LorreLor.Data;

namespace LorreLor.Settings
{
    /// <summary>
    /// Rules derived from an adapter's serial number or part number.
    /// </summary>
    public static class Vocom2Helper
    {
        /// <summary>
        /// A part number names its variant by its prefix; a serial number by its first two digits,
        /// the ones of <see cref="Vocom2Static.SN_Tough_TPM"/> and <see cref="Vocom2Static.SN_Dongle_TPM"/>.
        /// </summary>
        public static Variant GetVariantBySN(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return Variant.Unknown;
            if (serialNumber.StartsWith(Vocom2Static.IR_Tough))
                return Variant.Tough;
            if (serialNumber.StartsWith(Vocom2Static.IR_Light))
                return Variant.Light;
            if (serialNumber.StartsWith(Vocom2Static.IR_Dongle_NoDoIP))
                return Variant.Dongle;
            if (serialNumber.StartsWith(Vocom2Static.IR_Dongle_DoIP))
                return Variant.DoIP;
            if (serialNumber.Length != Vocom2Static.SN_Tough_TPM.Length)
                return Variant.Unknown;
            if (serialNumber.StartsWith(Vocom2Static.SN_Tough_TPM.Substring(0, 2)))
                return Variant.Tough;
            if (serialNumber.StartsWith(Vocom2Static.SN_Dongle_TPM.Substring(0, 2)))
                return Variant.Dongle;
            if (serialNumber.StartsWith("72"))
                return Variant.Light;
            return Variant.Unknown;
        }

        public static Variant GetVariantBySN(int serialNumber) => GetVariantBySN(serialNumber.ToString());

        /// <summary>
        /// Adapters with a TPM, from the first TPM serial number of their variant on, carry an
        /// individual access point key instead of the common one.
        /// </summary>
        public static bool HasIndividualPsk(int serialNumber)
        {
            switch (GetVariantBySN(serialNumber))
            {
                case Variant.Tough:
                    return serialNumber >= int.Parse(Vocom2Static.SN_Tough_TPM);
                case Variant.Dongle:
                    return serialNumber >= int.Parse(Vocom2Static.SN_Dongle_TPM);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The light variant is wired only; an unknown variant counts as having no WLAN interface.
        /// </summary>
        public static bool HasWlanInterface(Variant variant)
        {
            switch (variant)
            {
                case Variant.Tough:
                case Variant.Dongle:
                case Variant.DoIP:
                case Variant.USBStick:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An adapter that allows only WPA2 needs its WLAN configuration adjusted while the mode in
        /// use still names another encryption (WPA, mixed or none known); the WLAN page offers
        /// only WPA2 to it. With wireless off nothing is in use.
        /// </summary>
        public static bool IsWlanConfigurationRedAdjustmentRequired(bool onlyWpa2, DeviceConfig deviceConfig)
        {
            if (!onlyWpa2)
                return false;
            switch (deviceConfig.WlanType)
            {
                case WlanType.Infrastructure:
                    return deviceConfig.WlanInfraEncryption != WlanEncryption.Wpa2;
                case WlanType.AccessPoint:
                case WlanType.WiFiDirect:
                    return deviceConfig.WlanAPEncryption != WlanEncryption.Wpa2;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The factory name of an adapter's access point.
        /// </summary>
        public static string BuildDefaultVocomApSsid(int serialNumber) => $"VOCOM2-{serialNumber}";
    }
}
