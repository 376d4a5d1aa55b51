/*
 * Shows the confirmation, input and wait dialogs for device operations and runs the matching calls
 * on one shared device gate. Those operations are starting the service or monitor, renaming,
 * pairing, unpairing, factory reset, setting, protecting and removing the preferred access-point
 * device, and firmware prompts. Attach creates the gate once and a new preferred-device controller
 * whose add, remove and select events call back into this class, so every method that dereferences
 * mVocom2DeviceGate with ! needs Attach to have run and Detach not to have run since. Most
 * operations build a MaterialDialog whose OK action calls the gate, stores a user message in a
 * captured local, and hands it out through an out parameter assigned in a finally block.
 * Preferred-device state is read from and written to Vocom2Registry. Long work runs on a Task.Run
 * worker queued through GuiDispatcher, which closes a wait dialog by setting its DialogResult.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Generics.Utils;
using VCIConfig.Dialogs;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using LorreLor.Installation;
using LorreLor.Settings;
using VocomNetworks.AccessPoints;
using VocomViewModel.Wpf;
using Resources = VCIConfig.LangResources.Resources;
using VocomVariant = LorreLor.Data.Variant;

#pragma warning disable VSTHRD101

namespace VCIConfig;

public class FrameworkMaster
{
    /// <summary>
    /// Snapshot of the preferred device's state on the gate, taken once in the constructor and
    /// never refreshed, so decisions in ReplacePreferredDevice reflect the moment of inspection.
    /// For a preferred device that is not set, SerialNumber stays null, all flags stay false and
    /// Result stays Success.
    /// </summary>
    private class PreferredDeviceInspection
    {
        public string? SerialNumber { get; }
        public bool IsPresent { get; }
        public bool HasSsid { get; }
        public bool IsDefaultSsid { get; }
        public bool IsConnectedAsAP { get; }
        public bool IsConfiguredAsAP { get; }
        /// <summary>
        /// Defaults to Success, so an unset or absent device counts as a successful inspection;
        /// only a failed configuration read changes it.
        /// </summary>
        public ConfigApiResult Result { get; } = ConfigApiResult.Success;
        public string? Message { get; }

        public PreferredDeviceInspection(PreferredDevice preferredDevice, Vocom2DeviceGate vocom2DeviceGate)
        {
            // Leaves every property at its default, which callers read as "nothing to clean up on
            // the device".
            if (!preferredDevice.IsSet)
                return;

            SerialNumber = preferredDevice.SerialNumber.ToString();
            Device? device = vocom2DeviceGate.GetDevice(SerialNumber);
            IsPresent = device is not null;
            // Reflects how the device is connected right now, which can differ from how it is
            // configured (IsConfiguredAsAP).
            IsConnectedAsAP = IsPresent && device!.ConnectionType == ConnectionType.AccessPoint;
            if (IsPresent)
            {
                HasSsid = !string.IsNullOrWhiteSpace(device!.CurrentSSID);
                if (HasSsid)
                {
                    // The SSID counts as default only when it equals the one built from the serial
                    // number; string.Equals is ordinal, so case differences make it non-default.
                    string? defaultSsid = VocomAccessPointHelper.BuildDefaultVocomApSsid(preferredDevice.SerialNumber);
                    IsDefaultSsid = device.CurrentSSID!.Equals(defaultSsid);
                }

                // The configuration is only read for a present device; on failure Message is
                // filled and IsConfiguredAsAP stays false.
                Result = vocom2DeviceGate.GetDeviceConfiguration(SerialNumber, out var config);
                if (Result != ConfigApiResult.Success)
                {
                    Message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceGetConfigFailed, Result);
                    return;
                }

                // Taken from the stored WLAN type, so a device can be configured as AP while
                // IsConnectedAsAP is false, or the reverse.
                IsConfiguredAsAP = config.WlanType == WlanType.AccessPoint;
            }
        }

        /// <summary>
        /// Used for the debug log in ReplacePreferredDevice; HasSsid and IsDefaultSsid are not
        /// included in the text.
        /// </summary>
        public override string? ToString()
        {
            return
                $"{nameof(SerialNumber)}: {SerialNumber}, {nameof(IsPresent)}: {IsPresent}, {nameof(IsConnectedAsAP)}: {IsConnectedAsAP}, {nameof(IsConfiguredAsAP)}: {IsConfiguredAsAP}, {nameof(Result)}: {Result}, {nameof(Message)}: {Message}";
        }
    }

    /// <summary>
    /// Null before Attach and after Detach; callers in this class assume it is set.
    /// </summary>
    public Vocom2DeviceGate? mVocom2DeviceGate { get; private set; }

    /// <summary>
    /// Replaced with a new instance on every Attach, so handlers are wired to the newest controller
    /// only.
    /// </summary>
    internal PreferredDeviceController? mPreferredDeviceController { get; private set; }

    /// <summary>
    /// Arguments are the success flag, the message text and the API result; raised when an
    /// inspection fails and after the wait dialog of a preferred-device removal.
    /// </summary>
    public event Action<bool, string, ConfigApiResult>? DisplaySnackbarMessage;

    #region Attach and detach

    /// <summary>
    /// Attaches at construction, so a new instance already has a gate and a controller.
    /// </summary>
    public FrameworkMaster(bool start, bool autoGetStatus = true)
    {
        Attach(start, autoGetStatus);
    }

    /// <summary>
    /// Attach communication mechanism and user controls to Vocom2 system media.
    /// </summary>
    /// <param name="start">If <c>true</c> active communication will start.</param>
    /// <param name="autoGetStatus"> If <c>true</c> device status will be queried, otherwise only device list.</param>
    public void Attach(bool start, bool autoGetStatus = true)
    {
        Logger.Debug($"FrameworkMaster::Attach(start: {start}, autoGetStatus: {autoGetStatus})");

        // The ??= keeps an existing gate when Attach is called again without Detach, so handlers
        // subscribed through the Set... methods stay attached to it.
        mVocom2DeviceGate ??= new Vocom2DeviceGate(new DeviceLangResources());

        mPreferredDeviceController = new PreferredDeviceController(this);

        // These handlers pass no owner, so the dialogs open without an owning element.
        mPreferredDeviceController.AddButtonClicked += (_, _) => ExecuteEnterPreferredDeviceSerialNumber();
        mPreferredDeviceController.RemoveButtonClicked += (_, _) => ExecuteRemovePreferredDevice();
        // Bound to the two-argument overload, which uses the application's main window as owner.
        mPreferredDeviceController.PreferredDeviceSelected += ReplacePreferredDevice;

        // With start false the gate exists but is not started, so event subscriptions can be made
        // before communication begins.
        if (start)
            mVocom2DeviceGate.Start(autoGetStatus);
    }

    /// <summary>
    /// Detach communication from Vocom2 system media, stop communication and close all resources used.
    /// </summary>
    public void Detach()
    {
        Logger.Debug("FrameworkMaster::Detach()");

        // Stops before dropping the reference; handlers added through the Set... methods remain on
        // the old gate object and are not moved to a gate created by a later Attach.
        mVocom2DeviceGate?.Stop();
        mVocom2DeviceGate = null;
        mPreferredDeviceController = null;
    }

    #endregion

    #region Main functions

    /// <summary>
    /// Logs that the service is not running and delegates to the shared ask-and-start dialog with
    /// the service texts.
    /// </summary>
    public bool StartServiceAskUser(FrameworkElement owner, Func<bool> startService, out string? pMessage)
    {
        const string caller = nameof(StartServiceAskUser);

        Logger.Warning("VOCOM Service not started!", caller);
        return StartTaskAskUser(owner, startService, Resources.StartServiceTitle, Resources.MsgStartServiceAskUser,
            Resources.MsgStartingService, out pMessage);
    }

    /// <summary>
    /// Same flow as StartServiceAskUser, with the monitor texts.
    /// </summary>
    public bool StartMonitorAskUser(FrameworkElement owner, Func<bool> startMonitor, out string? pMessage)
    {
        const string caller = nameof(StartMonitorAskUser);

        Logger.Warning("VOCOM Monitor not started!", caller);
        return StartTaskAskUser(owner, startMonitor, Resources.StartMonitorTitle, Resources.MsgStartMonitorAskUser,
            Resources.MsgStartingMonitor, out pMessage);
    }

    /// <summary>
    /// Returns the dialog result; the OK action switches to wait content, runs startTask and
    /// reports its boolean. Only an exception produces a message, so a plain false from startTask
    /// leaves pMessage null.
    /// </summary>
    private bool StartTaskAskUser(FrameworkElement owner, Func<bool> startTask, string title, string msgAskUser,
        string msgStarting, out string? pMessage)
    {
        const string caller = nameof(StartTaskAskUser);

        string? message = null;
        try
        {
            return MaterialDialog.ShowDialog(owner,
                MaterialDialog.CreateVM()
                    .SetContent(title, msgAskUser)
                    .SetOkButton(Resources.Start)
                    .SetOkButtonAction(vm =>
                    {
                        // Shown before startTask runs so the user sees the starting text while the
                        // delegate blocks.
                        vm.SetWaitContent(title, msgStarting);
                        try
                        {
                            Logger.Info("Starting task...", caller);
                            if (startTask())
                            {
                                Logger.Info("Starting task finished successfully.", caller);
                                return true;
                            }

                            Logger.Error("Starting task failed!", caller);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception("Starting task failed!", ex, caller);
                            // The exception text becomes pMessage, since the delegate's failure is
                            // otherwise only logged.
                            message = ex.Message;
                            return false;
                        }
                    }, true)
                , false);
        }
        finally
        {
            // Runs after the dialog has closed, so the message written by the OK action is already
            // set, and runs on every exit path.
            pMessage = message;
        }
    }

    public bool ExecuteEditDeviceName(FrameworkElement owner, out string? pMessage)
    {
        const string caller = nameof(ExecuteEditDeviceName);

        // Works on the gate's current device and reads its configuration before the dialog, so a
        // read failure returns false without showing anything.
        string serialNumber = mVocom2DeviceGate!.CurrentDevice.SerialNumber;
        Logger.Debug($"{serialNumber} Ask user: Edit device name?", caller);

        ConfigApiResult result = mVocom2DeviceGate!.GetDeviceConfiguration(serialNumber, out DeviceConfig deviceConfig);
        if (result != ConfigApiResult.Success)
        {
            pMessage = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceGetConfigFailed, result);
            return false;
        }

        string message = string.Empty;
        try
        {
            return MaterialDialog.ShowDialog(owner,
                MaterialDialog.CreateVM(this)
                    .SetContent(Resources.EditDeviceNameTitle, Resources.MsgEditDeviceName)
                    .SetInput(16, deviceConfig.DeviceName)
                    .SetOkButton(Resources.SaveIntoDevice)
                    .SetOkButtonAction(vm =>
                    {
                        // Changes only the name in the configuration read above and writes the
                        // whole object back to the device.
                        deviceConfig.DeviceName = vm.Input;
                        Logger.Info($"{serialNumber} Setting device name to <{deviceConfig.DeviceName}>...", caller);
                        ConfigApiResult apiResult =
                            mVocom2DeviceGate!.SetDeviceConfiguration(serialNumber, deviceConfig);
                        if (apiResult == ConfigApiResult.Success)
                        {
                            // The local mapping name is updated only after the device accepted the
                            // new configuration, so a failed write leaves both unchanged.
                            mVocom2DeviceGate.UpdateDeviceMappingName(serialNumber, deviceConfig.DeviceName);
                            message = MainWindowViewModel.BuildInfoMessage(Resources.MsgDeviceSetConfigSucceeded,
                                Resources.MsgActivateNewSettings);
                            return true;
                        }

                        message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceSetConfigFailed, apiResult);
                        return false;
                    })
            );
        }
        finally
        {
            pMessage = message;
        }
    }

    /// <summary>
    /// Returns true only when all of these hold: the pairing check is enabled, a device is
    /// selected, it is not paired yet, and the given configuration has WLAN type AccessPoint. Each
    /// failing condition is logged and returns false.
    /// </summary>
    public bool CheckPairing(DeviceConfigurationItem? deviceConfiguration)
    {
        const string caller = nameof(CheckPairing);

        Logger.Debug($"{deviceConfiguration?.SerialNumber} Check pairing...", caller);

        if (!Vocom2Registry.IsPairingCheckEnabled)
        {
            Logger.Debug($"{deviceConfiguration?.SerialNumber} Pairing check disabled.", caller);
            return false;
        }

        if (mVocom2DeviceGate!.IsUnknownDevice)
        {
            Logger.Debug($"{deviceConfiguration?.SerialNumber} No device selected.", caller);
            return false;
        }

        if (mVocom2DeviceGate.CurrentDevice.IsPaired)
        {
            Logger.Debug($"{deviceConfiguration?.SerialNumber} Device is already paired.", caller);
            return false;
        }

        // A null configuration makes the ?. expression null, which is not AccessPoint, so it
        // returns false here.
        if (deviceConfiguration?.DeviceConfig.WlanType != WlanType.AccessPoint)
        {
            Logger.Debug($"{deviceConfiguration?.SerialNumber} Skipping... (No WLAN configuration selected)", caller);
            return false;
        }

        Logger.Debug($"{deviceConfiguration?.SerialNumber} Device shall be paired.", caller);
        return true;
    }

    public bool ExecutePairing(FrameworkElement owner, out string? pMessage)
    {
        const string caller = nameof(ExecutePairing);

        // The device lock is held until the dialog returns, covering the pairing call made from
        // the OK action.
        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Ask user: Pair device?", caller);

        string message = string.Empty;
        try
        {
            using DeviceLock _ = new();
            // capture when the dialog is opened!
            bool isVocomAP = mVocom2DeviceGate.CurrentDevice.ConnectionType == ConnectionType.AccessPoint;
            // The later preferred-device decision uses isVocomAP from before the dialog, not the
            // connection state after pairing.
            return MaterialDialog.ShowDialog(owner,
                MaterialDialog.CreateVM(this)
                    .SetContent(Resources.PairingDialogTitle, Resources.MsgPairingDialog)
                    .AddContentIf(mVocom2DeviceGate.CurrentDevice.PairingState == PairingType.Protected,
                        string.Format(Resources.MsgPairingDialogAnother, mVocom2DeviceGate.CurrentDevice.TesterId))
                    .AddContent(Resources.MsgPairingDialog2)
                    .SetInput(14, PropertiesSettingsUtil.TesterName)
                    .SetOkButton(Resources.Pair)
                    .SetOkButtonAction(vm =>
                    {
                        Logger.Info($"{mVocom2DeviceGate.CurrentDevice.SerialNumber} Pairing...", caller);
                        // Pairs the serial number held by the dialog view model with the entered
                        // tester name.
                        if (mVocom2DeviceGate.PairDevice(vm.SerialNumber, vm.GetInput()!) == ConfigApiResult.Success)
                        {
                            // The tester name is remembered only after pairing succeeded, and
                            // becomes the default for the next pairing dialog.
                            PropertiesSettingsUtil.TesterName = vm.GetInput();
                            message = Resources.MsgPairedDone;

                            // Returns 0 for a variant without a WLAN interface, so the device
                            // becomes preferred only if it was connected as AP when the dialog
                            // opened and its variant has WLAN.
                            int pairedDeviceSN = ValidateConvertAPSerialNumber(vm.SerialNumber);
                            if (isVocomAP && pairedDeviceSN > 0)
                                Vocom2Registry.SetPreferredDevice(pairedDeviceSN, null, null, caller);

                            return true;
                        }

                        message = Resources.MsgDevicePairingFailed;
                        return false;
                    })
            );
        }
        finally
        {
            pMessage = message;
        }
    }

    /// <summary>
    /// Same shape as ExecutePairing without input; success or failure only changes the message, not
    /// the preferred device.
    /// </summary>
    public bool ExecuteUnpairing(FrameworkElement owner, out string? pMessage)
    {
        const string caller = nameof(ExecuteUnpairing);

        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Ask user: Unpair device?", caller);

        string message = string.Empty;
        try
        {
            using DeviceLock _ = new();
            return MaterialDialog.ShowDialog(owner,
                MaterialDialog.CreateVM(this)
                    .SetContent(Resources.UnpairingDialogTitle, Resources.MsgUnpairingDialog)
                    .SetOkButton(Resources.Unpair.ToUpper())
                    .SetOkButtonAction(vm =>
                    {
                        Logger.Info($"{mVocom2DeviceGate.CurrentDevice.SerialNumber} Unpairing...", caller);
                        if (mVocom2DeviceGate.UnpairDevice(vm.SerialNumber) == ConfigApiResult.Success)
                        {
                            message = Resources.MsgUnpairedDone;
                            return true;
                        }

                        message = Resources.MsgDeviceUnpairingFailed;
                        return false;
                    })
            );
        }
        finally
        {
            pMessage = message;
        }
    }

    /// <summary>
    /// Looks up the variant from the serial string; returns 0 when that variant has no WLAN
    /// interface, otherwise the numeric serial. Callers treat 0 as "not acceptable", and
    /// SetPreferredDevice with 0 clears the preferred device.
    /// </summary>
    private static int ValidateConvertAPSerialNumber(string? value)
    {
        VocomVariant vocomVariant = Vocom2Helper.GetVariantBySN(value!);
        if (!Vocom2Helper.HasWlanInterface(vocomVariant))
        {
            return 0;
        }

        return int.Parse(value!);
    }

    /// <summary>
    /// Asks for a serial number and stores it as preferred device; returns whether the user
    /// confirmed.
    /// </summary>
    public bool ExecuteEnterPreferredDeviceSerialNumber(FrameworkElement? owner = null)
    {
        const string caller = nameof(ExecuteEnterPreferredDeviceSerialNumber);

        Logger.Debug("Ask user: Enter preferred device serial number?", caller);

        using DeviceLock _ = new();
        return MaterialDialog.ShowDialog(owner,
            MaterialDialog.CreateVM()
                .SetIconOverrideSource("/VCIConfig;component/Resources/wifi_black.png")
                .SetContent(Resources.EnterPreferredDeviceSerialNumberTitle,
                    Resources.MsgEnterPreferredDeviceSerialNumber)
                .SetInput(7, "")
                .SetPreviewInputValidator(e => e?.Text?.ToCharArray().All(char.IsDigit) ?? true)
                .SetInputValidator(input => ValidateConvertAPSerialNumber(input) != 0)
                .SetOkButton(Resources.SaveIntoDevice)
                .SetOkButtonAction(vm =>
                        {
                            // Converts again for storage; the input validator has already ensured
                            // the result is non-zero.
                            Vocom2Registry.SetPreferredDevice(ValidateConvertAPSerialNumber(vm.Input), null, null,
                                caller);
                            return true;
                        }
                    , false)
            , false);
    }

    /// <summary>
    /// Returns false without any dialog when no preferred device is stored. The device is inspected
    /// once here and the same snapshot is used by both the question and the replacement.
    /// </summary>
    public bool ExecuteRemovePreferredDevice(FrameworkElement? owner = null)
    {
        const string caller = nameof(ExecuteRemovePreferredDevice);

        Logger.Debug("Check: Remove preferred device?", caller);

        using DeviceLock _ = new();
        PreferredDevice oldPreferredDevice = Vocom2Registry.PreferredDevice;
        if (oldPreferredDevice.IsEmpty)
            return false;

        PreferredDeviceInspection preferredDeviceInspection = new(oldPreferredDevice, mVocom2DeviceGate!);
        // A failed inspection is only reported; the removal still continues.
        if (preferredDeviceInspection.Result != ConfigApiResult.Success)
            DisplaySnackbarMessage?.Invoke(false, preferredDeviceInspection.Message!, preferredDeviceInspection.Result);

        // && stops at a declined question, so the registry and the device stay untouched.
        return RemovePreferredDeviceAskUser(owner, preferredDeviceInspection) &&
               ReplacePreferredDevice(owner, oldPreferredDevice, 0, preferredDeviceInspection);
    }

    /// <summary>
    /// Returns true without asking when the device is present but not configured as AP. Otherwise
    /// the text depends on whether the device is present, and the dialog is bound to this instance
    /// only in that case.
    /// </summary>
    private bool RemovePreferredDeviceAskUser(FrameworkElement? owner, PreferredDeviceInspection device)
    {
        const string caller = nameof(RemovePreferredDeviceAskUser);

        Logger.Debug($"{device?.SerialNumber} Ask user: Remove preferred device?", caller);

        // Checked after the log line, which tolerates null through ?., so the log still records
        // the call.
        if (device is null)
            throw new ArgumentNullException(nameof(device), $"'{nameof(device)}' must not be null");

        if (device.IsPresent && !device.IsConfiguredAsAP)
            return true;

        return MaterialDialog.ShowDialog(owner,
            MaterialDialog.CreateVM(device.IsPresent ? this : null)
                .SetIconOverrideSource("/VCIConfig;component/Resources/wifi_black.png")
                .SetContent(Resources.RemovePreferredDeviceTitle,
                    device.IsPresent ? Resources.MsgResetPreferredDevice : Resources.MsgRemovePreferredDevice)
                .SetOkButton(Resources.Remove)
            , false);
    }

    /// <summary>
    /// Entry point for the controller's PreferredDeviceSelected event; dialogs use the main window
    /// as owner.
    /// </summary>
    private bool ReplacePreferredDevice(PreferredDevice oldPreferredDevice, int newPreferredSerialNumber)
    {
        FrameworkElement mainWindow = Application.Current.MainWindow;
        return ReplacePreferredDevice(mainWindow, oldPreferredDevice, newPreferredSerialNumber);
    }

    /// <summary>
    /// Stores the new serial first (0 clears it), then cleans up the old device only if one was
    /// set. When the old device is present, its configuration read succeeded and it is not
    /// configured as AP (or the user cancelled with it configured and connected as AP under a
    /// non-default SSID), only host profiles are deleted. Otherwise, if it is configured or
    /// connected as AP, it is reset and disconnected behind a wait dialog. In every remaining case
    /// only the profiles are deleted. Returns false only when that wait dialog closes with false.
    /// </summary>
    private bool ReplacePreferredDevice(FrameworkElement? owner,
        PreferredDevice oldPreferredDevice, int newPreferredSerialNumber,
        PreferredDeviceInspection? device = null, bool userPressedCancel = false)
    {
        const string caller = nameof(ReplacePreferredDevice);

        bool result = true;
        // The registry change comes before any cleanup, so the new preferred device is recorded
        // even if the cleanup later fails.
        Vocom2Registry.SetPreferredDevice(newPreferredSerialNumber, null, null, caller,
            oldPreferredDevice.SerialNumber);
        if (oldPreferredDevice.IsSet)
        {
            // Inspects only when the caller did not pass a snapshot; a failed read is reported but
            // the branches below still run.
            if (device is null)
            {
                device = new PreferredDeviceInspection(oldPreferredDevice, mVocom2DeviceGate!);
                if (device.Result != ConfigApiResult.Success)
                    DisplaySnackbarMessage?.Invoke(false, device.Message!, device.Result);
            }

            Logger.Debug($"{nameof(PreferredDeviceInspection)}: <{device}>", caller);

            if (device.IsPresent && device.Result == ConfigApiResult.Success &&
                (!device.IsConfiguredAsAP ||
                 userPressedCancel && device is
                 {
                     IsConfiguredAsAP: true, IsConnectedAsAP: true, HasSsid: true, IsDefaultSsid: false
                 }))
            {
                // Trace: connected as AP and protected gives deleteProtectedProfile false, keeping
                // the profile in use, and deleteDefaultProfile true. Not connected as AP gives
                // both true.
                DisconnectAP(oldPreferredDevice,
                    deleteOnly: true,
                    deleteProtectedProfile: !(device is { IsConnectedAsAP: true } &&
                                              oldPreferredDevice.IsProtectedVocomAP),
                    deleteDefaultProfile: device is not { IsConnectedAsAP: true } ||
                                          oldPreferredDevice.IsProtectedVocomAP ||
                                          oldPreferredDevice.IsUnprotectedVocomAPWithIndividualRedPsk);
            }
            else if (device is { IsConfiguredAsAP: true } or { IsConnectedAsAP: true })
            {
                // message and resetResult are captured by the worker below and read after the wait
                // dialog closes.
                string? message = null;

                ConfigApiResult resetResult = ConfigApiResult.Success;
                // Created before the worker starts so the worker can close this exact dialog
                // through DialogResult.
                MaterialDialogViewModel viewModel = MaterialDialog.CreateVM();

                // capture local namespace
                GuiDispatcher.Dispatcher.BeginInvoke(() => Task.Run(() =>
                {
                    try
                    {
                        // do not try to reset it, if the user pressed 'Cancel'
                        if (device.IsConfiguredAsAP && !userPressedCancel)
                            resetResult = ResetPreferredDevice(device.SerialNumber!, out message);

                        // Full disconnect with default flags, so both the protected and the
                        // default profile are deleted.
                        DisconnectAP(oldPreferredDevice);

                        // Waits for the device to drop from the gate's list, which is expected
                        // after losing the AP connection or after the reset and reboot.
                        if (device.IsConnectedAsAP || (device.IsConfiguredAsAP && !userPressedCancel))
                            WaitForRemoval(device.SerialNumber!);
                    }
                    catch (Exception ex)
                    {
                        // The wait dialog still closes, with 'false' and the reason.
                        Logger.Exception("Removing preferred device failed!", ex, caller);
                        message = ex.Message;
                        resetResult = ConfigApiResult.UnknownError;
                    }

                    // Closes the wait dialog; true when the reset succeeded or was skipped,
                    // because resetResult then stays Success.
                    viewModel.DialogResult = resetResult == ConfigApiResult.Success;
                }));

                // The "disconnecting" text is used when no reset will be attempted.
                string dialogContent = userPressedCancel || !device.IsConfiguredAsAP
                    ? Resources.MsgDisconnectingPreferredDevice
                    : Resources.MsgResettingPreferredDevice;
                result = MaterialDialog.ShowDialog(owner,
                    viewModel.SetWaitContent(Resources.RemovePreferredDeviceTitle, dialogContent));
                // message stays null when no reset ran and no exception occurred.
                DisplaySnackbarMessage?.Invoke(result, message!, resetResult);
            }
            else
            {
                // Device absent or its read failed, and no AP flag set: only the profiles are
                // removed from the host.
                DisconnectAP(oldPreferredDevice, deleteOnly: true);
            }
        }

        return result;
    }

    /// <summary>
    /// Two steps that stop at the first failure: factory defaults, then a reboot that waits for
    /// completion. message always holds the text for the step that decided the result.
    /// </summary>
    private ConfigApiResult ResetPreferredDevice(string? serialNumber, out string? message)
    {
        const string caller = nameof(ResetPreferredDevice);

        Logger.Info($"{serialNumber} Resetting and rebooting preferred device...", caller);

        ConfigApiResult result = mVocom2DeviceGate!.SetFactoryDefaults(serialNumber!);
        if (result != ConfigApiResult.Success)
        {
            message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceSetFactoryDefaultsFailed, result);
            return result;
        }

        result = mVocom2DeviceGate!.Reboot(serialNumber!, waitForReboot: true);
        if (result != ConfigApiResult.Success)
        {
            message = MainWindowViewModel.BuildErrorMessage(Resources.MsgRebootError, result);
            return result;
        }

        message = Resources.MsgRemovePreferredDeviceSucceeded;
        return result;
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, so about 10 seconds at most; it returns quietly whether
    /// or not the device disappeared.
    /// </summary>
    private void WaitForRemoval(string serialNumber)
    {
        for (int t = 0; t < 100; t++)
        {
            if (!mVocom2DeviceGate!.IsDevicePresent(serialNumber))
                break;
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// With deleteOnly the network list is reprocessed instead of disconnecting; otherwise the
    /// asynchronous disconnect is awaited synchronously and blocks the caller. After that, host
    /// profiles are deleted according to the two flags.
    /// </summary>
    public void DisconnectAP(PreferredDevice preferredDevice, bool deleteOnly = false,
        bool deleteProtectedProfile = true, bool deleteDefaultProfile = true)
    {
        Logger.Debug(
            $"{nameof(DisconnectAP)}(preferredDevice: {preferredDevice.SerialNumber}, Ssid: {preferredDevice.Ssid}, IsProtected: {preferredDevice.IsProtectedVocomAP}, {nameof(deleteOnly)}: {deleteOnly}, {nameof(deleteProtectedProfile)}: {deleteProtectedProfile}, {nameof(deleteDefaultProfile)}: {deleteDefaultProfile})",
            nameof(DisconnectAP));

        IVocomAccessPointManagerBase apManager = new VocomAccessPointManager();
        if (deleteOnly)
            ((VocomAccessPointManager)apManager).ProcessNetworksAndDiscoverVocoms();
        else
            apManager.SafeDisconnectAsync(preferredDevice, true).GetAwaiter().GetResult();

        // The protected profile is deleted under its stored SSID, and only for a protected AP
        // device.
        if (deleteProtectedProfile && preferredDevice.IsProtectedVocomAP)
            apManager.DeleteProfile(preferredDevice.Ssid);
        // The default profile name is rebuilt from the serial number, so it is deleted for any set
        // device whether or not it ever existed.
        if (deleteDefaultProfile && preferredDevice.IsSet)
            apManager.DeleteProfile(VocomAccessPointHelper.BuildDefaultVocomApSsid(preferredDevice.SerialNumber));
    }

    /// <summary>
    /// True for text that is not blank, is all printable ASCII and has at least minLength
    /// characters. Example: "abc" with minLength 8 gives false, and "   " gives false although
    /// spaces are printable.
    /// </summary>
    private static bool IsNonEmptyAscii(string text, int minLength = 0)
    {
        return !string.IsNullOrWhiteSpace(text) && IsPrintableAscii(text) && text.Length >= minLength;
    }

    /// <summary>
    /// Printable ASCII here means code points 32 through 126, space to tilde.
    /// </summary>
    private static bool IsPrintableAscii(string? text)
    {
        return !string.IsNullOrEmpty(text) && text.ToCharArray().All(c => c is >= (char)32 and <= (char)126);
    }

    /// <summary>
    /// Re-entrancy guard shared by the PSK flow and the protect flow, so only one of these dialogs
    /// is open at a time.
    /// </summary>
    public bool IsExecuteProtectPreferredDeviceDialogShown { get; private set; }

    /// <summary>
    /// Asks for the access point's key only when the stored preferred device needs an individual
    /// key and is not currently in the gate's device list. pMessage is always null, and a cancelled
    /// dialog clears the preferred device.
    /// </summary>
    public bool ExecuteEnterPreferredDevicePsk(FrameworkElement? owner, out string? pMessage)
    {
        const string caller = nameof(ExecuteEnterPreferredDevicePsk);

        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Enter preferred VOCOM 2+ AP PSK", caller);

        bool result = false;
        pMessage = null;
        // Checked before the try block, so this early return does not reach the finally that would
        // reset a guard owned by a dialog already open.
        if (IsExecuteProtectPreferredDeviceDialogShown)
            return false;

        try
        {
            IsExecuteProtectPreferredDeviceDialogShown = true;
            using DeviceLock _ = new();
            PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
            if (!preferredDevice.IsIndividualRedPskRequired)
                return false;

            // Device still connected?
            Device? device = mVocom2DeviceGate!.GetDevice(preferredDevice.SerialNumber.ToString());
            // A device that is still listed needs no key entry.
            if (device is not null)
                return false;

            if (EnterPreferredDevicePskAskUser(owner, preferredDevice.SerialNumber, out string? redPsk))
            {
                // Stores the default SSID together with the entered key, and returns the registry
                // result.
                result = Vocom2Registry.SetPreferredDevice(
                    preferredDevice.SerialNumber, preferredDevice.DefaultSsid, redPsk, caller);
            }
            else
            {
                // Cancel clears the preferred device; userPressedCancel skips the factory reset
                // during cleanup.
                ReplacePreferredDevice(owner, preferredDevice, 0, userPressedCancel: true);
            }
        }
        finally
        {
            IsExecuteProtectPreferredDeviceDialogShown = false;
        }

        return result;
    }

    /// <summary>
    /// The key field length comes from the device limits; each typed chunk must be printable ASCII,
    /// and the final key needs at least 8 such characters. redPsk is read in the finally block even
    /// when the dialog was cancelled, so callers rely on the return value.
    /// </summary>
    private bool EnterPreferredDevicePskAskUser(FrameworkElement? owner, int serialNumber, out string? redPsk)
    {
        const string caller = nameof(EnterPreferredDevicePskAskUser);

        Logger.Debug($"{serialNumber} Ask user: Enter preferred VOCOM 2+ AP PSK", caller);

        MaterialDialogViewModel viewModel = MaterialDialog.CreateVM();
        try
        {
            return MaterialDialog.ShowDialog(owner,
                viewModel.SetContent(Resources.EnterPreferredDevicePskTitle,
                        Resources.MsgEnterPreferredDevicePsk)
                    .SetVariant(Vocom2Helper.GetVariantBySN(serialNumber))
                    .SetPasswordInput((int)Vocom2Limits.WlanAPPSK.MaxLength, "")
                    .SetPreviewInputValidator(e => IsNonEmptyAscii(e?.Text))
                    .SetInputValidator(input => IsNonEmptyAscii(input, 8))
                    .SetOkButton(Resources.ConnectDevice)
            );
        }
        finally
        {
            redPsk = viewModel.Input;
        }
    }

    /// <summary>
    /// Protects the current device when it is the preferred one: asks for a new SSID, then applies
    /// it and pairs. rebootRequired starts from whether the device is connected as AP.
    /// </summary>
    public bool ExecuteProtectPreferredDevice(FrameworkElement? owner, out string? pMessage, out bool rebootRequired)
    {
        const string caller = nameof(ExecuteProtectPreferredDevice);

        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Protect preferred device?", caller);

        bool result = false;
        pMessage = null;
        // WLAN devices will be rebooted automatically
        rebootRequired = mVocom2DeviceGate!.CurrentDevice.ConnectionType == ConnectionType.AccessPoint;

        if (IsExecuteProtectPreferredDeviceDialogShown)
            return false;

        try
        {
            IsExecuteProtectPreferredDeviceDialogShown = true;
            using DeviceLock _ = new();
            //  Device present?
            int scannedDeviceSN = mVocom2DeviceGate.CurrentDevice.NumericSerialNumber;
            PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;

            // Proceeds only when the scanned current device is the stored preferred device.
            if (preferredDevice.SerialNumber != scannedDeviceSN)
                return false;

            // Three outcomes: confirmed, so apply; device changed while the dialog was open, so
            // report it; otherwise cancelled, so clear the preferred device.
            if (RenameAndPairPreferredDeviceAskUser(owner, preferredDevice.SerialNumber, out string protectedSsid,
                    out bool deviceChanged))
            {
                result = ApplyRenameAndPairPreferredDevice(owner, preferredDevice.SerialNumber,
                    protectedSsid, out pMessage);
            }
            else if (deviceChanged)
            {
                pMessage = Resources.MsgPreferredDeviceNotAvailable;
            }
            else
            {
                ReplacePreferredDevice(owner, preferredDevice, 0, userPressedCancel: true);
            }
        }
        finally
        {
            IsExecuteProtectPreferredDeviceDialogShown = false;
            // Ends up true only when the device is connected as AP and the protection succeeded.
            rebootRequired = rebootRequired && result;
        }

        return result;
    }

    /// <summary>
    /// The input starts with the protected SSID built from the serial number; names that match the
    /// default SSID pattern are rejected. The device-changed predicate treats a device that cannot
    /// execute or has pairing disabled as changed, and the outcome is read back from DeviceChanged.
    /// </summary>
    private bool RenameAndPairPreferredDeviceAskUser(FrameworkElement? owner, int serialNumber, out string protectedSsid,
        out bool deviceChanged)
    {
        const string caller = nameof(RenameAndPairPreferredDeviceAskUser);

        Logger.Debug($"{serialNumber} Ask user: Protect and pair preferred device?", caller);

        string defaultSsid = VocomAccessPointHelper.BuildProtectedVocomApSsid(serialNumber);

        MaterialDialogViewModel viewModel = MaterialDialog.CreateVM(this);
        try
        {
            return MaterialDialog.ShowDialog(owner,
                viewModel.SetContent(Resources.RenamePreferredDeviceTitle, Resources.MsgRenamePreferredDevice)
                    .SetInput((int)Vocom2Limits.DeviceName.MaxLength, defaultSsid)
                    .SetPreviewInputValidator(e => IsNonEmptyAscii(e?.Text))
                    .SetInputValidator(input => IsNonEmptyAscii(input) && !VocomAccessPointHelper.IsDefaultVocomApSsid(input))
                    .SetCheckDeviceChangedExAction(device => !device.CanExecute || !device.PairingEnabled)
                    .SetOkButton(Resources.SaveIntoDevice)
            );
        }
        finally
        {
            // Read in the finally block, so the out values are set however the dialog ended.
            protectedSsid = viewModel.Input!;
            deviceChanged = viewModel.DeviceChanged;
        }
    }

    /// <summary>
    /// Background sequence: read the configuration; set the name, SSID and a new key with one
    /// client allowed; write it to the device; store SSID and key in the registry; update the
    /// mapping name; pair. It stops at the first failure with a matching message. The registry is
    /// written before pairing, so a pairing failure still leaves the protected settings stored.
    /// </summary>
    private bool ApplyRenameAndPairPreferredDevice(FrameworkElement? owner, int serialNumber, string protectedSsid,
        out string? pMessage)
    {
        const string caller = nameof(ApplyRenameAndPairPreferredDevice);

        Logger.Info($"{serialNumber} Protecting and pairing preferred device...", caller);

        string message = string.Empty;
        string serialNumberString = serialNumber.ToString();
        MaterialDialogViewModel viewModel;

        // use mVocom2DeviceGate to set and apply configuration
        viewModel = MaterialDialog.CreateVM(this);

        // capture local namesapce
        GuiDispatcher.Dispatcher.BeginInvoke(() =>
            Task.Run(() =>
                {
                    // Starts as a non-Success value, so an exception thrown before the first call
                    // returns still closes the dialog with false.
                    ConfigApiResult result = unchecked((ConfigApiResult)(-100));
                    try
                    {
                        // Get device configuration
                        result = mVocom2DeviceGate!.GetDeviceConfiguration(serialNumberString,
                            out DeviceConfig deviceConfig);
                        if (result != ConfigApiResult.Success)
                        {
                            message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceGetConfigFailed,
                                result);
                            return;
                        }

                        // Configure protected individual RED PSK
                        string redPsk = VocomAccessPointHelper.GenerateProtectedVocomApPsk();

                        deviceConfig.DeviceName = protectedSsid;
                        deviceConfig.WlanAPSSID = protectedSsid;
                        deviceConfig.WlanAPPSK = redPsk;
                        ((DeviceConfig1)deviceConfig).WlanAPMaxClients = 1;

                        result = mVocom2DeviceGate.SetDeviceConfiguration(
                            serialNumberString, deviceConfig);
                        if (result != ConfigApiResult.Success)
                        {
                            message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceSetConfigFailed,
                                result);
                            return;
                        }

                        // Save protected AP configuration on device at preferred device registry
                        Vocom2Registry.SetPreferredDevice(serialNumber, deviceConfig.WlanAPSSID, redPsk, caller);
                        mVocom2DeviceGate.UpdateDeviceMappingName(serialNumberString, deviceConfig.DeviceName);

                        // Pair device
                        result = mVocom2DeviceGate.PairDevice(serialNumberString,
                            PropertiesSettingsUtil.TesterName);
                        if (result != ConfigApiResult.Success)
                        {
                            message = Resources.MsgDevicePairingFailed;
                            return;
                        }

                        message = Resources.MsgProtectingPreferredDeviceSucceeded;
                    }
                    finally
                    {
                        viewModel.DialogResult =
                            result == ConfigApiResult.Success; // closes with 'true', when finished
                    }
                }
            ));

        try
        {
            // Shows the wait dialog that the worker closes; message is final by then and reaches
            // pMessage in the finally block.
            return MaterialDialog.ShowDialog(owner,
                viewModel.SetWaitContent(Resources.RenamePreferredDeviceTitle,
                    Resources.MsgProtectingPreferredDevice));
        }
        finally
        {
            pMessage = message;
        }
    }

    /// <summary>
    /// Returns the entered password, or an empty string when the dialog is cancelled, so a cancel
    /// and an empty entry give the same result.
    /// </summary>
    public string ExecuteCertificateEnterPassword(FrameworkElement? owner)
    {
        const string caller = nameof(ExecuteCertificateEnterPassword);

        Logger.Debug($"Entering certificate file password...", caller);

        MaterialDialogViewModel viewModel = MaterialDialog.CreateVM(this)
            .SetContent(Resources.CertificateEnterPasswordTitle,
                Resources.MsgCertificateEnterPassword)
            .SetPasswordInput("")
            .SetOkButton(Resources.Ok);
        if (MaterialDialog.ShowDialog(owner, viewModel))
        {
            return viewModel.GetInput()!;
        }

        return string.Empty;
    }

    /// <summary>
    /// Resets the current device from the OK action. If it was the preferred device, the registry
    /// entry is cleared by passing 0 together with the old serial; host profiles are not touched
    /// here.
    /// </summary>
    public bool ExecuteFactoryReset(FrameworkElement? owner, out string? pMessage)
    {
        const string caller = nameof(ExecuteFactoryReset);

        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Ask user: Reset device?", caller);

        bool result = false;
        string message = string.Empty;
        try
        {
            using DeviceLock _ = new();
            result = MaterialDialog.ShowDialog(owner,
                MaterialDialog.CreateVM(this)
                    .SetContent(Resources.DeviceSetFactoryDefaultsTitle, Resources.MsgDeviceSetFactoryDefaults)
                    .SetOkButton(Resources.Reset)
                    .SetOkButtonAction(vm =>
                    {
                        Logger.Info($"{mVocom2DeviceGate.CurrentDevice.SerialNumber} Resetting device...", caller);
                        ConfigApiResult apiResult = mVocom2DeviceGate.SetFactoryDefaults(vm.SerialNumber);
                        if (apiResult == ConfigApiResult.Success)
                        {
                            if (mVocom2DeviceGate.CurrentDevice.IsPreferredDevice)
                            {
                                Vocom2Registry.SetPreferredDevice(0, null, null, caller,
                                    mVocom2DeviceGate.CurrentDevice.NumericSerialNumber);
                            }

                            message = Resources.MsgActivateNewSettings;
                            return true;
                        }

                        message = MainWindowViewModel.BuildErrorMessage(Resources.MsgDeviceSetFactoryDefaultsFailed,
                            apiResult);
                        return false;
                    })
            );
            return result;
        }
        finally
        {
            pMessage = message;
        }
    }

    /// <summary>
    /// Returns the user's choice; the two branches differ only in the log text. The dialog is not
    /// bound to this instance when it is independent of a device.
    /// </summary>
    public bool DiscardChangesAskUser(FrameworkElement? owner, bool isDeviceIndependentDialog)
    {
        const string caller = nameof(DiscardChangesAskUser);

        Logger.Debug("Ask user: Discard changes?", caller);

        bool dialogResult = MaterialDialog.ShowDialog(owner,
            MaterialDialog.CreateVM(isDeviceIndependentDialog ? null : this)
                .SetContent(Resources.DiscardChangesTitle, Resources.MsgDiscardChanges)
                .SetOkButton(Resources.Discard)
            , false);

        if (dialogResult)
        {
            Logger.Debug("Discarding changes.", caller);
            return dialogResult;
        }

        Logger.Debug("Returning to dialog.", caller);
        return dialogResult;
    }

    /// <summary>
    /// Only asks; the update itself is left to the caller when true is returned.
    /// </summary>
    public bool FirmwareVersionMismatchAskUser(FrameworkElement? owner)
    {
        const string caller = nameof(FirmwareVersionMismatchAskUser);

        Logger.Debug($"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Ask user: Update device firmware?", caller);

        bool dialogResult = MaterialDialog.ShowDialog(owner, MaterialDialog.CreateVM(this)
            .SetContent(Resources.FirmwareVersionMismatchTitle, Resources.MsgFirmwareVersionMismatch)
            .SetOkButton(Resources.Update)
        );

        if (dialogResult)
        {
            Logger.Debug("Updating device firmware.", caller);
            return dialogResult;
        }

        Logger.Debug("Keeping old device firmware.", caller);
        return dialogResult;
    }

    /// <summary>
    /// The text depends on the target firmware kind; when the user declines, the log names the
    /// opposite kind, which stays installed.
    /// </summary>
    public bool SwapFirmwareVersionAskUser(FrameworkElement? owner, bool isSecureFirmwareUpdatePackage)
    {
        const string caller = nameof(SwapFirmwareVersionAskUser);

        Logger.Debug(
            $"{mVocom2DeviceGate!.CurrentDevice.SerialNumber} Ask user: Swap to " +
            $"{(isSecureFirmwareUpdatePackage ? "secure" : "regular")} firmware?", caller);

        string content = isSecureFirmwareUpdatePackage
            ? Resources.MsgChangeToSecureFirmware
            : Resources.MsgChangeToRegularFirmware;

        bool dialogResult = MaterialDialog.ShowDialog(owner, MaterialDialog.CreateVM(this)
            .SetContent(Resources.ChangeFirmwareTitle, content)
            .SetOkButton(Resources.Change)
        );

        if (dialogResult)
        {
            Logger.Info("Swapping to " + $"{(isSecureFirmwareUpdatePackage ? "secure" : "regular")} firmware...",
                caller);
            return dialogResult;
        }

        Logger.Debug(
            "Keeping " + $"{(isSecureFirmwareUpdatePackage ? "regular" : "secure")} firmware.", caller);
        return dialogResult;
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds or removes the handler on the gate; does nothing while the gate is null, so
    /// subscriptions must be made after Attach.
    /// </summary>
    public void SetDeviceListChanged(EventHandler pEvent, bool pAdd = true)
    {
        if (mVocom2DeviceGate != null)
        {
            if (pAdd)
            {
                mVocom2DeviceGate.DeviceListChanged += pEvent;
            }
            else
            {
                mVocom2DeviceGate.DeviceListChanged -= pEvent;
            }
        }
    }

    /// <summary>
    /// Same add/remove pattern for the gate's DeviceChanged event.
    /// </summary>
    public void SetDeviceChanged(EventHandler pEvent, bool pAdd = true)
    {
        if (mVocom2DeviceGate != null)
        {
            if (pAdd)
            {
                mVocom2DeviceGate.DeviceChanged += pEvent;
            }
            else
            {
                mVocom2DeviceGate.DeviceChanged -= pEvent;
            }
        }
    }

    /// <summary>
    /// Same add/remove pattern for the gate's DeviceListUpdateCycleComplete event.
    /// </summary>
    public void SetDeviceListUpdateCycleComplete(EventHandler pEvent, bool pAdd = true)
    {
        if (mVocom2DeviceGate != null)
        {
            if (pAdd)
            {
                mVocom2DeviceGate.DeviceListUpdateCycleComplete += pEvent;
            }
            else
            {
                mVocom2DeviceGate.DeviceListUpdateCycleComplete -= pEvent;
            }
        }
    }

    #endregion
}
