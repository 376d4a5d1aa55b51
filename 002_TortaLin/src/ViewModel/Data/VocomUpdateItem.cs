/*
 * Holds a device's serial number, variant and connection type, plus a settable counter. Items are
 * ordered by serial number only, so sorting groups them by serial.
 */
using System;
using LorreLor.Data;

namespace TortaLin.ViewModel.Data
{
    public class VocomUpdateItem : IComparable, IComparable<VocomUpdateItem>
    {
        public ConnectionType ConnectionType { get; }
        public string SerialNumber { get; }
        public Variant Variant { get; }

        public int UsbWaitIdleStateCounter { get; set; }

        public VocomUpdateItem()
        {
        }

        public VocomUpdateItem(String serialNumber, Variant variant, ConnectionType connectionType) : this()
        {
            SerialNumber = serialNumber;
            Variant = variant;
            ConnectionType = connectionType;
        }

        public int CompareTo(object obj)
        {
            // Returning 1 sorts this item after null and after objects of any other type.
            if (obj == null)
            {
                return 1;
            }

            if (!(obj is VocomUpdateItem))
            {
                return 1;
            }

            return CompareTo((VocomUpdateItem) obj);
        }

        public int CompareTo(VocomUpdateItem other)
        {
            if (other == null)
            {
                return 1;
            }

            // A null serial number counts as empty, so it sorts first. For example, "A1" compared
            // with null compares "A1" with "" and gives a positive result. The string comparison
            // is culture-sensitive.
            return (SerialNumber ?? string.Empty).CompareTo(other.SerialNumber ?? string.Empty);
        }
    }
}
