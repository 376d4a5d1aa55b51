/*
 * Runs the connectivity check script and shows its results. The view model receives the start
 * action and the dispatcher. Starting a check clears earlier results and shows a wait dialog
 * around a background task. That task runs the batch script through cmd.exe and streams each line
 * of standard output and error into the view model. When the process ends, or fails to start, the
 * buffered errors are displayed and the testing flag is cleared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RadioButton = System.Windows.Controls.RadioButton;
using VCIConfig.Dialogs;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectivityCheck.xaml
    /// </summary>
    public partial class ConnectivityCheck : UserControl, IDisposable
    {
        private readonly ConnectivityCheckViewModel mConnectivityCheck;

        /// <summary>
        /// Set by Dispose; after that, the start action does nothing.
        /// </summary>
        private bool Disposed;

        public ConnectivityCheck()
        {
            InitializeComponent();
            mConnectivityCheck = new ConnectivityCheckViewModel(StartConnectivityCheckAction, Dispatcher);
            // Loading and unloading of the view are forwarded to the view model.
            Loaded += mConnectivityCheck.OnViewLoaded;
            Unloaded += mConnectivityCheck.OnViewUnloaded;
            DataContext = mConnectivityCheck;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }

        #endregion

        private void __DisposeControl()
        {
            DataContext = null;
        }

        private void StartConnectivityCheckAction(object parameter)
        {
            if (Disposed) return;
            mConnectivityCheck.Clear();

            // The dialog waits on the task created by Task.Run, so the check runs off the UI
            // thread while the dialog is shown.
            MaterialDialog.ShowDialog(this,
                MaterialDialog.CreateTaskVM(null, Task.Run(() => ConnectivityCheckProc()),
                    VCIConfig.LangResources.Resources.ConnectivityCheckWaitTitle, VCIConfig.LangResources.Resources.MsgConnectivityCheckWait), true);
        }

        private bool ConnectivityCheckProc()
        {
            bool success = false;
            // Set on the worker thread for the whole run and cleared at the end, whether or not
            // the run failed.
            mConnectivityCheck.IsTesting = true;

            try
            {
                // Run the batch file from the Scripts folder beside the executable.
                string cmdExeFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
                // The script path is built from the executing assembly's folder, so it does not
                // depend on the current directory.
                string cmdParameters = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Scripts\\Run_Vocom2_CheckConnectivity.bat");

                using Process process = new Process { EnableRaisingEvents = true };
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = cmdExeFile,
                    // K to keep the window, EXIT to close it.
                    Arguments = "/K \"" + cmdParameters + "\" EXIT",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                // These handlers run on thread-pool threads as lines arrive; at the end of each
                // stream they get one more call whose Data is null.
                process.ErrorDataReceived += (sender, e) => mConnectivityCheck.AddError(e.Data);
                process.OutputDataReceived += (sender, e) => mConnectivityCheck.AddOutput(e.Data);
                
                process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                // The asynchronous reads can only begin after Start; WaitForExit without a timeout
                // blocks until the script ends.
                process.WaitForExit();
                
                // Success only means the process started and exited; its exit code is not read, so
                // results show only through the collected lines.
                success = true;
            }
            catch (Exception ex)
            {
                Logger.Exception("ConnectivityCheck failed.", ex, "ConnectivityCheckProc");
                mConnectivityCheck.AddFatal(ex.ToString());
            }

            // Reached after both a normal exit and a caught exception. The buffered errors and
            // fatals are shown below the test items.
            mConnectivityCheck.DisplayErrorAndFatal();
            mConnectivityCheck.IsTesting = false;
            // The item list is logged after every run, successful or not.
            Logger.Info("Items: " + string.Join(", ", mConnectivityCheck.ConnectivityCheckItems), "ConnectivityCheckProc");
            return success;
        }
    }
}
