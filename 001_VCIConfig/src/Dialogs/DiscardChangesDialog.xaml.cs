/*
 * Asks the user to confirm discarding changes, and accepts only while the device that was current
 * at opening is still current. Window_Initialized records that device's serial number and
 * subscribes to device changes through master; Window_Closed undoes both and clears master. When
 * the device becomes unknown the dialog closes itself, and a click after a device switch does
 * nothing.
 */
using System;
using System.Windows;
using VCIConfig;

namespace VCIConfig.Dialogs
{
    public partial class DiscardChangesDialog : Window
    {
        public FrameworkMaster master { get; set; }

        private string SerialNumber {
            get;
            set;
        }

        public DiscardChangesDialog(FrameworkMaster master)
        {
            this.master = master;
            // Placeholder until Window_Initialized runs; with a null master it is never compared.
            this.SerialNumber= "00000000";

            this.Initialized += Window_Initialized;
            this.Closed += Window_Closed;
            this.InitializeComponent();
        }

        private void Window_Initialized(object sender, System.EventArgs e)
        {
            if (this.master != null)
            {
                this.SerialNumber = this.master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                this.master.SetDeviceChanged(this.Master_DeviceChanged, true);
            }
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            this.Initialized -= Window_Initialized;
            this.Closed -= Window_Closed;

            if (this.master != null)
            {
                this.master.SetDeviceChanged(this.Master_DeviceChanged, false);
            }

            this.master = null;
        }

        private void Master_DeviceChanged(object sender, System.EventArgs e)
        {
            // The check and Close are queued onto the window's UI thread, and master is tested
            // again because Window_Closed may have cleared it in the meantime.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (this.master != null)
                {
                    if (this.master.mVocom2DeviceGate.IsUnknownDevice)
                    {
                        this.Close();
                    }
                }
            }), new object[0]);
        }

        private void DiscardChangesClick(object sender, RoutedEventArgs e)
        {
            if (this.master == null)
            {
                return;
            }

            if (!this.master.mVocom2DeviceGate.CurrentDevice.SerialNumber.Equals(this.SerialNumber))
            {
                return;
            }

            // Closes the modal dialog with a true result.
            this.DialogResult = true;
        }
    }
}
