using System;

namespace VocomDevices.LocateDllApi.Constants
{
    public static class VocomDefines
    {
        /// <summary>
        /// Device mapping objects name one adapter as this prefix followed by its serial number.
        /// </summary>
        public const string SerialNumberPrefix = "SN";

        /// <summary>
        /// True for a listed adapter; false for null and for the gate's unknown device, which has
        /// no serial number.
        /// </summary>
        public static bool IsDevice(Device device)
        {
            return device != null && !string.IsNullOrEmpty(device.SerialNumber);
        }

        /// <summary>
        /// Brings a serial number into the form the device mapping uses: blanks dropped, one
        /// upper-case "SN" prefix. "7160001", "sn7160001" and " SN7160001 " all give "SN7160001";
        /// null or blank gives an empty string.
        /// </summary>
        public static string NormalizeSerialNumber(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber)) return string.Empty;
            string number = serialNumber.Trim();
            if (number.StartsWith(SerialNumberPrefix, StringComparison.OrdinalIgnoreCase))
            {
                number = number.Substring(SerialNumberPrefix.Length).Trim();
            }
            return SerialNumberPrefix + number;
        }
    }
}
