/*
 * Exposes the current device and the shared auto-connect view model taken from a FrameworkMaster,
 * and decides whether the pair or unpair button is shown for that device. The constructor
 * subscribes to the auto-connect view model's change events and re-raises both button visibilities
 * whenever AutoConnectEnabled changes.
 */
using System.ComponentModel;
using System.Windows;
using VocomDevices;
using LorreLor.Data;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    public class HeaderMenuViewModel : INotifyPropertyChangedImpl
    {
        private readonly FrameworkMaster mFrameworkMaster;

        public HeaderMenuViewModel(FrameworkMaster frameworkMaster)
        {
            mFrameworkMaster = frameworkMaster;
            // AutoConnect is read through the master on every access; this subscription is
            // attached to the instance present at construction.
            AutoConnect.PropertyChanged += AutoConnect_PropertyChanged;
        }

        public Device Device => mFrameworkMaster.mVocom2DeviceGate.CurrentDevice;

        public AutoConnectViewModel AutoConnect => mFrameworkMaster.mPreferredDeviceController.AutoConnectViewModel;

        private void AutoConnect_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AutoConnectViewModel.AutoConnectEnabled))
            {
                NotifyPropertyChanged(nameof(UnpairingButtonVisibility));
                NotifyPropertyChanged(nameof(PairingButtonVisibility));
            }
        }

        public Visibility UnpairingButtonVisibility
        {
            get
            {
                var deviceGate = mFrameworkMaster.mVocom2DeviceGate;
                // Unpair shows only for a known, paired device; with auto-connect on it also needs
                // the device to be non-preferred and on USB. Example: paired USB device, not
                // preferred, auto-connect on gives Visible.
                if (deviceGate.IsUnknownDevice ||
                    !deviceGate.CurrentDevice.IsPaired ||
                    (AutoConnect.AutoConnectEnabled &&
                     (deviceGate.CurrentDevice.IsPreferredDevice || deviceGate.CurrentDevice.ConnectionType != ConnectionType.USB)))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility PairingButtonVisibility
        {
            get
            {
                var deviceGate = mFrameworkMaster.mVocom2DeviceGate;
                // Mirrors the unpair rule with the paired test reversed, so the two buttons are
                // never visible together.
                if (deviceGate.IsUnknownDevice ||
                    deviceGate.CurrentDevice.IsPaired ||
                    (AutoConnect.AutoConnectEnabled &&
                     (deviceGate.CurrentDevice.IsPreferredDevice || deviceGate.CurrentDevice.ConnectionType != ConnectionType.USB)))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }
    }
}
