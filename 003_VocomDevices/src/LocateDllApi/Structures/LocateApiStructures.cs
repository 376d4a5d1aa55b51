/*
 * MULTICAST describes a native record of one located device. It is marshalled field by field in
 * declaration order with Pack = 1, so no padding bytes lie between fields and every fixed array is
 * inlined at its SizeConst length. The raw buffers stay public for marshalling, and read-only
 * string properties turn them into text through Utils; the IP address properties return empty
 * while the matching enable byte is 0. The constructor calls Init so the size field already holds
 * the record's marshalled byte count. InitInformationItem is a plain managed entry with a section
 * ID and three strings that Clear empties.
 */
using System;
using System.Runtime.InteropServices;

namespace VocomDevices.LocateDllApi.Structures {
    /// <summary>
    /// No CharSet is given, so the Ansi default applies and each char element occupies one byte in
    /// the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class MULTICAST {
        /// <summary>
        /// Holds Marshal.SizeOf of this class, set by Init; the count includes this field and every
        /// field below it.
        /// </summary>
        public uint size;

        /// <summary>
        /// Each array is created at its SizeConst length so the managed array matches the fixed
        /// native buffer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] _specificId = new char[20];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] _version = new char[4];

        /// <summary>
        /// The serial number is a byte buffer rather than chars, and it is read through
        /// getSerialString instead of getString.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] _serialNumber = new byte[9];

        public uint UpdateFrequency;

        public byte IPv4Enable;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] _IPv4Address = new char[16];

        public byte IPv6Enable;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public char[] _IPv6Address = new char[40];

        public uint IPv6InterfaceIndex;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        public byte[] _PairedTester = new byte[65];

        public byte IsPaired;

        public byte uKl15;
        public byte uKl30;

        public uint DateTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 65)]
        public byte[] _DeviceName = new byte[65];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] _DeviceID = new byte[30];

        public byte DeviceVariant;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _DeviceStatus = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _ConnectionType = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _WlanSignalStrength = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _PackageVersion = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _PackageData = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _VersionBootimage = new char[30];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public char[] _VersionAppimage = new char[30];

        public byte UpdateStatusBoot;
        public byte UpdateStatusApp;
        public byte CurrentImageBoot;
        public byte CurrentImageApp;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] _HardwareVersionCPU = new char[16];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] _HardwareVersionVehicle = new char[16];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] _HardwareVersionProduct = new char[16];

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public char[] _WlanMacAddress = new char[18];

        public MULTICAST() {
            Init();
        }

        public string specificId {
            get { return (Utils.getString(_specificId)); }
        }

        public string version {
            get { return (Utils.getString(_version)); }
        }

        public string serialNumber {
            get { return (Utils.getSerialString(_serialNumber)); }
        }

        public string IPv4Address {
            get {
                // Any nonzero IPv4Enable counts as enabled; 0 returns empty whatever the buffer
                // holds.
                if (IPv4Enable == 0) return (String.Empty);
                return (Utils.getString(_IPv4Address));
            }
        }

        public string IPv6Address {
            get {
                // Same rule for IPv6: a zero enable byte hides the buffer's contents.
                if (IPv6Enable == 0) return (String.Empty);
                return (Utils.getString(_IPv6Address));
            }
        }

        public string PairedTester {
            get { return (Utils.getString(_PairedTester)); }
        }

        public string DeviceName {
            get { return (Utils.getString(_DeviceName)); }
        }

        public string DeviceID {
            get { return (Utils.getString(_DeviceID)); }
        }

        public string DeviceStatus {
            get { return (Utils.getString(_DeviceStatus)); }
        }

        public string ConnectionType {
            get { return (Utils.getString(_ConnectionType)); }
        }

        public string WlanSignalStrength {
            get { return (Utils.getString(_WlanSignalStrength)); }
        }

        public string PackageVersion {
            get { return (Utils.getString(_PackageVersion)); }
        }

        public string PackageData {
            get { return (Utils.getString(_PackageData)); }
        }

        public string VersionBootimage {
            get { return (Utils.getString(_VersionBootimage)); }
        }

        public string VersionAppimage {
            get { return (Utils.getString(_VersionAppimage)); }
        }

        public string HardwareVersionCPU {
            get { return (Utils.getString(_HardwareVersionCPU)); }
        }

        public string HardwareVersionVehicle {
            get { return (Utils.getString(_HardwareVersionVehicle)); }
        }

        public string HardwareVersionProduct {
            get { return (Utils.getString(_HardwareVersionProduct)); }
        }

        public string WlanMacAddress {
            get { return (Utils.getString(_WlanMacAddress)); }
        }

        /// <summary>
        /// Recomputes only size; the other fields keep their values, so calling it again does not
        /// reset the record.
        /// </summary>
        public void Init() {
            size = (uint)Marshal.SizeOf(typeof(MULTICAST));
        }
    }

    public class InitInformationItem {
        public uint SectionID { get; set; }
        /// <summary>
        /// The strings start empty rather than null.
        /// </summary>
        public string Mode { get; set; } = string.Empty;
        public string Object { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// SectionID is left as it is; only the three strings are emptied.
        /// </summary>
        public void Clear() {
            this.Mode = string.Empty;
            this.Object = string.Empty;
            this.Name = string.Empty;
        }
    }
}
