/*
 * Contract for choosing a preferred device: it can be set and connected by serial number,
 * auto-selected from a device gate and an observable list, or reset and disconnected as a task,
 * with events for new access points, their clearing, and the preferred device returning or being
 * paired.
 */
using VocomNetworks.AccessPoints;
using System;
using VocomDevices;

namespace TortaLin.ViewModel
{

    public interface IDeviceAutoConnect
    {
        // Events

        event Action ClearNewVocomAccessPointDetected;

        event Action<VocomAccessPoint> NewVocomAccessPointDetected;

        event Action<Device> PreferredDeviceHasReturned;

        event Action<Device> PreferredDeviceIsPaired;

        // Public methods

        void SetAndConnectPreferredDevice(int serialNumber);
        void AutoSelectPreferredDevice(IDeviceGate deviceGate, IObservableDeviceCollection deviceList, bool updateOnly);
        System.Threading.Tasks.Task ResetAndDisconnectPreferredDevice(IDeviceGate deviceGate, IObservableDeviceCollection deviceList);
    }
}
