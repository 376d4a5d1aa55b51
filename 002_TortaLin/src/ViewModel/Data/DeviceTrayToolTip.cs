/*
 * Builds the tray tooltip text for the monitored device and reports when it needs redrawing.
 * Update rebinds to the current device and rebuilds the text only when toolTipUpdated is set. The
 * flag is set by a device swap, by a change to the device's Name, SerialNumber or State, or by a
 * language switch. GetToolTipText returns the text and clears the flag. Property and language
 * events only set the flag, so the visible text changes on the next Update.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using TortaLin.Utils;
using static TortaLin.Utils.LocalizationHelper;
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel.Data
{	
	internal class DeviceTrayToolTip : IDeviceTrayToolTip
	{
		private string appName;
		private Device monitoredDevice;
		private string monitoredDeviceName;
		private string monitoredDeviceSerialNumberLabel;
		private string monitoredDeviceSerialNumber;
		private string monitoredDeviceStateLabel;
		private State monitoredDeviceState;
		private string toolTipText;
		private bool toolTipUpdated;
		
		public static string TestVersion { get; }

		static DeviceTrayToolTip()
		{
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (version.Contains(".99.") || version.EndsWith(".99"))
			{
				TestVersion = "-=[TEST VERSION]=-" + Environment.NewLine;
			}
		}
		
		/// <summary>
		/// Subscribes to the static LanguageChanged event and loads the labels once right away, so
		/// the first Update already has text to use.
		/// </summary>
		public DeviceTrayToolTip()
		{
			LocalizationHelper.LanguageChanged += UpdateLocalization;
			UpdateLocalization();
		}

		public bool Update(Device dmMonitoredDevice)
		{
			// Add or remove event handler from monitored device object
			if (monitoredDevice != dmMonitoredDevice)
			{
				// Unhooking the previous device stops its later property changes from flagging
				// this tooltip. When the new device is null, the cached name, serial number and
				// state are kept but not used, because the app name is shown instead.
				if (monitoredDevice != null)
				{
					monitoredDevice.PropertyChanged -= MonitoredDevicePropertyChanged;
				}

				monitoredDevice = dmMonitoredDevice;
				
				if (monitoredDevice != null)
				{
					monitoredDevice.PropertyChanged += MonitoredDevicePropertyChanged;
					monitoredDeviceName = dmMonitoredDevice.Name;
					monitoredDeviceSerialNumber = dmMonitoredDevice.SerialNumber;
					monitoredDeviceState = dmMonitoredDevice.State;
				}
				
				toolTipUpdated = true;
			}
			
			// Build tooltip
			if (monitoredDevice == null)
			{
				if(toolTipText != appName)
				{
					toolTipText = appName;
					toolTipUpdated = true;
				}
			}
			else
			{
				if (toolTipUpdated)
				{
					toolTipText = BuildMonitoredDeviceToolTip();
				}
			}

			return toolTipUpdated;
		}
		
		public string GetToolTipText()
		{
			toolTipUpdated = false;
			Logger.Debug(toolTipText);
			return toolTipText;
		}		
		
		private void UpdateLocalization()
		{
			appName = TestVersion + LanguageResources.AppName;
			monitoredDeviceSerialNumberLabel = LanguageResources.ToolTip_SerialNumber;
			monitoredDeviceStateLabel = LanguageResources.ToolTip_DeviceStatus;
			toolTipUpdated = true;
		}
		
		private void MonitoredDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(Device.Name):
					monitoredDeviceName = (sender as Device)?.Name ?? "";
					toolTipUpdated = true;
					break;

				case nameof(Device.SerialNumber):
					monitoredDeviceSerialNumber = (sender as Device)?.SerialNumber ?? "";
					toolTipUpdated = true;
					break;

				case nameof(Device.State):
					monitoredDeviceState = (sender as Device)?.State ?? default(State);
					toolTipUpdated = true;
					break;
			}
		}
		
		private string BuildMonitoredDeviceToolTip()
		{
			string toolTip = $"{monitoredDeviceName}{Environment.NewLine}{monitoredDeviceSerialNumberLabel} {monitoredDeviceSerialNumber}{Environment.NewLine}{string.Format(monitoredDeviceStateLabel, DisplayedStatus(monitoredDeviceState))}";
			// Example: a 70-character result gives toRemove = 70 - 63 + 3 = 10, so a 25-character
			// name is cut to 15 characters plus "...", which makes the total exactly 63. Only the
			// name is shortened. If the name has 10 characters or fewer, the whole tooltip falls
			// back to the app name.
			if (toolTip.Length > 63) // Tooltip text cannot exceed 63 characters
			{
				int toRemove = toolTip.Length - 63 + 3;
				if (monitoredDeviceName.Length - toRemove > 0)
				{
					toolTip = $"{monitoredDeviceName.Substring(0, monitoredDeviceName.Length - toRemove)}...{Environment.NewLine}{monitoredDeviceSerialNumberLabel} {monitoredDeviceSerialNumber}{Environment.NewLine}{string.Format(monitoredDeviceStateLabel, DisplayedStatus(monitoredDeviceState))}";
				}
				else
				{
					toolTip = appName;
				}
			}

			return toolTip;
		}
		
		private static string DisplayedStatus(State state)
		{
			// Falls back to the enum name when the localized label is null or empty.
			string status = LanguageResources.GetState(state);
			if (string.IsNullOrEmpty(status))
			{
				status = state.ToString();
			}

			return status;
		}
	}
}
