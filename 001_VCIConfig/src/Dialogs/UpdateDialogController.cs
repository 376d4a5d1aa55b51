/*
 * Drives a dialog that either uploads and applies a firmware package to the dialog's device or
 * reboots it. The device calls run on a BackgroundWorker while the view model shows titles,
 * messages and progress. The constructor picks the mode from whether a package path was given,
 * wires UpdateDoWork or RebootDoWork plus the shared completion handler, and queues the worker
 * start on the dispatcher. The polling loops write Result and WorkState as they go, and
 * UpdateOrRebootCompleted turns Result into the final message and sets DialogResult. A
 * DialogResult change reaches OnPropertyChanged, which tears the worker down through ClearWorker;
 * ClearWorker wakes the loop with the shared reset event and waits for it to leave its Update or
 * Reboot state.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using VCIConfig.LangResources;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using VocomViewModel;

namespace VCIConfig.Dialogs
{
    internal class UpdateDialogController
    {
        private readonly MaterialDialogViewModel viewModel;
        public string Package { get; }
        public bool IsUpdating { get; private set; }

        /// <summary>
        /// Set by ClearWorker so a loop blocked in Wait(500) or Wait(300) wakes at once and sees
        /// the cancellation; nothing in this class resets it, so after the first Set every later
        /// Wait returns immediately.
        /// </summary>
        private readonly ManualResetEventSlim m_reTrigger = new ManualResetEventSlim();

        private BackgroundWorker Worker { get; set; }

        /// <summary>
        /// Update and Reboot mean a DoWork loop is running, and ClearWorker spins while either is
        /// set; Intermediate covers construction and the moments before or after a loop; Unknown
        /// follows completion or teardown.
        /// </summary>
        private enum WorkStateEnum
        {
            Unknown,
            Intermediate,
            Update,
            Reboot,
        }
        private WorkStateEnum WorkState { get; set; } = WorkStateEnum.Unknown;
        public MaterialDialogViewModel ViewModel { get { return viewModel; } }

        public ConfigApiResult Result { get; private set; } = ConfigApiResult.Ok; // set when fw upgrade or reboot to non-ok result
        public string ResultMessage { get; private set; } = string.Empty; // set when fw upgrade or reboot to error result

        /// <summary>
        /// A non-empty package selects update mode; the worker starts only when the dispatcher runs
        /// the queued call, not inside this factory.
        /// </summary>
        public static UpdateDialogController StartUploadFirmwarePackage(FrameworkMaster master, Dispatcher _dDispatcher, string package)
        {
            return new UpdateDialogController(master, _dDispatcher, package);
        }
        /// <summary>
        /// A null package makes IsUpdating start false, so the reboot path runs; RebootDoWork skips
        /// its own reboot request when the device already reports one, so it can also follow a
        /// reboot that is under way.
        /// </summary>
        public static UpdateDialogController StartRebootOrApplyFirmware(FrameworkMaster master, Dispatcher _dDispatcher)
        {
            return new UpdateDialogController(master, _dDispatcher, null);
        }

        private UpdateDialogController(FrameworkMaster master, Dispatcher _dDispatcher, string package)
        {
            try
            {
                if (master == null) { throw new ArgumentNullException("master", "Framework master must not be null"); }
                if (_dDispatcher == null) { throw new ArgumentNullException("_dDispatcher", "Dispatcher must not be null"); }

                Logger.Debug("UpdateDialogController  Initializing", ".ctor");
                viewModel = MaterialDialog.CreateVM(master);
                viewModel.PropertyChanged += OnPropertyChanged;
                Package = package;
                // IsUpdating decides every message choice below; an empty string counts as no
                // package, the same as null.
                IsUpdating = !string.IsNullOrEmpty(Package);
                WorkState = WorkStateEnum.Intermediate;
                
                if (IsUpdating)
                {
                    viewModel.SetContent(Resources.UpdateTitle, Resources.MsgUpdateInit);
                    viewModel.SetProgress(0, false);
                    Logger.Debug("UpdateDialogController  StartUpdate", ".ctor");
                    Worker = new BackgroundWorker();
                    Worker.WorkerSupportsCancellation = true;
                    Worker.WorkerReportsProgress = true;
                    Worker.DoWork += UpdateDoWork;
                    Worker.ProgressChanged += UpdateProgressChanged;
                    Worker.RunWorkerCompleted += UpdateOrRebootCompleted;
                }
                else
                {
                    viewModel.SetContent(Resources.RebootTitle, Resources.MsgRebootInit);
                    viewModel.SetProgress(MaterialDialogViewModel.ProgressEnum.Indeterminate);
                    Logger.Debug("UpdateDialogController  StartReboot", ".ctor");
                    Worker = new BackgroundWorker();
                    Worker.WorkerSupportsCancellation = true;
                    Worker.WorkerReportsProgress = false;
                    Worker.DoWork += RebootDoWork;
                    Worker.RunWorkerCompleted += UpdateOrRebootCompleted;
                }
                // RunWorkerAsync is queued rather than called here, so the worker starts only
                // after the current dispatcher work has finished, and the worker events are raised
                // on that dispatcher's thread.
                _dDispatcher.BeginInvoke((Action)Worker.RunWorkerAsync);
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  .ctor Exception ", ex, ".ctor");
                throw;
            }
        }

        /// <summary>
        /// Reacts only to DialogResult changes, whether set by the completion handler or by the
        /// view when the dialog is closed. It stops the worker first and then, if Result is not Ok
        /// and no message was recorded, fills in the generic error text. Example: closing during
        /// the reboot wait leaves Result at RebootFailed from the loop's preset, and the completion
        /// handler is already unhooked, so the message becomes MsgRebootError.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(viewModel.DialogResult))
                {
                    ClearWorker();
                    if (Result != ConfigApiResult.Ok && string.IsNullOrEmpty(ResultMessage))
                    {
                        ResultMessage = viewModel.Message = IsUpdating ? Resources.MsgUpdateError : Resources.MsgRebootError;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  OnPropertyChanged Exception ", ex, "OnPropertyChanged");
                throw;
            }
        }

        /// <summary>
        /// Unhooks the completion handler first so a cancelled worker cannot overwrite the message
        /// or set DialogResult again, then requests cancellation and wakes the loop. The while loop
        /// blocks the calling thread in 100 ms sleeps until the DoWork method moves WorkState out
        /// of Update or Reboot, with the wait cursor shown meanwhile. Setting Worker to null makes
        /// a second call do nothing.
        /// </summary>
        private void ClearWorker()
        {
            try
            {
                if (Worker != null)
                {
                    Logger.Debug("UpdateDialogController  ClearWorker Begin", "ClearWorker");
                    Mouse.OverrideCursor = Cursors.Wait;
                    Worker.RunWorkerCompleted -= UpdateOrRebootCompleted;

                    if(Worker.IsBusy)
                    {
                        Worker.CancelAsync();
                        m_reTrigger.Set();
                    }
                    while (WorkState == WorkStateEnum.Update || WorkState == WorkStateEnum.Reboot) { Thread.Sleep(100); }

                    Worker.ProgressChanged -= UpdateProgressChanged;
                    Worker.DoWork -= UpdateDoWork;
                    Worker.DoWork -= RebootDoWork;

                    Worker = null;
                    WorkState = WorkStateEnum.Unknown;
                    Mouse.OverrideCursor = null;
                    Logger.Debug("UpdateDialogController  ClearWorker End", "ClearWorker");
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  ClearWorker Exception ", ex, "ClearWorker");
                throw;
            }
        }
        /// <summary>
        /// Runs the firmware update in the background worker and polls its progress.
        /// </summary>
        /// <param name="sender">The background worker</param>
        private void UpdateDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!(sender is BackgroundWorker worker)) { return; }

                Logger.Debug("UpdateDialogController  UpdateDoWork Uploading...", "UpdateDoWork");
                // Set before the first device call so ClearWorker waits from this point on.
                WorkState = WorkStateEnum.Update;
                // The poll loop starts only when the gate answers InProgress; any other answer, Ok
                // included, is stored in Result and ends the work, and the completion handler then
                // reports success only for Ok.
                ConfigApiResult result = viewModel.Master.mVocom2DeviceGate.RunDeviceUpdate(viewModel.SerialNumber, Package);
                if(result != ConfigApiResult.InProgress)
                {
                    WorkState = WorkStateEnum.Intermediate;
                    Result = result;
                    Logger.Warning("UpdateDialogController  UpdateDoWork RunUpdate Error " + result, "UpdateDoWork");
                    return;
                }
                Logger.Debug("UpdateDialogController  UpdateDoWork Begin", "UpdateDoWork");
                // Flags the device as updating; the completion handler clears the flag again
                // except after a successful update.
                viewModel.Master.mVocom2DeviceGate.GetDevice(viewModel.SerialNumber)?.SetUpdating(true);
                // The first poll whose state differs from the enum default sets the title; while
                // the state equals the default, the init title stays.
                var currentState = default(UpdateState);
                // The condition admits Ok, but the check after each poll leaves on anything other
                // than InProgress, so Ok, like an error, ends the loop once its progress has been
                // shown.
                while (result == ConfigApiResult.InProgress || result == ConfigApiResult.Ok)
                {
                    result = viewModel.Master.mVocom2DeviceGate.GetDeviceUpdateProgress(viewModel.SerialNumber, out UpdateState state, out int percent);
                    Logger.Debug("UpdateDialogController  UpdateDoWork Progress " + percent + " Result " + result, "UpdateDoWork");
                    // Result follows the latest poll, so the last answer decides what the
                    // completion handler reports.
                    Result = result;
                    if (state != currentState)
                    {
                        if (state == UpdateState.UploadPackage)
                            viewModel.SetContent(Resources.UploadTitle, Resources.MsgUploadWait);
                        else
                            viewModel.SetContent(Resources.UpdateTitle, Resources.MsgUpdateWait);
                        currentState = state;
                    }

                    viewModel.SetProgress(percent, false);
                    // Besides the direct call above, ReportProgress makes UpdateProgressChanged
                    // set the same value again on the dispatcher thread.
                    worker.ReportProgress(percent);
                    if (result != ConfigApiResult.InProgress)
                    {
                        Logger.Debug("UpdateDialogController  UpdateDoWork not in progress Result  " + result, "UpdateDoWork");
                        break;
                    }
                    // Up to 500 ms between polls, or less once ClearWorker sets the event.
                    m_reTrigger.Wait(500);
                    // Reads the local worker, which ClearWorker's clearing of the Worker field
                    // does not reach.
                    if (worker.CancellationPending)
                    {
                        Logger.Debug("UpdateDialogController UpdateDoWork Cancel", "UpdateDoWork");
                        // Marks the run as cancelled; cancellation is only requested from
                        // ClearWorker, which has already unhooked the completion handler.
                        e.Cancel = true;
                        break;
                    }
                }
                // Normal exit returns to Intermediate like the early-return path, so ClearWorker's
                // wait can end.
                WorkState = WorkStateEnum.Intermediate;
                Logger.Debug("UpdateDialogController  UpdateDoWork Result " + result, "UpdateDoWork");
                Logger.Debug("UpdateDialogController  UpdateDoWork End", "UpdateDoWork");
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  UpdateDoWork Exception ", ex, "UpdateDoWork");
                // Leaving the loop's state releases ClearWorker's wait.
                WorkState = WorkStateEnum.Intermediate;
                throw;
            }
        }
        private void UpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                viewModel.SetProgress(e.ProgressPercentage, false);
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  UpdateProgressChanged Exception ", ex, "UpdateProgressChanged");
                throw;
            }
        }

        /// <summary>
        /// Requests a reboot unless the device already reports one, then polls every 300 ms until
        /// the device leaves all reboot and reboot-update states, disappears, times out or is
        /// cancelled.
        /// </summary>
        private void RebootDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!(sender is BackgroundWorker worker)) { return; }

                Logger.Debug("UpdateDialogController  RebootDoWork  Begin", "RebootDoWork");
                WorkState = WorkStateEnum.Reboot;
                ConfigApiResult result = ConfigApiResult.Ok;
                // When the device is already rebooting no request is sent and result stays Ok, so
                // the wait loop still runs.
                if(!viewModel.Master.mVocom2DeviceGate.IsReboot(viewModel.SerialNumber))
                    result = viewModel.Master.mVocom2DeviceGate.Reboot(viewModel.SerialNumber, false);
                if (result == ConfigApiResult.Ok)
                {
                    viewModel.Message = Resources.MsgRebootWait;
                    // Result stays at failure throughout the wait; only the done-reboot branch
                    // sets Ok, so a cancel or a close mid-wait leaves RebootFailed.
                    Result = ConfigApiResult.RebootFailed;
                    bool updating = false;
                    bool update2 = false;
                    // TickCount counts milliseconds and wraps; the unchecked int subtraction below
                    // still yields the elapsed time across a wrap while it stays under about 24.8
                    // days.
                    int millis = Environment.TickCount;
                    int period = LorreLor.Settings.Vocom2Registry.TimeAfterReboot + 10000; //10 seconds longer than TimeAfterReboot parameter
                    int upPeriod = LorreLor.Settings.Vocom2Registry.TimeAfterReboot + 870000;  //Bristol is 15 minutes worst case
                    while (true)
                    {
                        Device device = viewModel.Master.mVocom2DeviceGate.GetDevice(viewModel.SerialNumber);
                        if (device == null)
                        {
                            Logger.Warning("UpdateDialogController  RebootDoWork  failed reboot (no device)", "RebootDoWork");
                            Result = ConfigApiResult.RebootFailed;
                            break;
                        }
                        // Done once the device is neither flagged as rebooting nor in one of the
                        // three reboot-update states; RebootUpdatingCryptoC has no message of its
                        // own and falls through to the timeout checks.
                        if (!(device.IsReboot || device.State == State.RebootUpdating || device.State == State.RebootUpdating2 || device.State == State.RebootUpdatingCryptoC))
                        {
                            Logger.Debug("UpdateDialogController  RebootDoWork  done reboot", "RebootDoWork");
                            Result = ConfigApiResult.Ok;
                            break;
                        }
                        // Each update state changes the text only once; setting IsUpdating here
                        // makes the completion messages and the device-flag handling treat this
                        // run as an update.
                        if (device.State == State.RebootUpdating && !updating)
                        {
                            viewModel.SetContent(Resources.UpdateTitle, Resources.MsgUpdateAfterReboot);
                            updating = true;
                            IsUpdating = true;
                        }
                        else if (device.State == State.RebootUpdating2 && !update2)
                        {
                            viewModel.SetContent(Resources.UpdateTitle, Resources.MsgUpdate2AfterReboot);
                            update2 = true;
                        }
                        else
                        {
                            // Which timeout applies depends on whether an update state has been
                            // seen, and both count from the start of the wait. Example:
                            // TimeAfterReboot 60000 gives 70 s for a plain reboot and 930 s once
                            // an update state appeared. The checks are skipped on the poll where
                            // an update state is first seen.
                            if (!updating && !update2 && (Environment.TickCount - millis) > period)
                            {
                                Logger.Debug("UpdateDialogController  RebootDoWork  failed reboot (timeout)", "RebootDoWork");
                                Result = ConfigApiResult.RebootFailed;
                                break;
                            }
                            if ((updating || update2) && (Environment.TickCount - millis) > upPeriod)
                            {
                                Logger.Debug("UpdateDialogController  RebootDoWork  failed update (timeout after update)", "RebootDoWork");
                                Result = ConfigApiResult.RebootFailed;
                                break;
                            }
                        }
                        m_reTrigger.Wait(300);
                        if (worker.CancellationPending)
                        {
                            Logger.Debug("UpdateDialogController RebootDoWork Cancel", "RebootDoWork");
                            e.Cancel = true;
                            break;
                        }
                    }
                }
                else
                {
                    // The reboot request failed: its result is kept and the dialog shows the
                    // reboot error.
                    WorkState = WorkStateEnum.Intermediate;
                    Result = result;
                    Logger.Warning("UpdateDialogController  RebootDoWork Reboot Error " + result, "RebootDoWork");
                    return;
                }
                WorkState = WorkStateEnum.Intermediate;
                Logger.Debug("UpdateDialogController  RebootDoWork Result " + result, "RebootDoWork");
                Logger.Debug("UpdateDialogController  RebootDoWork End", "RebootDoWork");
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  RebootDoWork Exception ", ex, "RebootDoWork");
                // Leaving the loop's state releases ClearWorker's wait.
                WorkState = WorkStateEnum.Intermediate;
                throw;
            }
        }

        //For now, both Upgrade or Reboot request are completed in the same method
        private void UpdateOrRebootCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Logger.Debug("UpdateDialogController  UpdateOrRebootCompleted", "UpdateOrRebootCompleted");
                bool succeeded = false;
                if (e.Cancelled)
                {
                    Logger.Debug("UpdateDialogController  UpdateOrRebootCompleted Cancelled...", "UpdateOrRebootCompleted");
                    string message = viewModel.Message = IsUpdating ? Resources.MsgUpdateCancelled : Resources.MsgRebootCancelled;
                    ResultMessage = message;
                }
                else if (e.Error != null)
                {
                    Logger.Warning("UpdateDialogController  UpdateOrRebootCompleted Reboot Error Message: " + e.Error.Message, "UpdateOrRebootCompleted");
                    string message = viewModel.Message = IsUpdating ? Resources.MsgUpdateInternalError : "Reboot internal error !";
                    ResultMessage = message;
                }
                else if (Result == ConfigApiResult.Ok)
                {
                    Logger.Debug("UpdateDialogController  UpdateOrRebootCompleted Done", "UpdateOrRebootCompleted");
                    viewModel.Message = IsUpdating ? Resources.MsgUpdateCompleted : Resources.MsgRebootCompleted;
                    ResultMessage = string.Empty;
                    succeeded = true;
                }
                else
                {
                    Logger.Warning("UpdateDialogController  UpdateOrRebootCompleted Failed - " + Result, "UpdateOrRebootCompleted");
                    string message = viewModel.Message = IsUpdating ? Resources.MsgUpdateError : Resources.MsgRebootError;
                    ResultMessage = message;
                }
                // The bar ends at 100 only on success and drops to 0 otherwise.
                viewModel.SetProgress(succeeded ? 100 : 0, false);
                // Leaving Update and Reboot here means the ClearWorker call triggered by the
                // DialogResult change below does not wait.
                WorkState = WorkStateEnum.Unknown;
                if(!IsUpdating || !succeeded)
                {
                    // Only clear upading state when ready and not succeeded with update or failing with reboot
                    viewModel.Master.mVocom2DeviceGate.GetDevice(viewModel.SerialNumber)?.SetUpdating(false);
                }
                viewModel.DialogResult = succeeded;
            }
            catch (Exception ex)
            {
                Logger.Exception("UpdateDialogController  UpdateOrRebootCompleted Exception ", ex, "UpdateOrRebootCompleted");
                throw;
            }
        }
    }
}
