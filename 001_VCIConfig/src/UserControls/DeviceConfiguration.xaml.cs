/*
 * A user control that shows and edits the base configuration of the current device. On load it
 * subscribes to device changes and to the view model's save request, then UpdateState works out
 * which actions are allowed and UpdateData reads the configuration from the device. A device
 * change re-runs only UpdateState. Pairing and factory reset go through the master, after
 * LeaveCurrentMenu lets the user discard unsaved edits. A save request writes the configuration to
 * the device and renames the matching device mapping entries. Dispose unhooks both subscriptions,
 * clears the dirty flag and drops the references.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorreLor;
using LorreLor.Data;
using VocomDevices;
using GenLocateDll = VocomDevices.LocateDllApi;
using Resources = VCIConfig.LangResources.Resources;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : UserControl, IDisposable
    {
        /// <summary>
        /// Master
        /// </summary>
        public FrameworkMaster master { get; set; }
        private ViewModel.MainWindowViewModel m_mmvmViewModel;
        /// <summary>
        /// The single binding object for the view; UpdateState and UpdateData change it in place
        /// and then reassign DataContext so the view re-reads it.
        /// </summary>
        private DeviceConfigurationItem mDeviceConfiguration = new DeviceConfigurationItem();
        /// <summary>
        /// Set by Dispose. UpdateState and UpdateData return early once it is set, which also
        /// covers a device-change callback that was already queued on the dispatcher.
        /// </summary>
        bool Disposed;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_fmMaster"></param>
        /// <param name="_mmvmViewModel"></param>
        public DeviceConfiguration(FrameworkMaster _fmMaster, ViewModel.MainWindowViewModel _mmvmViewModel)
        {
            master = _fmMaster;
            m_mmvmViewModel = _mmvmViewModel;
            InitializeComponent();
            // Subscriptions are made in the Loaded handler, not here, so each time the control is
            // loaded they are made again.
            Loaded += DeviceConfiguration_Loaded;
            DataContext = mDeviceConfiguration;
        }
        private void DeviceConfiguration_Loaded(object sender, RoutedEventArgs e)
        {
            if (master != null)
            {
                // The false-then-true pair, like the -= then += pair below, keeps a repeated
                // Loaded from registering the same handler twice.
                master.SetDeviceChanged(Master_DeviceChanged, false);
                master.SetDeviceChanged(Master_DeviceChanged, true);
            }
            if (m_mmvmViewModel != null)
            {
                m_mmvmViewModel.SaveConfiguration -= SaveConfiguration;
                m_mmvmViewModel.SaveConfiguration += SaveConfiguration;
            }
            UpdateState();
            UpdateData();
        }
        private Boolean LeaveCurrentMenu()
        {
            // With nothing unsaved, leaving is allowed. Because the test is == false, a null view
            // model does not count as clean and falls through to asking the master.
            if (m_mmvmViewModel?.IsConfigurationDirty == false)
            {
                return true;
            }
            // A null master, or any answer other than true, blocks leaving.
            return master?.DiscardChangesAskUser(this, false) == true;
        }
        /// <summary>
        /// Internal Dispose
        /// </summary>
        public void Dispose()
        {
            // The flag is set before teardown, so callbacks that run after this see it and skip
            // their work.
            Disposed = true;
            __DisposeControl();
        }
        /// <summary>
        /// __DisposeControl
        /// </summary>
        private void __DisposeControl()
        {
            if (master != null)
            {
                master.SetDeviceChanged(Master_DeviceChanged, false);
            }
            if (m_mmvmViewModel != null)
            {
                m_mmvmViewModel.SaveConfiguration -= SaveConfiguration;
                // The dirty flag is cleared so that an unsaved name edit made in this control does
                // not stay pending in the view model after the control goes.
                m_mmvmViewModel.ResetConfigurationDirty();
            }
            DataContext = null;
            // From here on mDeviceConfiguration is null; the Disposed checks in UpdateState and
            // UpdateData keep them from using it.
            mDeviceConfiguration = null;
            master = null;
        }
        /// <summary>
        /// UpdateState
        /// </summary>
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
            Device device = master.mVocom2DeviceGate.CurrentDevice;
            // HasDevice chooses the branch below and, in UpdateData, decides whether the
            // configuration is read at all.
            mDeviceConfiguration.HasDevice = !master.mVocom2DeviceGate.IsUnknownDevice;
            // All three permissions start false on each pass and are only turned on by the rules
            // that follow.
            mDeviceConfiguration.CanExecute = false;
            mDeviceConfiguration.CanPair = false;
            mDeviceConfiguration.CanReset = false;
            String errorMessage = null;
            if (mDeviceConfiguration.HasDevice)
            {
                bool setAttributes = false;
                // The serial is captured only on the first pass that sees a device; later passes
                // keep it, and SaveConfiguration compares it with the current device.
                // setAttributes marks that first pass.
                if (String.IsNullOrEmpty(mDeviceConfiguration.SerialNumber))
                {
                    mDeviceConfiguration.SerialNumber = master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                    setAttributes = true;
                }
                if (device.IsUSBConnection)
                {
                    mDeviceConfiguration.CanExecute = true;
                }
                if (device.IsWLANConnection && device.IsPaired)
                {
                    mDeviceConfiguration.CanExecute = true;
                }
                // A device that is not idle, or one the gate reports as rebooting, cancels both
                // connection rules above.
                if (device.State != State.Idle
                    || master.mVocom2DeviceGate.IsReboot(mDeviceConfiguration.SerialNumber))
                {
                    mDeviceConfiguration.CanExecute = false;
                }
                // Pairing and reset need an executable state and a USB link, e.g. USB and idle
                // gives all three true, while USB and busy leaves all three false.
                if (mDeviceConfiguration.CanExecute
                    && device.IsUSBConnection)
                {
                    mDeviceConfiguration.CanPair = true;
                    mDeviceConfiguration.CanReset = true;
                }
                // This grant does not look at CanExecute, so a WLAN Vocom3 device can be reset
                // even while busy or unpaired.
                if (device.IsWLANConnection && device.Variant == Variant.Vocom3)
                {
                    mDeviceConfiguration.CanReset = true;
                }
                // Busy and not-paired messages appear only on the pass that captured the serial,
                // so later device changes do not repeat them; busy is checked first and wins.
                if (setAttributes)
                {
                    if (device.State != State.Idle
                        || master.mVocom2DeviceGate.IsReboot(mDeviceConfiguration.SerialNumber))
                    {
                        errorMessage = LangResources.Resources.MsgDeviceBusy;
                    }
                    else if (device.IsWLANConnection && !device.IsPaired)
                    {
                        errorMessage = LangResources.Resources.MsgDeviceNotPaired;
                    }
                }
            }
            else
            {
                // Without a device the serial is left as it is, and this message is shown on every
                // pass that finds no device.
                errorMessage = LangResources.Resources.MsgDeviceNotAvailable;
            }
            // The same instance is cleared and reassigned so every binding re-reads it.
            DataContext = null;
            DataContext = mDeviceConfiguration;
            if (errorMessage != null)
            {
                m_mmvmViewModel.ErrorSnackbarMessage(errorMessage);
            }
        }
        /// <summary>
        /// UpdateData
        /// </summary>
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
            if (!mDeviceConfiguration.HasDevice)
            {
                return;
            }
            // The configuration type is always Base before reading.
            mDeviceConfiguration.ConfigurationType = DeviceConfigurationItem.VCIConfigurationTypeEnum.Base;
            var device = master.mVocom2DeviceGate.CurrentDevice;
            mDeviceConfiguration.PairingState = device.PairingState;
            // Name and id are blanked first, so after a failed read the object holds empty values
            // rather than the ones from an earlier read.
            mDeviceConfiguration.DeviceConfig.DeviceName = string.Empty;
            mDeviceConfiguration.DeviceConfig.DeviceId = string.Empty;
            var configState = master.mVocom2DeviceGate.GetDeviceConfiguration(mDeviceConfiguration.SerialNumber, out DeviceConfig deviceConfig);
            // Any result other than Success is reported as a failure, and the view is not rebound.
            if (configState != ConfigApiResult.Success)
            {
                m_mmvmViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgDeviceGetConfigFailed, configState);
                return;
            }
            // On success the whole DeviceConfig object is replaced by the one read from the
            // device, then the view is rebound.
            mDeviceConfiguration.DeviceConfig = deviceConfig;
            DataContext = null;
            DataContext = mDeviceConfiguration;
        }
        /// <summary>
        /// Master_DeviceChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // Only UpdateState runs on a device change; the configuration is not read again. The
            // call is queued on the dispatcher, so it runs on the UI thread where DataContext can
            // be set.
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                UpdateState();
            });
        }

        private void DeviceConfigurationViewSizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void Device_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty name or one equal to the loaded name clears the dirty flag. Otherwise the
            // flag follows whether the gate allows changes.
            if (VCINameBox.Text != string.Empty && VCINameBox.Text != mDeviceConfiguration.DeviceConfig.DeviceName)
            {
                if (master != null)
                {
                    m_mmvmViewModel.SetConfigurationDirty(!master.mVocom2DeviceGate.DisableChanges, true);
                }
            }
            else m_mmvmViewModel.ResetConfigurationDirty();
        }

        private void ExecutePairingClick(Object sender, RoutedEventArgs e)
        {
            if (master == null)
            {
                return;
            }
            if (!LeaveCurrentMenu())
            {
                return;
            }
            // The control is dimmed while the master runs pairing, and restored once the call
            // returns.
            Opacity = 0.3;
            String message = String.Empty;
            bool success = master.ExecutePairing(this, out message);
            Opacity = 1;
            // State and data are refreshed, and the outcome shown, only when the master returned a
            // message; an empty message means no refresh and no snackbar.
            if (m_mmvmViewModel != null && !String.IsNullOrWhiteSpace(message))
            {
                UpdateState();
                UpdateData();
                if (success)
                {
                    m_mmvmViewModel.InfoSnackbarMessage(message);
                }
                else
                {
                    m_mmvmViewModel.ErrorSnackbarMessage(message);
                }
            }
        }

        private void FactoryDefaultsClick(Object sender, RoutedEventArgs e)
        {
            if (master == null)
            {
                return;
            }
            if (!LeaveCurrentMenu())
            {
                return;
            }
            // The master asks the user and resets the device; its message tells the outcome.
            Mouse.OverrideCursor = Cursors.Wait;
            bool reset = master.ExecuteFactoryReset(this, out string message);
            // A failed reset with an empty message shows nothing.
            if (!reset)
            {
                if (!String.IsNullOrEmpty(message))
                {
                    m_mmvmViewModel.ErrorSnackbarMessage(message);
                }
            }
            else
            {
                m_mmvmViewModel.InfoSnackbarMessage(message);
                UpdateState();
                UpdateData();
            }
            Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// SaveConfiguration
        /// </summary>
        private void SaveConfiguration(Object sender, ViewModel.SaveConfigurationEventArgs e)
        {
            if (master == null)
            {
                return;
            }
            // A save request whose current device differs from the serial captured by this control
            // returns without touching the event arguments, so Handled stays as it was.
            if (!master.mVocom2DeviceGate.CurrentDevice.SerialNumber
                .Equals(mDeviceConfiguration.SerialNumber))
            {
                return;
            }
            // Handled is set before the write, so even a failed save counts as handled by this
            // control.
            e.Handled = true;
            Opacity = 0.3;
            Mouse.OverrideCursor = Cursors.Wait;
            var state = __SaveConfiguration();
            Mouse.OverrideCursor = null;
            Opacity = 1;
            if (state != ConfigApiResult.Success)
            {
                // Message and Success are written back on the event arguments for the view model
                // to report; a failure sets Success to false.
                e.Message = ViewModel.MainWindowViewModel.BuildErrorMessage(LangResources.Resources.MsgDeviceSetConfigFailed, state);
                e.Success = false;
            }
            else
            {
                e.Message = ViewModel.MainWindowViewModel.BuildInfoMessage(LangResources.Resources.MsgDeviceSetConfigSucceeded, LangResources.Resources.MsgActivateNewSettings);
                e.Success = e.Success;  // do not change previous success status
            }
        }
        /// <summary>
        /// Save configuration
        /// </summary>
        private ConfigApiResult __SaveConfiguration()
        {
            if (master == null)
            {
                // Without a master the save reports INVALID_DEVICE_ID instead of calling the gate.
                return ConfigApiResult.INVALID_DEVICE_ID;
            }
            ConfigApiResult result = master.mVocom2DeviceGate.SetDeviceConfiguration(
                mDeviceConfiguration.SerialNumber, mDeviceConfiguration.DeviceConfig);
            // Only a configuration the device took renames the mapping, and the device result is
            // passed back unchanged.
            if (result == ConfigApiResult.Success)
                UpdateDeviceMappingName(
                    mDeviceConfiguration?.SerialNumber,
                    mDeviceConfiguration?.DeviceConfig?.DeviceName);
            return result;
        }

        private void UpdateDeviceMappingName(String serialNumber, String name)
        {
            if (String.IsNullOrWhiteSpace(serialNumber))
            {
                return;
            }
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            // Mapping entries name the device by its serial with an SN prefix, e.g. serial
            // 12345678 matches an Object of SN12345678.
            serialNumber = "SN" + serialNumber;
            var deviceMapping = new GenLocateDll.Structures.InitInformationItem();
            // Sections 1 to 8 are read in turn into the same item, and every matching section is
            // renamed, not only the first.
            for (uint sectionID = 1; sectionID <= 8; sectionID++)
            {
                deviceMapping.SectionID = sectionID;
                // An entry whose read does not return Ok is skipped.
                if (master.mVocom2DeviceGate.GetDeviceMappingItem(deviceMapping) == LocateApiResult.Ok
                    && deviceMapping.Object == serialNumber)
                {
                    deviceMapping.Name = name;
                    master.mVocom2DeviceGate.SetDeviceMappingItem(deviceMapping);
                }
            }
        }

        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the main window; if that window is not a Vocom2, the click
            // does nothing.
            var vcivcMainWindow = Application.Current.MainWindow as Vocom2;
            if (vcivcMainWindow != null)
            {
                vcivcMainWindow.PreviousMenuClick(null, null);
            }
        }
    }
}
