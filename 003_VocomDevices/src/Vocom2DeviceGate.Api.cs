using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VocomDevices.ConfigDllApi.Structures;
using VocomDevices.LocateDllApi;
using VocomDevices.LocateDllApi.Constants;
using VocomDevices.LocateDllApi.Structures;

namespace VocomDevices
{
	/// <summary>
	/// The gate's members for the configurator's newer pages and the tray program: device mapping
	/// by section, backup configuration, unpairing, update and reboot that run to their end,
	/// preferred device, error memory and self-test readers, the connection test, and the Device
	/// based calls.
	/// </summary>
	public partial class Vocom2DeviceGate
	{
		/// <summary>
		/// Reads the mapping entry of one section (1..8).
		/// </summary>
		public LocateApiResult GetDeviceMappingItem(uint SectionID, out InitInformationItem InfoItem)
		{
			InfoItem = new InitInformationItem() { SectionID = SectionID };
			return GetDeviceMappingItem(InfoItem);
		}

		/// <summary>
		/// The sections (1..8) that hold a mapping entry.
		/// </summary>
		public LocateApiResult GetDeviceNumbers(out List<uint> DeviceIds)
		{
			DeviceIds = new List<uint>();
			if (!IsLocateApi) { return LocateApiResult.Error; }

			for (uint sectionID = DeviceInitInformationDefines.MinIDInformationBlock; sectionID <= DeviceInitInformationDefines.MaxIDInformationBlock; sectionID++)
			{
				if (GetDeviceMappingItem(sectionID, out InitInformationItem _) == LocateApiResult.Ok)
				{
					DeviceIds.Add(sectionID);
				}
			}
			return LocateApiResult.Ok;
		}

		/// <summary>
		/// Gives the new device name to every mapping entry of this device ("SN" + serial number).
		/// </summary>
		public LocateApiResult UpdateDeviceMappingName(string SerialNumber, string Name)
		{
			if (!IsLocateApi) { return LocateApiResult.Error; }

			LocateApiResult result = LocateApiResult.Ok;
			string deviceObject = VocomDefines.NormalizeSerialNumber(SerialNumber);
			for (uint sectionID = DeviceInitInformationDefines.MinIDInformationBlock; sectionID <= DeviceInitInformationDefines.MaxIDInformationBlock; sectionID++)
			{
				if (GetDeviceMappingItem(sectionID, out InitInformationItem item) == LocateApiResult.Ok && item.Object == deviceObject)
				{
					item.Name = Name;
					LocateApiResult itemResult = SetDeviceMappingItem(item);
					if (itemResult != LocateApiResult.Ok) { result = itemResult; }
				}
			}
			return result;
		}

		/// <summary>
		/// The configuration the device had before this gate last changed it; General_Error when
		/// the gate has not changed it yet.
		/// </summary>
		public ConfigApiResult GetBackupConfiguration(string SerialNumber, out DeviceConfig backupConfig)
		{
			backupConfig = null;
			if (string.IsNullOrEmpty(SerialNumber)) { return ConfigApiResult.INVALID_DEVICE_ID; }

			lock (dllLock)
			{
				if (!mBackupConfigurations.TryGetValue(SerialNumber, out DeviceConfig backup)) { return ConfigApiResult.General_Error; }
				backupConfig = (DeviceConfig)backup.Clone();
				return ConfigApiResult.Success;
			}
		}

		public ConfigApiResult UnpairDevice(string SerialNumber)
		{
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			ConfigApiResult result = ConfigApiResult.INVALID_DEVICE_ID;
			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return result; }
			result = (ConfigApiResult)mConfigApi.UnpairDevice(ipAddress);
			return result;
		}

		/// <summary>
		/// Starts the update and follows it to its end, reporting every progress step into
		/// updateProgress2; the call blocks until the update is done or has failed. True on success.
		/// </summary>
		public bool RunDeviceUpdate2(Device dmDevice, string Package, UpdateItem2 updateProgress2)
		{
			string serialNumber = dmDevice?.SerialNumber;
			ConfigApiResult result = RunDeviceUpdate(serialNumber, Package);
			while (result == ConfigApiResult.InProgress)
			{
				Thread.Sleep(500);
				result = GetDeviceUpdateProgress(serialNumber, out UpdateState state, out int progress);
				updateProgress2?.Report(state, progress, result);
			}
			if (result != ConfigApiResult.Success)
			{
				updateProgress2?.Report(UpdateState.Error, 0, result);
			}
			return result == ConfigApiResult.Success;
		}

		/// <summary>
		/// Asks the device to reboot. With waitForReboot the call blocks until the device is back
		/// (Success) or its reboot has timed out or it is gone (RebootFailed).
		/// </summary>
		public ConfigApiResult Reboot(string SerialNumber, bool waitForReboot)
		{
			ConfigApiResult result = Reboot(SerialNumber);
			if (result != ConfigApiResult.Success || !waitForReboot) { return result; }

			// The refresh thread moves the reboot state on; the gate waits 10 s longer than the
			// reboot may take, in case that thread is not running.
			int millis = Environment.TickCount;
			while ((Environment.TickCount - millis) <= mLocateApi.TimeAfterReboot + 10000)
			{
				Thread.Sleep(300);
				Device device = GetDevice(SerialNumber);
				if (device == null || device.RebootState == Device.RebootTypeEnum.Timeout) { break; }
				if (!device.IsReboot) { return ConfigApiResult.Success; }
			}
			return ConfigApiResult.RebootFailed;
		}

		/// <summary>
		/// The live entry whose serial number is the preferred device's; null when no preferred
		/// device is set or it is not listed.
		/// </summary>
		public Device GetPreferredDevice()
		{
			PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
			if (!preferredDevice.IsSet) { return null; }

			lock (dllLock)
			{
				return mDevices.Values.FirstOrDefault(device => device.NumericSerialNumber == preferredDevice.SerialNumber);
			}
		}

		public int GetDeviceCount()
		{
			lock (dllLock)
			{
				return mDevices.Count;
			}
		}

		public bool IsDevicePresent(string SerialNumber)
		{
			return GetDevice(SerialNumber) != null;
		}

		/// <summary>
		/// The library writes the error memory into a temporary file, which the returned reader
		/// reads and deletes when disposed.
		/// </summary>
		public ConfigApiStreamReader GetErrorMemory(string SerialNumber)
		{
			string FileName = GetTemporaryFileName(SerialNumber, "ErrorMemory");
			return new ConfigApiStreamReader(GetErrorMemory(SerialNumber, FileName), FileName);
		}

		/// <summary>
		/// Runs the self-test; the returned reader reads its log from a temporary file, which it
		/// deletes when disposed.
		/// </summary>
		public ConfigApiStreamReader SelfTest(string SerialNumber)
		{
			string FileName = GetTemporaryFileName(SerialNumber, "SelfTest");
			return new ConfigApiStreamReader(SelfTest(SerialNumber, FileName), FileName);
		}

		/// <summary>
		/// The connection test on a vehicle line of the device: bus "CAN" (channel 0 or 1, baud rate
		/// 0 for the device's own detection), "J1708", or "DOIP" (the device's Ethernet detection).
		/// Success when the vehicle answers; Detected is the baud rate found, for DOIP the
		/// Device.DoipStatusEnum value.
		/// </summary>
		public ConfigApiResult ComTest(string SerialNumber, string Bus, int Channel, uint Baudrate, out uint Detected)
		{
			Detected = 0;
			if (!IsConfigApi) { return ConfigApiResult.ConfigApiNotLoaded; }

			IPAddressItem ipAddress = new IPAddressItem();
			SerialNumberToIPAddress(SerialNumber, ipAddress);
			if (string.IsNullOrEmpty(ipAddress.Address)) { return ConfigApiResult.INVALID_DEVICE_ID; }
			return (ConfigApiResult)mConfigApi.ComTest(ipAddress, Bus, Channel, Baudrate, out Detected);
		}

		// -------------------- Device based calls (tray program)
		/// <summary>
		/// Pairs the device to this computer, named by its host name.
		/// </summary>
		public bool PairDevice(Device dmDevice)
		{
			return PairDevice(dmDevice?.SerialNumber, Environment.MachineName) == ConfigApiResult.Success;
		}

		public bool GetDeviceStatus(Device dmDevice)
		{
			return GetDeviceStatus(dmDevice, false) == ConfigApiResult.Success;
		}

		/// <summary>
		/// Reads the device status unless the device already holds one.
		/// </summary>
		public bool EnsureDeviceStatusPresent(Device dmDevice)
		{
			return dmDevice != null && (dmDevice.ContainsDeviceStatus || GetDeviceStatus(dmDevice));
		}

		public bool SetFactoryDefaults(Device dmDevice)
		{
			return SetFactoryDefaults(dmDevice?.SerialNumber) == ConfigApiResult.Success;
		}

		public bool Reboot(Device dmDevice)
		{
			return Reboot(dmDevice?.SerialNumber, false) == ConfigApiResult.Success;
		}

		/// <summary>
		/// A file name in the temporary folder that does not exist yet, so that a call that writes
		/// no file is told apart from one that does.
		/// </summary>
		private static string GetTemporaryFileName(string SerialNumber, string Kind)
		{
			return Path.Combine(Path.GetTempPath(), string.Format("Vocom_{0}_{1}_{2}.txt", Kind, SerialNumber, Guid.NewGuid().ToString("N")));
		}
	}
}
