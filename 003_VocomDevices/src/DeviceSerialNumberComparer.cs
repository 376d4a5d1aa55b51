using System;
using System.Collections.Generic;

namespace VocomDevices
{
    /// <summary>
    /// Two Device objects stand for the same adapter when their serial numbers match (ordinal).
    /// </summary>
    public class DeviceSerialNumberComparer : IEqualityComparer<Device>
    {
        public bool Equals(Device x, Device y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.SerialNumber, y.SerialNumber, StringComparison.Ordinal);
        }

        public int GetHashCode(Device obj)
        {
            return obj?.SerialNumber?.GetHashCode() ?? 0;
        }
    }
}
