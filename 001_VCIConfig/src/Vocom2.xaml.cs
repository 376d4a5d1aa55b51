/*
 * Runs the main configurator window: it lists the attached devices, builds the side drawer, and
 * swaps a per-menu user control into the content area as the user picks a device or a menu. Menu
 * changes go through CallFromMenu, which may ask the user to discard unsaved changes before
 * MenuViewing records the new menu, and SelectDevice ends in that same call. Device and
 * device-list events from FrameworkMaster are marshalled onto the UI thread through the
 * Dispatcher. Each finished list update cycle runs the preferred-device protection and then the
 * wireless conformity check, and two pending flags keep them apart. Startup checks the service and
 * the monitor before the device gate starts, and closing stores the window position, detaches
 * FrameworkMaster and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using Generics.Utils;
using MaterialDesignThemes.Wpf;
using VCIConfig.Convertor;
using VCIConfig.Dialogs;
using VCIConfig.LangResources;
using VCIConfig.UserControls;
using VCIConfig.ViewModel;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using LorreLor.Installation;
using LorreLor.Settings;
using VocomViewModel.Wpf;
using MessageBox = System.Windows.MessageBox;
using OperatingSystem = System.OperatingSystem;

namespace VCIConfig
{
    /// <summary>
    /// Interaction logic for Vocom2.xaml
    /// </summary>
    public partial class Vocom2 : Window
    {
        /// <summary>
        /// Minimum window size in physical pixels. It is converted to WPF points in Window_Loaded,
        /// and it also sizes and centres the window when no usable stored position exists.
        /// </summary>
        private const int MinWidthPixels = 1024;
        private const int MinHeightPixels = 720;

        /// <summary>
        /// Set in the constructor and cleared to null only at the end of Window_Closing, after
        /// Detach. That is why the dialog helpers and LeaveCurrentMenu check it for null.
        /// </summary>
        private FrameworkMaster mFrameworkMaster;

        private readonly MainWindowViewModel mViewModel;
        /// <summary>
        /// The single menu view now hosted in xConfigOperationView. SetView replaces it, and
        /// RemoveView disposes it and sets it back to null.
        /// </summary>
        private UserControl mOperationControl;
        /// <summary>
        /// Native window handle. It stays IntPtr.Zero until Window_Loaded reads it, so the maximize
        /// fix in the SizeChanged handler only gets a real handle after loading.
        /// </summary>
        private IntPtr Handle;
        private readonly bool isMetro;
        private readonly MainMenuBuilder mMenuBuilder = new MainMenuBuilder();
        private string mLastDeviceSerialNumber = string.Empty;
        /// <summary>
        /// Set while ProtectPreferredDevice is waiting for the Device menu, and cleared by every
        /// MenuViewing call. While it is set, later protection attempts and the conformity check
        /// are skipped.
        /// </summary>
        private bool pendingProtectPreferredDevice;
        /// <summary>
        /// Raised by SelectDevice for a device with a wireless interface that has not yet passed
        /// the conformity check. CheckDeviceConfigurationForRedConformity consumes it.
        /// </summary>
        private bool pendingRedConformityCheck;
        /// <summary>
        /// Named cross-process event. When it is signalled, the window closes without the
        /// unsaved-changes prompt.
        /// </summary>
        private readonly VocomConfiguratorCloseEvent m_hCloseAndUninstallEvent;
        /// <summary>
        /// Set only from the close-event wait thread. It makes Window_Closing skip
        /// LeaveCurrentMenu, so a signalled shutdown cannot be cancelled by the user.
        /// </summary>
        private bool m_bForceCloseAndUninstall;

        #region Overridden and Initializers

        public Vocom2()
        {
            Logger.Debug("Init GUI dispatcher...");
            // The dispatcher is set up first because the controllers created below may post work
            // to the GUI.
            GuiDispatcher.Init();
            // The device library asks for a command requery through this hook; it names no WPF type.
            Device.InvalidateRequerySuggested = CommandManager.InvalidateRequerySuggested;
            Logger.Debug("Set language...");
            LanguageController.GetCurrentLanguage();
            Logger.Debug("Init APIs...");
            // FrameworkMaster must exist before InitializeComponent, because the data contexts set
            // next and Init() all read from it.
            mFrameworkMaster = new FrameworkMaster(false);

            Logger.Debug("Init GUI (1/5)...");
            InitializeComponent();
            // These data contexts can only be set after InitializeComponent, which creates the
            // x-named elements. The footer starts bound to the gate's placeholder for an unknown
            // device.
            xSelectedHeader.DataContext = new HeaderMenuViewModel(mFrameworkMaster);
            xFooterStatus.DataContext = mFrameworkMaster.mVocom2DeviceGate.UnknownDevice;
            xPreferredDevice.DataContext = mFrameworkMaster.mPreferredDeviceController.ViewModel;
            xLegacyNoDeviceFound.DataContext = mFrameworkMaster.mPreferredDeviceController.ViewModel;

            // The view model must exist before any CallFromMenu call, because
            // IsDeviceIndependentMenu reads mViewModel.CurrentMenuID.
            DataContext = mViewModel = Init();
            CheckTestversion();

            OperatingSystem osVersion = Environment.OSVersion;
            // Tests for Windows NT 6.2 or later. For example, version 6.1 gives false, while 6.2
            // and 10.0 give true. Only those versions get the custom title bar and the
            // transparent, borderless window below.
            this.isMetro = osVersion.Platform == PlatformID.Win32NT &&
                           (osVersion.Version.Major > 6 || osVersion.Version.Major == 6 && osVersion.Version.Minor > 1);
            if (this.isMetro)
            {
                // AllowsTransparency needs a window without system caption; the title bar takes its
                // place.
                WindowStyle = WindowStyle.None;
                AllowsTransparency = true;
                xTitleBar.Visibility = Visibility.Visible;
                WindowChrome.SetWindowChrome(this, new WindowChrome
                {
                    CaptionHeight = 0,
                    ResizeBorderThickness = new Thickness(5)
                });
            }

            Logger.Debug("Init shutdown signal handling...");
            Closing += Window_Closing;
            // The wait thread runs the callback off the UI thread. It sets the force flag before
            // calling Close through Dispatcher.Invoke, so Window_Closing already sees the flag
            // when it runs.
            m_hCloseAndUninstallEvent = VocomConfiguratorCloseEvent.CreateOrOpen(
                Generics.Utils.PropertiesSettingsUtil.VCIConfigAppCloseEventName);
            m_hCloseAndUninstallEvent.StartWaitThread(() =>
            {
                Logger.Debug("Shutdown signal received");
                m_bForceCloseAndUninstall = true;
                Dispatcher.Invoke(Close);
            });

            Logger.Debug("Init GUI (2/5)...");
            // When the window is maximized, resizing is switched off and the location is corrected
            // through the native handle. Any other state turns resizing back on, and the check
            // only assigns when the mode actually differs.
            SizeChanged += delegate
            {
                if (WindowState == WindowState.Maximized)
                {
                    if (!IsVisible)
                    {
                        Show();
                    }

                    ResizeMode = ResizeMode.NoResize;
                    ScreenUtil.FixMaximizedWindowLocation(Handle);
                }
                else if (ResizeMode != ResizeMode.CanResize)
                {
                    ResizeMode = ResizeMode.CanResize;
                }
            };

            Logger.Debug("Init temperature unit...");
            // The temperature unit is applied before the device list is filled, so the first bound
            // temperatures already use the stored unit.
            ApplyTemperatureUnit(TemperatureUnitController.GetCurrentTemperatureUnit());

            Logger.Debug("Init GUI (3/5)...");
            // The list is filled and the current device selected before the change handlers are
            // registered. The initial population therefore does not also arrive as a change event.
            __DevicesListViewAddItems();
            __DevicesListViewSetSelection();
            DeviceChangedRefreshCaption();
            // Opens the Device menu without the discard prompt. At this point nothing can be
            // dirty, and it gives the content area its first view.
            CallFromMenu(MenuId.Device, dontAskUser: true);
            mFrameworkMaster.SetDeviceChanged(MFrameworkMaster_DeviceChanged);
            mFrameworkMaster.SetDeviceListChanged(MFrameworkMaster_DeviceListChanged);
            // Runs after the handlers are registered, because the SelectDevice call it makes
            // switches menus and rebinds the header and footer.
            __DevicesListViewInitSelection();

            Focus();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Debug("Init GUI (4/5)...");
            // The native handle only exists once the window has a presentation source, which is
            // why it is read here and not in the constructor.
            Handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            SizeToContent = SizeToContent.Manual;
            WindowStartupLocation = WindowStartupLocation.Manual;

            MinWidth = ScreenUtil.HorizontalPixelsToPoints(MinWidthPixels);
            MinHeight = ScreenUtil.VerticalPixelsToPoints(MinHeightPixels);

            // A stored left of -1 means no position was saved, so the window is centred at its
            // minimum size. For example, a working area 1920 pixels wide gives (1920 - 1024) / 2 =
            // 448 pixels, converted to points.
            Generics.Utils.PropertiesSettingsUtil.RestoreWindowPosition(out WindowState windowState, out int left,
                out int top, out int width, out int height);
            if (left == -1)
            {
                Left = ScreenUtil.HorizontalPixelsToPoints((ScreenUtil.WorkingAreaPixels.Width - MinWidthPixels) / 2);
                Top = ScreenUtil.VerticalPixelsToPoints((ScreenUtil.WorkingAreaPixels.Height - MinHeightPixels) / 2);
                Width = MinWidth;
                Height = MinHeight;
            }
            else
            {
                if (windowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    // A stored bounds rectangle is used only when more than 100 by 100 units of it
                    // overlap a screen. Otherwise, for example after a monitor was removed, the
                    // window falls back to the centred minimum size.
                    System.Drawing.Size overlap = ScreenUtil.CalculateMostOverlappingScreenRegion(left, top, width, height);
                    if (overlap.Width > 100 && overlap.Height > 100)
                    {
                        Left = left;
                        Top = top;
                        Width = width;
                        Height = height;
                    }
                    else
                    {
                        Left = ScreenUtil.HorizontalPixelsToPoints((ScreenUtil.WorkingAreaPixels.Width - MinWidthPixels) / 2);
                        Top = ScreenUtil.VerticalPixelsToPoints((ScreenUtil.WorkingAreaPixels.Height - MinHeightPixels) / 2);
                        Width = MinWidth;
                        Height = MinHeight;
                    }
                }
            }

            // The snackbar controls are handed over before the service and monitor checks, because
            // those checks report through them.
            mViewModel.ErrorSnackbar = xErrorSnackbar;
            mViewModel.ErrorSnackbarMessageField = xErrorSnackbarMessage;
            mViewModel.RebootRequested += OnRebootRequested;

            // Both checks may show dialogs and wait for the user. The device gate is started only
            // after they finish, so device polling does not begin while they are open.
            await CheckService();
            await CheckMonitor();

            Logger.Debug("Init GUI (5/5)...");
            // The update-cycle and snackbar handlers are attached only after the checks, just
            // before Start, so the first cycle already reaches ProtectPreferredDevice.
            mFrameworkMaster.SetDeviceListUpdateCycleComplete(MFrameworkMaster_DeviceListUpdateCycleComplete);
            mFrameworkMaster.DisplaySnackbarMessage += MFrameworkMaster_DisplaySnackbarMessage;
            mFrameworkMaster.mVocom2DeviceGate.Start();
        }

        #endregion

        #region Closing Window

        /// <summary>
        /// This handler is async void. e.Cancel is set before the first await, so cancelling still
        /// takes effect. After the await the window carries on closing while Detach runs, and
        /// Shutdown follows once Detach completes. The drawer's Exit command calls it directly with
        /// a null sender and a fresh CancelEventArgs.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            Logger.Debug("Close signal received...");
            // A forced close from the cross-process event skips the discard prompt entirely.
            if (!m_bForceCloseAndUninstall)
            {
                if (!LeaveCurrentMenu())
                {
                    e.Cancel = true;
                    Logger.Debug("Close cancelled.");
                    return;
                }
            }

            Logger.Info("Closing GUI...");
            // Unsubscribed before the awaited work, so the Close that Shutdown triggers does not
            // run this handler a second time.
            Closing -= Window_Closing;

            Generics.Utils.PropertiesSettingsUtil.StoreWindowPosition(WindowState, (int)Left, (int)Top, (int)Width, (int)Height);
            // Handlers are removed before the view and the list are torn down, so late device
            // events cannot touch controls being cleared.
            mFrameworkMaster?.SetDeviceChanged(MFrameworkMaster_DeviceChanged, false);
            mFrameworkMaster?.SetDeviceListChanged(MFrameworkMaster_DeviceListChanged, false);
            mFrameworkMaster?.SetDeviceListUpdateCycleComplete(MFrameworkMaster_DeviceListUpdateCycleComplete,
                false);

            RemoveView();
            xDevicesListView.Items.Clear();

            // Detach runs on the thread pool so that the UI thread is not blocked while
            // FrameworkMaster shuts down.
            await Task.Run(() => { mFrameworkMaster?.Detach(); });
            mFrameworkMaster = null;

            Application.Current?.Shutdown();
        }

        #endregion

        #region Menu

        #region Events

        /// <summary>
        /// Maps the clicked function button to its menu. When the current device is unknown, every
        /// button leads to the Device menu without a prompt. A button that matches none of the four
        /// keeps the Device default.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            MenuId viewing = MenuId.Device;

            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                CallFromMenu(viewing, dontAskUser: true);
            }
            else
            {
                if (button == xFunctionDevice)
                {
                    viewing = MenuId.Device;
                }

                if (button == xFunctionConnection)
                {
                    viewing = MenuId.Connection;
                }

                if (button == xFunctionStatus)
                {
                    viewing = MenuId.Status;
                }

                if (button == xFunctionAdvanced)
                {
                    viewing = MenuId.ConnectionTest;
                }

                CallFromMenu(viewing);
            }
        }

        #endregion

        #region General

        // this is the only allowed entrance to MenuViewing()
        // returns true if succeeds
        private bool CallFromMenu(MenuId menuId, bool dontAskUser = false)
        {
            Logger.Debug($"Selecting menu {menuId}...");
            if (dontAskUser)
            {
                if (IsDeviceIndependentMenu())
                {
                    Logger.Debug($"Selecting menu {menuId} aborted.");
                    EnableDisableDeviceSpecificMenus();
                    return false;
                }
            }
            else
            {
                if (!LeaveCurrentMenu())
                {
                    Logger.Debug($"Selecting menu {menuId} aborted.");
                    return false;
                }
            }

            if (MainMenuBuilder.HasView(menuId))
            {
                CallMenuFunction(menuId);
            }

            EnableDisableDeviceSpecificMenus();
            MenuViewing(menuId);

            return true;
        }

        // needed for menus that do not fit into tree structure
        // call MenuViewing() with caution, (i.e. preconditions), not from outside
        private bool IsDeviceIndependentMenu(MenuId? menuId = null)
        {
            MenuId menuKey = menuId ?? mViewModel.CurrentMenuID;

            switch (menuKey)
            {
                case MenuId.AutoConnect:
                case MenuId.ChannelsMapping:
                case MenuId.LogConfiguration:
                case MenuId.ConnectivityCheck:
                    return true;

                default:
                    return false;
            }
        }

        private void EnableDisableDeviceSpecificMenus()
        {
            // Each tag is reset to empty so that MenuViewing can mark exactly one active button
            // afterwards. The Connection button also depends on the registry WLAN switch.
            bool valid = !mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice;

            xFunctionDevice.Tag = string.Empty;
            xFunctionConnection.Tag = string.Empty;
            xFunctionStatus.Tag = string.Empty;
            xFunctionAdvanced.Tag = string.Empty;

            xFunctionDevice.IsEnabled = valid;
            xFunctionConnection.IsEnabled = valid && Vocom2Registry.IsConfigWlanSettingsEnabled;
            xFunctionStatus.IsEnabled = valid;
            xFunctionAdvanced.IsEnabled = valid;

            Visibility devicePanelVisibility = Visibility.Visible;
            xMainManu.Visibility = devicePanelVisibility;
            xSelectedHeader.Visibility = devicePanelVisibility;
            xFooterStatus.Visibility = devicePanelVisibility;
        }

        // call MenuViewing() with caution, (i.e. preconditions), not from outside
        private void MenuViewing(MenuId menuId)
        {
            Logger.Debug($"MENU {mMenuBuilder.CurrentMenuID} => {menuId}");
            // Any menu change ends a pending preferred-device protection. In
            // ProtectPreferredDevice the flag therefore survives only when the switch to the
            // Device menu was refused.
            pendingProtectPreferredDevice = false;
            mMenuBuilder.CurrentMenuID = menuId;
            mViewModel.CurrentMenuID = menuId;

            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                return;
            }

            if (menuId == MenuId.Device)
            {
                xFunctionDevice.Tag = "True";
            }

            if (menuId == MenuId.Connection)
            {
                xFunctionConnection.Tag = "True";
            }

            if (menuId == MenuId.Status)
            {
                xFunctionStatus.Tag = "True";
            }

            if (menuId == MenuId.ConnectionTest)
            {
                xFunctionAdvanced.Tag = "True";
            }
        }

        private void CallMenuFunction(MenuId menuId)
        {
            // Only menus the builder treats as functions get a new view, so for other menus the
            // existing control stays.
            if (MainMenuBuilder.IsMenuFunction(menuId))
            {
                SetView(menuId);
            }
        }

        /// <summary>
        /// Returns true when nothing is dirty, or when the user agrees to discard changes. With
        /// FrameworkMaster already released it returns false, so the menu is kept.
        /// </summary>
        private bool LeaveCurrentMenu()
        {
            if (mViewModel.IsConfigurationDirty || mViewModel.IsPreferencesDirty)
            {
                return mFrameworkMaster?.DiscardChangesAskUser(this, IsDeviceIndependentMenu()) ?? false;
            }

            return true;
        }

        #endregion

        #region Devices

        /// <summary>
        /// Enter selects the highlighted device. Escape is marked handled without any action, and
        /// every other key is left unhandled for the list's own navigation.
        /// </summary>
        private void DevicesViewKeyUp(object sender, KeyEventArgs e)
        {
            if (sender is ListView)
            {
                switch (e.Key)
                {
                    case Key.Return:
                    {
                        if (xDevicesListView.SelectedItem is Device device)
                        {
                            SelectDevice(device.SerialNumber);
                        }

                        break;
                    }
                    case Key.Escape:
                        break;
                    default:
                        return;
                }

                e.Handled = true;
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListBox)?.SelectedItem is Device device)
            {
                SelectDevice(device.SerialNumber);
            }
        }

        /// <summary>
        /// SelectionChanged does not fire when the already selected row is clicked again. This
        /// handler covers that case: it reselects only when the clicked row is selected and its
        /// serial-number text differs from the current device.
        /// </summary>
        private void DevicesViewMouseClick(object sender, MouseButtonEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (!(sender is ListView listView))
            {
                return;
            }

            var listiItem = ItemsControl.ContainerFromElement(listView, e.OriginalSource as DependencyObject) as
                ListBoxItem;
            if (listiItem == null)
            {
                return;
            }

            if (!listiItem.IsSelected)
            {
                return;
            }

            var textBlock = Util.FindChild<TextBlock>(listiItem, "SerialNumberText");
            if (textBlock == null)
            {
                return;
            }

            if (mFrameworkMaster.mVocom2DeviceGate.CurrentDevice?.SerialNumber.Equals(textBlock.Text) ?? false)
            {
                return;
            }

            if (xDevicesListView.SelectedItem is Device device)
            {
                SelectDevice(device.SerialNumber);
            }
        }

        /// <summary>
        /// Enumerates lazily over the live Items collection and skips anything that is not a
        /// Device. Callers therefore always see the list as it is at that moment.
        /// </summary>
        private IEnumerable<Device> EnumDevicesListViewItems
        {
            get
            {
                for (int indexItem = 0; indexItem < xDevicesListView.Items.Count; indexItem++)
                {
                    if (xDevicesListView.Items[indexItem] is Device)
                    {
                        yield return (Device)xDevicesListView.Items[indexItem];
                    }
                }
            }
        }

        // returns false if a pending user dialog has requested to leave selection unchanged
        private bool SelectDevice(string serialNumberKey)
        {
            foreach (Device item in EnumDevicesListViewItems)
            {
                // A null or empty key clears InUse on every entry.
                item.InUse = !string.IsNullOrEmpty(serialNumberKey) &&
                             serialNumberKey.Equals(item.SerialNumber);
            }

            if (!string.IsNullOrEmpty(serialNumberKey) &&
                serialNumberKey.Equals(mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber))
            {
                return true;
            }

            if (!IsDeviceIndependentMenu() && !LeaveCurrentMenu())
            {
                SelectDevice(mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber);
                Device item = EnumDevicesListViewItems.FirstOrDefault(Item => Item.InUse);
                if (item != null)
                {
                    xDevicesListView.SelectedItem = item;
                }

                return false;
            }

            // After the gate switches devices, the header and footer are rebound to the new
            // current device.
            mFrameworkMaster.mVocom2DeviceGate.SelectDevice(serialNumberKey);
            xSelectedHeader.DataContext = new HeaderMenuViewModel(mFrameworkMaster);
            xFooterStatus.DataContext = mFrameworkMaster.mVocom2DeviceGate.CurrentDevice;
            {
                Device item = EnumDevicesListViewItems.FirstOrDefault(Item => Item.InUse);
                if (item != null)
                {
                    xDevicesListView.SelectedItem = item;
                }
                // The property pattern matches only a non-null device that is executable, has a
                // wireless interface and has not been checked yet. Any other device clears the
                // pending check.
                pendingRedConformityCheck = mFrameworkMaster.mVocom2DeviceGate.CurrentDevice is
                {
                    CanExecute: true, HasWlanInterface: true, IsRedConformityChecked: false
                };
            }

            // An unknown device always lands on the Device menu, and any other device on the
            // builder's default menu. The selection has changed even when an open
            // device-independent menu stays.
            MenuId defaultOnSelection = mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice
                ? MenuId.Device
                : MainMenuBuilder.GetDefaultID();
            CallFromMenu(defaultOnSelection, dontAskUser: true);
            return true;
        }

        #endregion

        #region Menu (Navigation with buttons)

        /// <summary>
        /// Moves to the parent of the current menu. For an unknown device it goes to the Device
        /// menu without a prompt. It does nothing when there is no parent or the parent is the
        /// current menu itself.
        /// </summary>
        public void PreviousMenuClick(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }

            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                CallFromMenu(MenuId.Device, dontAskUser: true);
                return;
            }

            MenuId previousMenu = MainMenuBuilder.GetParentID(mMenuBuilder.CurrentMenuID);
            if (previousMenu == MenuId.None || previousMenu == mMenuBuilder.CurrentMenuID)
            {
                return;
            }

            CallFromMenu(previousMenu);
        }

        /// <summary>
        /// With an unknown device, a device-specific menu is replaced by the Device menu. A
        /// device-independent menu falls through to the normal default-menu path, which may still
        /// ask about discarding changes.
        /// </summary>
        public void DefaultMenuClick(object sender, RoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }

            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                if (!IsDeviceIndependentMenu())
                {
                    CallFromMenu(MenuId.Device, dontAskUser: true);
                    return;
                }
            }

            MenuId defaultMenu = MainMenuBuilder.GetDefaultID();
            if (defaultMenu == MenuId.None || defaultMenu == mMenuBuilder.CurrentMenuID)
            {
                return;
            }

            CallFromMenu(defaultMenu);
        }

        private void CheckTestversion()
        {
            if (Vocom2Registry.ShowNoTestVersion)
            {
                return;
            }
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (version.Contains(".99.") || version.EndsWith(".99"))
            {
                Title += " -=[TEST VERSION (Assembly)]=-";
                return;
            }
            version = AssemblyAttributesViewModel.GetInstallerVersion();
            if (version.Contains(".99.") || version.EndsWith(".99"))
            {
                Title += " -=[TEST VERSION]=-";
                return;
            }
            if(version.Contains("unknown"))
            {
                Title += " -=[TEST VERSION (unknown)]=-";
                return;
            }
            if (version == "0.0.0.0")
            {
                Title += " -=[TEST VERSION (not installed)]=-";
            }
        }

        #endregion

        #region Xaml handling

        /// <summary>
        /// The old view is removed and disposed before the new one is created under a wait cursor.
        /// The cursor is cleared again before the control is added to the content area.
        /// </summary>
        private void SetView(MenuId menuId)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            RemoveView();
            mOperationControl = MainMenuBuilder.CreateView(menuId, mFrameworkMaster, mViewModel);

            Mouse.OverrideCursor = null;

            xConfigOperationView.Children.Add(mOperationControl);
            xConfigOperationView.DataContext = mOperationControl;
            xConfigOperationView.Visibility = Visibility.Visible;
        }

        private void RemoveView()
        {
            if (mOperationControl == null)
            {
                return;
            }

            (mOperationControl as IDisposable)?.Dispose();
            xConfigOperationView.Children.Remove(mOperationControl);
            xConfigOperationView.DataContext = null;
            mOperationControl = null;
        }

        #endregion

        #endregion

        #region FrameworkMaster event handler

        /// <summary>
        /// Device change events come from FrameworkMaster. Dispatcher.Invoke runs the update on the
        /// UI thread and blocks the caller until it finishes.
        /// </summary>
        private void MFrameworkMaster_DeviceChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Command CanExecute states depend on the current device, so WPF is asked to query
                // them again.
                CommandManager.InvalidateRequerySuggested();

                Device device = mFrameworkMaster.mVocom2DeviceGate.CurrentDevice;
                xSelectedHeader.DataContext = new HeaderMenuViewModel(mFrameworkMaster);
                xFooterStatus.DataContext = device;
                bool valid = !mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice;
                if (valid && mLastDeviceSerialNumber != device.SerialNumber)
                {
                    mLastDeviceSerialNumber = device.SerialNumber;
                }
                // A device that became unknown forces the Device menu without a prompt.
                if (!valid)
                {
                    CallFromMenu(MenuId.Device, dontAskUser: true);
                }
                // Unsaved edits are dropped for the new device. Then a menu that has no view is
                // replaced by the Device menu.
                mViewModel.ResetConfigurationDirty();
                if (mMenuBuilder.CurrentMenuID != MenuId.Device &&
                    !MainMenuBuilder.HasView(mMenuBuilder.CurrentMenuID))
                {
                    CallFromMenu(MenuId.Device, dontAskUser: true);
                }
            });
        }

        private void MFrameworkMaster_DeviceListChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // The list is only rebuilt while it is visible. Rebuilding clears it, so the
                // current device is selected again right after.
                if (xDevicesListView.IsVisible)
                {
                    __DevicesListViewAddItems();
                    __DevicesListViewSetSelection();
                    DeviceChangedRefreshCaption();

                    // If the current device is no longer in the list but other devices are, a new
                    // selection is posted with BeginInvoke. It runs after the current dispatcher
                    // work instead of inside this change handler.
                    if (xDevicesListView.SelectedIndex < 0 && xDevicesListView.Items.Count > 0)
                    {
                        Dispatcher.BeginInvoke(new Action(__DevicesListViewInitSelection));
                    }
                }
            });
        }

        /// <summary>
        /// With no devices, the list gets the dimmed brush and 0.85 opacity; otherwise it gets the
        /// normal background at full opacity. A missing brush resource leaves the background
        /// unchanged, but the opacity is still set.
        /// </summary>
        private void DeviceChangedRefreshCaption()
        {
            Brush brush;
            double opacity = 1;
            if (mFrameworkMaster.mVocom2DeviceGate.GetDevices().Count > 0)
            {
                brush = TryFindResource("MainBackground") as SolidColorBrush;
            }
            else
            {
                brush = TryFindResource("BrushComplement-0_Opacity15") as SolidColorBrush;
                opacity = 0.85;
            }

            if (brush != null)
            {
                xDevicesListView.Background = brush;
            }

            xDevicesListView.Opacity = opacity;
        }

        /// <summary>
        /// Queued without waiting. Protection runs first, and the conformity check skips itself
        /// while protection is still pending.
        /// </summary>
        private void MFrameworkMaster_DeviceListUpdateCycleComplete(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProtectPreferredDevice();
                CheckDeviceConfigurationForRedConformity();
            }));
        }

        /// <summary>
        /// Runs after each list update cycle. It returns early while a protection is pending, while
        /// a dialog is shown, when no preferred device is set, or when the preferred device is
        /// already a protected access point. A preferred device that needs an individual key, is
        /// missing from the gate and is known to the controller gets the key dialog first.
        /// Otherwise the preferred device must be executable with pairing enabled; it is selected,
        /// the Device menu is opened, and the protection dialog runs.
        /// </summary>
        private void ProtectPreferredDevice()
        {
            if (pendingProtectPreferredDevice)
            {
                return;
            }

            if (MaterialDialog.IsShown)
            {
                return;
            }

            var preferredDevice = Vocom2Registry.PreferredDevice;
            if (!preferredDevice.IsSet || preferredDevice.IsProtectedVocomAP)
            {
                return;
            }

            Device item = mFrameworkMaster.mVocom2DeviceGate.GetPreferredDevice();
            if (preferredDevice.IsIndividualRedPskRequired && item == null &&
                mFrameworkMaster.mPreferredDeviceController.GetDevice(preferredDevice.SerialNumber) != null)
            {
                ExecuteEnterIndividualPSK();
                return;
            }

            if (!Vocom2Registry.IsPreferredDeviceAPProtectionEnabled)
            {
                return;
            }

            if (item == null || !item.CanExecute || !item.PairingEnabled)
            {
                return;
            }

            if (item.SerialNumber != mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber &&
                !SelectDevice(item.SerialNumber))
            {
                // could not select the required device
                return;
            }

            if (item.SerialNumber == mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber)
            {
                // preferred device is now selected
                if (mMenuBuilder.CurrentMenuID != MenuId.Device)
                {
                    // Set before the menu switch. A successful CallFromMenu clears it again in
                    // MenuViewing, so it stays set only when the user refuses to leave the current
                    // menu, and later cycles then skip both checks.
                    pendingProtectPreferredDevice = true;
                    if (!CallFromMenu(MenuId.Device))
                    {
                        // device menu view is required to update PSK for AP Protection (in case, it is not yet selected)
                        return;
                    }
                }

                // do the job now
                ExecuteProtectPreferredDevice();
            }
        }

        /// <summary>
        /// Needs a pending check, no pending protection, no open dialog, and a current device that
        /// is executable and reports its status. The flag is cleared before the background task
        /// starts, so later cycles cannot start a second one. A failed configuration read therefore
        /// is not retried until SelectDevice raises the flag again.
        /// </summary>
        private void CheckDeviceConfigurationForRedConformity()
        {
            if (!pendingRedConformityCheck || pendingProtectPreferredDevice || MaterialDialog.IsShown)
            {
                return;
            }

            var currentDevice = mFrameworkMaster.mVocom2DeviceGate.CurrentDevice;
            if (currentDevice == null || currentDevice.CanExecute == false ||
                !currentDevice.ContainsDeviceStatus)
            {
                return;
            }

            pendingRedConformityCheck = false;
            // The configuration is read on a background task. The captured device is compared with
            // the gate's current device on the UI thread, so a device that was swapped in the
            // meantime does not open the Connection menu.
            Task.Factory.StartNew(() =>
            {
                if (mFrameworkMaster.mVocom2DeviceGate.GetDeviceConfiguration(currentDevice.SerialNumber,
                        out DeviceConfig deviceConfiguration) != ConfigApiResult.Success)
                {
                    return;
                }

                if (!Vocom2Helper.IsWlanConfigurationRedAdjustmentRequired(currentDevice.IsSupportingOnlyWpa2,
                        deviceConfiguration))
                {
                    currentDevice.IsRedConformityChecked = true;
                    return;
                }

                Dispatcher.Invoke(() =>
                {
                    if (currentDevice.SerialNumber ==
                        mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber)
                    {
                        currentDevice.IsRedConformityChecked = true;
                        CallFromMenu(MenuId.Connection, dontAskUser: true);
                    }
                });
            });
        }

        /// <summary>
        /// Blank messages are dropped. Failures carry the result code to the error snackbar.
        /// </summary>
        private void MFrameworkMaster_DisplaySnackbarMessage(bool success, string msg, ConfigApiResult result)
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                return;
            }

            if (success)
            {
                mViewModel.InfoSnackbarMessage(msg);
            }
            else
            {
                mViewModel.ErrorSnackbarMessage(msg, result);
            }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// FrameworkMaster runs the key-entry dialog and hands back a message. A blank message
        /// shows nothing whether or not the dialog succeeded.
        /// </summary>
        void ExecuteEnterIndividualPSK()
        {
            if (mFrameworkMaster == null)
            {
                return;
            }

            var success = mFrameworkMaster.ExecuteEnterPreferredDevicePsk(this, out var message);
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }
            mViewModel.ErrorSnackbarMessage(message);
        }

        void ExecuteProtectPreferredDevice()
        {
            if (mFrameworkMaster == null)
            {
                return;
            }

            // When the protection step reports that a restart is needed, the device reboots after
            // the message is shown.
            var success = mFrameworkMaster.ExecuteProtectPreferredDevice(this, out var message, out var restart);
            {
                if (string.IsNullOrWhiteSpace(message))
                {
                    return;
                }

                if (success)
                {
                    mViewModel.InfoSnackbarMessage(message);
                }
                else
                {
                    mViewModel.ErrorSnackbarMessage(message);
                }

                if (restart)
                {
                    RebootDevice();
                }
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// Builds the drawer. Menu entries route through CallFromMenu, so choosing one can show the
        /// discard prompt. Sub-menu headers receive the shared menu item list. The self-test entry
        /// is excluded when the registry disables it.
        /// </summary>
        MainWindowViewModel Init()
        {
            var drawer = new DrawerListViewModel(mFrameworkMaster, (MenuId menuId) => { CallFromMenu(menuId); });

            MainWindowViewModel mainWindowViewModel = new MainWindowViewModel(drawer);
            List<DrawerListItemViewModel> items = mainWindowViewModel.Drawer.MenuItems;
            _ = mainWindowViewModel.Drawer.SystemMenuItems;

            drawer.AddCommand(MenuId.ConnectivityCheck, false, "UsbMenu.png", LangResources.Resources.MenuAppConnectivityCheck,
                LangResources.Resources.MenuAppConnectivityCheckToolTip, false, false, null, null);
            drawer.AddCommand(MenuId.AutoConnect, false, "wifi_black.png", LangResources.Resources.MenuAppAutoConnect,
                LangResources.Resources.MenuAppAutoConnectToolTip, false, false, null, null);
            drawer.AddCommand(MenuId.ChannelsMapping, false, "Mapping.png", LangResources.Resources.MenuAppMapping,
                LangResources.Resources.MenuAppMappingToolTip, false, false, null, null);
            drawer.AddSubMenuHeader("book.png", LangResources.Resources.MenuLogs, items);
            drawer.AddSubMenuCommand(OpenLogFolder, false, "folder-solid.png", LangResources.Resources.MenuAppOpenLogFolder,
                LangResources.Resources.MenuAppOpenLogFolderToolTip);
            drawer.AddSubMenuCommand(MenuId.LogConfiguration, false, "book-alt-cog.png", LangResources.Resources.MenuAppLogging,
                LangResources.Resources.MenuAppLoggingToolTip);
            drawer.AddSubMenuCommand(DownloadLogFiles, true, "Download.png", LangResources.Resources.Download,
                LangResources.Resources.AdvancedDownloadDescription);
            drawer.AddSeparator();
            drawer.AddComboList(SetCurrentLanguage, "Language.png", LangResources.Resources.MenuAppLanguageToolTip,
                LanguageController.GetCurrentLanguage(), LanguageController.SupportedLanguages);
            drawer.AddComboList(SetCurrentTemperatureUnit, "Temperature.png", null,
                TemperatureUnitController.GetCurrentTemperatureUnit(), TemperatureUnitController.SupportedTemperatureUnits);
            drawer.AddSeparator();
            drawer.AddSubMenuHeader("DeviceConfig.png", LangResources.Resources.MenuAdvanced, items);
            drawer.AddSubMenuCommand(MenuId.FirmwareUpload, true, "Upload.png", LangResources.Resources.MenuSoftware,
                LangResources.Resources.MenuSoftwareToolTip);
            drawer.AddSubMenuCommand(ExecuteFactoryDefaults, true, "RestoreIcon.png", LangResources.Resources.MenuFactoryReset,
                LangResources.Resources.RestoreToolTip);
            drawer.AddSubMenuCommand(ExecutePassThru, false, "PassThru.png", LangResources.Resources.MenuAppPassThru,
                LangResources.Resources.MenuAppPassThruToolTip);
            drawer.AddSubMenuCommand(MenuId.AdvancedDeviceDiagnostics, true, "TestTools.png", LangResources.Resources.MenuAdvancedTest,
                LangResources.Resources.AdvancedTestDescription, item => { item.Exclude(!Vocom2Registry.IsConfigSelfTestMenuEnabled, drawer.CanExecute); });
            drawer.AddSeparator(true);
            drawer.AddCommand(ExecuteHelp, false, "help.png", LangResources.Resources.MenuAppHelp, LangResources.Resources.ToolTipMenuAppHelp, false,
                true);
            drawer.AddCommand(ExecuteAboutDialog, false, "info.png", LangResources.Resources.MenuAppAbout, LangResources.Resources.ToolTipMenuAppAbout,
                false, true);
            // Exit calls the closing handler directly, so the unsaved-changes prompt and the
            // shutdown path are the same as for closing the window.
            drawer.AddCommand(() => Window_Closing(null, new CancelEventArgs()), false, "WindowCloseBlack.png",
                LangResources.Resources.MenuAppExit, LangResources.Resources.MenuAppExitToolTip, false, true);

            return mainWindowViewModel;
        }

        #region Language and Temperature

        /// <summary>
        /// The language is only stored here; the snackbar tells the user that a restart is needed.
        /// </summary>
        private void SetCurrentLanguage(LanguageViewModel value)
        {
            LanguageController.SetCurrentLanguage(value);
            mViewModel.InfoSnackbarMessage(LangResources.Resources.MsgRestartApplication);
        }

        /// <summary>
        /// Unlike the language, the temperature unit is stored and applied at once.
        /// </summary>
        private void SetCurrentTemperatureUnit(TemperatureUnitViewModel value)
        {
            TemperatureUnitController.SetCurrentTemperatureUnit(value);
            ApplyTemperatureUnit(value);
        }

        /// <summary>
        /// The factory reset dialog belongs to FrameworkMaster. Only a non-blank result message is
        /// shown, as info on success and as an error otherwise.
        /// </summary>
        private void ExecuteFactoryDefaults()
        {
            if (mFrameworkMaster == null)
            {
                return;
            }

            var success = mFrameworkMaster.ExecuteFactoryReset(this, out var message);
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }
            mViewModel.ErrorSnackbarMessage(message);
        }

        #endregion

        private void ExecuteHelp()
        {
            Logger.Debug($"Opening help...");
            try
            {
                var helpUrl = @"https://help.example/en/";
                Logger.Debug($"Opening help url <{helpUrl}>...");
                // Shell execution hands the address to the default handler. A failure is only
                // logged.
                Process.Start(new ProcessStartInfo(helpUrl)
                {
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch (Exception e)
            {
                Logger.Exception($"Error opening help!", e);
            }
        }

        private async void ExecuteAboutDialog()
        {
            Logger.Debug($"Opening about dialog...");
            await DialogHost.Show(new AboutDialog {DataContext = new AssemblyAttributesViewModel()});
        }

        private async void ExecutePassThru()
        {
            Logger.Debug($"Opening pass-thru configurator...");

            // The start runs on the thread pool. The executable path is built relative to the
            // folder of the configured DLL, and a failure is logged as a warning.
            await Task.Run(() =>
            {
                try
                {
                    Process.Start(Path.Combine(
                        Path.GetDirectoryName(Vocom2Registry.ConfigDll),
                        @"J2534\ConfigVocomIIJ2534.exe"));
                }
                catch (Exception ex)
                {
                    Logger.Warning("Starting PassThru Configurator failed: " + ex.Message);
                }
            });
        }

        #endregion

        #region devices

        /// <summary>
        /// Clearing the items also drops the selection, so callers follow this with
        /// __DevicesListViewSetSelection.
        /// </summary>
        private void __DevicesListViewAddItems()
        {
            xDevicesListView.Items.Clear();

            foreach (Device device in mFrameworkMaster.mVocom2DeviceGate.GetDevices())
            {
                xDevicesListView.Items.Add(device);
            }
        }

        /// <summary>
        /// Highlights the current device's row without calling SelectDevice, so no menu change
        /// happens. An unknown current device leaves the list unselected.
        /// </summary>
        private void __DevicesListViewSetSelection()
        {
            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                return;
            }

            Device item = EnumDevicesListViewItems.FirstOrDefault(
                Item => Item.SerialNumber == mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.SerialNumber);
            if (item != null)
            {
                xDevicesListView.SelectedItem = item;
            }
        }

        /// <summary>
        /// Prefers the first paired device and otherwise takes the first entry. An empty list
        /// selects nothing.
        /// </summary>
        private void __DevicesListViewInitSelection()
        {
            var value = EnumDevicesListViewItems.FirstOrDefault(Item => Item.IsPaired);
            if (value != null)
            {
                SelectDevice(value.SerialNumber);
                return;
            }

            value = EnumDevicesListViewItems.FirstOrDefault();
            if (value != null)
            {
                SelectDevice(value.SerialNumber);
            }
        }

        #endregion

        private void DeviceFunctionBarReboot_Click(object sender, RoutedEventArgs e)
        {
            mViewModel.RebootDevice();
        }

        /// <summary>
        /// The switch to the Device menu can show the discard prompt. If the user declines, no
        /// reboot happens.
        /// </summary>
        private void OnRebootRequested(object sender, EventArgs e)
        {
            if (mFrameworkMaster.mVocom2DeviceGate.IsUnknownDevice)
            {
                return;
            }

            if (!CallFromMenu(MenuId.Device))
            {
                return;
            }

            RebootDevice();
        }

        /// <summary>
        /// Shows the reboot dialog modally. Its controller's message is shown afterwards, with the
        /// result code when it failed.
        /// </summary>
        private void RebootDevice()
        {
            var controller = UpdateDialogController.StartRebootOrApplyFirmware(mFrameworkMaster, Dispatcher);

            var success = MaterialDialog.ShowDialog(this, controller.ViewModel, true);
            var message = controller.ResultMessage;

            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }

            mViewModel.ErrorSnackbarMessage(message, controller.Result);
        }

        private void DeviceFunctionBarEdit_Click(object sender, RoutedEventArgs e)
        {
            var success = mFrameworkMaster.ExecuteEditDeviceName(this, out var message);
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }
            mViewModel.ErrorSnackbarMessage(message);
        }

        private void DeviceFunctionBarExecutePairing_Click(object sender, RoutedEventArgs e)
        {
            var success = mFrameworkMaster.ExecutePairing(this, out var message);
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }
            mViewModel.ErrorSnackbarMessage(message);
        }

        private void DeviceFunctionBarExecuteUnpairing_Click(object sender, RoutedEventArgs e)
        {
            var success = mFrameworkMaster.ExecuteUnpairing(this, out var message);
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }
            mViewModel.ErrorSnackbarMessage(message);
        }

        private void DeviceFunctionBarDownloadLogFiles_Click(object sender, RoutedEventArgs e)
        {
            DownloadLogFiles();
        }

        /// <summary>
        /// The download runs inside a modal dialog. A blank result message shows nothing.
        /// </summary>
        private void DownloadLogFiles()
        {
            var controller = new DeviceDataDownloadDialogController(mFrameworkMaster, Dispatcher);
            var success = MaterialDialog.ShowDialog(this, controller.ViewModel, true);
            var message = controller.ResultMessage;
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            if (success)
            {
                mViewModel.InfoSnackbarMessage(message);
                return;
            }

            mViewModel.ErrorSnackbarMessage(message, controller.Result);
        }

        /// <summary>
        /// The controller is created only to find the default folder. The path is quoted so that
        /// folders with spaces open correctly, and any failure is logged as a warning.
        /// </summary>
        private void OpenLogFolder()
        {
            try
            {
                var controller = new DeviceDataDownloadDialogController(mFrameworkMaster, Dispatcher);
                string folder = controller.GetDefaultTargetFolder(false);
                if (!string.IsNullOrWhiteSpace(folder))
                {
                    Process.Start("explorer.exe", $"\"{folder}\"");
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("OpenLogFolder failed: " + ex.Message);
            }
        }

        /// <summary>
        /// IsRunning is tri-state. True returns at once. Null means the state could not be read, so
        /// an error is shown without trying to start. False asks the user to start the service
        /// elevated and then to verify it. Of the messages, the verify failure comes first, then
        /// any returned message, then the success info.
        /// </summary>
        private async Task<bool> CheckService()
        {
            Logger.Debug("Checking VOCOM Service...");

            bool? isRunning = await Task.Run(() => VocomService.IsRunning);
            if (isRunning == true)
            {
                return true;
            }

            if (!isRunning.HasValue)
            {
                mViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgStartingServiceFailed);
                return false;
            }

            bool verifyFailed = false;

            var success = mFrameworkMaster.StartServiceAskUser(this,
                () => VocomService.StartAsAdmin(20000) && VerifyService(out verifyFailed),
                out var message);
            if (verifyFailed)
            {
                mViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgStartingServiceFailed);
            }
            else if (!string.IsNullOrEmpty(message))
            {
                mViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgStartingServiceFailed + Environment.NewLine + message);
            }
            else if (success)
            {
                mViewModel.InfoSnackbarMessage(LangResources.Resources.MsgStartingServiceSucceeded);
            }

            return success;
        }

        /// <summary>
        /// Polls up to 10 times with 1000 ms pauses, so a service that never starts costs about ten
        /// seconds. The assignment inside the negation sets the out flag and returns its opposite:
        /// true with verifyFailed false, or false with verifyFailed true.
        /// </summary>
        private bool VerifyService(out bool verifyFailed)
        {
            for (var i = 0; i < 10; i++)
            {
                if (VocomService.IsRunning == true)
                {
                    return !(verifyFailed = false);
                }

                Thread.Sleep(1000);
            }

            Logger.Error("VOCOM Service is not responding!");
            return !(verifyFailed = true);
        }

        /// <summary>
        /// Same flow as CheckService, but there is no unknown state: the monitor is either alive
        /// within the probe or offered for a start.
        /// </summary>
        private async Task<bool> CheckMonitor()
        {
            Logger.Debug("Checking VOCOM Monitor...");

            if (await Task.Run(() => VocomMonitor.IsAlive(10000)))
            {
                return true;
            }

            bool verifyFailed = false;

            var success = mFrameworkMaster.StartMonitorAskUser(this,
                () => StartSysTrayApp.Start(true) && VerifyMonitor(out verifyFailed),
                out var message);
            if (verifyFailed)
            {
                mViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgStartingMonitorFailed);
            }
            else if (!string.IsNullOrEmpty(message))
            {
                mViewModel.ErrorSnackbarMessage(LangResources.Resources.MsgStartingMonitorFailed + Environment.NewLine + message);
            }
            else if (success)
            {
                mViewModel.InfoSnackbarMessage(LangResources.Resources.MsgStartingMonitorSucceeded);
            }

            return success;
        }

        /// <summary>
        /// Each round probes with IsAlive(1000) and then sleeps 1000 ms, for up to 10 rounds. The
        /// return value and the out flag follow the same pattern as VerifyService.
        /// </summary>
        private bool VerifyMonitor(out bool verifyFailed)
        {
            for (var i = 0; i < 10; i++)
            {
                if (VocomMonitor.IsAlive(1000))
                {
                    return !(verifyFailed = false);
                }

                Thread.Sleep(1000);
            }

            Logger.Error("VOCOM Monitor is not responding!");
            return !(verifyFailed = true);
        }

        /// <summary>
        /// The converter's target unit is static, so bindings only pick it up when re-evaluated. A
        /// forced Temperature change notification on every device makes them convert again. A null
        /// unit is ignored.
        /// </summary>
        private void ApplyTemperatureUnit(TemperatureUnitViewModel value)
        {
            if (value == null)
            {
                return;
            }

            TemperatureConverter.TargetUnit = value.Unit;
            try
            {
                if (mFrameworkMaster?.mVocom2DeviceGate != null)
                {
                    foreach (Device device in mFrameworkMaster.mVocom2DeviceGate.GetDevices())
                    {
                        device.ForceNotifyPropertyChanged(nameof(Device.Temperature));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Error updating DeviceView: " + ex);
            }
        }

        /// <summary>
        /// Thresholds are in pixels and converted to points. For example, a window of 1280 by 800
        /// pixels gets the large card layout, while 1024 by 720 gets the small one. Either
        /// dimension below its threshold is enough to switch to small.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged || e.HeightChanged)
            {
                if (e.NewSize.Width < ScreenUtil.HorizontalPixelsToPoints(1190) ||
                    e.NewSize.Height < ScreenUtil.VerticalPixelsToPoints(781))
                {
                    AdjustWLANConfigViews(false);
                }
                else
                {
                    AdjustWLANConfigViews(true);
                }
            }
        }

        /// <summary>
        /// Large layout: cards 208 wide, font 15, padding 8 by 16. Small layout: 165, 12, 4 by 8.
        /// Controls are looked up by name in the whole window, and OfType drops names that are not
        /// currently present, so only the loaded view's cards and headers change.
        /// </summary>
        private void AdjustWLANConfigViews(bool _fBigSize)
        {
            double cardWidth = _fBigSize ? 208 : 165;
            double fontSize = _fBigSize ? 15 : 12;
            Thickness padding = _fBigSize ? new Thickness(8, 16, 8, 16) : new Thickness(4, 8, 4, 8);
            var vecCards = new[] {"xNetworkSettingsSection", "xNetworkCertificateSection", "xNetworkAdvancedSettingsSection", "xIPSettingsSection"};
            var vecHeaders = new[]
            {
                "xUSBSettingsHeader",
                "xNetworkSettingsHeaderAP",
                "xIPSettingsHeaderAP",
                "xNetworkSettingsHeader",
                "xIPSettingsHeaderAP",
                "xNetworkSettingsHeader",
                "xNetworkCertificateHeader",
                "xNetworkAdvancedHeader",
                "xIPSettingsHeader"
            };

            foreach (var card in
            (from cardName in vecCards
                select Util.FindChild<MaterialDesignThemes.Wpf.Card>(this, cardName)).OfType<MaterialDesignThemes.Wpf.Card>())
                
            {
                card.Width = cardWidth;
            }

            foreach (var header in
                     (from headerName in vecHeaders
                         select Util.FindChild<TextBlock>(this, headerName)).OfType<TextBlock>())
            {
                header.Padding = padding;
                header.FontSize = fontSize;
            }
        }

        private void OnErrorSnackbarOkClick(object sender, RoutedEventArgs e)
        {
            if (xErrorSnackbar != null)
            {
                xErrorSnackbar.IsActive = false;
            }
        }
    }
}
