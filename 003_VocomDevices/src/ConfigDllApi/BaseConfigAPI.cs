/*
 * Drives a network device through a native configuration library loaded at run time. Each public
 * call becomes one export call that receives the device's address family, its address text and
 * port 80. LoadDll binds the exports to delegate fields under dllLock. CallLibrary admits a call
 * only while DllLoaded is set and counts it in miCallers, so DisposeDll, or a reload in LoadDll,
 * can free the module only once that count is back to zero. Results are copied from packed native
 * blocks into the caller's DeviceConfig or Device objects, and SetConfiguration sends back the
 * block saved by an earlier successful GetConfiguration. Firmware updates share one UpdateItem,
 * whose progress GetUpdateProgress reads by serial number.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LorreLor.Data;
using LorreLor.Settings;
using VocomDevices.LocateDllApi.Structures;
using VocomDevices.MarshalUtils;

namespace VocomDevices.ConfigDllApi
{
    /// <summary>
    /// Wraps the native configuration library. It resolves every export once, forwards each call
    /// with the device address and a fixed port, and counts the calls in progress so the library is
    /// freed only after they finish.
    ///
    /// The library is loaded by path from the registry value "Config Dll" (kernel32 LoadLibrary /
    /// GetProcAddress). Its 17 exports are <c>int __stdcall</c> and start with
    /// <c>(int family /*2 IPv4, 23 IPv6*/, const char* ip /*IPv6 with "%zone"*/, uint16_t port /*80*/</c>;
    /// they return LibraryErrorEnum codes (100 success, 101 error, 102 unknown error, 103 no
    /// certificate, 200 update started):
    /// <code>
    /// GetConfiguration(..., DEVICECONFIG* config)                     fills the block
    /// SetConfiguration(..., DEVICECONFIG* config, DEVICECONFIGRESULT* result, int resultCount /*32*/)
    /// GetStatus(..., MULTICAST* record)
    /// GetDeviceStatus(..., DEVICESTATUS* status)
    /// RunUpdate(..., const char* file, bool (__stdcall *callback)(const char* text))
    ///     returns 200 at once and reports "STATE;PERCENT" through the callback (see UpdateItem)
    /// Reboot(...)   SetFactoryDefaults(...)   ClearErrorMemory(...)
    /// PairDevice(..., const char* hostNameHex)   upper-case hex of the UTF-8 host name; "" unpairs
    /// SetCertificate(..., const char* file, const char* password)
    /// GetCertificateInformation(..., char* text /*room for 2024 + 1*/, uint32_t* size /*out: length*/)
    ///     100, or 103 when the device holds no certificate
    /// GetTraces / GetServiceData / GetErrorMemory(..., const char* fileName)   the library writes
    ///     that file; error memory lines: 26-character time stamp, blank, decimal code, text
    /// SetCountryCode(..., const char* code)
    /// GetCountryCode(..., char* code, uint32_t size /*100*/)
    /// SelfTest(..., const char* testType /*""*/, const char* fileName)   writes the test log there
    /// ComTest(..., const char* bus /*CAN, J1708, DOIP*/, int channel, uint32_t baudrate /*0 auto*/,
    ///     uint32_t* detected)   optional: 100 when the vehicle answers on that line; detected is the
    ///     baud rate found, for DOIP the Ethernet detection (Device.DoipStatusEnum)
    /// </code>
    /// Structures (ConfigApiStructures.cs, LocateApiStructures.cs) are packed (Pack = 1), strings
    /// ANSI and zero-terminated in fixed buffers, bools one byte, enums 32-bit: MULTICAST 551,
    /// DEVICECONFIG 679, DEVICECONFIGRESULT 128 (int[32]), DEVICESTATUS 851 bytes (MULTICAST 551,
    /// SF2STATUS 26, SF2STATIC 161, SF2FIRMWARE 64, WLANCONPARAMS 41, VBATANDWLANQSTATUS 8).
    /// MULTICAST and DEVICECONFIG begin with their own size (uint32), which the caller sets.
    /// </summary>
    internal class BaseConfigAPI : IDisposable
    {
        /// <summary>
        /// Full path LoadDll built from the registry value on its last run; it is set before the
        /// file is checked, so it holds the path even when the load then fails.
        /// </summary>
        string dllFile = null;
        /// <summary>
        /// Guards DllLoaded, miCallers, pDll, every delegate field and mDeviceConfig. Monitor.Wait
        /// in LoadDll releases this same monitor while it polls miCallers.
        /// </summary>
        object dllLock = new object();
        /// <summary>
        /// Module handle returned by LoadLibrary, or zero when nothing is loaded. LoadDll compares
        /// it with GetModuleHandle to tell a library this object loaded from one loaded elsewhere
        /// in the process.
        /// </summary>
        internal IntPtr pDll = IntPtr.Zero;
        /// <summary>
        /// CallLibrary admits new calls only while this is true; DisposeDll and the reload path in
        /// LoadDll both clear it before they wait for running calls.
        /// </summary>
        bool DllLoaded = false;
        /// <summary>
        /// LoadDll sets this to true at its start and clears it only when the library is found
        /// already loaded or loads completely, so it reflects the last attempt.
        /// </summary>
        internal bool DllLoadFailed { get; set; }
        /// <summary>
        /// Every export receives this port. The lambdas in the wrappers get it through their own
        /// mPort parameter, which hides this constant inside them.
        /// </summary>
        const ushort mPort = 80;

        //For Set Configuration
        Structures.DEVICECONFIG mDeviceConfig;     //Used in SetConfiguration only

        /// <summary>
        /// These kernel32 entry points load the library by path, look up its exports, free it and
        /// find a module that is already loaded; their string arguments are marshaled as ANSI.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string dllToLoad);

        /// <summary>
        /// SetLastError lets GetProcAddressFromDLL read the Win32 error code with
        /// Marshal.GetLastWin32Error when a lookup fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPStr)]string dllToLoad);

        /// <summary>
        /// Adds the library's folder to the DLL search path, so LoadLibrary can resolve libraries
        /// it depends on that sit in the same folder.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetDllDirectory(string dllDir);



        /// <summary>
        /// Each delegate mirrors one stdcall export: a 32-bit family, the address as an ANSI
        /// zero-terminated string taken from a StringBuilder, a 16-bit port, and then the export's
        /// own arguments. A stdcall callee pops its own arguments, so any mismatch in count or
        /// width would misalign the stack.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnClearErrorMemory([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port);

        /// <summary>
        /// The library writes the certificate text into the StringBuilder's buffer. NameSize is an
        /// out parameter, so only the value the library writes comes back; the managed side passes
        /// no value in.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetCertificateInformation([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Name, [MarshalAs(UnmanagedType.U4)] out uint NameSize);

        /// <summary>
        /// The configuration goes as a raw pointer to a buffer that the wrapper fills and reads
        /// back with Marshal, not as a marshaled struct.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetConfiguration([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, IntPtr DeviceConfig);

        /// <summary>
        /// Size is passed by value to tell the library how large the buffer is; GetCountryCode
        /// passes 100. The code comes back in the StringBuilder's buffer.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetCountryCode([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder CountryCode, [MarshalAs(UnmanagedType.U4)] uint Size);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetDeviceStatus([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, IntPtr DeviceStatus);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetErrorMemory([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetServiceData([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetStatus([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, IntPtr DeviceMulticast);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnGetTraces([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnPairDevice([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder HostName);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnReboot([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port);

        /// <summary>
        /// Callback is a raw function pointer. The delegate behind it must stay reachable on the
        /// managed side for as long as the library reports through it.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnRunUpdate([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder File, IntPtr Callback);

        /// <summary>
        /// TestType comes before FileName; SelfTest passes an empty test type first and the
        /// caller's file name second.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnSelfTest([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder TestType, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnSetCertificate([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Password);

        /// <summary>
        /// Size is the number of ints in ResultBuffer, which SetConfiguration takes from the result
        /// block's Result array.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnSetConfiguration([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, IntPtr DeviceConfig, IntPtr ResultBuffer, [MarshalAs(UnmanagedType.I4)] int Size);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnSetCountryCode([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder CountryCode);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnSetFactoryDefaults([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port);

        /// <summary>
        /// LoadDll fills these fields and DisposeDll clears them, both under dllLock. Each wrapper
        /// hands its field to CallLibrary, which refuses the call while that field is null.
        /// </summary>
        pFnGetConfiguration dllGetConfiguration;
        pFnSetConfiguration dllSetConfiguration;
        pFnGetStatus dllGetStatus;
        pFnGetDeviceStatus dllGetDeviceStatus;
        pFnReboot dllReboot;
        pFnRunUpdate dllRunUpdate;
        pFnPairDevice dllPairDevice;
        pFnSetFactoryDefaults dllSetFactoryDefaults;
        pFnSetCertificate dllSetCertificate;
        pFnGetCertificateInformation dllGetCertificateInformation;
        pFnGetTraces dllGetTraces;
        pFnGetServiceData dllGetServiceData;
        pFnGetErrorMemory dllGetErrorMemory;
        pFnClearErrorMemory dllClearErrorMemory;
        pFnSetCountryCode dllSetCountryCode;
        pFnGetCountryCode dllGetCountryCode;
        pFnSelfTest dllSelfTest;

        /// <summary>
        /// ComTest is resolved apart from the other exports because the library may not provide it;
        /// Detected is output only.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)] [return: MarshalAs(UnmanagedType.I4)]
        delegate int pFnComTest([MarshalAs(UnmanagedType.I4)] int Family, [MarshalAs(UnmanagedType.LPStr)] StringBuilder IPAddress, [MarshalAs(UnmanagedType.U2)] ushort Port, [MarshalAs(UnmanagedType.LPStr)] StringBuilder Bus, [MarshalAs(UnmanagedType.I4)] int Channel, [MarshalAs(UnmanagedType.U4)] uint Baudrate, [MarshalAs(UnmanagedType.U4)] out uint Detected);
        /// <summary>
        /// Stays null when the export is absent, and ComTest then returns the error code from
        /// CallLibrary.
        /// </summary>
        pFnComTest dllComTest;

        /// <summary>
        /// Number of export calls in progress, changed only by CallLibrary under dllLock. LoadDll
        /// polls it, and DisposeDll waits on dllUnloadable, which is set exactly when this count is
        /// zero.
        /// </summary>
        int miCallers = 0;
        /// <summary>
        /// Set while no call is in progress. It starts set, so DisposeDll returns at once when no
        /// call was ever made.
        /// </summary>
        readonly ManualResetEventSlim dllUnloadable = new ManualResetEventSlim(true);

        /// <summary>
        /// The one update tracker shared by every RunUpdate; it is created on the first update and
        /// released only by Dispose.
        /// </summary>
        Structures.UpdateItem mupdateDevice = null;
        object updateDeviceLock = new object(); //Locks access to the instance  of the update device

        /// <summary>
        /// Once Dispose sets this, LoadDll returns false instead of loading the library again.
        /// </summary>
        bool Disposed = false;
        /// <summary>
        /// Frees the library first, waiting for calls in progress, and only then releases the
        /// update tracker. The library holds a pointer to the tracker's callback, so it is gone
        /// before the tracker is torn down.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
            DisposeDll();

            //The DLL has to be deloaded 
            lock (updateDeviceLock)
            { 
                // Release runs under updateDeviceLock, so GetUpdateProgress never reads a tracker
                // while it is being released; once the field is null, GetUpdateProgress returns 0.
                if (mupdateDevice != null)
                {
                    mupdateDevice.Release();
                }
                mupdateDevice = null;
            }
        }

        /// <summary>
        /// Free the native configuration library
        /// </summary>
        public void DisposeDll()
        {
            // Cleared under the lock before waiting, so CallLibrary refuses new calls while the
            // ones in progress, which have all been counted by then, finish. The delegates are
            // nulled and the module freed only after the count reaches zero.
            lock (dllLock) { DllLoaded = false; }
            // Blocks with no timeout until the last counted call leaves CallLibrary and sets the
            // event.
            dllUnloadable.Wait(); //Wait until all clients have been finished

            //All clients have loss the reference
            //=======================
            //get the lock
            //=======================
            lock (dllLock)
            {
                // With the delegates nulled, CallLibrary's null check also refuses every wrapper,
                // and no delegate is left pointing into the freed module.
                dllSetConfiguration = null;
                dllGetConfiguration = null;
                dllGetStatus = null;
                dllGetDeviceStatus = null;
                dllRunUpdate = null;
                dllReboot = null;
                dllPairDevice = null;
                dllSetFactoryDefaults = null;
                dllSetCertificate = null;
                dllGetCertificateInformation = null;
                dllGetTraces = null;
                dllGetServiceData = null;
                dllGetErrorMemory = null;
                dllClearErrorMemory = null;
                dllSetCountryCode = null;
                dllGetCountryCode = null;
                dllSelfTest = null;
                dllComTest = null;

                // pDll is set to zero after freeing, so a second DisposeDll does not free the same
                // handle again.
                if (pDll != IntPtr.Zero)
                {
                    FreeLibrary(pDll);
                    pDll = IntPtr.Zero;
                }
            }
            //=======================
            //Release the lock
            //=======================
        }

        /// <summary>
        /// Resolves one required export, or throws with the export's name and the Win32 error code.
        /// LoadDll catches that exception and then unloads everything through DisposeDll.
        /// </summary>
        internal static void GetProcAddressFromDLL(IntPtr pDll, string procName, ref IntPtr pFn)
        {
            pFn = GetProcAddress(pDll, procName);
            if (pFn == IntPtr.Zero)
            {
                throw new Exception(string.Concat("Could not get ProcAddress for '", procName, "'.\nWin32 Errorcode:", Marshal.GetLastWin32Error().ToString()));
            }
        }
        /// <summary>
        /// Returns true only when the library at the registry path is loaded with every required
        /// export bound. If this object already loaded the same module, it returns true without
        /// reloading. With no path, a missing file, or the module loaded elsewhere in the process,
        /// it returns false and keeps the earlier state. Otherwise it frees the earlier library,
        /// loads the new one and binds its exports. A missing required export throws; after the
        /// catch, DisposeDll clears the delegates and frees the new module.
        /// </summary>
        public bool LoadDll()
        {
            IntPtr pFn = IntPtr.Zero;

            try
            {
                lock (dllLock)
                {
                    // Assumed failed until one of the two success paths clears it.
                    DllLoadFailed = true;
                    if (Disposed)
                    {
                        return false;
                    }
                    string tmpDllFile = Vocom2Registry.ConfigDll;
                    // This early return, and the ones below up to the freeing of an earlier
                    // library, happen inside the lock and skip DisposeDll. Any library and
                    // delegates loaded before stay as they were.
                    if (string.IsNullOrWhiteSpace(tmpDllFile))
                    {//we can't load the Dll if we don't have a path
                        return false;
                    }
                    // The path is split so the folder goes to SetDllDirectory, while the
                    // recombined path goes to GetModuleHandle, File.Exists and LoadLibrary.
                    string dllDir = Path.GetDirectoryName(tmpDllFile);
                    dllFile = Path.Combine(dllDir, Path.GetFileName(tmpDllFile));


                    // GetModuleHandle finds a module among those already loaded in the process; it
                    // neither loads the module nor raises its reference count.
                    IntPtr tmppDll = GetModuleHandle(dllFile);

                    // A handle equal to pDll means this object already loaded this path, so the
                    // delegates and DllLoaded stay as they are. For example, a second LoadDll with
                    // an unchanged registry value returns here.
                    if ((tmppDll != IntPtr.Zero) && (tmppDll == pDll))
                    {
                        DllLoadFailed = false;
                        //It was already loaded, do not reload
                        return true;
                    }

                    if (!File.Exists(dllFile))
                    {
                        return false;
                    }
                    // A non-zero handle that differs from pDll means another part of the process
                    // loaded this file; that module is left alone and the load reports failure.
                    if ((tmppDll != IntPtr.Zero) && (tmppDll != pDll))
                    {
                        return false;
                    }


                    // A library that was loaded earlier from a different path is freed before the
                    // new one is loaded: new calls are refused at once, and the ones in progress
                    // finish first (Monitor.Wait gives dllLock up meanwhile).
                    DllLoaded = false;
                    // Nothing pulses dllLock, so each Wait ends on its 10 ms timeout and the count
                    // is checked again; meanwhile the finally block in CallLibrary can take the
                    // lock to decrement it.
                    while (miCallers > 0) { Monitor.Wait(dllLock, 10); }
                    // The old module is freed, but pDll keeps the stale handle until LoadLibrary
                    // overwrites it below.
                    if (pDll != IntPtr.Zero)
                    {
                        FreeLibrary(pDll);
                    }
                    SetDllDirectory(dllDir);
                    pDll = LoadLibrary(dllFile);
                    // On failure pDll becomes zero and the old delegates stay assigned, but
                    // DllLoaded stays false, so CallLibrary refuses every call.
                    if (pDll == IntPtr.Zero)
                    {
                        return false;
                    }

                    // Each required export goes through GetProcAddressFromDLL, which throws at the
                    // first one missing; delegates bound before that point stay set until
                    // DisposeDll clears them on the failure path.
                    GetProcAddressFromDLL(pDll, "SetConfiguration", ref pFn);
                    dllSetConfiguration = (pFnSetConfiguration)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetConfiguration));

                    GetProcAddressFromDLL(pDll, "GetConfiguration", ref pFn);
                    dllGetConfiguration = (pFnGetConfiguration)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetConfiguration));


                    GetProcAddressFromDLL(pDll, "GetStatus", ref pFn);
                    dllGetStatus = (pFnGetStatus)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetStatus));

                    GetProcAddressFromDLL(pDll, "GetDeviceStatus", ref pFn);
                    dllGetDeviceStatus = (pFnGetDeviceStatus)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetDeviceStatus));

                    GetProcAddressFromDLL(pDll, "RunUpdate", ref pFn);
                    dllRunUpdate = (pFnRunUpdate)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnRunUpdate));

                    GetProcAddressFromDLL(pDll, "Reboot", ref pFn);
                    dllReboot = (pFnReboot)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnReboot));

                    GetProcAddressFromDLL(pDll, "PairDevice", ref pFn);
                    dllPairDevice = (pFnPairDevice)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnPairDevice));

                    GetProcAddressFromDLL(pDll, "SetFactoryDefaults", ref pFn);
                    dllSetFactoryDefaults = (pFnSetFactoryDefaults)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetFactoryDefaults));

                    GetProcAddressFromDLL(pDll, "SetCertificate", ref pFn);
                    dllSetCertificate = (pFnSetCertificate)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetCertificate));

                    GetProcAddressFromDLL(pDll, "GetCertificateInformation", ref pFn);
                    dllGetCertificateInformation = (pFnGetCertificateInformation)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetCertificateInformation));

                    GetProcAddressFromDLL(pDll, "GetTraces", ref pFn);
                    dllGetTraces = (pFnGetTraces)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetTraces));

                    GetProcAddressFromDLL(pDll, "GetServiceData", ref pFn);
                    dllGetServiceData = (pFnGetServiceData)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetServiceData));

                    GetProcAddressFromDLL(pDll, "GetErrorMemory", ref pFn);
                    dllGetErrorMemory = (pFnGetErrorMemory)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetErrorMemory));

                    GetProcAddressFromDLL(pDll, "ClearErrorMemory", ref pFn);
                    dllClearErrorMemory = (pFnClearErrorMemory)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnClearErrorMemory));

                    GetProcAddressFromDLL(pDll, "SetCountryCode", ref pFn);
                    dllSetCountryCode = (pFnSetCountryCode)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSetCountryCode));

                    GetProcAddressFromDLL(pDll, "GetCountryCode", ref pFn);
                    dllGetCountryCode = (pFnGetCountryCode)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnGetCountryCode));

                    GetProcAddressFromDLL(pDll, "SelfTest", ref pFn);
                    dllSelfTest = (pFnSelfTest)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnSelfTest));

                    // Optional: without it the connection test fails and the rest works.
                    pFn = GetProcAddress(pDll, "ComTest");
                    // Unlike the required exports above, a zero address here leaves dllComTest
                    // null instead of throwing.
                    dllComTest = pFn == IntPtr.Zero ? null : (pFnComTest)Marshal.GetDelegateForFunctionPointer(pFn, typeof(pFnComTest));

                    // DllLoaded becomes true only here, after every delegate is in place, so
                    // CallLibrary never admits a call against a partly bound library.
                    if (dllGetConfiguration != null)
                    {
                        DllLoadFailed = false;
                        DllLoaded = true;
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // Reached after any exception in the block above, including one from the path
            // functions before the old library was touched, or when GetConfiguration was not
            // bound. In both cases whatever is loaded gets unloaded, once the calls in progress
            // have finished.
            DisposeDll();

            return false;
        }

        /// <summary>
        /// Reads the device's configuration into Config. Only on success is Config changed and the
        /// native block saved in mDeviceConfig for a later SetConfiguration. That saved block is
        /// one per object, not one per address, so it belongs to whichever device was read last.
        /// </summary>
        public int GetConfiguration(Structures.IPAddressItem IPAddress, DeviceConfig Config)
        {
            if (Config == null) { return (int)Constants.LibraryErrorEnum.ERROR; }

            Structures.DEVICECONFIG nativConfig = new Structures.DEVICECONFIG();

            return CallLibrary(IPAddress, dllGetConfiguration, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                int iRetCode = (int)Constants.LibraryErrorEnum.UNKNOWN_ERROR;

                // The wrapper is built from the block, passed wherever an IntPtr is expected, and
                // disposed when the using ends.
                using (var Buffer = new IntPtrWrapper(nativConfig))
                {
                    // StructureToPtr with fDeleteOld set to false copies the managed block into
                    // the buffer without freeing anything the memory held before.
                    Marshal.StructureToPtr(nativConfig, Buffer, false);

                    iRetCode = dllGetConfiguration(Family, IPAddressString, mPort, Buffer);

                    if (iRetCode == (int)Constants.LibraryErrorEnum.SUCCESS)
                    {
                        // The block is read back only on success, so a failed call leaves both
                        // Config and the saved block untouched.
                        nativConfig = (Structures.DEVICECONFIG)Marshal.PtrToStructure(Buffer, typeof(Structures.DEVICECONFIG));

                        NativConfigurationToConfiguration(nativConfig, Config);

                        // Saved under dllLock because SetConfiguration reads it under the same
                        // lock, possibly from another thread.
                        lock (dllLock)
                        {
                            mDeviceConfig = nativConfig; //Save the configuration --> we need the data for setconfiguration call
                        }

                    }
                }
                return iRetCode;
            }
            );
        }

        /// <summary>
        /// Sends the block saved by the last successful GetConfiguration, with the caller's values
        /// laid over it, so native fields that Config does not carry keep what the device reported.
        /// GetConfiguration must run first. Any exception while preparing the block is swallowed by
        /// CallLibrary and reported as the error code.
        /// </summary>
        public int SetConfiguration(Structures.IPAddressItem IPAddress, DeviceConfig Config)
        {
            if (Config == null) { return (int)Constants.LibraryErrorEnum.ERROR; }

            Structures.DEVICECONFIG nativConfig = new Structures.DEVICECONFIG();
            Structures.DEVICECONFIGRESULT nativConfigResult = new Structures.DEVICECONFIGRESULT();

            return CallLibrary(IPAddress, dllSetConfiguration, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                int iRetCode;

                using (var Buffer = new IntPtrWrapper(nativConfig))
                using (var ResultBuffer = new IntPtrWrapper(nativConfigResult))
                {

                    // The saved block is taken under dllLock, and Init is applied to it before the
                    // caller's values are copied over.
                    lock (dllLock)
                    {
                        nativConfig = mDeviceConfig; //Get the full configuration
                        nativConfig.Init();
                    }

                    //Set the high level defined Items
                    ConfigurationToNativConfiguration(Config, nativConfig);

                    // The result block is written into its buffer as well, so the library starts
                    // from the block's initial contents.
                    Marshal.StructureToPtr(nativConfigResult, ResultBuffer, false);
                    Marshal.StructureToPtr(nativConfig, Buffer, false);

                    iRetCode = dllSetConfiguration(Family, IPAddressString, mPort, Buffer, ResultBuffer, nativConfigResult.Result.Length);

                    // The configuration is read back only on success; the result block is read
                    // back whatever code is returned.
                    if (iRetCode == (int)Constants.LibraryErrorEnum.SUCCESS)
                    {
                        nativConfig = (Structures.DEVICECONFIG)Marshal.PtrToStructure(Buffer, typeof(Structures.DEVICECONFIG));
                    }
                    nativConfigResult = (Structures.DEVICECONFIGRESULT)Marshal.PtrToStructure(ResultBuffer, typeof(Structures.DEVICECONFIGRESULT));
                    return iRetCode;
                }
            }
            );
        }

        /// <summary>
        /// Asks the device for its locate record and returns the library's code unchanged; the
        /// record is read back whatever the code.
        /// </summary>
        public int GetStatus(Structures.IPAddressItem IPAddress)
        {
            MULTICAST nativConfig = new MULTICAST();

            return CallLibrary(IPAddress, dllGetStatus, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                int iRetCode;

                using (var Buffer = new IntPtrWrapper(nativConfig))
                {
                    Marshal.StructureToPtr(nativConfig, Buffer, false);

                    iRetCode = dllGetStatus(Family, IPAddressString, mPort, Buffer);

                    nativConfig = (MULTICAST)Marshal.PtrToStructure(Buffer, typeof(MULTICAST));
                }
                return iRetCode;
            }
            );
        }


        /// <summary>
        /// Fills presentDevice from the full status block, but only on success. With
        /// updateMulticast false, the fields taken from the locate record stay as they were and
        /// only the other sub-blocks are copied.
        /// </summary>
        public int GetDeviceStatus(Structures.IPAddressItem IPAddress, Device presentDevice, bool updateMulticast)
        {
            // A null device is rejected before the library is touched.
            if (presentDevice == null) { return (int)Constants.LibraryErrorEnum.ERROR; }

            Structures.DEVICESTATUS nativConfig = new Structures.DEVICESTATUS();

            return CallLibrary(IPAddress, dllGetDeviceStatus, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                int iRetCode;

                using (var Buffer = new IntPtrWrapper(nativConfig))
                {
                    Marshal.StructureToPtr(nativConfig, Buffer, false);

                    iRetCode = dllGetDeviceStatus(Family, IPAddressString, mPort, Buffer);
                    if (iRetCode == (int)Constants.LibraryErrorEnum.SUCCESS)
                    {
                        nativConfig = (Structures.DEVICESTATUS)Marshal.PtrToStructure(Buffer, typeof(Structures.DEVICESTATUS));
                        NativeDeviceStatusToDevice(nativConfig, presentDevice, updateMulticast);
                    }
                    return iRetCode;
                }
            }
            );
        }

        public int Reboot(Structures.IPAddressItem IPAddress)
        {
            // Forwards the call with no arguments beyond address and port and returns the
            // library's code as it is.
            return CallLibrary(IPAddress, dllReboot, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                return dllReboot(Family, IPAddressString, mPort);
            }
            );
        }

        /// <summary>
        /// Starts an update from the package file and ties the shared tracker to SerialNumber, so
        /// GetUpdateProgress can later find it by that number. There is only one tracker: a second
        /// update reattaches it, after which a query for the first serial number returns the error
        /// code.
        /// </summary>
        public int RunUpdate(Structures.IPAddressItem IPAddress, string Package, string SerialNumber)
        {
            if (String.IsNullOrEmpty(Package)) { return (int)Constants.LibraryErrorEnum.ERROR; }
            if (string.IsNullOrEmpty(SerialNumber)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllRunUpdate, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                int iRetCode;

                var fileBuilder = new StringBuilder(Package);

                // The tracker is prepared and the export called under updateDeviceLock, so
                // GetUpdateProgress and Dispose never see it half attached.
                lock (updateDeviceLock)
                {
                    if (mupdateDevice == null)
                    {
                        mupdateDevice = new Structures.UpdateItem();
                    }
                    mupdateDevice.Attach(SerialNumber);

                    // The pointer comes from the tracker's delegate, and mupdateDevice keeps the
                    // tracker referenced until Dispose.
                    IntPtr ptrCallback = Marshal.GetFunctionPointerForDelegate(mupdateDevice.mUpdateCallback);

                    iRetCode = dllRunUpdate(Family, IPAddressString, mPort, fileBuilder, ptrCallback);
                }

                return iRetCode;
            }
            );
        }

        /// <summary>
        /// Pairs the device with HostName, which is sent as upper-case hex of its UTF-8 bytes. For
        /// example, PC1 gives bytes 50 43 31 and so 504331, and é gives C3 A9 and so C3A9. An empty
        /// name is rejected here; unpairing goes through UnpairDevice.
        /// </summary>
        public int PairDevice(Structures.IPAddressItem IPAddress, string HostName)
        {
            if (String.IsNullOrEmpty(HostName)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllPairDevice, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var stringHex = new StringBuilder();

                byte[] ba = Encoding.UTF8.GetBytes(HostName);
                // X2 gives two upper-case hex digits per byte, so the text is always twice as long
                // as the byte count.
                for (int i = 0; i < ba.Length; i++)
                    stringHex.Append(ba[i].ToString("X2"));

                return dllPairDevice(Family, IPAddressString, mPort, stringHex);
            }
            );
        }

        /// <summary>
        /// Pairing with an empty host name releases the device from its tester.
        /// </summary>
        public int UnpairDevice(Structures.IPAddressItem IPAddress)
        {
            return CallLibrary(IPAddress, dllPairDevice, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                // An empty StringBuilder marshals as an empty zero-terminated string.
                return dllPairDevice(Family, IPAddressString, mPort, new StringBuilder());
            }
            );
        }

        public int SetFactoryDefaults(Structures.IPAddressItem IPAddress)
        {
            // Forwards the call with no arguments beyond address and port and returns the
            // library's code as it is.
            return CallLibrary(IPAddress, dllSetFactoryDefaults, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                return dllSetFactoryDefaults(Family, IPAddressString, mPort);
            }
            );
        }

        public int SetCertificate(Structures.IPAddressItem IPAddress, string CertificateFile, string Password)
        {
            // Only the file is checked. A null Password yields an empty StringBuilder, which
            // marshals as an empty string.
            if (String.IsNullOrEmpty(CertificateFile)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllSetCertificate, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var FileBuilder = new StringBuilder(CertificateFile);
                var PasswordBuilder = new StringBuilder(Password);

                return dllSetCertificate(Family, IPAddressString, mPort, FileBuilder, PasswordBuilder);
            }
            );
        }

        /// <summary>
        /// Appends the certificate text to Certificate and treats the no-certificate code as
        /// success, so the caller sees success along with whatever text the library wrote, possibly
        /// none. Any other code leaves Certificate unchanged.
        /// </summary>
        public int GetCertificateInformation(Structures.IPAddressItem IPAddress, StringBuilder Certificate)
        {
            if (Certificate == null) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllGetCertificateInformation, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var name = new StringBuilder();
                // Marshaling hands the library a buffer of this capacity plus room for the
                // terminator, and copies the text back up to the first zero.
                name.Capacity = 2024; //Max pssible length of the certificate see documentation.exe
                uint size = (uint)name.Capacity;
                int ret = (int)Constants.LibraryErrorEnum.ERROR;
                ret = dllGetCertificateInformation(Family, IPAddressString, mPort, name, out size);

                // For example, code 103 becomes 100 here, so the no-certificate case never reaches
                // the caller as its own code.
                if ((ret == (int)Constants.LibraryErrorEnum.SUCCESS) || (ret == (int)Constants.LibraryErrorEnum.ERROR_NO_CERT))
                {
                    Certificate.Append(name);

                    ret = (int)Constants.LibraryErrorEnum.SUCCESS;
                }

                return ret;
            }
            );
        }

        /// <summary>
        /// The library writes the traces to FileName itself; only the return code comes back here.
        /// </summary>
        public int GetTraces(Structures.IPAddressItem IPAddress, string FileName)
        {
            if (string.IsNullOrEmpty(FileName)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllGetTraces, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var name = new StringBuilder(FileName);

                return dllGetTraces(Family, IPAddressString, mPort, name);
            }
            );
        }

        /// <summary>
        /// As with GetTraces, the library writes the service data to FileName, and only the code is
        /// returned.
        /// </summary>
        public int GetServiceData(Structures.IPAddressItem IPAddress, string FileName)
        {
            if (string.IsNullOrEmpty(FileName)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllGetServiceData, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var name = new StringBuilder(FileName);

                return dllGetServiceData(Family, IPAddressString, mPort, name);
            }
            );
        }

        /// <summary>
        /// The library writes the error memory to FileName; this method returns only the code and
        /// does not read the file.
        /// </summary>
        public int GetErrorMemory(Structures.IPAddressItem IPAddress, string FileName)
        {
            if (string.IsNullOrEmpty(FileName)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllGetErrorMemory, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var name = new StringBuilder(FileName);

                return dllGetErrorMemory(Family, IPAddressString, mPort, name);
            }
            );
        }

        public int ClearErrorMemory(Structures.IPAddressItem IPAddress)
        {
            // Forwards the call with no arguments beyond address and port and returns the
            // library's code as it is.
            return CallLibrary(IPAddress, dllClearErrorMemory, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                return dllClearErrorMemory(Family, IPAddressString, mPort);
            }
            );
        }

        /// <summary>
        /// Sets CountryCode to the text only on success, and to the empty string otherwise,
        /// including when the call is refused or the address is empty.
        /// </summary>
        public int GetCountryCode(Structures.IPAddressItem IPAddress, out string CountryCode)
        {
            StringBuilder CurrentCountryCode = new StringBuilder();

            int rc = CallLibrary(IPAddress, dllGetCountryCode, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                uint MAXSIZE = 100;
                // Capacity is raised to at least 100, so the buffer matches the size given to the
                // library.
                CurrentCountryCode.EnsureCapacity((int)MAXSIZE);
                return dllGetCountryCode(Family, IPAddressString,
                                         mPort, CurrentCountryCode, MAXSIZE);
            });

            if (rc == (int)Constants.LibraryErrorEnum.SUCCESS)
            {
                CountryCode = CurrentCountryCode.ToString();
            }
            else
            {
                CountryCode = String.Empty;
            }

            return rc;
        }

        public int SetCountryCode(Structures.IPAddressItem IPAddress, string CountryCode)
        {
            // An empty or null code is rejected before the library is called.
            if (string.IsNullOrEmpty(CountryCode)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllSetCountryCode, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var buffer = new StringBuilder(CountryCode);

                return dllSetCountryCode(Family, IPAddressString, mPort, buffer);
            }
            );
        }


        /// <summary>
        /// Type holds the file name and name the empty string; they reach the export's TestType and
        /// FileName in the order name, Type.
        /// </summary>
        public int SelfTest(Structures.IPAddressItem IPAddress, string FileName)
        {
            if (string.IsNullOrEmpty(FileName)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            return CallLibrary(IPAddress, dllSelfTest, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                var Type = new StringBuilder(FileName);
                var name = new StringBuilder("");

                return dllSelfTest(Family, IPAddressString, mPort, name, Type);
            }
            );
        }

        /// <summary>
        /// Detected is 0 when the call is refused.
        /// </summary>
        public int ComTest(Structures.IPAddressItem IPAddress, string Bus, int Channel, uint Baudrate, out uint Detected)
        {
            // The export writes into this local through the lambda, and it is copied out after
            // CallLibrary returns, so a refused or failed call leaves it at 0.
            uint detected = 0;
            int rc = CallLibrary(IPAddress, dllComTest, delegate (int Family, StringBuilder IPAddressString, UInt16 mPort)
            {
                // A null Bus is sent as the empty string.
                return dllComTest(Family, IPAddressString, mPort, new StringBuilder(Bus ?? string.Empty), Channel, Baudrate, out detected);
            });
            Detected = detected;
            return rc;
        }

        /// <summary>
        /// Runs dllCall with the address family, address text and port, and counts it as in
        /// progress so the library cannot be freed during the call. Returns ERROR when the address
        /// is null or empty, when the library is not loaded, when dllMethod is null, and when
        /// dllCall throws; otherwise it returns the export's code.
        /// </summary>
        private int CallLibrary(Structures.IPAddressItem IPAddress, Delegate dllMethod, Func<int, StringBuilder, UInt16, int> dllCall)
        {
            if (string.IsNullOrEmpty(IPAddress?.Address)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            //Create locals
            StringBuilder IPAddressString = new StringBuilder(IPAddress.Address);
            int iFamily = IPAddress.Family;
            int iRetCode = (int)Constants.LibraryErrorEnum.ERROR;

            bool blibraryBusy = false;
            try
            {
                //=====================
                //get lock
                //=====================
                lock (dllLock)
                {
                    // The check and the count change happen under one lock, and DisposeDll clears
                    // DllLoaded under the same lock. So either DisposeDll sees this call counted
                    // and waits for it, or this call sees DllLoaded false and is refused.
                    if ((DllLoaded)
                     && (dllMethod != null)
                     && (dllCall != null))
                    {
                        blibraryBusy = true;
                        // The first caller resets the event so DisposeDll will block; later
                        // callers only raise the count. For example, going from 0 to 1 resets the
                        // event, while going from 1 to 2 does nothing more.
                        if (miCallers == 0)
                        {
                            dllUnloadable.Reset();
                        }
                        miCallers++;
                    }
                }
                //=====================
                //release lock
                //=====================

                if (blibraryBusy)
                {
                    // Called outside dllLock, so calls to several devices can run in parallel. The
                    // delegate fields it reads cannot change meanwhile, because LoadDll and
                    // DisposeDll replace them only once the count is zero.
                    iRetCode = dllCall(iFamily, IPAddressString, mPort);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Only a call that was counted is uncounted here; the last one out sets the event,
                // so a waiting DisposeDll can proceed.
                if (blibraryBusy)
                {
                    //=====================
                    //get lock
                    //=====================
                    lock (dllLock)
                    {
                        miCallers--;
                        if (miCallers == 0)
                        {
                            dllUnloadable.Set();
                        }
                    }
                    //=====================
                    //release lock
                    //=====================
                }
            }
            return iRetCode;
        }

        /// <summary>
        /// Reports the tracker's state, percentage and result for SerialNumber. It returns 0 with
        /// Unknown and 0 when no update was started or after Dispose, ERROR for an empty or
        /// different serial number, and otherwise the tracker's Result.
        /// </summary>
        public int GetUpdateProgress(string SerialNumber, out UpdateState State, out Int32 Progress)
        {
            Progress = 0;
            State = UpdateState.Unknown;

            if (string.IsNullOrEmpty(SerialNumber)) { return (int)Constants.LibraryErrorEnum.ERROR; }

            //=====================
            //get lock
            //=====================
            lock (updateDeviceLock)
            {
                if (mupdateDevice == null) { return 0; }

                // string.Equals is ordinal and case-sensitive, so ABC and abc count as different
                // serial numbers.
                if (!mupdateDevice.SerialNumber.Equals(SerialNumber)) { return (int)Constants.LibraryErrorEnum.ERROR; }

                Progress = mupdateDevice.Progress;
                State = mupdateDevice.State;

                return mupdateDevice.Result;
            }
            //=====================
            //release lock
            //=====================
        }


        /// <summary>
        /// Copies every field into the caller's configuration; the access point's channel and client
        /// limit only into a DeviceConfig1.
        /// </summary>
        private bool NativConfigurationToConfiguration(Structures.DEVICECONFIG nativConfig, DeviceConfig Item)
        {
            // Returns false without copying when either side is null.
            if ((nativConfig == null) || (Item == null)) { return false; }

            lock (dllLock)
            {
                Item.DeviceName = nativConfig.DeviceName;
                Item.DeviceId = nativConfig.DeviceId;

                // Enum bytes are cast straight to the managed enums, so an unknown byte becomes an
                // unnamed enum value rather than an error.
                Item.WlanType = (WlanType)nativConfig.WlanType;
                Item.FactoryWirelessMode = nativConfig.FactoryWirelessMode;
                Item.WlanInfraSSID = nativConfig.WlanInfraSSID;
                Item.WlanInfraUserName = nativConfig.WlanInfraUserName;
                Item.WlanInfraPSK = nativConfig.WlanInfraPSK;
                Item.WlanInfraUserPassword = nativConfig.WlanInfraUserPassword;
                Item.WlanInfraAuthType = (WlanAuthType)nativConfig.WlanInfraAuthType;
                Item.WlanInfraEncryption = (WlanEncryption)nativConfig.WlanInfraEncryption;
                Item.WlanInfraAllowedChannels = nativConfig.WlanInfraAllowedChannels;
                Item.WlanInfraRoamingThreshold = nativConfig.WlanInfraRoamingThreshold;
                Item.WlanInfraNameserverIP = nativConfig.WlanInfraNameserverIP;
                Item.WlanInfraIP = nativConfig.WlanInfraIP;
                Item.WlanInfraNetmask = nativConfig.WlanInfraNetmask;
                Item.WlanInfraGateway = nativConfig.WlanInfraGateway;
                Item.WlanInfraIP6 = nativConfig.WlanInfraIP6;
                Item.WlanInfraSubPrefixLength6 = nativConfig.WlanInfraSubPrefixLength6;

                Item.WlanAPSSID = nativConfig.WlanAPSSID;
                // Only the byte 1 reads as true; 0, 2 or any other value reads as false.
                Item.WlanAPBroadcastSSID = ((int)nativConfig.WlanAPBroadcastSSID == 1) ? true : false;
                Item.WlanAPPSK = nativConfig.WlanAPPSK;
                Item.WlanAPEncryption = (WlanEncryption)nativConfig.WlanAPEncryption;
                if (Item is DeviceConfig1 Item1)
                {
                    Item1.WlanAPChannel = nativConfig.WlanAPChannel;
                    Item1.WlanAPMaxClients = nativConfig.WlanAPMaxClients;
                }
                Item.WlanAPOwnIP = nativConfig.WlanAPOwnIP;
                Item.WlanAPNetmask = nativConfig.WlanAPNetmask;
                Item.WlanAPDHCPServer = ((int)nativConfig.WlanAPDHCPServer == 1) ? true : false;
                Item.WlanAPDHCPServerRangeBegin = nativConfig.WlanAPDHCPServerLeaseStart;
                Item.WlanAPDHCPServerRangeEnd = nativConfig.WlanAPDHCPServerLeaseEnd;
            }

            return true;
        }

        private bool ConfigurationToNativConfiguration(DeviceConfig Item, Structures.DEVICECONFIG nativConfig)
        {
            // Returns false without writing when either side is null.
            if ((nativConfig == null) || (Item == null)) { return false; }

            lock (dllLock)
            {
                // The configuration is flat, so every field is written. Only the access point's
                // channel and client limit keep the values last read when Item is no
                // DeviceConfig1.
                nativConfig.DeviceName = Item.DeviceName;
                nativConfig.DeviceId = Item.DeviceId;

                // Managed enums are narrowed to bytes in an unchecked cast, so only the low eight
                // bits of the value are kept.
                nativConfig.WlanType = (byte)Item.WlanType;
                nativConfig.FactoryWirelessMode = Item.FactoryWirelessMode;
                nativConfig.WlanInfraSSID = Item.WlanInfraSSID;
                nativConfig.WlanInfraUserName = Item.WlanInfraUserName;
                nativConfig.WlanInfraPSK = Item.WlanInfraPSK;
                nativConfig.WlanInfraUserPassword = Item.WlanInfraUserPassword;
                nativConfig.WlanInfraAuthType = (byte)Item.WlanInfraAuthType;
                nativConfig.WlanInfraEncryption = (byte)Item.WlanInfraEncryption;
                nativConfig.WlanInfraAllowedChannels = Item.WlanInfraAllowedChannels;
                nativConfig.WlanInfraNameserverIP = Item.WlanInfraNameserverIP;
                nativConfig.WlanInfraIP = Item.WlanInfraIP;
                nativConfig.WlanInfraNetmask = Item.WlanInfraNetmask;
                nativConfig.WlanInfraGateway = Item.WlanInfraGateway;
                nativConfig.WlanInfraIP6 = Item.WlanInfraIP6;
                nativConfig.WlanInfraSubPrefixLength6 = Item.WlanInfraSubPrefixLength6;
                nativConfig.WlanInfraRoamingThreshold = Item.WlanInfraRoamingThreshold;

                nativConfig.WlanAPSSID = Item.WlanAPSSID;
                // true is written as 1 and false as 0, which matches what the reverse copy reads
                // as true.
                nativConfig.WlanAPBroadcastSSID = Item.WlanAPBroadcastSSID ? (byte)1 : (byte)0;
                nativConfig.WlanAPPSK = Item.WlanAPPSK;
                nativConfig.WlanAPEncryption = (byte)Item.WlanAPEncryption;
                if (Item is DeviceConfig1 Item1)
                {
                    nativConfig.WlanAPChannel = Item1.WlanAPChannel;
                    nativConfig.WlanAPMaxClients = Item1.WlanAPMaxClients;
                }
                nativConfig.WlanAPOwnIP = Item.WlanAPOwnIP;
                nativConfig.WlanAPNetmask = Item.WlanAPNetmask;
                nativConfig.WlanAPDHCPServer = Item.WlanAPDHCPServer ? (byte)1 : (byte)0;
                nativConfig.WlanAPDHCPServerLeaseStart = Item.WlanAPDHCPServerRangeBegin;
                nativConfig.WlanAPDHCPServerLeaseEnd = Item.WlanAPDHCPServerRangeEnd;
            }

            return true;
        }

        /// <summary>
        /// Copies every sub-block of the status into presentDevice and marks it as holding device
        /// status. The locate record is copied only when updateMulticast is set; its change flag is
        /// the return value, which is false otherwise.
        /// </summary>
        internal static bool NativeDeviceStatusToDevice(Structures.DEVICESTATUS deviceStatus, Device presentDevice, bool updateMulticast)
        {
            bool newMultiCast = false;

            if (updateMulticast)
            {
                newMultiCast = NativeMulticastToDevice(deviceStatus.Multicast, presentDevice);
            }

            NativeStatusInfoToDevice(deviceStatus.StatusInformation, presentDevice);
            NativeStaticInfoToDevice(deviceStatus.StaticInformation, presentDevice);
            NativeFirmwareInfoToDevice(deviceStatus.FirmwareInformation, presentDevice);
            NativeWlanConnectionParamsToDevice(deviceStatus.WlanConnectionParams, presentDevice);
            NativeVbatAndWlanQStatusToDevice(deviceStatus.VbatAndWlanQStatus, presentDevice);
            presentDevice.ContainsDeviceStatus = true;

            return newMultiCast;
        }

        /// <summary>
        /// Copies the locate record into presentDevice and returns true when the name, identifier,
        /// state, connection type or pairing state differs from what the device held. For example,
        /// a device named A that is read as B returns true even if nothing else changed. Other
        /// fields, such as addresses and versions, are overwritten without affecting the result.
        /// </summary>
        internal static bool NativeMulticastToDevice(MULTICAST deviceData, Device presentDevice)
        {
            bool newMultiCast = false;


            presentDevice.SerialNumber = deviceData.serialNumber;

            string newname = String.Empty;
            {
                newname = deviceData.DeviceName;
            }
            // Each compared value is checked before it is assigned, while presentDevice still
            // holds the old one.
            if (!newname.Equals(presentDevice.Name))
            {
                newMultiCast = true;
            }
            presentDevice.Name = newname;

            presentDevice.Variant = (Variant)deviceData.DeviceVariant;
            presentDevice.DateTime = deviceData.DateTime;

            String newIdentifier = deviceData.DeviceID;
            if (!newIdentifier.Equals(presentDevice.Identifier))
            {
                newMultiCast = true;
            }
            presentDevice.Identifier = newIdentifier;

            // The status text is compared with the enum names exactly, case included, so text that
            // matches none of them, such as idle in lower case, leaves Unknown.
            var newState = State.Unknown;
            {
                if (LocateDllApi.Constants.StateEnum.IDLE.ToString() == deviceData.DeviceStatus)
                    newState = State.Idle;

                if (LocateDllApi.Constants.StateEnum.DIAGNOSIS.ToString() == deviceData.DeviceStatus)
                    newState = State.Diagnostic;

                if (LocateDllApi.Constants.StateEnum.UPDATE.ToString() == deviceData.DeviceStatus)
                    newState = State.Update;

                if (LocateDllApi.Constants.StateEnum.UPDATE2.ToString() == deviceData.DeviceStatus)
                    newState = State.Update2;

                if (LocateDllApi.Constants.StateEnum.BOOTING.ToString() == deviceData.DeviceStatus)
                    newState = State.Booting;
            }
            if (newState != presentDevice.State)
            {
                newMultiCast = true;
            }
            presentDevice.State = newState;

            var devStatus = deviceData.DeviceStatus;

            //Retrive the Hardware access
            var newConnectionType = ConnectionType.Unknown;
            {
                if (LocateDllApi.Constants.ConnectionEnum.Infra.ToString() == deviceData.ConnectionType)
                    newConnectionType = ConnectionType.WLANIF;

                if (LocateDllApi.Constants.ConnectionEnum.AP.ToString() == deviceData.ConnectionType)
                    newConnectionType = ConnectionType.WLANAP;

                if (LocateDllApi.Constants.ConnectionEnum.Direct.ToString() == deviceData.ConnectionType)
                    newConnectionType = ConnectionType.WLANDirect;

                if (LocateDllApi.Constants.ConnectionEnum.USB.ToString() == deviceData.ConnectionType)
                    newConnectionType = ConnectionType.USB;
            }
            if (newConnectionType != presentDevice.ConnectionType)
            {
                newMultiCast = true;
            }
            presentDevice.ConnectionType = newConnectionType;

            presentDevice.IPv4Enable = deviceData.IPv4Enable;
            presentDevice.IPv6Enable = deviceData.IPv6Enable;
            presentDevice.IPv4Address = deviceData.IPv4Address;
            presentDevice.IPv6Address = deviceData.IPv6Address;
            presentDevice.IPv6Index = (Int32)deviceData.IPv6InterfaceIndex;
            presentDevice.WlanSignalStrength = deviceData.WlanSignalStrength;

            // IsPaired 1 gives Pair, 2 gives PairAnother, and any other value gives NotPair.
            var newPairingState = PairingType.NotPair;
            {
                if (1 == deviceData.IsPaired)
                    newPairingState = PairingType.Pair;

                if (2 == deviceData.IsPaired)
                    newPairingState = PairingType.PairAnother;
            }
            if (newPairingState != presentDevice.PairingState)
            {
                newMultiCast = true;
            }
            presentDevice.PairingState = newPairingState;

            presentDevice.TesterId = deviceData.PairedTester;
            presentDevice.uKl15 = deviceData.uKl15;
            presentDevice.uKl30 = deviceData.uKl30;

            presentDevice.PackageVersion = deviceData.PackageVersion;
            presentDevice.PackageData = deviceData.PackageData;
            presentDevice.VersionBootimage = deviceData.VersionBootimage;
            presentDevice.VersionAppimage = deviceData.VersionAppimage;
            presentDevice.HardwareVersionCPU = deviceData.HardwareVersionCPU;
            presentDevice.HardwareVersionVehicle = deviceData.HardwareVersionVehicle;
            presentDevice.HardwareVersionProduct = deviceData.HardwareVersionProduct;
            presentDevice.WlanMacAddress = deviceData.WlanMacAddress;
            // SWStatus is set to Match on every copy, whatever versions were read.
            presentDevice.SWStatus = Device.SWStatusEnum.Match;
            return newMultiCast;
        }

        /// <summary>
        /// dwKL30 and dwKL15 below 500 are stored as 0; for example, 499 gives 0 while 500 stays
        /// 500. The other inputs are copied as read.
        /// </summary>
        private static void NativeStatusInfoToDevice(Structures.SF2STATUS statusData, Device presentDevice)
        {
            presentDevice.Kl30mV = (statusData.dwKL30 < 500) ? 0 : statusData.dwKL30;
            presentDevice.Kl15mV = (statusData.dwKL15 < 500) ? 0 : statusData.dwKL15;
            presentDevice.OBD8mV = statusData.OBD8;
            presentDevice.DigIn3mV = statusData.DIGIN3;
            presentDevice.Temperature = statusData.Temp;
            presentDevice.KeyOn = statusData.KeyOn;
            presentDevice.DigIn1 = statusData.DigIn1;
            presentDevice.DigIn2 = statusData.DigIn2;
            presentDevice.DigIn3 = statusData.DigIn3;
            presentDevice.EOL = statusData.EOL;
            // uDoipState is cast straight to the enum, so an unknown number is kept as an unnamed
            // value.
            presentDevice.DoipState = (Device.DoipStatusEnum)statusData.uDoipState;
        }

        private static void NativeStaticInfoToDevice(Structures.SF2STATIC staticData, Device presentDevice)
        {
            // The static data is copied field by field exactly as the library reported it.
            presentDevice.SmartCablePresent = staticData.SmartCablePresent;
            presentDevice.SmartCableSoftwareVersion = staticData.SmartCableSoftwareVersion;
            presentDevice.SmartCableHardwareRevision = staticData.SmartCableHardwareRevision;
            presentDevice.SmartCableSerialNumber = staticData.SmartCableSerialNumber;
            presentDevice.SmartCableProductionDate = staticData.SmartCableProductionDate;
            presentDevice.SmartCablePartNumber = staticData.SmartCablePartNumber;
        }

        private static void NativeFirmwareInfoToDevice(Structures.SF2FIRMWARE firmwareData, Device presentDevice)
        {
            presentDevice.Sf2FirmwareVersion = firmwareData.Sf2FwVersion;
            presentDevice.Sf2FpgaVersion = firmwareData.Sf2FpgaVersion;

        }

        private static void NativeWlanConnectionParamsToDevice(Structures.WLANCONPARAMS wlanconparamsData, Device presentDevice)
        {
            // The WLAN link values are copied as they are, with no mapping to the configuration
            // enums.
            presentDevice.CurrentSSID = wlanconparamsData.WlanSSID;
            presentDevice.CurrentWlanAuthType = wlanconparamsData.WlanAuthType;
            presentDevice.CurrentWlanEncrType = wlanconparamsData.WlanEncrType;
        }

        private static void NativeVbatAndWlanQStatusToDevice(Structures.VBATANDWLANQSTATUS vbatAndWlanQStatusData, Device presentDevice)
        {
            // Both quality values are copied unchanged from the status block.
            presentDevice.CurrentWlanQuality = vbatAndWlanQStatusData.WlanQuality;
            presentDevice.CurrentVbatQuality = vbatAndWlanQStatusData.VBatQuality;
        }
        void GetConfigurationToDebug(DeviceConfigurationItem Item)
        {
        }
    }
}
