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
        /// The factory name of an adapter's access point.
        /// </summary>
        public static string BuildDefaultVocomApSsid(int serialNumber) => $"VOCOM2-{serialNumber}";
    }
}
