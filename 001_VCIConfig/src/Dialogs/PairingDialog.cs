/*
 * Shows a pairing form filled from the master's current device, with its tester name, device name,
 * serial number and paired state. The user edits the tester name and saves to pair the device.
 * While open, it listens for device changes and closes itself if the device becomes unknown. The
 * result is left in Message and DialogResult.
 */
using Generics.Utils;
using LorreLor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VCIConfig.LangResources;

namespace VCIConfig.Dialogs
{
    /// <summary>
    /// Interaction logic for PairingDialog.xaml
    /// </summary>
    public partial class PairingDialog : Window
    {
        public FrameworkMaster master { get; set; } = null;

        /// <summary>
        /// Empty until a save attempt, then holds the localized success or failure text for the
        /// caller to read after the dialog closes.
        /// </summary>
        public string Message { get; private set; } = string.Empty;

        DevicePairingItem DataItem = new DevicePairingItem();

        public PairingDialog(FrameworkMaster master)
        {
            string clock0 = DateTime.Now.ToLongTimeString();
            string clock1 = DateTime.Now.ToShortDateString();

            this.master = master;
            this.Initialized += Window_Initialized;

            this.Closed += Window_Closed;

            InitializeComponent();
        }

        void Window_Initialized(object sender, EventArgs e)
        {
            if (master != null)
            {
                DataItem.TesterName = master.mVocom2DeviceGate.CurrentDevice.TesterId;
                if (string.IsNullOrEmpty(DataItem.TesterName))
                {
                    // Falls back to the tester name remembered from the last successful pairing.
                    DataItem.TesterName = PropertiesSettingsUtil.TesterName;
                }

                DataItem.DeviceName = master.mVocom2DeviceGate.CurrentDevice.Name;
                DataItem.SerialNumber = master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                DataItem.IsPair = master.mVocom2DeviceGate.CurrentDevice.IsPaired;
            }

            PairingView.DataContext = DataItem;

            TesterNameBox.Focus();

            if (master != null)
            {
                // Subscribes to device changes; Window_Closed removes the subscription by passing
                // false.
                master.SetDeviceChanged(Master_DeviceChanged, true);
            }
        }

        void Window_Closed(object sender, EventArgs e)
        {
            this.Initialized -= Window_Initialized;
            this.Closed -= Window_Closed;

            if (master != null)
            {
                master.SetDeviceChanged(Master_DeviceChanged, false);
            }
            // Cleared so later device events or clicks find null and do nothing.
            this.master = null;
        }

        void Master_DeviceChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher so the check and Close run on the window's thread, whatever
            // thread raised the event.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (master != null && master.mVocom2DeviceGate.IsUnknownDevice)
                {
                    Close();
                }
            }));
        }


        void SaveToDeviceClick(object sender, RoutedEventArgs e)
        {
            if (master == null) return;

            // Stops if the connected device changed after the form was filled, so the name is
            // never written to another device.
            if (master.mVocom2DeviceGate.CurrentDevice.SerialNumber.Equals(DataItem.SerialNumber) == false) return;//refused pairing

            Mouse.OverrideCursor = Cursors.Wait;

            ConfigApiResult result = master.mVocom2DeviceGate.PairDevice(DataItem.SerialNumber, DataItem.TesterName);
            Mouse.OverrideCursor = null;
            Message = string.Empty;
            // Only Success counts.
            if (result != ConfigApiResult.Success)
            {
                Message = LangResources.Resources.MsgDevicePairingFailed;
                // Setting DialogResult closes a window shown with ShowDialog.
                base.DialogResult = false;
            }
            else
            {
                // Saved as the fallback for the next dialog.
                PropertiesSettingsUtil.TesterName = DataItem.TesterName;
                Message = LangResources.Resources.MsgPairedDone;
                base.DialogResult = true;
            }
        }
    }
}
