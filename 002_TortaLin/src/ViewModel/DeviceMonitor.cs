using System;
using System.Linq;
using LorreLor.Data;
using LorreLor.Settings;
using TortaLin.ViewModel.Data;
using VocomDevices;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// Watches one of the shown devices: the one the user picked, else the preferred device, else
    /// the first one. A state is reported once it has lasted MonitorHysteresisTime, and battery or
    /// WLAN quality once it turns to a warning or an error; nothing is reported while the device
    /// is being updated.
    /// </summary>
    internal class DeviceMonitor : IDeviceMonitor
    {
        private readonly IDeviceList deviceList;

        /// <summary>
        /// Null until the monitored device's first state has been reported.
        /// </summary>
        private State? reportedState;
        private State pendingState;
        private int pendingStateSince;
        private BatteryQuality reportedBatteryQuality;
        private WlanQuality reportedWlanQuality;

        public event Action<Device> ShowStatusMessage;
        public event Action<QualityNotificationData, bool> ShowErrorMessage;

        public DeviceMonitor(IDeviceList deviceList)
        {
            this.deviceList = deviceList;
        }

        public string MonitoredDeviceSerialNumber { get; private set; }

        /// <summary>
        /// Null while the monitored device is not among the shown devices.
        /// </summary>
        public Device GetMonitoredDevice()
        {
            return deviceList.ShownDevices.FirstOrDefault(device => device.SerialNumber == MonitoredDeviceSerialNumber);
        }

        public void SetMonitoredDevice(Device dmDevice)
        {
            if (dmDevice?.SerialNumber != MonitoredDeviceSerialNumber)
            {
                Reset();
                MonitoredDeviceSerialNumber = dmDevice?.SerialNumber;
            }
        }

        public void Update(IDeviceGate deviceGate, IDeviceUpdate autoUpdateController)
        {
            // The gate was started without status polling; the tray asks for the status itself.
            deviceGate.TimeSyncDevices();

            Device device = GetMonitoredDevice();
            if (device == null)
            {
                PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
                SetMonitoredDevice(deviceList.ShownDevices.FirstOrDefault(item => preferredDevice.IsSet && item.NumericSerialNumber == preferredDevice.SerialNumber)
                                   ?? deviceList.ShownDevices.FirstOrDefault());
                device = GetMonitoredDevice();
            }

            // An update runs the device through its states on purpose.
            if (device == null || autoUpdateController.IsUpdating(device))
            {
                return;
            }

            if (device.State != pendingState)
            {
                pendingState = device.State;
                pendingStateSince = Environment.TickCount;
            }
            if (pendingState != reportedState && (reportedState == null || Environment.TickCount - pendingStateSince >= Vocom2Registry.MonitorHysteresisTime))
            {
                reportedState = pendingState;
                ShowStatusMessage?.Invoke(device);
            }

            if (deviceGate.EnsureDeviceStatusPresent(device))
            {
                if (device.CurrentVbatQuality != reportedBatteryQuality)
                {
                    reportedBatteryQuality = device.CurrentVbatQuality;
                    bool isError = reportedBatteryQuality == BatteryQuality.VERYEMPTY || reportedBatteryQuality == BatteryQuality.ERROR;
                    if (isError || reportedBatteryQuality == BatteryQuality.EMPTY || reportedBatteryQuality == BatteryQuality.FULL)
                    {
                        // Warnings go by themselves; an error stays until the user closes it.
                        ShowErrorMessage?.Invoke(new QualityNotificationData(device.Name, device.Variant, false, isError), !isError);
                    }
                }

                if (device.CurrentWlanQuality != reportedWlanQuality)
                {
                    reportedWlanQuality = device.CurrentWlanQuality;
                    bool isError = reportedWlanQuality == WlanQuality.ERROR;
                    if (isError || reportedWlanQuality == WlanQuality.Weak)
                    {
                        ShowErrorMessage?.Invoke(new QualityNotificationData(device.Name, device.Variant, true, isError), !isError);
                    }
                }
            }
        }

        public void Reset()
        {
            MonitoredDeviceSerialNumber = null;
            reportedState = null;
            reportedBatteryQuality = BatteryQuality.Unknown;
            reportedWlanQuality = WlanQuality.Unknown;
        }
    }
}
