/*
 * Contract that updates from the monitored device and supplies the tooltip text.
 */
using VocomDevices;

namespace TortaLin.ViewModel
{

    public interface IDeviceTrayToolTip
    {
        // Public methods

        bool Update(Device dmMonitoredDevice);

        string GetToolTipText();
    }

}
