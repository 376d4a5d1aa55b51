/*
 * The constructor builds the tray program's parts and wires their events. Auto-connect and the
 * monitor report through the toast, a device chosen in a toast goes back to auto-connect, and tray
 * clicks change the monitored device or open the configurator. A Windows Forms timer drives the
 * periodic work, so each tick runs on the UI thread. LanguageChanged arrives from another thread
 * and is marshalled through the Dispatcher. The constructor must run on the thread that later
 * calls Application.Run, because the dispatcher's control and the synchronization context are
 * bound to it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreLor.Installation;
using LorreLor.Settings;
using TortaLin.Controls;
using TortaLin.LangResources;
using TortaLin.Utils;
using TortaLin.ViewModel;
using TortaLin.ViewModel.Data;
using VocomDevices;
using static TortaLin.Utils.LocalizationHelper;
using Timer = System.Windows.Forms.Timer;

namespace TortaLin
{
    /// <summary>
    /// The tray program's parts as Main creates and joins them, on the thread that runs the
    /// message loop. Start sets them going; every DeviceListUpdateTime the device list is
    /// refreshed and passed through auto-connect, the monitor and the update controller before the
    /// tray shows the result. Shutdown stops everything for good.
    /// </summary>
    internal sealed class SysTrayApp
    {
        /// <summary>
        /// Tick is raised on the thread that runs the message loop, so the handler can touch the
        /// menu and icon directly.
        /// </summary>
        private readonly Timer updateTimer = new Timer();

        public SysTrayApp()
        {
            // Created first, so that its control gets a handle on this thread and later calls from
            // other threads can be marshalled to it.
            Dispatcher = new ControlDispatcher(new Control());
            // Device notifications meant for the GUI go to this thread.
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            {
                // Before Application.Run this thread may have no Windows Forms context; one is
                // installed so that GuiContext below posts to this thread.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }
            VocomViewModel.INotifyPropertyChangedImpl.GuiContext = SynchronizationContext.Current;

            // The order follows the dependencies: the list wraps the gate, and auto-connect and
            // the monitor read the list.
            Gate = new DeviceGate(new DeviceLangResources());
            DeviceList = new DeviceList(Gate);
            AutoConnect = new AutoConnectController(Dispatcher, DeviceList);
            Monitor = new DeviceMonitor(DeviceList);

            // The panel places itself against the size of its form, which covers the working area
            // and shows nothing but the panel.
            Notification = new VocomUpdateNotificationControl();
            // Magenta is both the background and the TransparencyKey, so only the panel is visible
            // over the working area. TopMost and no taskbar entry keep it above other windows
            // without it appearing as a program.
            NotificationForm = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Bounds = Screen.PrimaryScreen.WorkingArea,
                BackColor = Color.Magenta,
                TransparencyKey = Color.Magenta,
            };
            NotificationForm.Controls.Add(Notification);
            ProgressForm = new UpdateProgressForm();
            Updater = new DeviceUpdateController(Gate, Notification, ProgressForm);

            ExitItem = new ToolStripMenuItem(LanguageResources.ContextMenu_Exit, null, ExitItem_Click);
            NotifyIcon = new NotifyIcon { ContextMenuStrip = new ContextMenuStrip(), Icon = TortaLinResources.TortaLinMainIcon, Text = LanguageResources.AppName };
            // The menu starts with only a separator and Exit; device items are added by the tray
            // on later ticks.
            NotifyIcon.ContextMenuStrip.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), ExitItem });
            Tray = new DeviceTray(NotifyIcon, new DeviceTrayIcon(), new DeviceTrayToolTip());
            // On older Windows the toasts are balloons on this NotifyIcon, which is why it is
            // passed in.
            Toaster = Utils.Toaster.Create(Dispatcher, NotifyIcon);
            Toast = new DeviceToast(Toaster);

            // Auto-connect's findings become toasts, and a device picked in a toast is handed back
            // to auto-connect to be set as preferred and connected.
            AutoConnect.NewVocomAccessPointDetected += Toast.ShowNewVocomAccessPointDetected;
            AutoConnect.ClearNewVocomAccessPointDetected += Toast.ClearNewVocomAccessPointDetected;
            Toast.PreferredDeviceSelected += AutoConnect.SetAndConnectPreferredDevice;
            AutoConnect.PreferredDeviceHasReturned += Toast.ShowConnected;
            AutoConnect.PreferredDeviceIsPaired += Toast.ShowConnected;
            Monitor.ShowStatusMessage += Toast.ShowStatusMessage;
            Monitor.ShowErrorMessage += Toast.ShowErrorMessage;
            Tray.ContextMenuItemClicked += Tray_ContextMenuItemClicked;
            Tray.SysTraySingleClick += (sender, e) => Tray.ShowContextMenu();
            // The configurator is started or brought forward on a pool thread, so the UI thread
            // does not wait on it.
            Tray.SysTrayDoubleClick += (sender, e) => Task.Run(() => VocomConfigurator.StartOrShow());
            LocalizationHelper.LanguageChanged += LocalizationHelper_LanguageChanged;

            // Read once here, so a later change of the value takes effect only after a restart; an
            // interval below 1 makes this assignment throw.
            updateTimer.Interval = Vocom2Registry.DeviceListUpdateTime;
            updateTimer.Tick += UpdateTimer_Tick;
        }

        public IDispatcher Dispatcher { get; }
        public DeviceGate Gate { get; }
        public IDeviceList DeviceList { get; }
        public AutoConnectController AutoConnect { get; }
        public IDeviceMonitor Monitor { get; }
        public IDeviceUpdate Updater { get; }
        public NotifyIcon NotifyIcon { get; }
        public ToolStripMenuItem ExitItem { get; }
        public IDeviceTray Tray { get; }
        public IToaster Toaster { get; }
        public IDeviceToast Toast { get; }
        public VocomUpdateNotificationControl Notification { get; }
        public Form NotificationForm { get; }
        public UpdateProgressForm ProgressForm { get; }

        /// <summary>
        /// The gate only lists the devices; the monitor asks for their status on the tray's own
        /// schedule.
        /// </summary>
        public void Start()
        {
            Gate.Start(false);
            AutoConnect.Start();
            NotifyIcon.Visible = true;
            // The timer starts last, so the first tick finds the gate and auto-connect running;
            // the first refresh comes one interval after Start.
            updateTimer.Start();
        }

        public void Shutdown()
        {
            // The timer and the language subscription go first, so no new tick or language update
            // reaches parts that are being stopped.
            updateTimer.Stop();
            LocalizationHelper.LanguageChanged -= LocalizationHelper_LanguageChanged;
            AutoConnect.Shutdown();
            (Toaster as IDisposable)?.Dispose();
            Gate.Stop();
            NotifyIcon.Visible = false;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // Once auto-connect is shutting down, the tick does nothing, so no device work
            // overlaps the shutdown.
            if (AutoConnect.IsShuttingDown)
            {
                return;
            }

            try
            {
                // The list is refreshed first, so auto-connect, the monitor and the updater all
                // work from the same refreshed list; the menu is synced afterwards from its added
                // and removed items.
                DeviceList.Update();
                AutoConnect.AutoSelectPreferredDevice(Gate, DeviceList.AllDevices, false);
                Monitor.Update(Gate, Updater);
                Updater.TrySelectAndUpdateDevice(DeviceList.ShownDevices, DeviceLock.IsLocked);

                // Items are matched by serial number, not by object: if a device with serial
                // 1234567 is among RemovedItems, the menu item whose Device has that serial is
                // removed.
                foreach (DeviceToolStripMenuItem item in Tray.DeviceContextMenuItems.Where(item => DeviceList.ShownDevices.RemovedItems.Any(device => device.SerialNumber == item.Device.SerialNumber)))
                {
                    Tray.RemoveDeviceContextMenuItem(item);
                }
                foreach (Device device in DeviceList.ShownDevices.AddedItems)
                {
                    // The second argument tells whether the new device is the one the monitor
                    // currently follows.
                    Tray.AddDeviceContextMenuItem(device, device.SerialNumber == Monitor.MonitoredDeviceSerialNumber);
                }

                Tray.Update(Monitor.GetMonitoredDevice());
            }
            catch (Exception ex)
            {
                // A failing tick is only logged; the timer keeps running, so the next tick tries
                // again.
                Logger.Exception("Updating the devices failed.", ex);
            }
        }

        private void Tray_ContextMenuItemClicked(object sender, EventArgs e)
        {
            // Only device items carry a device; other senders are ignored.
            if (sender is DeviceToolStripMenuItem item)
            {
                Monitor.SetMonitoredDevice(item.Device);
                Tray.Update(Monitor.GetMonitoredDevice());
            }
        }

        private void ExitItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LanguageResources.MessageBox_Question_Exit, LanguageResources.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Shutdown runs before Application.Exit, so the icon is hidden and the gate
                // stopped before the message loop ends and Main returns.
                Shutdown();
                Application.Exit();
            }
        }

        /// <summary>
        /// Raised on a background thread; the texts are set on the UI thread.
        /// </summary>
        private void LocalizationHelper_LanguageChanged()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Checked when the queued call runs, because shutdown may have begun after the
                // language event was raised.
                if (AutoConnect.IsShuttingDown)
                {
                    return;
                }

                // The Exit item is the one menu text this class owns, so it is set here.
                ExitItem.Text = LanguageResources.ContextMenu_Exit;
                Notification.UpdateLocalization();
                // The tooltip has taken the new texts already and rebuilds its text here.
                Tray.Update(Monitor.GetMonitoredDevice());
            });
        }
    }
}
