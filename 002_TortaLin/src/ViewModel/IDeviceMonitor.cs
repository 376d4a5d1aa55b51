/*
 * Contract for tracking one monitored device: it can be set and read, refreshed through a device
 * gate and an IDeviceUpdate, and reset, and its status messages and quality errors are raised as
 * events.
 */
using System;
using VocomDevices;

namespace TortaLin.ViewModel
{
    public interface IDeviceMonitor
    {
        // Events

        event Action<Device> ShowStatusMessage;

        event Action<TortaLin.ViewModel.Data.QualityNotificationData, bool> ShowErrorMessage;

        // Properties

        string MonitoredDeviceSerialNumber { get; }

        // Public methods

        Device GetMonitoredDevice();

        void SetMonitoredDevice(Device dmDevice);

        void Update(IDeviceGate deviceGate, IDeviceUpdate autoUpdateController);

        void Reset();
    }

}
