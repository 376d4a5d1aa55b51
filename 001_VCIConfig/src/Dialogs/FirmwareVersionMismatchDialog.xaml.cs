/*
 * A modal window tied to the device that was current when it opened; it confirms the firmware
 * update only for that same device. On initialization it copies the current serial number and
 * registers for device-change notifications. A change that leaves the gate with an unknown device
 * closes the window. The update button sets DialogResult to true only while the current serial
 * still matches the captured one. Closing unhooks every handler and drops the master reference.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.Dialogs
{
    /// <summary>
    /// Interaction logic for FirmwareVersionMismatchDialog.xaml
    /// </summary>
    public partial class FirmwareVersionMismatchDialog : Window
    {
        public FrameworkMaster master { get; private set; }
        private String SerialNumber
        { get; set; } = "00000000";

        public FirmwareVersionMismatchDialog(FrameworkMaster master)
        {
            this.master = master;
            Initialized += Window_Initialized;
            Closed += Window_Closed;
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            if (master != null)
            {
                SerialNumber = master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                master.SetDeviceChanged(Master_DeviceChanged, true);
            }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            Initialized -= Window_Initialized;
            Closed -= Window_Closed;
            master?.SetDeviceChanged(Master_DeviceChanged, false);
            master = null;
        }
        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // The check and Close are queued on the window's dispatcher, so they run on the UI
            // thread whatever thread raised the device change.
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                if (master != null && master.mVocom2DeviceGate.IsUnknownDevice)
                {
                    Close();
                }
            });
        }

        private void UpdateFirmwareClick(object sender, RoutedEventArgs e)
        {
            if (master == null)
            {
                return;
            }
            // If a different device became current after the dialog opened, the click is ignored
            // and the dialog stays open.
            if (!master.mVocom2DeviceGate.CurrentDevice.SerialNumber
                .Equals(SerialNumber))
            {
                return;
            }
            DialogResult = true;
        }
    }
}
