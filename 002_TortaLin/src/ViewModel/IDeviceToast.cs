/*
 * Contract for device notifications: new access points and their clearing, a connected preferred
 * device, status messages and quality errors that may auto-dismiss; PreferredDeviceSelected passes
 * back an int.
 */
using VocomNetworks.AccessPoints;
using System;
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel
{
    public interface IDeviceToast
    {
        // Events

        event Action<int> PreferredDeviceSelected;

        // Public methods

        void ShowNewVocomAccessPointDetected(VocomAccessPoint vocomAccessPoint);
        void ClearNewVocomAccessPointDetected();

        void ShowConnected(Device dmPreferredDevice);

        void ShowStatusMessage(Device dmDevice);

        void ShowErrorMessage(TortaLin.ViewModel.Data.QualityNotificationData qualityNotification, bool autoDismiss = false);
    }

}
