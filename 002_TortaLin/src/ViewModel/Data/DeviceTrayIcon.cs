/*
 * Chooses the tray icon from the monitored device's battery and WLAN quality, and tracks whether
 * the icon changed since the caller last fetched it. Update picks the icon and sets a sticky flag
 * when it changes. GetTrayIcon returns the icon and clears the flag, so callers poll Update and
 * fetch the icon only when Update returns true.
 */
using System.Diagnostics;
using System.Drawing;
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel.Data 
{
	internal class DeviceTrayIcon : IDeviceTrayIcon
	{
		private static readonly Icon TortaLinMainIcon = TortaLinResources.TortaLinMainIcon;
		
		private static readonly Icon TortaLinMainIconError = TortaLinResources.TortaLinMainIconError;
		
		private static readonly Icon TortaLinMainIconWarning = TortaLinResources.TortaLinMainIconWarning;
		
		private static readonly Icon TortaLinMainIconOK = TortaLinResources.TortaLinMainIconOK;

		Icon trayIcon;
		
		private string trayIconFriendlyName;
		private bool trayIconUpdated;
		
		public bool Update(Device dmMonitoredDevice)
		{
			Icon newIcon = GetNotifyIcon(dmMonitoredDevice);
			// The icons are static readonly instances, so a reference comparison detects a real
			// change. Update never clears the flag, so a change that has not been fetched yet is
			// not lost.
			if(trayIcon != newIcon)
			{
				trayIcon = newIcon;
				trayIconUpdated = true;
			}
			return trayIconUpdated;
		}
	
		public Icon GetTrayIcon()
		{
			trayIconUpdated = false;
			Logger.Debug(trayIconFriendlyName);
			return trayIcon;
		}
		
		private Icon GetNotifyIcon(Device dmMonitoredDevice)
		{
			if(dmMonitoredDevice == null)
			{
				trayIconFriendlyName = "Default";
				return TortaLinMainIcon;
			}

			// The error checks come first, so a device with an ERROR WLAN and a FULL battery gets
			// the error icon, not the warning icon.
			if(dmMonitoredDevice.CurrentVbatQuality == BatteryQuality.ERROR ||
			   dmMonitoredDevice.CurrentVbatQuality == BatteryQuality.VERYEMPTY || 
			   dmMonitoredDevice.CurrentWlanQuality == WlanQuality.ERROR)
			{
				trayIconFriendlyName = "Error";
				return TortaLinMainIconError;
			}

			if(dmMonitoredDevice.CurrentVbatQuality == BatteryQuality.EMPTY ||
			   dmMonitoredDevice.CurrentVbatQuality == BatteryQuality.FULL)
			{
				trayIconFriendlyName = "Warning";
				return TortaLinMainIconWarning;
			}

			trayIconFriendlyName = "OK";
			return TortaLinMainIconOK;
		}
	}
}
