/*
 * Contract for device operations: pairing, status checks, configuration read and write by serial
 * number, running an update package, time sync, factory defaults and reboot; most calls return a
 * bool, and the configuration calls return a ConfigApiResult.
 */
using VocomDevices;
using LorreLor;
using LorreLor.Data;

namespace TortaLin.ViewModel
{

    public interface IDeviceGate
    {
        // Public methods

        bool PairDevice(Device dmDevice);

        bool GetDeviceStatus(Device dmDevice);

        bool EnsureDeviceStatusPresent(Device dmDevice);

        ConfigApiResult GetDeviceConfiguration(string SerialNumber, out DeviceConfig deviceConfig);

        ConfigApiResult SetDeviceConfiguration(string SerialNumber, DeviceConfig deviceConfig);

        bool RunDeviceUpdate2(Device dmDevice, string Package, UpdateItem2 updateProgress2);

        void TimeSyncDevices();

        bool SetFactoryDefaults(Device dmDevice);

        bool Reboot(Device dmDevice);
    }

}
