using VocomDevices;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// The device library's gate as the tray uses it: Vocom2DeviceGate has every IDeviceGate
    /// member already.
    /// </summary>
    internal class DeviceGate : Vocom2DeviceGate, IDeviceGate
    {
        public DeviceGate(IDeviceLangResources langResources) : base(langResources)
        {
        }
    }
}
