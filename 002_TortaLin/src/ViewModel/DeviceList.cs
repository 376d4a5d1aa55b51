using System.Linq;
using LorreLor.Data;
using TortaLin.ViewModel.Data;
using VocomDevices;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// The gate's devices as copies owned by the UI thread; Update refreshes them from the gate's
    /// live list. Adapters paired to another tester belong to someone else and are not shown.
    /// </summary>
    internal class DeviceList : IDeviceList
    {
        private readonly Vocom2DeviceGate deviceGate;

        public DeviceList(Vocom2DeviceGate deviceGate)
        {
            this.deviceGate = deviceGate;
        }

        public IObservableDeviceCollection AllDevices { get; } = new ObservableDeviceCollection();

        public IObservableDeviceCollection ShownDevices { get; } = new ObservableDeviceCollection();

        public void Reset()
        {
            AllDevices.Reset();
            ShownDevices.Reset();
        }

        public void Update()
        {
            // Fresh copies on every pass: the collections keep their own instances and copy the
            // new values into them.
            Device[] devices = deviceGate.GetDevices().Select(device => new Device(device)).ToArray();
            AllDevices.Update(devices);
            ShownDevices.Update(devices.Where(device => device.PairingState != PairingType.PairForeign));
        }
    }
}
