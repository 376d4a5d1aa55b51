/*
 * A WPF page that runs a device self-test on the current device of the gate behind FrameworkMaster
 * and shows its log and last result line. The view data lives in SelftestViewItem, a plain class
 * without change notification, so after every update the page sets DataContext to null and back to
 * make the bindings read it again. Device change notifications from the master are queued onto the
 * UI thread and recompute whether the test may start. Starting the test runs SelftestProc on a
 * worker task inside a waiting dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VCIConfig.Dialogs;
using VCIConfig.ViewModel;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using VocomViewModel.Wpf;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Plain data for the bindings; changing a property does not update the view until DataContext
    /// is set again.
    /// </summary>
    public class SelftestViewItem
    {
        public bool HasDevice { get; set; }
        public string SerialNumber { get; set; } = string.Empty;
        public bool CanExecute { get; set; }
        public string SelftestLog { get; set; } = string.Empty;
        public string SelftestResult { get; set; } = string.Empty;
        public SimpleCommandEx GoBackCommand { get; set; }
        public SimpleCommandEx StartCommand { get; set; }
    }

    /// <summary>
    /// Interaction logic for TestTools.xaml
    /// </summary>
    public partial class TestTools : System.Windows.Controls.UserControl, IDisposable
    {
        private FrameworkMaster master;
        private readonly SelftestViewItem mSelftest = new SelftestViewItem();
        private readonly MainWindowViewModel m_mmvmViewModel;
        private bool Disposed = false;

        public TestTools(FrameworkMaster master, MainWindowViewModel _mmvmViewModel)
        {
            this.master = master;

            InitializeComponent();
            Loaded += TestTools_Loaded;

            DataContext = mSelftest;

            m_mmvmViewModel = _mmvmViewModel;

            mSelftest.GoBackCommand = new SimpleCommandEx(GoBackAction);
            mSelftest.StartCommand = new SimpleCommandEx(StartSelftestAction, false);
        }

        private void TestTools_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers the handler with true and removes it with false in __DisposeControl;
            // UpdateState runs once here so the button reflects the device present at load time.
            master?.SetDeviceChanged(Master_DeviceChanged, true);
            UpdateState();
        }

        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }

        private void __DisposeControl()
        {
            master?.SetDeviceChanged(Master_DeviceChanged, false);
            DataContext = null;
            master = null;
        }

        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // The notification may come from any thread, so UpdateState is queued to run on this
            // control's dispatcher.
            Dispatcher.BeginInvoke(() =>
            {
                UpdateState();
            });
        }

        /// <summary>
        /// Anzeige des Buttons aktualisieren, dabei zählt die Hardware Abfrage. Ist keine Hardware vorhanden, so ist auch der Start eines Selbsttests nicht möglich.
        /// </summary>
        private void UpdateState()
        {
            if (Disposed)
                return;

            if (master == null)
                return;

            Device device = master.mVocom2DeviceGate.CurrentDevice;

            mSelftest.HasDevice = !master.mVocom2DeviceGate.IsUnknownDevice;
            mSelftest.CanExecute = false;

            if (mSelftest.HasDevice)
            {
                // The serial number is taken only once while a device is present; it is cleared
                // when no device is seen, so the next device is read afresh.
                if (string.IsNullOrEmpty(mSelftest.SerialNumber))
                {
                    mSelftest.SerialNumber = master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                }

                // Ausführbarkeit vom Gerät übernehmen
                mSelftest.CanExecute = device.CanExecute;

                // besteht ein anderer Statuszustand, so ebenfalls Selbsttest sperren
                if (device.State != State.READY || master.mVocom2DeviceGate.IsReboot(mSelftest.SerialNumber))
                {
                    mSelftest.CanExecute = false;
                }
            }
            else
            {
                mSelftest.SerialNumber = string.Empty;
                mSelftest.SelftestLog = string.Empty;
                mSelftest.SelftestResult = string.Empty;
            }

            mSelftest.StartCommand.IsEnabled = mSelftest.CanExecute;
            // Resetting DataContext is what makes the bindings show the new values, since
            // SelftestViewItem raises no change events.
            DataContext = null;
            DataContext = mSelftest;
        }

        private void StartSelftestAction()
        {
            if (Disposed)
                return;

            if (master == null)
                return;

            if (!mSelftest.HasDevice)
                return;

            mSelftest.SelftestLog = string.Empty;
            mSelftest.SelftestResult = string.Empty;
            DataContext = null;
            DataContext = mSelftest;

            // SelftestProc runs on a thread pool task, and the dialog is given that task along
            // with the title and message texts.
            MaterialDialog.ShowDialog(this, MaterialDialog.CreateTaskVM(master, Task.Run(() =>
            {
                return SelftestProc();
            }),
            LangResources.Resources.SelftestWaitTitle,
            LangResources.Resources.MsgSelftestWait),
            true);

            // Rebinds so the log and result written by SelftestProc become visible.
            DataContext = null;
            DataContext = mSelftest;

        }

        private bool SelftestProc()
        {
            bool result = false;
            try
            {
                // Runs off the UI thread, so the error message below is queued through the
                // dispatcher, while the log fields are written directly and shown only after the
                // rebind in StartSelftestAction.
                using (ConfigApiStreamReader stFile = master.mVocom2DeviceGate.SelfTest(mSelftest.SerialNumber))
                {
                    if (stFile.Result == ConfigApiResult.Ok)
                    {
                        mSelftest.SelftestLog = stFile.ReadToEnd();
                        // The result is the last non-blank line of the log: for "Start\r\nStep 1
                        // ok\r\nPASSED\r\n" it is "PASSED". A log without such a line makes Last
                        // throw, which the catch below logs, and result stays false.
                        mSelftest.SelftestResult = mSelftest.SelftestLog.Split(new char[] { '\r', '\n' }
                        , StringSplitOptions.RemoveEmptyEntries)
                        .Last();

                        result = true;
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            m_mmvmViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgDeviceSelfTestFailed, stFile.Result, "SelftestProc");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Selftest failed.", ex, "SelftestProc");
            }

            return result;
        }

        private void GoBackAction()
        {
            // Queued on the dispatcher; does nothing when the main window is not a Vocom2.
            Dispatcher.BeginInvoke(() =>
            {

                (Application.Current?.MainWindow as Vocom2)?.PreviousMenuClick(null, null);
            });
        }
    }
}
