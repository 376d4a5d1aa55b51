/*
 * Lets the user save either trace data or service data from the current device into a zip file in
 * a chosen folder. On Loaded the control registers for device changes with master, builds the
 * download-type menu and selects traces. Every device change queues UpdateState on the dispatcher,
 * which works out CanExecute from the connection and idle state and then enables the download
 * button through __CanDownload. Folder and file name are kept per type: __GetDownloadData saves
 * the boxes under the type held in xDownloadTypeBox.Tag and __SetDownloadData loads them back, so
 * switching types keeps each type's entries. After Dispose the handlers return early and master is
 * null.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaktionslogik für DeviceDataDownload.xaml
    /// </summary>
    public partial class DeviceDataDownload : UserControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Serial number of the device the download goes to. UpdateState fills it from the current
        /// device only while it is empty, and nothing here clears it, so it keeps the first device
        /// seen.
        /// </summary>
        private string mSerialNumber;

        /// <summary>
        /// Last folder and file name entered for the service type, saved by __GetDownloadData and
        /// shown again by __SetDownloadData; both are null until first saved.
        /// </summary>
        private string mServiceFileName;
        private string mServiceFolderName;

        private string mTracesFileName;
        private string mTracesFolderName;

        /// <summary>
        /// Download-type menu, built once by __InitDownloadSourcesMenu and attached to the filter
        /// button; it is emptied and released on dispose.
        /// </summary>
        private ContextMenu mDownloadTypeMenu;
        private readonly MainWindowViewModel m_mmvmViewModel;

        /// <summary>
        /// Extension appended after a dot to the file name, so folder C:\Out and name Traces give
        /// C:\Out\Traces.zip.
        /// </summary>
        private string DefaultExt = "zip";
        private string DefaultServiceName = "Service";
        private string DefaultTracesName = "Traces";

        #endregion

        #region Public methods

        /// <summary>
        /// Only stores the references and builds the XAML; the device subscription and the menu are
        /// set up later, in the Loaded handler.
        /// </summary>
        public DeviceDataDownload(FrameworkMaster master, MainWindowViewModel _mmvmViewModel)
        {
            this.master = master;
            m_mmvmViewModel = _mmvmViewModel;
            this.InitializeComponent();
            Loaded += DeviceDataDownload_Loaded;
        }

        /// <summary>
        /// Disposed is set before cleanup so that any UpdateState already queued on the dispatcher
        /// returns without touching the released master.
        /// </summary>
        public void Dispose()
        {
            this.Disposed = true;

            this.__DisposeControl();
        }

        #endregion

        #region FrameworkMaster field and Property

        /// <summary>
        /// Set to null by dispose; every handler that uses it checks for null first.
        /// </summary>
        public FrameworkMaster master { get; set; }

        /// <summary>
        /// UpdateState sets HasDevice and CanExecute, and __CanDownload sets CanDownload; the
        /// private setters keep them read-only to bindings and callers.
        /// </summary>
        public bool HasDevice { get; private set; }

        public bool CanExecute { get; private set; }

        public bool CanDownload { get; private set; }

        #endregion

        #region Event Handler

        private bool Disposed;

        /// <summary>
        /// Tag must hold a type before __SetDownloadData runs, because that method casts Tag to
        /// pick which fields to show. The menu builder returns early when a menu already exists, so
        /// a repeated Loaded builds no second menu.
        /// </summary>
        private void DeviceDataDownload_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.master != null)
            {
                this.master.SetDeviceChanged(this.Master_DeviceChanged, true);
            }
            this.__InitDownloadSourcesMenu();
            this.xDownloadTypeBox.Tag = __DownloadType.Traces;
            this.__SetDownloadData();

            this.mTracesFileName = this.DefaultTracesName;
            this.UpdateState();
        }

        /// <summary>
        /// Runs UpdateState through the dispatcher because it reads and writes UI elements;
        /// BeginInvoke queues the call without waiting for it.
        /// </summary>
        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => this.UpdateState()));
        }

        private void DownloadClick(object sender, RoutedEventArgs e)
        {
            if (this.Disposed) return;
            if (this.master == null) return;
            if (!this.CanExecute) return;
            if (!Directory.Exists(this.xFolderBox.Text)) return;

            // Stores the current box contents for the selected type and shows them again before
            // the path is built, so an empty file name box takes the type's default name.
            this.__GetDownloadData();
            this.__SetDownloadData();

            StringBuilder filePath = new StringBuilder();
            filePath.Append(this.xFolderBox.Text);
            filePath.Append("\\");
            filePath.Append(this.xFileNameBox.Text);
            filePath.Append(".");
            filePath.Append(this.DefaultExt);

            // An existing file is replaced only after the user answers Yes; No leaves everything
            // unchanged.
            if (File.Exists(filePath.ToString())
                && MessageBox.Show(LangResources.Resources.MsgOverwriteFile, LangResources.Resources.MsgConfirmation, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // Dims the control and shows the wait cursor while the gate call runs synchronously in
            // this click handler; both are restored right after it returns.
            this.Opacity = 0.3;
            Mouse.OverrideCursor = Cursors.Wait;

            __DownloadType downloadType = (__DownloadType)this.xDownloadTypeBox.Tag;
            // UnknownError remains if the Tag matches neither download type.
            ConfigApiResult result = ConfigApiResult.UnknownError;
            switch (downloadType)
            {
                case __DownloadType.Traces:
                    result = this.master.mVocom2DeviceGate.GetTraces(this.mSerialNumber, filePath.ToString());
                    break;
                case __DownloadType.Service:
                    result = this.master.mVocom2DeviceGate.GetServiceData(this.mSerialNumber, filePath.ToString());
                    break;
            }

            Mouse.OverrideCursor = null;
            this.Opacity = 1.0;

            // Without a view model the result is not reported to the user.
            if (m_mmvmViewModel != null)
            {
                // Success is this call's success code. Any other value is shown with its number
                // and name.
                if (result != ConfigApiResult.Success)
                {
                    // Produces: failure text, new line, "Error-Number:N", new line, the result
                    // name.
                    string message = String.Format("{1}{0}Error-Number:{2}{0}{3}", Environment.NewLine, LangResources.Resources.MsgDownloadDataFailed, (int)result, result);
                    m_mmvmViewModel.ErrorSnackbarMessage(message);
                    return;
                }
                m_mmvmViewModel.InfoSnackbarMessage(LangResources.Resources.MsgDownloadDataSucceeded);
            }
        }

        private void FindFolderClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button)) return;

            using System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.ShowDialog();

            // Only a non-blank path that exists becomes the folder; the button is enabled only
            // when the device can execute the download too.
            if (String.IsNullOrEmpty(folderDialog.SelectedPath)) return;
            if (String.IsNullOrWhiteSpace(folderDialog.SelectedPath)) return;
            if (!Directory.Exists(folderDialog.SelectedPath)) return;

            // Re-evaluating here lets a valid folder enable the download button at once, instead
            // of waiting for the next device change.
            this.xFolderBox.Text = folderDialog.SelectedPath;
            this.__CanDownload();
            this.xFolderBox.Focus();
        }

        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            // Goes back only when the main window is a Vocom2; otherwise nothing happens.
            var mainWindow = Application.Current.MainWindow as Vocom2;
            mainWindow?.PreviousMenuClick(null, null);
        }

        private void DownloadSourceViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void OpenDownloadSourcesMenu(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null) return;
            if (button.ContextMenu == null) return;

            button.ContextMenu.IsOpen = true;
        }

        private void SelectDownloadSource(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;
            // Tag values are boxed enums compared by reference, so this only matches once this
            // item's own Tag has been stored. Otherwise the same type is saved and loaded again
            // with no visible change.
            if (this.xDownloadTypeBox.Tag == menuItem.Tag) return;

            // The current boxes are saved under the old type before Tag changes, because both
            // helpers read the type from Tag.
            this.__GetDownloadData();
            this.xDownloadTypeBox.Tag = menuItem.Tag;
            this.__SetDownloadData();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Undoes what Loaded set up: calls SetDeviceChanged with false where Loaded passed true,
        /// empties the menu, detaches Loaded, and drops DataContext and master.
        /// </summary>
        private void __DisposeControl()
        {
            if (this.master != null)
            {
                this.master.SetDeviceChanged(this.Master_DeviceChanged, false);
            }
            this.mDownloadTypeMenu?.Items?.Clear();
            this.mDownloadTypeMenu = null;
            Loaded -= DeviceDataDownload_Loaded;
            this.DataContext = null;
            this.master = null;
        }

        /// <summary>
        /// Worked cases: a paired WLAN device that is Idle and not rebooting gives CanExecute true;
        /// a USB device that is not Idle gives false; an unpaired WLAN device stays false because
        /// neither connection check sets it.
        /// </summary>
        private void UpdateState()
        {
            if (this.Disposed) return;
            if (this.master == null) return;

            Device device = this.master.mVocom2DeviceGate.CurrentDevice;
            this.HasDevice = !this.master.mVocom2DeviceGate.IsUnknownDevice;
            this.CanExecute = false;
            this.CanDownload = false;

            string message = String.Empty;
            if (this.HasDevice)
            {
                bool serialNumberTaken = false;
                // The serial number is taken only once, and serialNumberTaken limits the busy and
                // not-paired notices to that same pass, so later device changes do not repeat
                // them.
                if (String.IsNullOrEmpty(this.mSerialNumber))
                {
                    this.mSerialNumber = this.master.mVocom2DeviceGate.CurrentDevice.SerialNumber;
                    serialNumberTaken = true;
                }

                if (device.IsUSBConnection)
                {
                    this.CanExecute = true;
                }
                if (device.IsWLANConnection && device.IsPaired)
                {
                    this.CanExecute = true;
                }
                // IsReboot is asked about the stored serial number, which comes from the first
                // device seen.
                if (device.State != State.Idle || this.master.mVocom2DeviceGate.IsReboot(this.mSerialNumber))
                {
                    this.CanExecute = false;
                }

                if (serialNumberTaken)
                {
                    if (device.State != State.Idle || this.master.mVocom2DeviceGate.IsReboot(this.mSerialNumber))
                    {
                        message = LangResources.Resources.MsgDeviceBusy;
                    }
                    // Assigned after the busy text, so a busy unpaired WLAN device shows only the
                    // not-paired notice.
                    if (device.IsWLANConnection && !device.IsPaired)
                    {
                        message = LangResources.Resources.MsgDeviceNotPaired;
                    }
                }
            }
            else
            {
                // With no device this notice is shown on every update, unlike the two notices
                // above.
                message = LangResources.Resources.MsgDeviceNotAvailable;
            }

            // Clearing DataContext and setting it again makes every binding read HasDevice,
            // CanExecute and CanDownload once more.
            this.DataContext = null;
            this.DataContext = this;

            this.__CanDownload();

            if (m_mmvmViewModel != null && !String.IsNullOrWhiteSpace(message))
            {
                m_mmvmViewModel.InfoSnackbarMessage(message);
            }
        }

        /// <summary>
        /// CanDownload is true only when CanExecute is true and the folder box names a directory
        /// that exists; for example, CanExecute true with an empty box gives false. The button's
        /// IsEnabled is set directly from the result.
        /// </summary>
        private void __CanDownload()
        {
            this.CanDownload = this.CanExecute;
            if (this.CanDownload)
            {
                if (String.IsNullOrEmpty(this.xFolderBox.Text))
                {
                    this.CanDownload = false;
                }
                else
                {
                    this.CanDownload = Directory.Exists(this.xFolderBox.Text);
                }
            }
            this.xDownloadBtn.IsEnabled = this.CanDownload;
        }

        /// <summary>
        /// Copies the boxes into the fields of the type in Tag. An empty file name is stored as
        /// that type's default, while the folder is stored as it is, empty or not.
        /// </summary>
        private void __GetDownloadData()
        {
            switch ((__DownloadType)this.xDownloadTypeBox.Tag)
            {
                case __DownloadType.Traces:
                    this.mTracesFolderName = this.xFolderBox.Text;
                    this.mTracesFileName = String.IsNullOrEmpty(this.xFileNameBox.Text) ? this.DefaultTracesName : this.xFileNameBox.Text;
                    break;
                case __DownloadType.Service:
                    this.mServiceFolderName = this.xFolderBox.Text;
                    this.mServiceFileName = String.IsNullOrEmpty(this.xFileNameBox.Text) ? this.DefaultServiceName : this.xFileNameBox.Text;
                    break;
            }
        }

        /// <summary>
        /// Shows the type's label, folder and file name, falling back to the default name when none
        /// is stored. It then updates the button because the folder may have changed.
        /// </summary>
        private void __SetDownloadData()
        {
            switch ((__DownloadType)this.xDownloadTypeBox.Tag)
            {
                case __DownloadType.Traces:
                    this.xDownloadTypeBox.Text = LangResources.Resources.DownoladTraces;
                    this.xFolderBox.Text = this.mTracesFolderName;
                    this.xFileNameBox.Text = String.IsNullOrEmpty(this.mTracesFileName) ? this.DefaultTracesName : this.mTracesFileName;
                    break;
                case __DownloadType.Service:
                    this.xDownloadTypeBox.Text = LangResources.Resources.DownloadService;
                    this.xFolderBox.Text = this.mServiceFolderName;
                    this.xFileNameBox.Text = String.IsNullOrEmpty(this.mServiceFileName) ? this.DefaultServiceName : this.mServiceFileName;
                    break;
            }
            this.__CanDownload();
        }

        /// <summary>
        /// The menu takes the type box's font and opens below the type box. Its foreground comes
        /// from the BrushComplement-4 resource only when that resolves to a SolidColorBrush. Each
        /// item carries its __DownloadType in Tag, which SelectDownloadSource copies to the type
        /// box.
        /// </summary>
        private void __InitDownloadSourcesMenu()
        {
            if (this.mDownloadTypeMenu != null) return;

            this.mDownloadTypeMenu = new ContextMenu();
            this.mDownloadTypeMenu.FontSize = this.xDownloadTypeBox.FontSize;
            this.mDownloadTypeMenu.FontWeight = this.xDownloadTypeBox.FontWeight;

            SolidColorBrush foreground = this.TryFindResource("BrushComplement-4") as SolidColorBrush;
            if (foreground != null)
            {
                this.mDownloadTypeMenu.Foreground = foreground;
            }
            this.mDownloadTypeMenu.PlacementTarget = this.xDownloadTypeBox;
            this.mDownloadTypeMenu.Placement = PlacementMode.Bottom;

            MenuItem menuItem = new MenuItem();
            menuItem.Header = LangResources.Resources.DownoladTraces;
            menuItem.Tag = __DownloadType.Traces;
            menuItem.Click += SelectDownloadSource;
            this.mDownloadTypeMenu.Items.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Header = LangResources.Resources.DownloadService;
            menuItem.Tag = __DownloadType.Service;
            menuItem.Click += SelectDownloadSource;
            this.mDownloadTypeMenu.Items.Add(menuItem);

            this.xDownloadTypeFilterBtn.ContextMenu = this.mDownloadTypeMenu;
        }

        #endregion

        /// <summary>
        /// Stored boxed in the Tag of the type box and of each menu item; the switch statements
        /// cast Tag back to this type.
        /// </summary>
        private enum __DownloadType
        {
            Traces = 0,
            Service = 1
        }
    }
}
