/*
 * Shows the firmware update page for the currently connected device and starts the upload. One
 * UpdateInfoItem is both the DataContext and the store of device and package state, and every
 * method reads and writes it. After loading, the control listens to the master's device-changed
 * event and moves each notification to the UI thread. There, UpdateState re-reads the device,
 * works out CanExecute and CanUpdate, and rebinds the view. The update button goes through
 * UpdateClick into the static PerformDeviceUpdate. That method confirms a firmware type switch,
 * shows the upload dialog, and on success resets and reboots the device from a background task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using VCIConfig.Dialogs;
using VCIConfig.ViewModel;
using VocomDevices;
using VocomDevices.LocateDllApi.Constants;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;

namespace VCIConfig.UserControls
{
    public partial class DeviceUpdate : UserControl, IDisposable
    {
        /// <summary>
        /// Dispose clears this field. The asynchronous handlers check it for null because
        /// notifications already queued on the dispatcher can still run afterwards.
        /// </summary>
        private FrameworkMaster master;
        private readonly UpdateInfoItem mUpdateDate;
        private readonly MainWindowViewModel m_mmvmViewModel;
        private bool disposed;

        public DeviceUpdate(FrameworkMaster master, MainWindowViewModel _mmvmViewModel)
        {
            // The item is given UpdateClick and this control's Dispatcher before
            // InitializeComponent, so it already exists when bindings are set up.
            mUpdateDate = new UpdateInfoItem(UpdateClick, Dispatcher);
            this.master = master;
            InitializeComponent();
            Loaded += DeviceUpdate_Loaded;
            this.DataContext = mUpdateDate;
            m_mmvmViewModel = _mmvmViewModel;

            // Each time the package field is resized, the error message gets the same rendered
            // width.
            xUpdatePackage.SizeChanged += (sender, e) =>
            {
                xUpdatePackageErrorMessage.Width = xUpdatePackage.RenderSize.Width;
            };
        }

        //
        // IDisposable
        //
        private void DeviceUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            // Registration waits for Loaded. The same call with false in Dispose removes the
            // handler again.
            master?.SetDeviceChanged(Master_DeviceChanged, true);
            UpdateState();
            UpdateData();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag is set on every call. A second Dispose therefore skips the unregister
        /// and cleanup block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // unregister the event handler of the event passed down
                    master?.SetDeviceChanged(Master_DeviceChanged, false);
                    // Clearing DataContext detaches the view's bindings from the item before the
                    // control lets go of master.
                    DataContext = null;
                    master = null;
                }
            }
            disposed = true;
        }

        //
        // Device related
        //
        private Device GetDevice()
        {
            // get currently connected device
            var device = master.mVocom2DeviceGate.CurrentDevice;

            // check for device
            if (!VocomDefines.IsDevice(device))
            {
                // Clearing HasDevice here means the next real device is treated as new, so its
                // serial number and default package are read again.
                mUpdateDate.HasDevice = false;
                mUpdateDate.CanExecute = false;
            }
            // check for new device
            else if (!mUpdateDate.HasDevice)
            {
                // These values are captured only when the state changes from no device to device.
                // While a device stays present they are not read again.
                mUpdateDate.SerialNumber = device.SerialNumber;
                // DoIP and Dongle variants both count as dongles when the default package is
                // chosen.
                mUpdateDate.IsDongleDevice = device.Variant == Variant.DoIP || device.Variant == Variant.Dongle;
                mUpdateDate.IsSecureFirmwareInstalled = device.IsSF2SecureFirmwareInstalled;

                mUpdateDate.HasDevice = true;
                // CanExecute starts false for a new device. UpdateState then takes the device's
                // own value.
                mUpdateDate.CanExecute = false;

                // setup update package from profile
                SetDefaultUpdatePackage();
            }

            // success
            return device;
        }

        /// <summary>
        /// The secure package from the profile is chosen only for a dongle (with or without DoIP)
        /// that already runs secure firmware and when that file exists; otherwise the regular
        /// firmware file is used, and nothing is set if that file is missing too.
        /// </summary>
        private void SetDefaultUpdatePackage()
        {
            var filename = mUpdateDate.HasDevice && mUpdateDate.IsDongleDevice && mUpdateDate.IsSecureFirmwareInstalled && CheckFilePresent(Vocom2Registry.SecureFirmwareFile)
                              ? Vocom2Registry.SecureFirmwareFile
                              : Vocom2Registry.FirmwareFile;

            if (CheckFilePresent(filename))
            {
                // The display name is the bare file name. SetUpdatePackage adds the version and
                // the firmware type to it.
                SetUpdatePackage(filename, System.IO.Path.GetFileName(filename));
            }
        }

        private void UpdateState()
        {
            // catch context errors in asynchronous requests
            if (disposed || master == null)
            {
                return;
            }

            // get device from interface
            var device = GetDevice();

            // update physical state
            if (mUpdateDate.HasDevice)
            {
                // Even if the device allows execution, the update is blocked unless the device is
                // in Running state and the gate reports no pending reboot for this serial number.
                mUpdateDate.CanExecute = device.CanExecute;

                // current firmware is running?
                if (device.State != State.Running || master.mVocom2DeviceGate.IsReboot(mUpdateDate.SerialNumber))
                {
                    mUpdateDate.CanExecute = false;
                }

                // CanUpdate and the error message are recomputed only when a package file exists.
                // Otherwise they keep their earlier values.
                if (CheckFilePresent(mUpdateDate.UpdatePackage))
                {
                    __SetCanUpdate();
                }
            }

            // refresh view
            DataContext = null;
            DataContext = mUpdateDate;
        }

        private void UpdateData()
        {
            // catch context errors in asynchronous requests
            if (disposed || master == null)
            {
                return;
            }

            // no update without physical state
            if (!mUpdateDate.HasDevice)
            {
                // Without a device there is nothing to show, so the rebind is skipped.
                return;
            }

            // refresh view
            DataContext = null;
            DataContext = mUpdateDate;
        }

        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // receive event in view context
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The event may be raised off the UI thread, so both refreshes are queued on the
                // dispatcher. They run in this order.
                UpdateState();
                UpdateData();
            }));
        }

        //
        // Update package related
        //

        // update hardware/base system packages

        private void SelectBaseSystemFile_Click(object sender, RoutedEventArgs e)
        {
            // check for button click
            if (!(sender is Button))
            {
                return;
            }

            // create open file dialog
            var dlg = new OpenFileDialog
            {
                Filter = "*.zip|*.zip|" + LangResources.Resources.AllFiles + "|*.*"
            };

            // setup current update package
            if (CheckFilePresent(mUpdateDate.UpdatePackage))
            {
                // The dialog opens in the folder of the current package, with that file
                // preselected.
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(mUpdateDate.UpdatePackage);
                dlg.FileName = System.IO.Path.GetFileName(mUpdateDate.UpdatePackage);
            }

            // exec open file dialog
            var result = dlg.ShowDialog();
            // Only an explicit false counts as a cancel. A null result goes on to the file name
            // checks below, which return for an empty name.
            if (result == false)
            {
                return;
            }

            // setup new update package 
            if (string.IsNullOrEmpty(dlg.FileName))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(dlg.FileName))
            {
                return;
            }

            if (!CheckFilePresent(dlg.FileName))
            {
                return;
            }

            // SafeFileName is the name without its folder. The availability check afterwards uses
            // the CanExecute value already stored and does not query the device again.
            SetUpdatePackage(dlg.FileName, dlg.SafeFileName);
            __SetCanUpdate();

            DataContext = null;
            DataContext = mUpdateDate;

            xUpdateView.Focus();
        }

        public void SetUpdatePackage(string updatePackage, string updatePackageName)
        {
            mUpdateDate.UpdatePackage = updatePackage;
            mUpdateDate.UpdatePackageName = updatePackageName;
            // The same call gives both the version and the secure flag. Validity checks on the
            // item then depend on these two values.
            mUpdateDate.UpdatePackageVersion = VocomFirmwareDefines.ExtractUpdatePackageVersion(updatePackage, out _, out var isSecureFirmware);
            mUpdateDate.IsSecureFirmwareUpdatePackage = isSecureFirmware;

            if (mUpdateDate.IsUpdatePackageValid)
            {
                // Example: a valid package "fw.zip" with version V becomes "fw.zip (V <Secure or
                // Regular text>)". For an invalid package the bare name is kept.
                mUpdateDate.UpdatePackageName += string.Format(" ({0} {1})", mUpdateDate.UpdatePackageVersion, isSecureFirmware ? LangResources.Resources.Secure : LangResources.Resources.Regular);
            }
        }

        /// <summary>
        /// The checks run in a fixed order. An invalid package message wins over the device
        /// mismatch message. CanUpdate becomes true only for a valid, device-compatible package
        /// while CanExecute is set, and a valid package with CanExecute false shows no message.
        /// </summary>
        private void __SetCanUpdate()
        {
            // check update package
            mUpdateDate.CanUpdate = false;
            mUpdateDate.UpdatePackageErrorMessage = null;
            if (!mUpdateDate.IsUpdatePackageValid)
            {
                mUpdateDate.UpdatePackageErrorMessage = LangResources.Resources.MsgInvalidUpdatePackage;
            }
            else if (!mUpdateDate.IsUpdatePackageValidForDevice)
            {
                mUpdateDate.UpdatePackageErrorMessage = LangResources.Resources.MsgSecureUpdatePackageNotAllowed;
            }
            else if (mUpdateDate.CanExecute)
            {
                mUpdateDate.CanUpdate = true;
            }
        }

        //
        // Update
        //
        private const int IncompatibleFirmwareResetDelay = 1000;

        private void UpdateClick(object parameter)
        {
            // Passes the item's current values. The static method then works only with these
            // arguments and does not read instance state.
            PerformDeviceUpdate(this, master, m_mmvmViewModel, Dispatcher, mUpdateDate.UpdatePackage, mUpdateDate.UpdatePackageVersion, mUpdateDate.IsSecureFirmwareUpdatePackage, mUpdateDate.IsSecureFirmwareInstalled, mUpdateDate.SerialNumber);
        }

        /// <summary>
        /// The user is asked only when the package's firmware type differs from the installed type.
        /// If the user declines, the method returns before any upload.
        /// </summary>
        public static void PerformDeviceUpdate(FrameworkElement owner, FrameworkMaster master, MainWindowViewModel viewModel, System.Windows.Threading.Dispatcher dispatcher, string updatePackage, string updatePackageVersion, bool isSecureFirmwareUpdatePackage, bool isSecureFirmwareInstalled, string serialNumber)
        {
            // check for firmware change
            if (isSecureFirmwareUpdatePackage != isSecureFirmwareInstalled && !master.SwapFirmwareVersionAskUser(owner, isSecureFirmwareUpdatePackage))
            {
                // firmware switch denied
                return;
            }

            // upload firmware update package
            var controller = UpdateDialogController.StartUploadFirmwarePackage(master, dispatcher, updatePackage);

            // show upload progress until completed
            var result = MaterialDialog.ShowDialog(owner, controller.ViewModel, true);
            // The result message is read after the modal progress dialog has closed, so it
            // reflects the finished upload.
            var resultMessage = controller.ResultMessage;

            // notify user and reboot device
            if (viewModel != null)
            {
                // Without a view model the upload still happens, but no message, reset or reboot
                // follows.
                if (result)
                {
                    // The reboot-required flag is set straight away, before the delayed reboot in
                    // the background task.
                    viewModel.IsRebootRequired = true;

                    // Uploading the firmware was successful
                    if (!string.IsNullOrWhiteSpace(resultMessage))
                    {
                        viewModel.InfoSnackbarMessage(resultMessage, nameof(PerformDeviceUpdate));
                    }

                    // Device reset required
                    Task.Run(() =>
                    {
                        // Required because of upload a different firmware plattform
                        if (VocomFirmwareDefines.IsIncompatibleFirmwareVersion(updatePackageVersion))
                        {
                            // wait for device to become ready to receive new configuration
                            System.Threading.Thread.Sleep(IncompatibleFirmwareResetDelay);

                            // reset device to factory defaults as configuration is not compatible
                            dispatcher.Invoke((Action)(() =>
                            {
                                // Invoke runs the reset synchronously on the UI thread. A failure
                                // therefore sets the captured result to false before the reboot
                                // check below reads it.
                                var resetResult = master.mVocom2DeviceGate.SetFactoryDefaults(serialNumber);
                                if (resetResult != ConfigApiResult.Success)
                                {
                                    viewModel.ErrorSnackbarMessage(MainWindowViewModel.BuildErrorMessage(LangResources.Resources.MsgDeviceSetFactoryDefaultsFailed, resetResult), nameof(PerformDeviceUpdate));
                                    result = false;
                                }
                            }));
                        }

                        // reboot device
                        if (result)
                        {
                            // wait for device to become ready to send reboot request
                            System.Threading.Thread.Sleep(IncompatibleFirmwareResetDelay);
                            // The waits run on the background thread, not the UI thread. An
                            // incompatible package waits 1000 ms before the reset and another 1000
                            // ms before this reboot, 2000 ms in total. A compatible one waits 1000
                            // ms. BeginInvoke queues the reboot without waiting for it to finish.
                            dispatcher.BeginInvoke((Action)(viewModel.RebootDevice));
                        }
                    });
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(resultMessage))
                    {
                        // Failures are reported with the controller's result code together with
                        // its message. A blank message shows nothing.
                        viewModel.ErrorSnackbarMessage(resultMessage, controller.Result, nameof(PerformDeviceUpdate));
                    }
                }
            }
        }

        private void UpdateViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        //
        // Utilities
        //
        private static bool CheckFilePresent(string path)
        {
            var result = false;
            try
            {
                // Null, empty and missing paths give false, and any exception from the check is
                // swallowed as false.
                result = !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);
            }
            catch
            {
            }
            return result;
        }
    }
}
