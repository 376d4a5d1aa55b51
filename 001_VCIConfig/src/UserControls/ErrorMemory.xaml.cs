/*
 * Shows a device's error memory log with refresh, clear, filter and firmware-update commands, all
 * bound through one ErrorMemoryViewItem used as DataContext. On Loaded it subscribes to the
 * master's device-changed notification, runs UpdateState to derive device availability and command
 * enablement, then UpdateData to read the log stream line by line into items. Device-change
 * callbacks are moved to the UI thread and refresh only the state, not the log. After each read,
 * SetErrorFilterItem fits each checkable source item in the filter menu to the sources actually
 * found. Once Dispose has run, both update methods return early.
 */
using Generics;
using Generics.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;
using LorreLor;
using Data = LorreLor.Data;
using LorreLor.Settings;
using VocomViewModel.Wpf;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for ErrorMemory.xaml
    /// </summary>
    public partial class ErrorMemory : UserControl
    {
        /// <summary>
        /// Cleared by __DisposeControl; UpdateState and UpdateData return without work while it is
        /// null.
        /// </summary>
        private FrameworkMaster master = null;
        /// <summary>
        /// The one view model instance; it is reassigned as DataContext after every state or data
        /// update.
        /// </summary>
        private readonly ErrorMemoryViewItem mErrorMemory = new ErrorMemoryViewItem();
        private readonly MainWindowViewModel m_mmvmViewModel = null;

        /// <summary>
        /// Built once by __InitFilterSourcesMenu; each item's Tag holds the Source flag that item
        /// toggles.
        /// </summary>
        private System.Windows.Controls.ContextMenu mFilterMenu = null;
        private System.Windows.Controls.MenuItem mFilterMenuPowerItem = null;
        private System.Windows.Controls.MenuItem mFilterMenuWarningItem = null;
        private System.Windows.Controls.MenuItem mFilterMenuErrorItem = null;

        /// <summary>
        /// Checked by UpdateState and UpdateData, so dispatcher callbacks that were queued before
        /// disposal do nothing.
        /// </summary>
        private bool Disposed = false;

        public ErrorMemory(FrameworkMaster master, MainWindowViewModel _mmvmViewModel)
        {
            this.master = master;
            InitializeComponent();
            // The device-change subscription is made on Loaded rather than here, and
            // __DisposeControl removes it.
            Loaded += ErrorMemory_Loaded;
            DataContext = mErrorMemory;            
            this.m_mmvmViewModel = _mmvmViewModel;
            // Runs after InitializeComponent because the menu is placed against and attached to
            // FilterButton from the XAML.
            __InitFilterSourcesMenu();

            // UpdateState later turns these commands on or off through IsEnabled.
            mErrorMemory.RefreshCommand = new SimpleCommandEx(RefreshAction, false, true);
            mErrorMemory.DeleteCommand = new SimpleCommandEx(DeleteAction, false, true);
            mErrorMemory.FilterCommand = new SimpleCommandEx(FilterAction, true, true);
            mErrorMemory.UpdateCommand = new SimpleCommandEx(UpdateAction, true, true);
        }

        private void ErrorMemory_Loaded(object sender, RoutedEventArgs e)
        {
            (master as FrameworkMaster)?.SetDeviceChanged(Master_DeviceChanged, true);
            // State must come first: UpdateData returns early unless HasDevice, which UpdateState
            // sets.
            UpdateState();
            UpdateData();
        }

        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }
        /// <summary>
        /// Passing false to SetDeviceChanged removes the handler that ErrorMemory_Loaded added with
        /// true.
        /// </summary>
        public void __DisposeControl()
        {
            (master as FrameworkMaster)?.SetDeviceChanged(Master_DeviceChanged, false);
            DataContext = null;
            mErrorMemory.ErrorMemoryItems.Clear();
            master = null;
        }

        private void __InitFilterSourcesMenu()
        {
            // Keeps the menu and its three items from being built twice.
            if (mFilterMenu != null)
            {
                return;
            }

            mFilterMenu = new ContextMenu();
            mFilterMenu.FontSize = 16;
            mFilterMenu.FontWeight = FontWeights.Medium;
            // If the brush resource is not found, the menu keeps its default foreground.
            if (TryFindResource("BrushPrimary-2") is SolidColorBrush brush)
            {
                mFilterMenu.Foreground = brush;
            }
            mFilterMenu.PlacementTarget = FilterButton;
            mFilterMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            mFilterMenuPowerItem = new MenuItem();
            mFilterMenuPowerItem.Header = VCIConfig.LangResources.Resources.ErrorFilterPower;
            mFilterMenuPowerItem.Tag = ErrorMemoryItem.Source.Power;
            mFilterMenuPowerItem.IsCheckable = true;
            // Every source starts checked, so every kind of entry is shown until the user filters.
            mFilterMenuPowerItem.IsChecked = true;
            mFilterMenuPowerItem.Click += new System.Windows.RoutedEventHandler(SelectFilterSource);
            mFilterMenu.Items.Add(mFilterMenuPowerItem);

            mFilterMenuWarningItem = new MenuItem();
            mFilterMenuWarningItem.Header = VCIConfig.LangResources.Resources.ErrorFilterWarning;
            mFilterMenuWarningItem.Tag = ErrorMemoryItem.Source.Warning;
            mFilterMenuWarningItem.IsCheckable = true;
            mFilterMenuWarningItem.IsChecked = true;
            mFilterMenuWarningItem.Click += new System.Windows.RoutedEventHandler(SelectFilterSource);
            mFilterMenu.Items.Add(mFilterMenuWarningItem);

            mFilterMenuErrorItem = new MenuItem();
            mFilterMenuErrorItem.Header = VCIConfig.LangResources.Resources.ErrorFilterError;
            mFilterMenuErrorItem.Tag = ErrorMemoryItem.Source.Error;
            mFilterMenuErrorItem.IsCheckable = true;
            mFilterMenuErrorItem.IsChecked = true;
            mFilterMenuErrorItem.Click += new System.Windows.RoutedEventHandler(SelectFilterSource);
            mFilterMenu.Items.Add(mFilterMenuErrorItem);

            // FilterAction opens this menu by setting IsOpen on FilterButton.ContextMenu.
            FilterButton.ContextMenu = mFilterMenu;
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

            // Read before the HasDevice test but used only inside the HasDevice branch.
            VocomDevices.Device device = master.mVocom2DeviceGate.CurrentDevice;
            
            // Update state
            mErrorMemory.HasDevice = !master.mVocom2DeviceGate.IsUnknownDevice;
            // The flags are reset to false first so values left from a previous device cannot
            // carry over; each is set again only if the current device supports it.
            mErrorMemory.CanRead = false;
            mErrorMemory.CanExecute = false;

            mErrorMemory.IsDongleDevice = false;
            mErrorMemory.IsFirmwareVersionUpToDate = false;
            mErrorMemory.IsFirmwareVersionUpdateable = false;
            mErrorMemory.IsFirmwareVersionSwappable = false;
            mErrorMemory.IsSecureFirmwareInstalled = false;
            // Package presence is checked on every update, whether or not a device is attached.
            mErrorMemory.IsRegularFirmwareUpdatePackagePresent = CheckFilePresent(Vocom2Registry.FirmwareFile);
            mErrorMemory.IsSecureFirmwareUpdatePackagePresent = CheckFilePresent(Vocom2Registry.SecureFirmwareFile);

            if (mErrorMemory.HasDevice)
            {
                // The serial number is taken only while empty, so the one first seen is kept until
                // the device becomes unknown and the else branch clears it.
                if (string.IsNullOrEmpty(mErrorMemory.SerialNumber))
                {
                    mErrorMemory.SerialNumber = device.SerialNumber;
                }

                // Both the Dongle and DoIP variants count as dongle devices.
                mErrorMemory.IsDongleDevice = device.Variant == Data.Variant.Dongle || device.Variant == Data.Variant.DoIP;
                mErrorMemory.CanExecute = device.CanExecute;

                // Reading needs the device Connected or in ProgramMode and not rebooting;
                // otherwise CanExecute is forced false even if the device reports true.
                if ((device.State != Data.State.Connected && device.State != Data.State.ProgramMode) ||
                    master.mVocom2DeviceGate.IsReboot(mErrorMemory.SerialNumber))
                {
                    mErrorMemory.CanExecute = false;
                }
                else
                {
                    mErrorMemory.CanRead = true;
                }

                mErrorMemory.IsFirmwareVersionUpToDate = Vocom2Registry.IsFirmwareVersionGE(device.PackageVersion);
                mErrorMemory.IsSecureFirmwareInstalled = device.IsSF2SecureFirmwareInstalled;
                mErrorMemory.FirmwareVersionUpToDateText = !mErrorMemory.IsFirmwareVersionUpToDate ? null :
                    mErrorMemory.IsSecureFirmwareInstalled ? VCIConfig.LangResources.Resources.MsgSecureFirmwareVersionUpToDate :
                    VCIConfig.LangResources.Resources.MsgRegularFirmwareVersionUpToDate;
                // Example: executable, not up to date, regular firmware installed and regular
                // package present gives true; with secure firmware installed it also needs a
                // dongle device and the secure package.
                mErrorMemory.IsFirmwareVersionUpdateable =
                    mErrorMemory.CanExecute && !mErrorMemory.IsFirmwareVersionUpToDate &&
                        ((!mErrorMemory.IsSecureFirmwareInstalled && mErrorMemory.IsRegularFirmwareUpdatePackagePresent) ||
                         (mErrorMemory.IsDongleDevice && mErrorMemory.IsSecureFirmwareInstalled && mErrorMemory.IsSecureFirmwareUpdatePackagePresent));
            }
            else
            {
                mErrorMemory.SerialNumber = string.Empty;
                mErrorMemory.ErrorMemoryItems.Clear();
            }

            // Refresh and Filter follow CanRead, Delete follows CanExecute, and Update needs both
            // CanExecute and IsFirmwareVersionUpdateable.
            mErrorMemory.RefreshCommand.IsEnabled = mErrorMemory.CanRead;
            mErrorMemory.DeleteCommand.IsEnabled = mErrorMemory.CanExecute;
            mErrorMemory.FilterCommand.IsEnabled = mErrorMemory.CanRead;
            mErrorMemory.UpdateCommand.IsEnabled = mErrorMemory.CanExecute && mErrorMemory.IsFirmwareVersionUpdateable;

            // Rebind
            DataContext = null;
            // Setting DataContext to null and back makes every binding read the view model
            // properties again.
            DataContext = mErrorMemory;
        }

        /// <summary>
        /// Updates the error memory items of the device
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

            if (!mErrorMemory.HasDevice)
            {
                return;
            }

            // Clearing first makes each read replace the list instead of adding to it.
            mErrorMemory.ErrorMemoryItems.Clear();

            // Step error source info and update it again when adding log items
            ErrorMemoryItem.Source availableFilters = ErrorMemoryItem.Source.None;
            // Provide the filter info to each log item
            ErrorMemoryItem.Source activeFilters = mErrorMemory.ErrorFilter;

            try
            {
                // The using block disposes the stream even when an exception is thrown; that
                // exception is logged below and the filter items are still updated with the
                // sources gathered so far.
                using (ConfigApiStreamReader stream = master.mVocom2DeviceGate.GetErrorMemory(mErrorMemory.SerialNumber))
                {
                    if (stream.Result == ConfigApiResult.Success)
                    {
                        while (!stream.EndOfStream)
                        {
                            AddErrorMemoryItem(stream.ReadLine(), activeFilters, ref availableFilters);
                        }

                        if (mErrorMemory.ErrorMemoryItems.Count == 0)
                        {
                            // With no entries, a placeholder item is inserted and its removal is
                            // queued on the dispatcher, so the list ends empty once that callback
                            // runs.
                            ErrorMemoryItem noErrorLog = new ErrorMemoryItem("1970-01-01 00:00:00.000000 0000", activeFilters);
                            mErrorMemory.ErrorMemoryItems.Insert(0, noErrorLog);
                            Dispatcher.BeginInvoke((Action)(() => { noErrorLog.IsVisible = false; mErrorMemory.ErrorMemoryItems.Remove(noErrorLog); }));
                        }
                    }
                    else
                    {
                        // A non-success result is shown in an error snackbar together with the
                        // result code, and the list stays empty.
                        this.m_mmvmViewModel.ErrorSnackbarMessage(VCIConfig.LangResources.Resources.MsgDeviceGetErrorMemoryFailed,
                            stream.Result, "UpdateData");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Debug("ErrorMemory::UpdateData reports " + e.Message, "UpdateData");
            }
            
            // Set Filter availability and button state to the content provided
            SetErrorFilterItem(activeFilters, availableFilters, ErrorMemoryItem.Source.Power, mFilterMenuPowerItem);
            SetErrorFilterItem(activeFilters, availableFilters, ErrorMemoryItem.Source.Warning, mFilterMenuWarningItem);
            SetErrorFilterItem(activeFilters, availableFilters, ErrorMemoryItem.Source.Error, mFilterMenuErrorItem);

            // Rebind
            DataContext = null;
            DataContext = mErrorMemory;
        }

        /// <summary>
        /// Handles master configuration/device change events
        /// </summary>
        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // Re-path to UI thread
            Dispatcher.BeginInvoke((Action)(() => 
            { 
                // Only the state is refreshed here; the log is read again only through UpdateData.
                UpdateState();
            }));
        }

        /// <summary>
        /// Adds a log line to the error memory content
        /// </summary>
        private void AddErrorMemoryItem(string logLine, ErrorMemoryItem.Source activeFilters, ref ErrorMemoryItem.Source availableSources)
        {
            try
            {
                // Any exception for a line is logged and only that line is skipped; the lines
                // after it still load.
                ErrorMemoryItem item = new ErrorMemoryItem(logLine, activeFilters);
                item.Counter = mErrorMemory.ErrorMemoryItems.Count + 1;
                mErrorMemory.ErrorMemoryItems.Insert(0, item);
                // The flags add up over the read: a Power line followed by an Error line gives
                // Power | Error.
                availableSources |= item.ErrorSource;
            }
            catch (Exception e)
            {
                Logger.Debug("ErrorMemory::AddErrorMemoryItem reports " + e.Message, "AddErrorMemoryItem");
            }
        }


        /// <summary>
        /// Example with available Warning|Error and active Power: Warning and Error have no active
        /// source among those present, so both become enabled and checked by the second branch,
        /// while Power is not present and becomes disabled and unchecked by the third.
        /// </summary>
        private void SetErrorFilterItem(ErrorMemoryItem.Source activeFilters, ErrorMemoryItem.Source availableSources, ErrorMemoryItem.Source errorFilterValue, 
            MenuItem errorFilterItem)
        {
            // disable context menu item and display shown state
            if (availableSources == ErrorMemoryItem.Source.None)
            {
                errorFilterItem.IsEnabled = false;
                errorFilterItem.IsChecked = true;
            }
            else
                // enable context menu item and display shown state
                if ((availableSources & activeFilters) == ErrorMemoryItem.Source.None &&
                    ((availableSources & errorFilterValue) != ErrorMemoryItem.Source.None))
                {
                    errorFilterItem.IsEnabled = true;
                    errorFilterItem.IsChecked = true;
                }
                else
                    // disable context menu item and display hidden state
                    if ((availableSources & errorFilterValue) == ErrorMemoryItem.Source.None)
                    {
                        errorFilterItem.IsEnabled = false;
                        errorFilterItem.IsChecked = false;
                    }
                    else
                    {
                        // enabled context menu item with state
                        errorFilterItem.IsEnabled = true;
                        // A present source keeps its own active state from the current filter.
                        errorFilterItem.IsChecked = (activeFilters & errorFilterValue) != ErrorMemoryItem.Source.None;
                    }

            // Apply filter if necessary
            mErrorMemory.ApplyErrorFilter(errorFilterValue, errorFilterItem.IsChecked, force: true);
        }

        /// <summary>
        /// Refresh button action
        /// </summary>
        private void RefreshAction()
        {
            // Queued on the dispatcher, so the read runs after the command handler returns.
            Dispatcher.BeginInvoke((Action)(() => { UpdateData(); } ));
        }

        /// <summary>
        /// Delete button action
        /// </summary>
        private void DeleteAction()
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // The device log is cleared first, then reloaded so the view shows the result.
                master.mVocom2DeviceGate.ClearErrorMemory(mErrorMemory.SerialNumber);
                UpdateData();
            } ));
        }

        /// <summary>
        /// Filter button action
        /// </summary>
        private void FilterAction()
        {
            // A null menu leaves nothing to open.
            if (FilterButton.ContextMenu == null)
            {
                return;
            }

            FilterButton.ContextMenu.IsOpen = true;
        }


        /// <summary>
        /// Filter context menu selection
        /// </summary>
        private void SelectFilterSource(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            if (!(menuItem.Tag is ErrorMemoryItem.Source))
            {
                return;
            }

            // If no filters could be removed from filter, we cancel the menu click
            if (!mErrorMemory.ApplyErrorFilter((ErrorMemoryItem.Source)menuItem.Tag, menuItem.IsChecked, false))
            {
                // A checkable MenuItem has already toggled IsChecked before Click is raised, so
                // flipping it back restores the state shown before the click.
                menuItem.IsChecked = !menuItem.IsChecked;
            }
        }

        /// <summary>
        /// Update button action
        /// </summary>
        private void UpdateAction()
        {
            // The firmware kind installed follows the kind already on the device, secure or
            // regular.
            UpdateDeviceFirmware(mErrorMemory.IsSecureFirmwareInstalled);
        }

        private void UpdateDeviceFirmware(bool installSecureFirmware)
        {
            // The package path is chosen by firmware kind, and the version is read from that
            // package file; the two out values are discarded.
            string etkPath = installSecureFirmware ? Vocom2Registry.SecureFirmwareFile : Vocom2Registry.FirmwareFile;
            string etkVersion = VocomDevices.LocateDllApi.Constants.VocomFirmwareDefines.ExtractUpdatePackageVersion(etkPath, out string _, out bool __);

            DeviceUpdate.PerformDeviceUpdate(this, master, m_mmvmViewModel, Dispatcher, 
                etkPath, etkVersion, installSecureFirmware, mErrorMemory.IsSecureFirmwareInstalled, mErrorMemory.SerialNumber);
        }

        /// <summary>
        /// Returns false for a null or empty path, and also when checking the file throws.
        /// </summary>
        private static bool CheckFilePresent(string path)
        {
            bool fileExists = false;

            try
            {
                fileExists = !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);
            }
            catch
            {
                // probably invalid character in path
            }

            return fileExists;
        }

    }
}
