/*
 * Contract for device updates: exposes the updating device, checks by device or serial number,
 * resets, and tries to select and update one of the shown devices.
 */
using System.Collections.Generic;
using VocomDevices;

namespace TortaLin.ViewModel
{

    public interface IDeviceUpdate
    {
        // Properties

        Device UpdatingDevice { get; }

        // Public methods

        void Reset();

        bool IsUpdating(Device dmDevice);

        bool IsUpdating(string serialNumber);

        void TrySelectAndUpdateDevice(IEnumerable<Device> shownDeviceList, bool isDeviceLocked);
    }

}
