/*
 * Builds status records shaped like those the locate library sends, copying strings into their
 * fixed arrays; fields not given keep their defaults, the variant is always 1, and the language
 * resources are null.
 */
using System.Text;
using VocomDevices.LocateDllApi.Structures;

namespace VocomDevices.Tests
{
    /// <summary>
    /// Builds status records the way the locate library sends them.
    /// </summary>
    static class Records
    {
        /// <summary>
        /// Null language resources, passed wherever a Device or gate needs them.
        /// </summary>
        public static readonly IDeviceLangResources NoStrings = null;

        public static MULTICAST Multicast(string serialNumber, string status = "IDLE", string connection = "USB", string name = "Vocom", byte paired = 0)
        {
            var record = new MULTICAST();
            // Serial number as ASCII bytes and name as UTF-8; a string longer than its array makes
            // the copy throw.
            Encoding.ASCII.GetBytes(serialNumber).CopyTo(record._serialNumber, 0);
            Encoding.UTF8.GetBytes(name).CopyTo(record._DeviceName, 0);
            // Status and connection are copied as characters starting at index 0, leaving the rest
            // of each array at its default.
            status.CopyTo(0, record._DeviceStatus, 0, status.Length);
            connection.CopyTo(0, record._ConnectionType, 0, connection.Length);
            record.IsPaired = paired;
            record.DeviceVariant = 1;
            return record;
        }
    }
}
