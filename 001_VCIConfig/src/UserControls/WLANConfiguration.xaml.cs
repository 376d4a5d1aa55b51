/*
 * Shows and saves the USB and WLAN connection settings of one device. The constructor hooks the
 * device-change and save events, then reads the device state, loads its configuration and country
 * code into a WlanConfigurationViewModel, and hosts the USB, AP and infrastructure pages. Every
 * view-model change funnels into one queued validation, which reports the dirty and valid flags to
 * the main window. Saving merges the edited WLAN values with the device's current configuration,
 * writes them, reads them back and makes the result the restore point. Dispose unhooks the events
 * and drops the references.
 */
using Generics.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;
using VocomDevices;
using LorreLor.Data;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for WLANConfiguration.xaml
    /// </summary>
    public partial class WLANConfiguration : UserControl, IDisposable
    {
        private FrameworkMaster master = null;

        /// <summary>
        /// Holds the serial number, device flags, configuration and country code that the view
        /// model reads from and writes to; every later device call addresses the serial number
        /// stored here.
        /// </summary>
        private DeviceConfigurationItem mDeviceConfiguration = new DeviceConfigurationItem();
        private WlanConfigurationViewModel viewModel;
        private MainWindowViewModel m_mmvmViewModel;
        /// <summary>
        /// Restore point, filled asynchronously by DownloadBackupConfiguration and replaced by a
        /// clone after each successful save; null when none could be read.
        /// </summary>
        private DeviceConfig mBackupConfiguration = null;
        private USBConfiguration xUSBConfiguration;
        private WLANAPConfiguration xWLANAPConfiguration;
        private WLANINFConfiguration xWLANINFConfiguration;
        /// <summary>
        /// Lets several Validate calls made before the dispatcher runs collapse into a single
        /// ValidateProc.
        /// </summary>
        private bool mValidationPending = false;
        /// <summary>
        /// Checked by the background backup task and by queued dispatcher work, which can still run
        /// after Dispose.
        /// </summary>
        private bool Disposed = false;

        #region Construction

        public WLANConfiguration(FrameworkMaster master, MainWindowViewModel _mmvmViewModel)
        {
            this.master = master;
            m_mmvmViewModel = _mmvmViewModel;
            InitializeComponent();

            // Registers with true; __DisposeControl makes the same call with false when the
            // control is disposed.
            master?.SetDeviceChanged(Master_DeviceChanged, true);

            if (m_mmvmViewModel != null)
            {
                m_mmvmViewModel.SaveConfiguration += SaveConfiguration;
            }

            // Order matters: UpdateState sets HasDevice and the serial number that UpdateData
            // needs, and UpdateData creates the view model, without which ValidateProc returns
            // early.
            UpdateState();
            UpdateData();
            Validate();
        }

        #endregion
        #region IDisposable implementation

        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }

        #endregion
        #region Dynamic state

        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // Queued on the control's dispatcher because UpdateState touches WPF elements such as
            // xConnectionView, which belong to the UI thread.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                UpdateState();
            }));
        }

        private void UpdateState()
        {
            if (Disposed)
            {
                return;
            }
            if (master == null)
            {
                return;
            }
            VocomDevices.Device device = master.mVocom2DeviceGate.CurrentDevice;
            // CanExecute starts out false, so it stays false when no device is known.
            mDeviceConfiguration.HasDevice = !master.mVocom2DeviceGate.IsUnknownDevice;
            mDeviceConfiguration.CanExecute = false;

            StringBuilder errorMessage = new StringBuilder();
            StringBuilder infoMessage = new StringBuilder();

            if (mDeviceConfiguration.HasDevice)
            {
                bool isNewSerialNumber = false;
                // The serial number is captured only once; if another device later becomes
                // current, this control keeps the first one, and SaveConfiguration then ignores
                // saves for the other device.
                if (string.IsNullOrEmpty(mDeviceConfiguration.SerialNumber))
                {
                    mDeviceConfiguration.SerialNumber = device.SerialNumber;
                    isNewSerialNumber = true;
                }

                mDeviceConfiguration.CanExecute = device.CanExecute;
                // The device counts as busy when it is not idle or when a reboot is pending for
                // this serial number.
                if (device.State != LorreLor.Data.State.eIdle || master.mVocom2DeviceGate.IsReboot(mDeviceConfiguration.SerialNumber))
                {
                    mDeviceConfiguration.CanExecute = false;
                }
                mDeviceConfiguration.PairingState = device.PairingState;
                mDeviceConfiguration.DeviceHasWlan = device.HasWlanInterface;
                mDeviceConfiguration.DeviceHasUsb = device.HasUsbInterface;
                mDeviceConfiguration.IsSupportingOnlyWpa2 = device.IsSupportingOnlyWpa2;

                xConnectionView.IsEnabled = device.CanExecute && (device.State == State.eIdle);

                // The busy and pairing notices appear only when the serial number is first
                // captured, so repeated device-change events do not show them again.
                if (isNewSerialNumber)
                {
                    if (device.State != LorreLor.Data.State.eIdle || master.mVocom2DeviceGate.IsReboot(mDeviceConfiguration.SerialNumber))
                    {
                        infoMessage.AppendLine(VCIConfig.LangResources.Resources.MsgDeviceBusy);
                    }
                    if (device.IsWLANConnection && (device.PairingState == PairingType.Unpairable))
                    {
                        infoMessage.AppendLine(string.Format(VCIConfig.LangResources.Resources.MsgPairingDialogAnother, device.TesterId));
                    }
                }
            }
            else
            {
                errorMessage.Append(VCIConfig.LangResources.Resources.MsgDeviceNotAvailable);
            }

            // At most one snackbar is shown per call, and an error takes precedence over info
            // messages.
            if (errorMessage.Length > 0)
            {
                m_mmvmViewModel.ErrorSnackbarMessage(errorMessage.ToString(), nameof(UpdateState));
            }
            else if (infoMessage.Length > 0)
            {
                m_mmvmViewModel.InfoSnackbarMessage(infoMessage.ToString(), nameof(UpdateState));
            }
        }

        #endregion
        #region Dynamic data

        private void UpdateData()
        {
            if (Disposed)
            {
                return;
            }
            if (master == null)
            {
                return;
            }
            // HasDevice is set by UpdateState, which has to run first.
            if (!mDeviceConfiguration.HasDevice)
            {
                return;
            }
            LorreLor.ConfigApiResult configResult = LorreLor.ConfigApiResult.Successful;
            // On failure the whole control is disabled and no view model is created, so viewModel
            // stays null and ValidateProc returns without effect.
            if ((configResult = master.mVocom2DeviceGate.GetDeviceConfiguration(mDeviceConfiguration.SerialNumber, out DeviceConfig deviceConfiguration)) != LorreLor.ConfigApiResult.Successful)
            {
                m_mmvmViewModel?.ErrorSnackbarMessage(VCIConfig.LangResources.Resources.MsgDeviceGetConfigFailed, configResult, nameof(UpdateData));
                IsEnabled = false;
                return;
            }

            mDeviceConfiguration.DeviceConfig = deviceConfiguration;

            if (mDeviceConfiguration.DeviceHasWlan)
            {
                // A failed country-code read also returns before the view model and pages exist,
                // but leaves the control enabled.
                if ((configResult = GetCountryCode(out string wlanCountryCode)) != LorreLor.ConfigApiResult.Successful)
                {
                    m_mmvmViewModel?.ErrorSnackbarMessage(VCIConfig.LangResources.Resources.MsgDeviceGetConfigFailed, configResult, nameof(UpdateData));
                    return;
                }

                mDeviceConfiguration.WLANCountryCode = wlanCountryCode;

                // The backup is fetched in the background; the restore button is updated once it
                // arrives.
                DownloadBackupConfiguration();
            }
            // Any view-model property change re-runs validation, and a change of WLANType switches
            // the visible page.
            DataContext = viewModel = new WlanConfigurationViewModel(mDeviceConfiguration);
            viewModel.PropertyChanged += delegate (object sender, PropertyChangedEventArgs e)
            {
                Validate();
            };
            viewModel.WLANType.PropertyChanged += WLANTypeChanged;

            // All three pages share the same view model instance, so edits on any page are part of
            // what WriteToConfiguration saves.
            xUSBConfiguration = new USBConfiguration(viewModel);
            xWLANAPConfiguration = new WLANAPConfiguration(viewModel);
            xWLANINFConfiguration = new WLANINFConfiguration(master, m_mmvmViewModel, viewModel);
            xWLANConfigurationView.Children.Add(xUSBConfiguration);
            xWLANConfigurationView.Children.Add(xWLANAPConfiguration);
            xWLANConfigurationView.Children.Add(xWLANINFConfiguration);
            ShowSelectedWlanPage();
        }

        private void DownloadBackupConfiguration()
        {
            DeviceConfig backupConfiguration = null;

            // The blocking backup read runs off the UI thread, and the field is written only
            // inside Dispatcher.Invoke. Disposed is checked both before the read and after it,
            // since Dispose can happen in between. If master or its gate is null, Result is null,
            // which is not Successful, so the backup becomes null.
            Task.Run(() =>
            {
                if (Disposed) return;
                LorreLor.ConfigApiResult? Result = master?.mVocom2DeviceGate?.GetBackupConfiguration(mDeviceConfiguration.SerialNumber, out backupConfiguration);
                Dispatcher.Invoke(() =>
                {
                    if (Disposed) return;
                    mBackupConfiguration = Result == LorreLor.ConfigApiResult.Successful ? backupConfiguration : null;
                    UpdateRestoreButton();
                });
            });
        }

        /// <summary>
        /// Only an infrastructure backup counts as restorable; a null backup or any other WLAN type
        /// gives false.
        /// </summary>
        private static bool IsValidInfraBackupConfiguration(DeviceConfig backupConfiguration)
        {
            if (backupConfiguration == null)
            {
                return false;
            }
            return backupConfiguration.WlanType == WlanType.Infrastructure;
        }

        #endregion
        #region Interaction with master

        private void CheckShowPairing()
        {
            if (Disposed) return;
            if (master == null) return;
            if (m_mmvmViewModel == null) return;
            if (!master.CheckPairing(mDeviceConfiguration))
            {
                return;
            }
            // A successful pairing shows its message as info; a failed one shows an error only if
            // it produced a non-empty message.
            if (master.ExecutePairing(VocomViewModel.Wpf.Util.FindParentOrActiveOrMainWindow(this), out string messageInfo))
            {
                m_mmvmViewModel.InfoSnackbarMessage(messageInfo, nameof(CheckShowPairing));
            }
            else if (!string.IsNullOrEmpty(messageInfo))
            {
                m_mmvmViewModel.ErrorSnackbarMessage(messageInfo, nameof(CheckShowPairing));
            }
        }

        #region UI event handling and helpers

        private void RestoreConfigurationClicked(object sender, RoutedEventArgs e)
        {
            if (!IsValidInfraBackupConfiguration(mBackupConfiguration))
            {
                return;
            }
            // A copy, so that writing the page's values on save leaves the restore point as it is.
            mDeviceConfiguration.DeviceConfig = (DeviceConfig)mBackupConfiguration.Clone();
            // The infrastructure page is reloaded from the copy, and then the PSK and
            // authentication password fields are blanked, so they have to be entered again.
            viewModel.Infra.ReadFromConfiguration(mDeviceConfiguration);
            viewModel.Infra.PSK.Value = string.Empty;
            viewModel.Infra.AuthPassword.Value = string.Empty;
            // A CA certificate the restored settings need but that is missing is restored through
            // the infrastructure page.
            if (viewModel.Infra.IsCaCertificateMissing)
            {
                xWLANINFConfiguration.RestoreRootCertificate();
            }
        }
                
        private void WLANTypeChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value switch the page; other WLANType property notifications are
            // ignored.
            if (e.PropertyName != nameof(viewModel.WLANType.Value))
            {
                return;
            }
            ShowSelectedWlanPage();
        }

        private void UpdateRestoreButton()
        {
            // The restore button appears only in infrastructure mode, and there only when a valid
            // infrastructure backup exists.
            if (viewModel.WLANType.Value == WlanType.Infrastructure)
            {
                viewModel.RestoreButton.Show(IsValidInfraBackupConfiguration(mBackupConfiguration));
            }
            else
            {
                viewModel.RestoreButton.Hide();
            }
        }

        private void ShowSelectedWlanPage()
        {
            UpdateRestoreButton();
            // The SSID list and certificate data are refreshed each time infrastructure mode is
            // selected.
            if (viewModel.WLANType.Value == WlanType.Infrastructure)
            {
                xWLANINFConfiguration.FillSSIDList();
                xWLANINFConfiguration.UpdateCertificateData();
            }
            Validate();
        }

        private void Validate()
        {
            // For example, three property changes in one handler queue ValidateProc once; the
            // later calls find the flag already set and do nothing.
            if (!mValidationPending)
            {
                mValidationPending = true;
                Dispatcher.BeginInvoke((Action)ValidateProc);
            }
        }

        private void ValidateProc()
        {
            if (!mValidationPending)
            {
                return;
            }
            // The flag is cleared before the guards below, so a later Validate can queue again
            // even when this run returns early.
            mValidationPending = false;

            if (master == null) return;
            if (m_mmvmViewModel == null) return;
            if (viewModel == null) return;
            if (mDeviceConfiguration == null) return;
            try
            {
                VocomDevices.Device device = master.mVocom2DeviceGate.CurrentDevice;
                // The page counts as dirty only when it has changes and the device can execute;
                // validity is passed separately. Any exception is logged and the dirty state is
                // reset instead.
                m_mmvmViewModel.SetConfigurationDirty(viewModel.HasChanged && device.CanExecute, viewModel.IsValid);
            }
            catch (Exception ex)
            {
                Logger.Debug($"{nameof(WLANConfiguration)}::{nameof(ValidateProc)} reports " + ex.Message, nameof(ValidateProc));
                m_mmvmViewModel?.ResetConfigurationDirty();
            }
        }

        #endregion
        #region Saving & loading (send to / retrieve from device)

        private void __DisposeControl()
        {
            // Unhooks both subscriptions made in the constructor and clears the dirty state; after
            // the references are nulled, the remaining callbacks return through their Disposed or
            // null guards.
            master?.SetDeviceChanged(Master_DeviceChanged, false);

            if (m_mmvmViewModel != null)
            {
                m_mmvmViewModel.SaveConfiguration -= SaveConfiguration;
                m_mmvmViewModel.ResetConfigurationDirty();
            }

            xUSBConfiguration = null;
            xWLANAPConfiguration = null;
            xWLANINFConfiguration = null;
            DataContext = null;
            mDeviceConfiguration = null;
            master = null;
            m_mmvmViewModel = null;
        }
        
        private LorreLor.ConfigApiResult __SaveChanges()
        {
            LorreLor.ConfigApiResult configResult = (LorreLor.ConfigApiResult)(-100);
            // Without master, the initial value is returned unchanged and nothing is written.
            if (master == null)
            {
                return configResult;
            }
            if (viewModel.WLANType.Value == WlanType.Infrastructure)
            {
                // An infrastructure save with a missing client or CA certificate is refused with
                // InvalidValue before anything is written.
                if (viewModel.Infra.IsClientCertificateMissing || viewModel.Infra.IsCaCertificateMissing)
                {
                    configResult = LorreLor.ConfigApiResult.InvalidValue;
                    return configResult;
                }
            }
            viewModel.WriteToConfiguration(mDeviceConfiguration);
            // The device's current configuration is read again and combined with the edited one
            // through PreserveNonWiFiValues before the edited one is sent.
            if ((configResult = master.mVocom2DeviceGate.GetDeviceConfiguration(mDeviceConfiguration.SerialNumber, out DeviceConfig deviceConfiguration)) != LorreLor.ConfigApiResult.Successful)
            {
                return configResult;
            }

            LorreLor.Settings.Vocom2ConfigDefaults.PreserveNonWiFiValues(mDeviceConfiguration.DeviceConfig, deviceConfiguration);

            if ((configResult = master.mVocom2DeviceGate.SetDeviceConfiguration(mDeviceConfiguration.SerialNumber, mDeviceConfiguration.DeviceConfig)) != LorreLor.ConfigApiResult.Successful)
            {
                return configResult;
            }
            // The configuration is read back after writing, so the page shows what the device
            // actually stored.
            if ((configResult = master.mVocom2DeviceGate.GetDeviceConfiguration(mDeviceConfiguration.SerialNumber, out deviceConfiguration)) != LorreLor.ConfigApiResult.Successful)
            {
                return configResult;
            }

            mDeviceConfiguration.DeviceConfig = deviceConfiguration;

            // The country code is written only when it changed; SetCountryCode reads it back, so
            // the stored value is the device's normalized one.
            if (viewModel.HasCountryCodeChanged)
            {
                string countryCode = mDeviceConfiguration.WLANCountryCode;
                if ((configResult = SetCountryCode(ref countryCode)) != LorreLor.ConfigApiResult.Successful)
                {
                    return configResult;
                }
                mDeviceConfiguration.WLANCountryCode = countryCode;
            }

            // The saved configuration becomes the new restore point, cloned so that later edits do
            // not alter it.
            mBackupConfiguration = (DeviceConfig)mDeviceConfiguration.DeviceConfig.Clone();
            UpdateRestoreButton();
            viewModel.ReadFromConfiguration(mDeviceConfiguration);
            Validate();
            return configResult;
        }

        private LorreLor.ConfigApiResult GetCountryCode(out string countryCode)
        {
            LorreLor.ConfigApiResult configResult = master.mVocom2DeviceGate.GetCountryCode(mDeviceConfiguration.SerialNumber, out countryCode);
            if ((configResult == LorreLor.ConfigApiResult.Successful) && countryCode != null)
            {
                // The code is parsed and re-padded to three digits; for example "8" becomes "008"
                // and "276" stays "276", and unparsable text leaves 0, giving "000".
                int.TryParse(countryCode, out int iCountryCode);
                countryCode = iCountryCode.ToString().PadLeft(3, '0');
                return configResult;
            }
            // A null code or a failed read gives "000", but the failing result is still returned
            // to the caller.
            countryCode = "000";
            return configResult;
        }

        private LorreLor.ConfigApiResult SetCountryCode(ref string countryCode)
        {
            LorreLor.ConfigApiResult configResult = master.mVocom2DeviceGate.SetCountryCode(mDeviceConfiguration.SerialNumber, countryCode);
            if (configResult == LorreLor.ConfigApiResult.Successful)
            {
                // After a successful write, the ref argument is replaced by the device's own
                // read-back value; if the write fails, the argument is left unchanged.
                configResult = GetCountryCode(out countryCode);
            }
            return configResult;
        }

        private void SaveConfiguration(object sender, SaveConfigurationEventArgs e)
        {
            if (master == null)
            {
                return;
            }
            // The save event is handled only for the device whose serial number this control
            // holds; Handled marks it as taken for that device.
            if (!master.mVocom2DeviceGate.CurrentDevice.SerialNumber.Equals(mDeviceConfiguration.SerialNumber))
            {
                return;
            }
            e.Handled = true;

            LorreLor.ConfigApiResult configResult;

            // The save runs synchronously on the UI thread, so the control is dimmed and the wait
            // cursor is shown until it returns.
            Opacity = 0.3;
            Mouse.OverrideCursor = Cursors.Wait;
            configResult = __SaveChanges();
            Mouse.OverrideCursor = null;
            Opacity = 1.0;
            if (configResult != LorreLor.ConfigApiResult.Successful)
            {
                e.Message = MainWindowViewModel.BuildErrorMessage(VCIConfig.LangResources.Resources.MsgDeviceSetConfigFailed, configResult);
                e.Success = false;
                return;
            }
            e.Message = MainWindowViewModel.BuildInfoMessage(new string[] { VCIConfig.LangResources.Resources.MsgDeviceSetConfigSucceeded, VCIConfig.LangResources.Resources.MsgActivateNewSettings });
            e.Success = e.Success;

            // The pairing check is queued to run after this save handler has returned.
            Dispatcher.BeginInvoke((Action)CheckShowPairing);
        }

        #endregion
        #endregion
    }
}
