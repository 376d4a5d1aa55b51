using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Generics.Utils;
using VCIConfig.ConfigDllApi;
using VCIConfig.ConfigDllApi.Structures;
using VCIConfig.LocateDllApi;
using VCIConfig.LocateDllApi.Constants;
using VCIConfig.LocateDllApi.Structures;

namespace VCIConfig
{
	/// <summary>
	/// Wraps the locate and config DLL APIs. It keeps a device list keyed by serial number, which a
	/// background thread refreshes. Device commands first resolve the serial number to an IP
	/// address.
	/// </summary>
	public class Vocom2DeviceGate
    {
        /// <summary>
        /// Static sentinel for "no device selected", shared by all gates. IsUnknownDevice compares
        /// against it by reference.
        /// </summary>
        private static Device __mUnknownDevice = new Device();
        
        // DLL API
        private Object dllLock = new Object();
		private BaseLocateAPI mLocateApi = new BaseLocateAPI();
		private BaseConfigAPI mConfigApi = new BaseConfigAPI();

		// Device list
		private Dictionary<string, Device> mDevices = new Dictionary<string, Device>(); // Device serial number is the Key
        /// <summary>
        /// currentDevice points at this reused copy, not at the live list entry, so the UI reads a
        /// snapshot refreshed by DeepCopy.
        /// </summary>
        private Device __mSelectedDevice = new Device();
        /// <summary>
        /// Pause between refresh passes, in milliseconds as Thread.Sleep takes them.
        /// </summary>
        int mDeviceListUpdateTime = (int)new RegistryUtil().DeviceListUpdateTime;
		// Udate Device list thread
		private Thread mUpdateDeviceListThread;
		/// <summary>
		/// Polled by the refresh loop and between the phases of UdateDeviceList.
		/// </summary>
		private bool mUpdateTDeviceListerminate;
        private DateTime mLastStatusUpdateTime = DateTime.MinValue;

        public FrameworkMaster master { get; set; }
        public bool IsLocateApi { get; set; }
		public bool IsConfigApi { get; set; }
        public bool IsUnknownDevice { get { return (this.currentDevice == __mUnknownDevice); } }
        /// <summary>
        /// With no current device, changes count as disabled.
        /// </summary>
        public bool DisableChanges { get { return (this.currentDevice == null ? true : this.currentDevice.DisableChanges); } }
        public Device currentDevice { get; set; } = __mUnknownDevice;
        
        // Constructor
        public Vocom2DeviceGate(FrameworkMaster master) 
		{ 
			this.master = master;
		}

		// Functions
		public bool Attach()
		{
			// Without a master nothing is loaded and no thread is started.
			if (master == null)
			{
				return false;
			}

			try
			{
				IsLocateApi = mLocateApi.LoadDll();
				IsConfigApi = mConfigApi.LoadDll();
				// The flag is cleared before Start so that an earlier Detach does not stop the new
				// thread at once.
				mUpdateDeviceListThread = new Thread(DoUpdateDeviceList);
				mUpdateTDeviceListerminate = false;
				mUpdateDeviceListThread.Start();
			}
			catch
			{
				Detach();
			}

			// Only the locate DLL decides the result; Attach can return true while the config DLL
			// failed to load.
			return this.IsLocateApi;
		}

		public void Detach()
		{
			try
			{
				mUpdateTDeviceListerminate = true;
				if (mUpdateDeviceListThread != null)
				{
					// Join waits for the running pass and its Sleep, so Detach can block for up to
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
            if (!string.IsNullOrEmpty(DictionaryKey))
            {
                mDevices.TryGetValue(DictionaryKey, out presentDevice);
            }

            lock (dllLock)
            {
                if (presentDevice != null)
                {
                    __mSelectedDevice.DeepCopy(presentDevice);
                    currentDevice = __mSelectedDevice;
                }
                else
                {
                    currentDevice = __mUnknownDevice;
                }
                master?.NotifyDeviceChanged();
            }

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

            if (mUpdateTDeviceListerminate) { return 0; }

            lock (dllLock)
            {
                Device changedDevice = null;
                // The selected copy is checked against its live entry by serial number.
                mDevices.TryGetValue(currentDevice.SerialNumber, out changedDevice);
                if (!IsUnknownDevice && null == changedDevice)
                {
                    // Present device has disappeared from the list
                    SelectDevice(null);
                }
                else
                {
                    // Only a Changed result refreshes the selected copy.
                    if (changedDevice != null && currentDevice.HasChanged(changedDevice) == Device.DataContentTypeEnum.Changed)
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
                master?.NotifyDeviceListChanged();
            }

            if (deviceChanged)
            {
                master?.NotifyDeviceChanged();
            }

            return mDevices.Count;
        }

        private void DoUpdateDeviceList()
        {
            while (!mUpdateTDeviceListerminate)
            {
                UdateDeviceList();
                Thread.Sleep(mDeviceListUpdateTime);
            }
        }

        public int GetDeviceMappingItem(InitInformationItem InfoItem)
		{
			// Returns 1 without calling the DLL when the locate API is not loaded.
			if (!IsLocateApi) { return 1; }

			lock (dllLock)
			{
				return mLocateApi.GetDeviceInformation(InfoItem);
			}
		}

		public int SetDeviceMappingItem(InitInformationItem InfoItem)
		{
			if (!IsLocateApi) { return 1; }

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

		public int GetLogLevel(string Modul, StringBuilder Value)
		{
			if (!IsLocateApi) { return 1; }

			lock (dllLock)
			{
				return mLocateApi.GetLogLevel(Modul, Value);
			}
		}

		public int SetLogLevel(string Modul, string Value)
		{
			if (!IsLocateApi) { return 1; }

			lock (dllLock)
			{
				return mLocateApi.SetLogLevel(Modul, Value);
			}
		}

		public int GetDeviceConfiguration(DeviceConfigurationItem configurationItem)
		{
			// -100 covers a missing config API, a null item and a serial number that resolves to
			// no address.
			int result = -100;
			if (!IsConfigApi) { return result; }
			if (configurationItem == null) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(configurationItem.SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetConfiguration(ipAddress, configurationItem);
			return result;
		}

		public int SetDeviceConfiguration(DeviceConfigurationItem configurationItem)
		{
			int result = -100;
			if (!IsConfigApi) { return result; }
			if (configurationItem == null) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(configurationItem.SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.SetConfiguration(ipAddress, configurationItem);
			return result;
		}

		public int SetCertificate(string SerialNumber, string CertificateFile, string CertificatePassword)
		{
			// Returns 400 when the config API is not loaded and -100 when no address resolves.
			// RunDeviceUpdate and the configuration calls return -100 in both cases.
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.SetCertificate(ipAddress, CertificateFile, CertificatePassword);
			return result;
		}

		public int GetCertificateInformation(string SerialNumber, StringBuilder Certificate)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetCertificateInformation(ipAddress, Certificate);
			return result;
		}

		public int SetFactoryDefaults(string SerialNumber)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.SetFactoryDefaults(ipAddress);
			return result;	
		}

		public int PairDevice(string SerialNumber, string HostName)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.PairDevice(ipAddress, HostName);
			return result;
		}

		public int RunDeviceUpdate(string SerialNumber, string Package)
		{
			int result = -100;
			if (!IsConfigApi) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			if (string.IsNullOrEmpty(Package)) { return result; }
			result = mConfigApi.RunUpdate(ipAddress, Package, SerialNumber);
			return result;
		}

		public int GetDeviceUpdateProgress(string SerialNumber, out VCIConfig.ConfigDllApi.Constants.UpdateStateEnum State, out int Progress)
		{
			// Both out values are set first so they hold defaults on every early return.
			Progress = 0;
			State = VCIConfig.ConfigDllApi.Constants.UpdateStateEnum.Unknown;

            if (!IsConfigApi) { return -100; }

            IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return -100; }

			// Progress is queried by serial number. The address lookup only checks that the device
			// is present.
			return mConfigApi.GetUpdateProgress(SerialNumber, out State, out Progress);
		}

		public int Reboot(string SerialNumber)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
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
				// 501 when the device has left the list since its address was resolved.
				if (null == device) { return 501; }
				// Marked before the call so the state is already set while the reboot request
				// runs.
				device.RebootState = Device.RebootTypeEnum.Instigation;

                result = mConfigApi.Reboot(ipAddress);
				// Any result other than 100 resets the reboot state to Unknown.
				if (result != 100)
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
		/// A null device gives -100 through the empty address. This is also called from status
		/// tasks on pool threads.
		/// </summary>
		public int GetDeviceStatus(Device presentDevice, bool updateMulticast)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(presentDevice?.SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetDeviceStatus(ipAddress, presentDevice, updateMulticast);
			return result;

		}

		public int GetTraces(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetTraces(ipAddress, FileName);
			return result;
		}

		public int GetServiceData(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetServiceData(ipAddress, FileName);
			return result;
		}

		public int GetErrorMemory(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetErrorMemory(ipAddress, FileName);
			return result;
		}

		public int ClearErrorMemory(string SerialNumber)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.ClearErrorMemory(ipAddress);
			return result;
		}

		public int SetCountryCode(string SerialNumber, string CountryCode)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.SetCountryCode(ipAddress, CountryCode);
			return result;
		}

		public int GetCountryCode(string SerialNumber, out string CountryCode)
		{
			CountryCode = string.Empty;
			if (!IsConfigApi) { return 400; }

			int result = -100;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.GetCountryCode(ipAddress, out CountryCode);
			return result;
		}

		public int SelfTest(string SerialNumber, string FileName)
		{
			if (!IsConfigApi) { return 400; }

			int result = -100;
			if (string.IsNullOrEmpty(FileName)) { return result; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = mConfigApi.SelfTest(ipAddress, FileName);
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
