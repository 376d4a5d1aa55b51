/*
 * Runs either a package update or a reboot of the current device on a BackgroundWorker, and shows
 * the job through a DeviceUpdateItem bound as the window's DataContext. An empty package selects
 * the reboot path, otherwise the update path; Window_Loaded starts the job, and the Reboot button
 * can start a reboot later. Each DoWork polls the device gate and writes progress, texts and a
 * result code into the shared item, and the matching completion handler turns that code into a
 * message and a DialogResult. mState keeps a second job from starting and lets ClearWorker, run
 * when the window closes, wait until a running DoWork has left its loop.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using VCIConfig.LangResources;

namespace VCIConfig.Dialogs
{
    /// <summary>
    /// Bindable state for one update or reboot job. Each property keeps its value in the base
    /// class's store under its own name, and it is written both from the worker thread inside
    /// DoWork and from the UI thread in the other handlers.
    /// </summary>
    public class DeviceUpdateItem : INotifyPropertyChangedDictionaryImpl
    {
        public DeviceUpdateItem()
        {
            this.HasDevice = false;
            this.SerialNumber = string.Empty;
            this.DeviceName = string.Empty;
            this.Package = string.Empty;

            this.ProgressValue = 0;
            this.ProgressInfo = string.Empty;

            this.RebootEnabled = false;
            this.Information = string.Empty;
            // The wait loops and completion handlers below compare Result against Success,
            // InProgress and RebootFailed.
            this.Result = ConfigApiResult.Success;
        }

        public bool HasDevice
        {
            get
            {
                return this.GetValue<bool>(nameof(this.HasDevice));
            }
            set
            {
                this.SetValue<bool>(value, nameof(this.HasDevice));
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.GetValue<string>(nameof(this.SerialNumber));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.SerialNumber));
            }
        }

        public string DeviceName
        {
            get
            {
                return this.GetValue<string>(nameof(this.DeviceName));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.DeviceName));
            }
        }

        public string Package
        {
            get
            {
                return this.GetValue<string>(nameof(this.Package));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.Package));
            }
        }

        public int ProgressValue
        {
            get
            {
                return this.GetValue<int>(nameof(this.ProgressValue));
            }
            set
            {
                this.SetValue<int>(value, nameof(this.ProgressValue));
            }
        }

        public string ProgressInfo
        {
            get
            {
                return this.GetValue<string>(nameof(this.ProgressInfo));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.ProgressInfo));
            }
        }

        public bool RebootEnabled
        {
            get
            {
                return this.GetValue<bool>(nameof(this.RebootEnabled));
            }
            set
            {
                this.SetValue<bool>(value, nameof(this.RebootEnabled));
            }
        }

        public string Information
        {
            get
            {
                return this.GetValue<string>(nameof(this.Information));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.Information));
            }
        }

        public ConfigApiResult Result
        {
            get
            {
                return this.GetValue<ConfigApiResult>(nameof(this.Result));
            }
            set
            {
                this.SetValue<ConfigApiResult>(value, nameof(this.Result));
            }
        }

        public string Title
        {
            get
            {
                return this.GetValue<string>(nameof(this.Title));
            }
            set
            {
                this.SetValue<string>(value, nameof(this.Title));
            }
        }
    }

    public partial class UpdateDialog : Window
    {
        /// <summary>
        /// Source of the device gate used for every device call; DoWork and UpdateData do nothing
        /// when it is null.
        /// </summary>
        public FrameworkMaster master { get; set; }

        /// <summary>
        /// Created in Window_Loaded and shared by both jobs, with its handlers swapped for each
        /// job; ClearWorker sets it to null.
        /// </summary>
        private BackgroundWorker mWorker = null;
        private DeviceUpdateItem mOperationItem = new DeviceUpdateItem();
        private string mStateInfo = string.Empty;
        /// <summary>
        /// Written on the worker thread and polled on the UI thread by ClearWorker's wait loop;
        /// volatile makes each poll read the latest value instead of a cached one.
        /// </summary>
        private volatile WorkStateEnum mState = WorkStateEnum.Unknown;

        /// <summary>
        /// Unknown means idle and is the only state in which a job may start. Intermediate covers a
        /// job that is queued or has left its loop. Update and Reboot mean a DoWork loop is
        /// running.
        /// </summary>
        private enum WorkStateEnum
        {
            Unknown,
            Intermediate,
            Update,
            Reboot,
        }

        /// <summary>
        /// An empty or null Package makes this a reboot dialog; any other value is passed to
        /// RunDeviceUpdate as it is.
        /// </summary>
        public UpdateDialog(FrameworkMaster master, string Package)
        {
            this.master = master;
            this.mOperationItem.Package = Package;

            this.Initialized += Window_Initialized;
            this.Loaded += Window_Loaded;
            this.Closed += Window_Closed;
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs before Loaded, so the item holds the device serial and the title before any job
        /// reads them; a reboot dialog also gets RebootEnabled set at once.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.UpdateData();
            if (string.IsNullOrEmpty(this.mOperationItem.Package))
            {
                this.mOperationItem.Title = "Reboot";
                this.mOperationItem.RebootEnabled = true;
            }
            else
            {
                this.mOperationItem.Title = "Update";
            }
        }

        /// <summary>
        /// Creates the worker only when none exists, then starts the job chosen by the package.
        /// </summary>
        private void Window_Loaded(object sender, EventArgs e)
        {
            if (this.mWorker == null)
            {
                this.mWorker = new BackgroundWorker();
            }

            if (string.IsNullOrEmpty(this.mOperationItem.Package))
            {
                this.StartReboot();
            }
            else
            {
                this.StartUpdate();
            }
        }

        /// <summary>
        /// Cancels a running job and waits for it before the window goes away.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.ClearWorker();
        }

        /// <summary>
        /// The three guards make the call do nothing while a job is queued or running, or before
        /// the worker exists; setting Intermediate before RunWorkerAsync makes a second call return
        /// at the first guard.
        /// </summary>
        private void StartUpdate()
        {
            if (this.mState != WorkStateEnum.Unknown)
            {
                return;
            }

            if (this.mWorker == null)
            {
                return;
            }

            if (this.mWorker.IsBusy)
            {
                return;
            }

            this.mState = WorkStateEnum.Intermediate;

            // Every handler of both jobs is removed first, so a worker that already ran a reboot
            // does not also run RebootDoWork or RebootCompleted; removing a handler that is not
            // attached has no effect.
            this.mWorker.DoWork -= UpdateDoWork;
            this.mWorker.RunWorkerCompleted -= UpdateCompleted;
            this.mWorker.ProgressChanged -= UpdateProgressChanged;
            this.mWorker.DoWork -= RebootDoWork;
            this.mWorker.RunWorkerCompleted -= RebootCompleted;

            this.mWorker.WorkerReportsProgress = true;
            this.mWorker.WorkerSupportsCancellation = true;
            this.mWorker.DoWork += UpdateDoWork;
            this.mWorker.RunWorkerCompleted += UpdateCompleted;
            this.mWorker.ProgressChanged += UpdateProgressChanged;

            // The update reports real percentages, so the bar must be determinate.
            this.xUpdateProgressBar.IsIndeterminate = false;

            this.mWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. A null sender or master returns before mState becomes Update,
        /// leaving Result and progress as they were for UpdateCompleted.
        /// </summary>
        private void UpdateDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            if (bw == null)
            {
                return;
            }

            if (this.master == null)
            {
                return;
            }

            // Set before the device call, so ClearWorker also waits while that call runs.
            this.mState = WorkStateEnum.Update;
            try
            {
                ConfigApiResult result = this.master.mVocom2DeviceGate.RunDeviceUpdate(this.mOperationItem.SerialNumber, this.mOperationItem.Package);
                // Only InProgress starts polling. Any other code is stored in Result for
                // UpdateCompleted to show.
                if (result != ConfigApiResult.InProgress)
                {
                    this.mOperationItem.Result = result;
                    return;
                }

                this.mOperationItem.Information = string.Empty;
                int progress = 0;
                LorreLor.Data.UpdateState state = LorreLor.Data.UpdateState.Unknown;

                // Count paces the polling: each pass sleeps 100 ms, a poll happens when Count % 5
                // == 0, and the post-increment test sets Count back to 1 after it reaches 6.
                // Passes run with Count 0 (poll), 1 to 5 (poll at 5), 6, then 1 to 6 again, so
                // polls come about 500 ms apart at first and about 600 ms apart after that.
                int  Count=0;
                while ((result == ConfigApiResult.InProgress) || (result == ConfigApiResult.Success))
                {
                    // Cancellation takes effect at the exit test below, which then breaks whether
                    // or not this pass polled.
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                    }

                    if (Count % 5 == 0 )
                    {
                        var currentState = LorreLor.Data.UpdateState.Unknown;
                        // Each poll refreshes result, so the while condition also sees the latest
                        // code.
                        result = this.master.mVocom2DeviceGate.GetDeviceUpdateProgress(this.mOperationItem.SerialNumber, out currentState, out progress);
                        // Title and Information change only when the reported phase changes;
                        // Upload gets the upload text and every other phase gets the update text.
                        if (currentState != state)
                        {
                            if (currentState == LorreLor.Data.UpdateState.Upload)
                            {
                                this.mOperationItem.Information = LangResources.Resources.MsgUploadWait;
                                this.mOperationItem.Title = "Upload";
                            }
                            else
                            {
                                this.mOperationItem.Information = LangResources.Resources.MsgUpdateWait;
                                this.mOperationItem.Title = "Update";

                            }
                            state = currentState;
                        }

                        // These values are written on this thread; UpdateInfo and ReportProgress
                        // only post work to the UI thread, which then updates the text and the
                        // bar.
                        this.mOperationItem.Result = result;
                        this.mOperationItem.ProgressValue = progress;
                        this.UpdateInfo();

                        bw.ReportProgress(this.mOperationItem.ProgressValue);
                    }

                    // The exit check uses the last polled code, so any code other than InProgress,
                    // including Success, ends polling.
                    if ((this.mOperationItem.Result != ConfigApiResult.InProgress) || (e.Cancel))
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(100);

                    if(Count++ > 5 )
                    {
                        Count = 1;
                    }
                }
            }
            finally
            {
                // Leaving the Update state releases ClearWorker's wait, also when a device call
                // throws.
                this.mState = WorkStateEnum.Intermediate;
            }
        }

        /// <summary>
        /// Raised through the context of the thread that called RunWorkerAsync, here the UI thread,
        /// so the bar is set directly.
        /// </summary>
        private void UpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.xUpdateProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread. Cancellation is checked first, then a worker exception, then the
        /// result code: Success at 100 gives an empty message and true, Success below 100 gives an
        /// empty message and false, and any other code gives the error text with the code's name.
        /// </summary>
        private void UpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled holds the dialog result: true only when the worker did not fail, the final
            // code is Success and progress reached 100.
            bool Cancelled = false;
            if (e.Cancelled)
            {
                this.mOperationItem.Information = LangResources.Resources.MsgUpdateCancelled;
            }
            else
            {
                if (e.Error != null)
                {
                    this.mOperationItem.Information = LangResources.Resources.MsgUpdateInternalError;
                }
                else
                {
                    this.mOperationItem.Information = LangResources.Resources.MsgUpdateTerminated;
                    if (this.mOperationItem.Result == ConfigApiResult.Success)
                    {
                        this.mOperationItem.Information = string.Empty;
                        if (this.mOperationItem.ProgressValue >= 100)
                        {
                            Cancelled = true;
                        }
                    }
                    else
                    {
                        this.mOperationItem.Information = LangResources.Resources.MsgUpdateError + " - " + this.mOperationItem.Result.ToString();
                    }
                }
            }

            // Bar, progress and progress text are reset before the result is shown, and
            // RebootEnabled is set true again whatever the outcome.
            this.xUpdateProgressBar.IsIndeterminate = false;
            this.xUpdateProgressBar.Value = 0;
            this.xUpdateProgressBar.UpdateLayout();

            this.mOperationItem.ProgressValue = 0;
            this.mOperationItem.ProgressInfo = string.Empty;
            this.mOperationItem.RebootEnabled = true;

            this.UpdateInfo();
            // Returning to Unknown is what lets StartReboot run again.
            this.mState = WorkStateEnum.Unknown;

            // Setting DialogResult closes a dialog shown with ShowDialog, which then runs
            // Window_Closed and ClearWorker; the caller can read the message through
            // GetInformation.
            this.DialogResult = Cancelled;
        }

        /// <summary>
        /// Same guards and handler swap as StartUpdate; the reboot reports no percentages, so the
        /// bar runs indeterminate in maroon.
        /// </summary>
        private void StartReboot()
        {
            if (this.mState != WorkStateEnum.Unknown)
            {
                return;
            }

            if (this.mWorker == null)
            {
                return;
            }

            if (this.mWorker.IsBusy)
            {
                return;
            }

            this.mState = WorkStateEnum.Intermediate;

            this.mWorker.DoWork -= UpdateDoWork;
            this.mWorker.RunWorkerCompleted -= UpdateCompleted;
            this.mWorker.ProgressChanged -= UpdateProgressChanged;
            this.mWorker.DoWork -= RebootDoWork;
            this.mWorker.RunWorkerCompleted -= RebootCompleted;

            this.mWorker.WorkerSupportsCancellation = true;
            this.mWorker.WorkerReportsProgress = false;
            this.mWorker.DoWork += RebootDoWork;
            this.mWorker.RunWorkerCompleted += RebootCompleted;

            this.xUpdateProgressBar.Foreground = Brushes.Maroon;
            this.xUpdateProgressBar.IsIndeterminate = true;
            this.mWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread; a null master or sender returns before mState becomes Reboot.
        /// </summary>
        private void RebootDoWork(object sender, DoWorkEventArgs e)
        {
            if (this.master == null)
            {
                return;
            }

            BackgroundWorker bw = sender as BackgroundWorker;
            if (bw == null)
            {
                return;
            }

            this.mState = WorkStateEnum.Reboot;
            try
            {
                // If the device is already rebooting, no Reboot command is sent. The code stays
                // Success, so the wait proceeds.
                bool isReboot = this.master.mVocom2DeviceGate.IsReboot(this.mOperationItem.SerialNumber);
                ConfigApiResult result = ConfigApiResult.Success;
                if (isReboot == false)
                {
                    result = this.master.mVocom2DeviceGate.Reboot(this.mOperationItem.SerialNumber, false);
                }

                // A failed Reboot command ends the job with its code before any waiting starts.
                if (result != ConfigApiResult.Success)
                {
                    this.mOperationItem.Result = result;
                    return;
                }

                this.mOperationItem.Information = LangResources.Resources.MsgRebootWait;
                // Preset so that every exit without explicit success, including cancellation, reports
                // RebootFailed.
                this.mOperationItem.Result = ConfigApiResult.RebootFailed;
                this.mOperationItem.RebootEnabled = false;

                bool OnlyBoot = false;
                bool isAfterUpdateReboot = false;
                // TickCount counts milliseconds; the elapsed time is taken by subtracting this
                // start value.
                var checkStartTime = System.Environment.TickCount;
                while (true)
                {
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                    }

                    // Each pass asks the gate again, and when it says no, a device still in
                    // Update, Update2 or Booting counts as rebooting.
                    isReboot = this.master.mVocom2DeviceGate.IsReboot(this.mOperationItem.SerialNumber);
                    if (isReboot == false)
                    {
                        var device = this.master.mVocom2DeviceGate.GetDevice(this.mOperationItem.SerialNumber);
                        if (device != null)
                        {
                            if (device.State == State.Update || device.State == State.Update2 || device.State == State.Booting)
                            {
                                isReboot = true;
                            }
                        }

                        // OnlyBoot and isAfterUpdateReboot record that the device entered Update
                        // or Update2 after the reboot; each sets its message and title once and
                        // switches the loop to the long time limit.
                        if (isReboot && device.State == State.Update && !OnlyBoot)
                        {
                            this.mOperationItem.Information = LangResources.Resources.MsgUpdateAfterReboot;
                            this.mOperationItem.Title = "Update";
                            OnlyBoot = true;
                        }

                        if (isReboot && device.State == State.Update2 && !isAfterUpdateReboot)
                        {
                            this.mOperationItem.Information = LangResources.Resources.MsgUpdate2AfterReboot;
                            this.mOperationItem.Title = "Update";
                            isAfterUpdateReboot = true;
                        }
                    }

                    // Rebooting has ended: Success if the device is found again, RebootFailed if it is
                    // gone.
                    if (isReboot == false)
                    {
                        // Not finding the device means it did not come back after the reboot.
                        if (this.master.mVocom2DeviceGate.GetDevice(this.mOperationItem.SerialNumber) == null)
                        {
                            this.mOperationItem.Result = ConfigApiResult.RebootFailed;
                            break;
                        }

                        this.mOperationItem.Result = ConfigApiResult.Success;
                        break;
                    }

                    // RebootCompleted tests e.Cancelled before Result, so a cancelled wait shows
                    // the cancel text.
                    if (e.Cancel)
                    {
                        break;
                    }

                    // Without an update phase the wait gives up after 40000 ms, that is 40
                    // seconds. Once Update or Update2 has been seen, the limit becomes 900000 ms,
                    // 15 minutes, both measured from the start of waiting. For example, a device
                    // seen in Update after 30 s may keep rebooting until 15 minutes have passed,
                    // while one never seen in those states fails at 40 s.
                    if (!OnlyBoot && !isAfterUpdateReboot && (System.Environment.TickCount - checkStartTime) > 40000)
                    {
                        this.mOperationItem.Result = ConfigApiResult.RebootFailed;
                        break;
                    }

                    if((OnlyBoot | isAfterUpdateReboot) && (System.Environment.TickCount - checkStartTime) > 900000)
                    {
                        this.mOperationItem.Result = ConfigApiResult.RebootFailed;
                        break;
                    }

                    // Waits 300 ms between checks, and a cancel request is noticed on the next
                    // pass.
                    System.Threading.Thread.Sleep(300);
                }
            }
            finally
            {
                // Leaving the Reboot state releases ClearWorker's wait, also when a device call
                // throws.
                this.mState = WorkStateEnum.Intermediate;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Cancellation is checked first, then a worker exception, then the
        /// result code, and only Success leaves an empty message.
        /// </summary>
        private void RebootCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled holds the dialog result: true only when the worker did not fail and the
            // final code is Success.
            bool Cancelled = false;
            if (e.Cancelled)
            {
                this.mOperationItem.Information = LangResources.Resources.MsgRebootCancelled;
            }
            else
            {
                if (e.Error != null)
                {
                    this.mOperationItem.Information = "Reboot intern error !";
                }
                else if (this.mOperationItem.Result == ConfigApiResult.Success)
                {
                    this.mOperationItem.Information = string.Empty;
                    Cancelled = true;
                }
                else
                {
                    this.mOperationItem.Information = LangResources.Resources.MsgRebootError + " - " + this.mOperationItem.Result.ToString();
                }
            }

            // The bar stops and RebootEnabled is restored whatever the outcome, and Unknown lets a
            // new job start.
            this.mOperationItem.RebootEnabled = true;
            this.xUpdateProgressBar.IsIndeterminate = false;
            this.UpdateInfo();
            this.mState = WorkStateEnum.Unknown;

            this.DialogResult = Cancelled;
        }

        /// <summary>
        /// Runs on the UI thread when the window closes and shows a wait cursor while it blocks.
        /// The completion handlers are removed first, so a job that ends now sets no DialogResult
        /// on a closed window. After CancelAsync it spins until DoWork's finally leaves Update or
        /// Reboot. Both loops check for cancellation on each pass, and ReportProgress and
        /// BeginInvoke only post to the UI thread, so the worker never waits on this blocked
        /// thread.
        /// </summary>
        private void ClearWorker()
        {
            if (this.mWorker == null)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            this.mWorker.RunWorkerCompleted -= UpdateCompleted;
            this.mWorker.RunWorkerCompleted -= RebootCompleted;
            if (this.mWorker.IsBusy)
            {
                this.mWorker.CancelAsync();
            }

            while ((this.mState == WorkStateEnum.Update) || (this.mState == WorkStateEnum.Reboot))
            {
                System.Threading.Thread.Sleep(100);
            }

            // The worker's remaining handlers are detached before the reference is dropped.
            this.mWorker.ProgressChanged -= UpdateProgressChanged;
            this.mWorker.DoWork -= UpdateDoWork;
            this.mWorker.DoWork -= RebootDoWork;
            this.mWorker = null;
            this.mState = WorkStateEnum.Unknown;

            this.mOperationItem.ProgressValue = 0;
            this.mOperationItem.ProgressInfo = string.Empty;
            this.mOperationItem.Result = 0;
            this.mOperationItem.RebootEnabled = true;

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Only requests cancellation: the running DoWork stops at its next check, and the
        /// completion handler then sets DialogResult false with the cancel text, which closes the
        /// dialog.
        /// </summary>
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            if (this.mWorker.IsBusy)
            {
                this.mWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Ignored unless mState is Unknown, so it cannot start a reboot while a job is queued or
        /// running.
        /// </summary>
        private void RebootClick(object sender, RoutedEventArgs e)
        {
            this.StartReboot();
        }

        /// <summary>
        /// Reads the current device once. HasDevice is the inverse of IsUnknownDevice; SerialNumber
        /// is copied even for an unknown device, DeviceName only for a known one.
        /// </summary>
        private void UpdateData()
        {
            if (master == null)
            {
                return;
            }

            var currentDevice = master.mVocom2DeviceGate.CurrentDevice;
            this.mOperationItem.HasDevice = !master.mVocom2DeviceGate.IsUnknownDevice ? true : false;
            this.mOperationItem.SerialNumber = master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
            if (this.mOperationItem.HasDevice)
            {
                this.mOperationItem.DeviceName = master.mVocom2DeviceGate.CurrentDevice.Name;
            }

            // Setting DataContext to null first makes the bindings read the item again even when
            // the same instance is assigned.
            this.DataContext = null;
            this.DataContext = this.mOperationItem;
        }

        /// <summary>
        /// Called from the worker thread and the UI thread; the posted action shows the number only
        /// strictly between 0 and 100, so 42 gives "42" while 0 and 100 give an empty text.
        /// </summary>
        private void UpdateInfo()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if ((this.mOperationItem.ProgressValue > 0) && (this.mOperationItem.ProgressValue < 100))
                {
                    this.mOperationItem.ProgressInfo = this.mOperationItem.ProgressValue.ToString();
                }
                else
                {
                    this.mOperationItem.ProgressInfo = string.Empty;
                }
            }));
        }

        /// <summary>
        /// Returns the last message, or an empty string when it is null, empty or whitespace;
        /// callers can read it after ShowDialog returns.
        /// </summary>
        public string GetInformation()
        {
            string Value = string.Empty;

            if ((this.mOperationItem != null) && (!string.IsNullOrWhiteSpace(this.mOperationItem.Information)))
            {
                Value = this.mOperationItem.Information;
            }

            return Value;
        }
    }
}
