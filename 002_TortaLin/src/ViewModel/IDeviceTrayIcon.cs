/*
 * Contract that updates from the monitored device and supplies the tray icon.
 */
using System.Drawing;
using VocomDevices;

namespace TortaLin.ViewModel
{

    public interface IDeviceTrayIcon
    {
        // Public methods

        bool Update(Device dmMonitoredDevice);

        Icon GetTrayIcon();
    }

}
