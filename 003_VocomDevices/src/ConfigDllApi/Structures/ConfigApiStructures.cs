using System.Runtime.InteropServices;
using LorreLor.Data;
using VocomDevices.LocateDllApi.Structures;

namespace VocomDevices.ConfigDllApi.Structures
{
    /// <summary>
    /// Address of a device as the library calls take it: text and .NET AddressFamily (2 = IPv4,
    /// 23 = IPv6; an IPv6 address carries its zone, e.g. "fe80::1%5").
    /// </summary>
    public class IPAddressItem
    {
        public string Address { get; set; } = string.Empty;
        public int Family { get; set; }
    }

    /// <summary>
    /// The configuration block of GetConfiguration/SetConfiguration. Packed (Pack = 1), strings are
    /// zero-terminated ANSI in fixed buffers (the limits of LorreLor.Data.Limits plus the
    /// terminator), flags are bytes (1 = on). Native size 679 bytes, fields in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class DEVICECONFIG
    {
        public uint size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string DeviceName = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string DeviceId = string.Empty;
        /// <summary>
        /// LorreLor.Data.WlanType: 0 off, 1 infrastructure, 2 access point, 3 WiFi direct.
        /// </summary>
        public byte WlanType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string FactoryWirelessMode = string.Empty;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string WlanInfraSSID = string.Empty;
        /// <summary>
        /// LorreLor.Data.WlanAuthType: 0 WPA-PSK, 1 EAP-PEAP, 2 EAP-TLS.
        /// </summary>
        public byte WlanInfraAuthType;
        /// <summary>
        /// LorreLor.Data.WlanEncryption: 1 TKIP, 2 CCMP, 3 both.
        /// </summary>
        public byte WlanInfraEncryption;
        public byte WlanInfraRoamingThreshold;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string WlanInfraUserName = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string WlanInfraPSK = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)] public string WlanInfraUserPassword = string.Empty;
        /// <summary>
        /// Comma-separated channel numbers; room for the 37 channels of both bands (117 characters).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string WlanInfraAllowedChannels = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)] public string WlanInfraNameserverIP = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanInfraIP = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanInfraNetmask = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanInfraGateway = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)] public string WlanInfraIP6 = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)] public string WlanInfraSubPrefixLength6 = string.Empty;

        public byte WlanAPBroadcastSSID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string WlanAPSSID = string.Empty;
        public byte WlanAPEncryption;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string WlanAPPSK = string.Empty;
        public byte WlanAPChannel;
        /// <summary>
        /// 0 = no limit.
        /// </summary>
        public byte WlanAPMaxClients;
        public byte WlanAPDHCPServer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanAPOwnIP = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanAPNetmask = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanAPDHCPServerLeaseStart = string.Empty;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string WlanAPDHCPServerLeaseEnd = string.Empty;

        public DEVICECONFIG()
        {
            Init();
        }

        /// <summary>
        /// Stores the marshalled size of the block, which the library checks.
        /// </summary>
        public void Init()
        {
            size = (uint)Marshal.SizeOf(typeof(DEVICECONFIG));
        }
    }

    /// <summary>
    /// Filled by SetConfiguration: one code per configuration field, in the field order of
    /// DEVICECONFIG after size (100 = taken, another code = refused), 0 for unused entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DEVICECONFIGRESULT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] Result = new int[32];
    }

    /// <summary>
    /// Measurements and inputs. Voltages in mV, temperature in degrees Celsius, flags one byte
    /// each. Native size 4 * 4 + 4 + 5 + 1 = 26 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SF2STATUS
    {
        public uint dwKL30;
        public uint dwKL15;
        public uint OBD8;
        public uint DIGIN3;
        public int Temp;
        [MarshalAs(UnmanagedType.U1)] public bool KeyOn;
        [MarshalAs(UnmanagedType.U1)] public bool DigIn1;
        [MarshalAs(UnmanagedType.U1)] public bool DigIn2;
        [MarshalAs(UnmanagedType.U1)] public bool DigIn3;
        [MarshalAs(UnmanagedType.U1)] public bool EOL;
        /// <summary>
        /// Device.DoipStatusEnum: 0 not available, 1 detecting, 2 none, 3 variant A, 4 variant B.
        /// </summary>
        public byte uDoipState;
    }

    /// <summary>
    /// Smart cable data. Native size 1 + 5 * 32 = 161 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SF2STATIC
    {
        [MarshalAs(UnmanagedType.U1)] public bool SmartCablePresent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SmartCableSoftwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SmartCableHardwareRevision;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SmartCableSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SmartCableProductionDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string SmartCablePartNumber;
    }

    /// <summary>
    /// Firmware of the SF2 controller; a secure firmware carries the version suffix "-S" (see
    /// VocomFirmwareDefines). Native size 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SF2FIRMWARE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Sf2FwVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Sf2FpgaVersion;
    }

    /// <summary>
    /// The wireless link in use. Native size 33 + 4 + 4 = 41 bytes (the enums are 32-bit).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct WLANCONPARAMS
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string WlanSSID;
        public WlanAuthType WlanAuthType;
        public WlanEncryption WlanEncrType;
    }

    /// <summary>
    /// Signal and supply quality, 32-bit each: WlanQuality 0..5, BatteryQuality 0..5. Native size
    /// 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VBATANDWLANQSTATUS
    {
        public WlanQuality WlanQuality;
        public BatteryQuality VBatQuality;
    }

    /// <summary>
    /// GetDeviceStatus: the status record (as the locate library sends it) followed by the
    /// detailed status, each part embedded. Native size 551 + 26 + 161 + 64 + 41 + 8 = 851 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DEVICESTATUS
    {
        public MULTICAST Multicast = new MULTICAST();
        public SF2STATUS StatusInformation;
        public SF2STATIC StaticInformation;
        public SF2FIRMWARE FirmwareInformation;
        public WLANCONPARAMS WlanConnectionParams;
        public VBATANDWLANQSTATUS VbatAndWlanQStatus;
    }
}
