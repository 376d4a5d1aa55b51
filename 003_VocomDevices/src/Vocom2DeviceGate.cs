using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VocomDevices.ConfigDllApi;
using VocomDevices.ConfigDllApi.Structures;
using VocomDevices.LocateDllApi;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;

namespace VocomDevices
{
	/// <summary>
	/// Wraps the locate and config DLL APIs. It keeps a device list keyed by serial number, which a
	/// background thread refreshes. Device commands first resolve the serial number to an IP
	/// address. Changes are announced through DeviceListChanged, DeviceChanged and, after every
	/// refresh pass, DeviceListUpdateCycleComplete; they are raised on the refresh thread.
	/// </summary>
	public partial class Vocom2DeviceGate
    {
        /// <summary>
        /// Sentinel for "no device selected"; its name tells that no device is available.
        /// IsUnknownDevice compares against it by reference.
        /// </summary>
        private readonly Device __mUnknownDevice;
        
        // DLL API
        private Object dllLock = new Object();
		private BaseLocateAPI mLocateApi;
		private BaseConfigAPI mConfigApi = new BaseConfigAPI();

		// Device list
		private Dictionary<string, Device> mDevices = new Dictionary<string, Device>(); // Device serial number is the Key
        /// <summary>
        /// CurrentDevice points at this reused copy, not at the live list entry, so the UI reads a
        /// snapshot refreshed by DeepCopy.
        /// </summary>
        private Device __mSelectedDevice;
        /// <summary>
        /// Pause between refresh passes, in milliseconds as Thread.Sleep takes them.
        /// </summary>
        int mDeviceListUpdateTime = Vocom2Registry.DeviceListUpdateTime;
		// Udate Device list thread
		private Thread mUpdateDeviceListThread;
		/// <summary>
		/// Polled by the refresh loop and between the phases of UdateDeviceList.
		/// </summary>
		private bool mUpdateTDeviceListerminate;
        private DateTime mLastStatusUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Whether the refresh pass also queries the status of every device (Start's argument).
        /// </summary>
        private bool mAutoGetStatus = true;
        /// <summary>
        /// The configuration each device had before this gate last changed it, by serial number.
        /// </summary>
        private Dictionary<string, DeviceConfig> mBackupConfigurations = new Dictionary<string, DeviceConfig>();

        public event EventHandler DeviceChanged;
        public event EventHandler DeviceListChanged;
        public event EventHandler DeviceListUpdateCycleComplete;

        public bool IsLocateApi { get; set; }
		public bool IsConfigApi { get; set; }
        public Device UnknownDevice { get { return __mUnknownDevice; } }
        public bool IsUnknownDevice { get { return (this.CurrentDevice == __mUnknownDevice); } }
        /// <summary>
        /// With no current device, changes count as disabled.
        /// </summary>
        public bool DisableChanges { get { return (this.CurrentDevice == null ? true : this.CurrentDevice.DisableChanges); } }
        public Device CurrentDevice { get; set; }
        
        // Constructor
        public Vocom2DeviceGate(IDeviceLangResources langResources) 
		{ 
			__mUnknownDevice = new Device(langResources) { Name = langResources?.MsgNoDeviceAvailable ?? string.Empty };
			__mSelectedDevice = new Device(langResources);
			CurrentDevice = __mUnknownDevice;
			mLocateApi = new BaseLocateAPI(langResources);
		}

		// Functions
		/// <summary>
		/// Loads the libraries and starts the refresh thread. Without autoGetStatus only the device
		/// list is refreshed; TimeSyncDevices then queries the device status.
		/// </summary>
		public bool Start(bool autoGetStatus = true)
		{
			mAutoGetStatus = autoGetStatus;

			try
			{
				IsLocateApi = mLocateApi.LoadDll();
				IsConfigApi = mConfigApi.LoadDll();
				// The flag is cleared before Start so that an earlier Stop does not stop the new
				// thread at once.
				mUpdateDeviceListThread = new Thread(DoUpdateDeviceList);
				mUpdateTDeviceListerminate = false;
				mUpdateDeviceListThread.Start();
			}
			catch
			{
				Stop();
			}

			// Only the locate DLL decides the result; Start can return true while the config DLL
			// failed to load.
			return this.IsLocateApi;
		}

		public void Stop()
		{
			try
			{
				mUpdateTDeviceListerminate = true;
				if (mUpdateDeviceListThread != null)
				{
					// Join waits for the running pass and its Sleep, so Stop can block for up to
					// one interval plus one pass. The DLLs are disposed only after this, so the
					// thread never calls into an unloaded DLL.
					mUpdateDeviceListThread.Join();
				}
				mLocateApi.DisposeDll();
				mConfigApi.DisposeDll();
			}
			catch
			{ }
		}

		// -------------------- Device handling
		// *****************************************************
		// Function name   : SelectDevice
		// Description     : Select a device for presentation on the informatino tabs
		// Return type     : bool - Was the device found?
		// Argument        : string DictionaryKey - Dictionary key for the device
		public bool SelectDevice(string DictionaryKey)
        {
            // A null or empty key, or a serial number not in the list, selects the sentinel. A
            // found device is copied, not referenced.
            Device presentDevice = null;
            lock (dllLock)
            {
                // Looked up under the lock, as the refresh thread changes the list under it.
                if (!string.IsNullOrEmpty(DictionaryKey))
                {
                    mDevices.TryGetValue(DictionaryKey, out presentDevice);
                }

                if (presentDevice != null)
                {
                    // A newly selected device has not had its RED conformity check yet.
                    __mSelectedDevice.IsRedConformityChecked = false;
                    __mSelectedDevice.DeepCopy(presentDevice);
                    CurrentDevice = __mSelectedDevice;
                }
                else
                {
                    CurrentDevice = __mUnknownDevice;
                }
            }
            DeviceChanged?.Invoke(this, EventArgs.Empty);

            return (presentDevice != null);
        }

        /// <summary>
        /// The list is a snapshot, so callers can iterate without the lock. The Device objects in
        /// it are the live ones.
        /// </summary>
        public List<Device> GetDevices()
        {
            lock (dllLock)
            {
                return mDevices.Values.ToList<Device>();
            }
        }

        /// <summary>
        /// One refresh pass. Returns the device count, or 0 when the locate API is missing or
        /// termination was requested.
        /// </summary>
        public int UdateDeviceList()
        {
            if (!IsLocateApi) { return 0; }

            bool deviceChanged = false;
            bool deviceListChanged;
            int presentDevicesCount;

            lock (dllLock)
            {
                presentDevicesCount = mDevices.Count;
                deviceChanged = false;
                // The locate API updates the dictionary in place and reports whether the list
                // changed.
                deviceListChanged = mLocateApi.UpdateDeviceList(mDevices); // Detect changes in devices
            }

            if (mUpdateTDeviceListerminate) { return 0; }

            // Get Status info from the devices
            if (mAutoGetStatus)
            {
                TimeSyncDevices();
            }

            if (mUpdateTDeviceListerminate) { return 0; }

            lock (dllLock)
            {
                Device changedDevice = null;
                // The selected copy is checked against its live entry by serial number.
                mDevices.TryGetValue(CurrentDevice.SerialNumber, out changedDevice);
                if (!IsUnknownDevice && null == changedDevice)
                {
                    // Present device has disappeared from the list
                    SelectDevice(null);
                }
                else
                {
                    // Only a Changed result refreshes the selected copy.
                    if (changedDevice != null && CurrentDevice.HasChanged(changedDevice) == Device.DataContentTypeEnum.Changed)
                    {
                        __mSelectedDevice.DeepCopy(changedDevice);
                        deviceChanged = true;
                    }

                    // A change in count forces a list notification even when the locate API
                    // reported none.
                    if (presentDevicesCount != mDevices.Count)
                    {
                        deviceListChanged = true;
                    }
                }
            }

            if (mUpdateTDeviceListerminate) { return 0; }

            // Notifications are raised outside the lock.
            if (deviceListChanged)
            {
                DeviceListChanged?.Invoke(this, EventArgs.Empty);
            }

            if (deviceChanged)
            {
                DeviceChanged?.Invoke(this, EventArgs.Empty);
            }

            DeviceListUpdateCycleComplete?.Invoke(this, EventArgs.Empty);

            return mDevices.Count;
        }

        /// <summary>
        /// Queries the status of every listed device that is not in a transient state. The refresh
        /// pass calls it when the gate was started with autoGetStatus; otherwise the program calls
        /// it on its own schedule.
        /// </summary>
        public void TimeSyncDevices()
        {
            var devices = GetDevices();
            if (devices.Count > 0)
            {
                // Status polling runs at most once per second, whatever the refresh interval. With
                // 200 ms, roughly every sixth pass polls. Math.Abs also lets a clock set backwards
                // trigger a poll.
                if (Math.Abs(DateTime.Now.Subtract(mLastStatusUpdateTime).TotalSeconds) > 1) 
                {
                    foreach (var device in devices)
                    {
                        try
                        {
                            if (!mUpdateTDeviceListerminate && !device.IsTransient)
                            {
                                // One status query per device at a time; a query that is still
                                // running is not restarted. The task is not awaited.
                                if (device.GetDeviceStatusTask?.Status != TaskStatus.Running)
                                {
                                    // Under C# 5 each foreach iteration has its own variable, so
                                    // each task captures its own device.
                                    device.GetDeviceStatusTask = Task.Run(() => { return GetDeviceStatus(device, false); });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    mLastStatusUpdateTime = DateTime.Now;
                }
            }
        }

        private void DoUpdateDeviceList()
        {
            while (!mUpdateTDeviceListerminate)
            {
                UdateDeviceList();
                Thread.Sleep(mDeviceListUpdateTime);
            }
        }

        public LocateApiResult GetDeviceMappingItem(InitInformationItem InfoItem)
		{
			// Returns Error without calling the DLL when the locate API is not loaded.
			if (!IsLocateApi) { return LocateApiResult.Error; }

			lock (dllLock)
			{
				return mLocateApi.GetDeviceInformation(InfoItem);
			}
		}

		public LocateApiResult SetDeviceMappingItem(InitInformationItem InfoItem)
		{
			if (!IsLocateApi) { return LocateApiResult.Error; }

			lock (dllLock)
			{
				return mLocateApi.SetDeviceInformation(InfoItem);
			}
		}

		public void SetDefaultDeviceMapping(string SerialNumber, string Name)
		{
			// Maps "SN" plus the serial number in section 1, AUTO mode. For example, serial 12345
			// becomes "SN12345". The result code is discarded.
			if (string.IsNullOrEmpty(SerialNumber)) { return; }

			InitInformationItem infoItem = new InitInformationItem();
			infoItem.SectionID = 1;
			infoItem.Mode = DeviceInformationModeEnum.AUTO.ToString();
			infoItem.Object = "SN" + SerialNumber;
			infoItem.Name = Name;
			SetDeviceMappingItem(infoItem);
		}

		public LocateApiResult GetLogLevel(string Modul, out string Value)
		{
			Value = string.Empty;
			if (!IsLocateApi) { return LocateApiResult.Error; }

			StringBuilder buffer = new StringBuilder();
			LocateApiResult result;
			lock (dllLock)
			{
				result = mLocateApi.GetLogLevel(Modul, buffer);
			}
			Value = buffer.ToString();
			return result;
		}

		public LocateApiResult SetLogLevel(string Modul, string Value)
		{
			if (!IsLocateApi) { return LocateApiResult.Error; }

			lock (dllLock)
			{
				return mLocateApi.SetLogLevel(Modul, Value);
			}
		}

		/// <summary>
		/// deviceConfig is a DeviceConfig1, valid only when the result is Success.
		/// </summary>
		public ConfigApiResult GetDeviceConfiguration(string SerialNumber, out DeviceConfig deviceConfig)
		{
			// INVALID_DEVICE_ID (-100) covers a missing config API and a serial number that
			// resolves to no address.
			deviceConfig = new DeviceConfig1();
			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			if (!IsConfigApi) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetConfiguration(ipAddress, deviceConfig);
			return result;
		}

		/// <summary>
		/// Writes the whole configuration. The configuration read just before is kept as the
		/// device's backup once the write succeeds (see GetBackupConfiguration).
		/// </summary>
		public ConfigApiResult SetDeviceConfiguration(string SerialNumber, DeviceConfig deviceConfig)
		{
			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			if (!IsConfigApi) { return result; }
			if (deviceConfig == null) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			ConfigApiResult backupResult = GetDeviceConfiguration(SerialNumber, out DeviceConfig backup);
			result = (ConfigApiResult)mConfigApi.SetConfiguration(ipAddress, deviceConfig);
			if (result == ConfigApiResult.Success && backupResult == ConfigApiResult.Success)
			{
				lock (dllLock)
				{
					mBackupConfigurations[SerialNumber] = backup;
				}
			}
			return result;
		}

		public ConfigApiResult SetCertificate(string SerialNumber, string CertificateFile, string CertificatePassword)
		{
			// Returns ConfigApiNotLoaded (400) when the config API is not loaded and
			// INVALID_DEVICE_ID (-100) when no address resolves. RunDeviceUpdate, the update
			// progress and the configuration calls return INVALID_DEVICE_ID in both cases.
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.SetCertificate(ipAddress, CertificateFile, CertificatePassword);
			return result;
		}

		public ConfigApiResult GetCertificateInformation(string SerialNumber, out string CertificateInformation)
		{
			CertificateInformation = string.Empty;
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			StringBuilder Certificate = new StringBuilder();
			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetCertificateInformation(ipAddress, Certificate);
			CertificateInformation = Certificate.ToString();
			return result;
		}

		public ConfigApiResult SetFactoryDefaults(string SerialNumber)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.SetFactoryDefaults(ipAddress);
			return result;	
		}

		public ConfigApiResult PairDevice(string SerialNumber, string HostName)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.PairDevice(ipAddress, HostName);
			return result;
		}

		public ConfigApiResult RunDeviceUpdate(string SerialNumber, string Package)
		{
			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			if (!IsConfigApi) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			if (string.IsNullOrEmpty(Package)) { return result; }
			result = (ConfigApiResult)mConfigApi.RunUpdate(ipAddress, Package, SerialNumber);
			return result;
		}

		/// <summary>
		/// InProgress while the update runs, Success when it is done.
		/// </summary>
		public ConfigApiResult GetDeviceUpdateProgress(string SerialNumber, out UpdateState State, out int Progress)
		{
			// Both out values are set first so they hold defaults on every early return.
			Progress = 0;
			State = UpdateState.Unknown;

            if (!IsConfigApi) { return ConfigApiResult.INVALID_DEVICE_ID; }

            IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return ConfigApiResult.INVALID_DEVICE_ID; }

			// Progress is queried by serial number. The address lookup only checks that the device
			// is present.
			return (ConfigApiResult)mConfigApi.GetUpdateProgress(SerialNumber, out State, out Progress);
		}

		private ConfigApiResult Reboot(string SerialNumber)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			if (string.IsNullOrEmpty(SerialNumber)) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }

			// The lock is held during the DLL reboot call, so the refresh thread and all lookups
			// wait until it returns.
			lock (dllLock)
			{ 
				Device device = null;
				mDevices.TryGetValue(SerialNumber, out device);
				// DeviceNotFound (501) when the device has left the list since its address was
				// resolved.
				if (null == device) { return ConfigApiResult.DeviceNotFound; }
				// Marked before the call so the state is already set while the reboot request
				// runs.
				mLocateApi.BeginReboot(device, BaseLocateAPI.Now);

                result = (ConfigApiResult)mConfigApi.Reboot(ipAddress);
				// Any result other than Success resets the reboot state to Unknown.
				if (result != ConfigApiResult.Success)
				{ 
					device = null;
					mDevices.TryGetValue(SerialNumber, out device);
					if (device != null)
					{
						device.RebootState = Device.RebootTypeEnum.Unknown;
					}
				}
			}
			return result;
		}

		public bool IsReboot(string SerialNumber)
		{
			if (string.IsNullOrEmpty(SerialNumber)) { return false; }

			lock (dllLock)
			{
				Device device = null;
				mDevices.TryGetValue(SerialNumber, out device);
				if (null == device) { return false; }
				return device.IsReboot;
			}
		}

		/// <summary>
		/// Returns the live list entry, not a copy.
		/// </summary>
		public Device GetDevice(string SerialNumber)
		{
			if (string.IsNullOrEmpty(SerialNumber)) { return null; }

			lock (dllLock)
			{
				Device device = null;
				mDevices.TryGetValue(SerialNumber, out device);
				return device;
			}
		}

		/// <summary>
		/// A null device gives INVALID_DEVICE_ID through the empty address. This is also called
		/// from status tasks on pool threads.
		/// </summary>
		public ConfigApiResult GetDeviceStatus(Device presentDevice, bool updateMulticast)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(presentDevice?.SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetDeviceStatus(ipAddress, presentDevice, updateMulticast);
			return result;

		}

		public ConfigApiResult GetTraces(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetTraces(ipAddress, FileName);
			return result;
		}

		public ConfigApiResult GetServiceData(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetServiceData(ipAddress, FileName);
			return result;
		}

		private ConfigApiResult GetErrorMemory(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetErrorMemory(ipAddress, FileName);
			return result;
		}

		public ConfigApiResult ClearErrorMemory(string SerialNumber)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.ClearErrorMemory(ipAddress);
			return result;
		}

		public ConfigApiResult SetCountryCode(string SerialNumber, string CountryCode)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.SetCountryCode(ipAddress, CountryCode);
			return result;
		}

		public ConfigApiResult GetCountryCode(string SerialNumber, out string CountryCode)
		{
			CountryCode = string.Empty;
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.GetCountryCode(ipAddress, out CountryCode);
			return result;
		}

		private ConfigApiResult SelfTest(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			if (string.IsNullOrEmpty(FileName)) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.SelfTest(ipAddress, FileName);
			return result;
		}

		// -------------------- Helper
		private void SerialNumberToIPAddress(string SerialNumber, IPAddressItem IPAddress)
		{
			if (IPAddress == null) { return; }
			IPAddress.Address = string.Empty;
			if (string.IsNullOrEmpty(SerialNumber)) { return; }

			lock (dllLock)
			{
				Device device = null;
				mDevices.TryGetValue(SerialNumber, out device);
				if (null == device) { return; }

				// USB connections prefer IPv6, network connections prefer IPv4. An IPv6 address
				// gets its interface index as a zone suffix, for example "fe80::1%5".
				if (device.IsUSBConnection)
				{
					if (string.IsNullOrEmpty(IPAddress.Address) && (device.IPv6Enable !=0 && !string.IsNullOrEmpty(device.IPv6Address)))
					{
						IPAddress.Address = string.Format("{0}%{1}", device.IPv6Address, device.IPv6Index);
						IPAddress.Family = Convert.ToInt32(System.Net.Sockets.AddressFamily.InterNetworkV6);
					}
					else if (string.IsNullOrEmpty(IPAddress.Address) && (device.IPv4Enable != 0 && !string.IsNullOrEmpty(device.IPv4Address)))
					{
						IPAddress.Address = device.IPv4Address;
						IPAddress.Family = Convert.ToInt32(System.Net.Sockets.AddressFamily.InterNetwork);
					}
				}
				else
                    { 
                        if (string.IsNullOrEmpty(IPAddress.Address) && (device.IPv4Enable != 0 && !string.IsNullOrEmpty(device.IPv4Address)))
					    {
						    IPAddress.Address = device.IPv4Address;
						    IPAddress.Family = Convert.ToInt32(System.Net.Sockets.AddressFamily.InterNetwork);
					    }
					    else if (string.IsNullOrEmpty(IPAddress.Address) && (device.IPv6Enable != 0 && !string.IsNullOrEmpty(device.IPv6Address)))
					    {
						    IPAddress.Address = string.Format("{0}%{1}", device.IPv6Address, device.IPv6Index);
						    IPAddress.Family = Convert.ToInt32(System.Net.Sockets.AddressFamily.InterNetworkV6);
					    }
				}
			}
		}
	}
}
