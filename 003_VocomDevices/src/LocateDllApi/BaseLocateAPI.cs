using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VocomDevices.ConfigDllApi;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;

namespace VocomDevices.LocateDllApi
{
    /// <summary>
    /// Wraps the native locate library, which finds the adapters (USB and WLAN) and keeps the
    /// device mapping and the log levels of the adapter's software. It is loaded by path from the
    /// registry value "Locate Dll" and must be another file than the configuration library.
    /// The gate calls it under its own lock, one call at a time.
    ///
    /// Exports, all <c>int __stdcall</c>, returning LocateAPIResults (0 success, 7 buffer too small):
    /// <code>
    /// GetDeviceList(MULTICAST* records, uint32_t* count)
    ///     in: *count = room in records; out: *count = adapters found. Fills min(room, found)
    ///     records; 7 when found &gt; room (the caller retries with *count records).
    /// GetDeviceInformation(INITINFORMATION* item)    item-&gt;SectionID in (1..8), the rest out
    /// SetDeviceInformation(const INITINFORMATION* item)
    /// GetLogLevel(const char* module, char* value, uint32_t* size)
    ///     in: *size = room in value; out: *size = length + 1; 7 when it does not fit.
    /// SetLogLevel(const char* module, const char* value)
    /// </code>
    /// MULTICAST: see LocateApiStructures.cs (packed, Pack = 1). INITINFORMATION: packed,
    /// { uint32_t SectionID; char Mode[16]; char Object[32]; char Name[65]; } = 117 bytes, ANSI,
    /// zero-terminated; Mode is USB, WIRELESS or AUTO, Object NO, ANY or "SN" + serial number.
    /// Log modules: J2534, J2534-1, RP1210C, VocomConfiguration, VocomLocate, VocomService (the
    /// logging page also sets VocomConfiguratorGUI and VocomMonitor), each
    /// also as "&lt;module&gt;_StreamSize" (a byte count or INFINITE); levels are the names of
    /// VocomLoggingDefines.VocomLoggingLevelEnum.
    /// </summary>
    internal class BaseLocateAPI
    {
        /// <summary>
        /// Native layout of one device mapping entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        internal struct INITINFORMATION
        {
            public uint SectionID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Mode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Object;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)] public string Name;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int pFnGetDeviceList(IntPtr Records, ref uint Count);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int pFnGetDeviceInformation(ref INITINFORMATION Item);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int pFnSetDeviceInformation(ref INITINFORMATION Item);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int pFnGetLogLevel([MarshalAs(UnmanagedType.LPStr)] string Module, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Value, ref uint Size);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int pFnSetLogLevel([MarshalAs(UnmanagedType.LPStr)] string Module, [MarshalAs(UnmanagedType.LPStr)] string Value);

        pFnGetDeviceList dllGetDeviceList;
        pFnGetDeviceInformation dllGetDeviceInformation;
        pFnSetDeviceInformation dllSetDeviceInformation;
        pFnGetLogLevel dllGetLogLevel;
        pFnSetLogLevel dllSetLogLevel;

        IntPtr pDll = IntPtr.Zero;
        readonly IDeviceLangResources langResources;

        /// <summary>
        /// Room for this many records is offered first; a larger list is read again at its size.
        /// </summary>
        int mRecordCount = 16;

        // Times in milliseconds, read once from the registry.
        public int WLANResponseValidTime { get; } = Vocom2Registry.WLANResponseValidTime;
        public int USBResponseValidTime { get; } = Vocom2Registry.USBResponseValidTime;
        public int IdleHysteresisTime { get; } = Vocom2Registry.IdleHysteresisTime;
        public int TimeAfterReboot { get; } = Vocom2Registry.TimeAfterReboot;

        /// <summary>
        /// The clock of ValidTime and HysteresisTime, in milliseconds.
        /// </summary>
        public static long Now => DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        public BaseLocateAPI(IDeviceLangResources langResources)
        {
            this.langResources = langResources;
        }

        /// <summary>
        /// Loads the library and resolves every export; a missing file or export leaves nothing
        /// loaded. A module that is already loaded in the process (e.g. as the configuration
        /// library) is refused.
        /// </summary>
        public bool LoadDll()
        {
            string dllFile = Vocom2Registry.LocateDll;
            if (string.IsNullOrWhiteSpace(dllFile) || !File.Exists(dllFile)) { return false; }
            if (pDll != IntPtr.Zero || BaseConfigAPI.GetModuleHandle(dllFile) != IntPtr.Zero) { return false; }

            try
            {
                BaseConfigAPI.SetDllDirectory(Path.GetDirectoryName(dllFile));
                pDll = BaseConfigAPI.LoadLibrary(dllFile);
                if (pDll == IntPtr.Zero) { return false; }

                IntPtr pFn = IntPtr.Zero;
                BaseConfigAPI.GetProcAddressFromDLL(pDll, "GetDeviceInformation", ref pFn);
                dllGetDeviceInformation = (pFnGetDeviceInformation)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDeviceInformation));
                BaseConfigAPI.GetProcAddressFromDLL(pDll, "SetDeviceInformation", ref pFn);
                dllSetDeviceInformation = (pFnSetDeviceInformation)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetDeviceInformation));
                BaseConfigAPI.GetProcAddressFromDLL(pDll, "GetLogLevel", ref pFn);
                dllGetLogLevel = (pFnGetLogLevel)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetLogLevel));
                BaseConfigAPI.GetProcAddressFromDLL(pDll, "SetLogLevel", ref pFn);
                dllSetLogLevel = (pFnSetLogLevel)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetLogLevel));
                // Resolved last: UpdateDeviceList reads only once every export is there.
                BaseConfigAPI.GetProcAddressFromDLL(pDll, "GetDeviceList", ref pFn);
                dllGetDeviceList = (pFnGetDeviceList)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDeviceList));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception("Loading the locate library failed", ex, nameof(LoadDll));
                DisposeDll();
                return false;
            }
        }

        public void DisposeDll()
        {
            dllGetDeviceList = null;
            dllGetDeviceInformation = null;
            dllSetDeviceInformation = null;
            dllGetLogLevel = null;
            dllSetLogLevel = null;
            if (pDll != IntPtr.Zero)
            {
                BaseConfigAPI.FreeLibrary(pDll);
                pDll = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads the adapters the library sees and brings the list up to date. Returns true when an
        /// adapter was added or removed or its name, identifier, state, connection or pairing
        /// changed. A failed read leaves the list as it is.
        /// </summary>
        public bool UpdateDeviceList(Dictionary<string, Device> devices)
        {
            List<MULTICAST> records = ReadDeviceList();
            return records != null && UpdateDeviceList(devices, records, Now);
        }

        private List<MULTICAST> ReadDeviceList()
        {
            pFnGetDeviceList getDeviceList = dllGetDeviceList;
            if (getDeviceList == null) { return null; }

            int recordSize = Marshal.SizeOf(typeof(MULTICAST));
            // One retry at the size the library asked for.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                uint count = (uint)mRecordCount;
                IntPtr buffer = Marshal.AllocHGlobal(recordSize * mRecordCount);
                try
                {
                    MULTICAST empty = new MULTICAST();
                    for (int i = 0; i < mRecordCount; i++)
                    {
                        Marshal.StructureToPtr(empty, buffer + i * recordSize, false);
                    }

                    int result = getDeviceList(buffer, ref count);
                    if (result == (int)LocateApiResult.BufferToSmall && count > mRecordCount)
                    {
                        mRecordCount = (int)count;
                        continue;
                    }
                    if (result != (int)LocateApiResult.Ok) { return null; }

                    List<MULTICAST> records = new List<MULTICAST>();
                    for (int i = 0; i < Math.Min((int)count, mRecordCount); i++)
                    {
                        records.Add((MULTICAST)Marshal.PtrToStructure(buffer + i * recordSize, typeof(MULTICAST)));
                    }
                    return records;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return null;
        }

        /// <summary>
        /// The list rules, on records already read (now in milliseconds of the clock Now):
        /// - a new serial number adds a device; a known one is updated in place;
        /// - an adapter that reports Idle after another state keeps showing that state until it has
        ///   reported Idle for IdleHysteresisTime (HysteresisState and HysteresisTime track it), so
        ///   short idle gaps do not make it flicker;
        /// - every record makes the device valid for the response-valid time of its connection
        ///   (USB or WLAN); a device without a record is removed once that time has passed;
        /// - a reboot (see BeginReboot) moves from Instigation to Reboot when the adapter goes away
        ///   or reports BOOTING/REBOOT, and ends (Unknown) when it reports Idle or Diagnosis again.
        ///   Until then the device stays in the list, up to TimeAfterReboot after the request; then
        ///   the reboot has timed out (Timeout) and a missing device is removed.
        /// </summary>
        internal bool UpdateDeviceList(Dictionary<string, Device> devices, IEnumerable<MULTICAST> records, long now)
        {
            bool changed = false;
            HashSet<string> reported = new HashSet<string>();

            foreach (MULTICAST record in records)
            {
                string serialNumber = record.serialNumber;
                if (string.IsNullOrEmpty(serialNumber) || !reported.Add(serialNumber)) { continue; }

                if (!devices.TryGetValue(serialNumber, out Device device))
                {
                    device = new Device(serialNumber, langResources);
                    BaseConfigAPI.NativeMulticastToDevice(record, device);
                    device.HysteresisState = device.State;
                    device.HysteresisTime = now;
                    device.ValidTime = now + ResponseValidTime(device);
                    device.LastUpdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    devices.Add(serialNumber, device);
                    changed = true;
                    continue;
                }

                State shownState = device.State;
                changed |= BaseConfigAPI.NativeMulticastToDevice(record, device);
                State reportedState = device.State;

                if (reportedState == State.Idle && shownState != State.Idle && shownState != State.Unknown)
                {
                    if (device.HysteresisState != State.Idle)
                    {
                        device.HysteresisState = State.Idle;
                        device.HysteresisTime = now;
                    }
                    if (now - device.HysteresisTime < IdleHysteresisTime)
                    {
                        device.State = shownState;
                    }
                }
                else if (device.HysteresisState != reportedState)
                {
                    device.HysteresisState = reportedState;
                    device.HysteresisTime = now;
                }

                if (device.RebootState == Device.RebootTypeEnum.Instigation &&
                    (reportedState == State.Booting || reportedState == State.Unknown))
                {
                    device.RebootState = Device.RebootTypeEnum.Reboot;
                }
                else if (device.RebootState == Device.RebootTypeEnum.Reboot &&
                         (reportedState == State.Idle || reportedState == State.Diagnostic))
                {
                    device.RebootState = Device.RebootTypeEnum.Unknown;
                }

                if (device.IsReboot && now > device.ValidTime)
                {
                    device.RebootState = Device.RebootTypeEnum.Timeout;
                }
                // A running reboot keeps its deadline; otherwise the record renews the device.
                device.ValidTime = device.IsReboot
                    ? Math.Max(device.ValidTime, now + ResponseValidTime(device))
                    : now + ResponseValidTime(device);
                device.LastUpdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            List<string> missing = new List<string>();
            foreach (KeyValuePair<string, Device> entry in devices)
            {
                if (reported.Contains(entry.Key)) { continue; }

                Device device = entry.Value;
                if (device.RebootState == Device.RebootTypeEnum.Instigation)
                {
                    device.RebootState = Device.RebootTypeEnum.Reboot;
                }
                if (now > device.ValidTime)
                {
                    if (device.IsReboot)
                    {
                        device.RebootState = Device.RebootTypeEnum.Timeout;
                    }
                    missing.Add(entry.Key);
                }
            }
            foreach (string serialNumber in missing)
            {
                devices.Remove(serialNumber);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Marks a reboot request: the device is kept in the list for TimeAfterReboot from now,
        /// whether or not it answers meanwhile.
        /// </summary>
        public void BeginReboot(Device device, long now)
        {
            device.RebootState = Device.RebootTypeEnum.Instigation;
            device.ValidTime = now + TimeAfterReboot;
        }

        private long ResponseValidTime(Device device)
        {
            return device.IsUSBConnection ? USBResponseValidTime : WLANResponseValidTime;
        }

        public LocateApiResult GetDeviceInformation(InitInformationItem InfoItem)
        {
            pFnGetDeviceInformation getDeviceInformation = dllGetDeviceInformation;
            if (getDeviceInformation == null || InfoItem == null) { return LocateApiResult.Error; }

            INITINFORMATION item = new INITINFORMATION { SectionID = InfoItem.SectionID };
            LocateApiResult result = (LocateApiResult)getDeviceInformation(ref item);
            if (result == LocateApiResult.Ok)
            {
                InfoItem.Mode = item.Mode ?? string.Empty;
                InfoItem.Object = item.Object ?? string.Empty;
                InfoItem.Name = item.Name ?? string.Empty;
            }
            return result;
        }

        public LocateApiResult SetDeviceInformation(InitInformationItem InfoItem)
        {
            pFnSetDeviceInformation setDeviceInformation = dllSetDeviceInformation;
            if (setDeviceInformation == null || InfoItem == null) { return LocateApiResult.Error; }

            INITINFORMATION item = new INITINFORMATION
            {
                SectionID = InfoItem.SectionID,
                Mode = InfoItem.Mode,
                Object = InfoItem.Object,
                Name = InfoItem.Name
            };
            return (LocateApiResult)setDeviceInformation(ref item);
        }

        /// <summary>
        /// Value receives the level; a value that does not fit the buffer is read again at the
        /// length the library asks for.
        /// </summary>
        public LocateApiResult GetLogLevel(string Modul, StringBuilder Value)
        {
            pFnGetLogLevel getLogLevel = dllGetLogLevel;
            if (getLogLevel == null || Value == null) { return LocateApiResult.Error; }

            StringBuilder buffer = new StringBuilder(64);
            uint size = (uint)buffer.Capacity;
            LocateApiResult result = (LocateApiResult)getLogLevel(Modul, buffer, ref size);
            if (result == LocateApiResult.BufferToSmall && size > buffer.Capacity)
            {
                buffer = new StringBuilder((int)size);
                size = (uint)buffer.Capacity;
                result = (LocateApiResult)getLogLevel(Modul, buffer, ref size);
            }
            if (result == LocateApiResult.Ok)
            {
                Value.Clear().Append(buffer);
            }
            return result;
        }

        public LocateApiResult SetLogLevel(string Modul, string Value)
        {
            pFnSetLogLevel setLogLevel = dllSetLogLevel;
            if (setLogLevel == null) { return LocateApiResult.Error; }
            return (LocateApiResult)setLogLevel(Modul, Value ?? string.Empty);
        }
    }
}
