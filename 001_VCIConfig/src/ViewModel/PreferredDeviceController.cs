/*
 * Keeps the preferred-device list view model in step with the registry settings, the device gate
 * and the Wi-Fi access points. Refresh runs after each device-list update cycle and after every
 * add, remove or selection event; it first pushes the stored auto-connect flag and adapter into
 * both auto-connect view models. With auto-connect off it only shows the disabled legacy view;
 * otherwise it queues GUI-thread work that merges access-point devices and gate devices into the
 * list and then recomputes the view. Button and selection events are forwarded to this class's
 * subscribers before the refresh. The noInitialHysteresis flag is true at start and after Add, and
 * the next Refresh consumes it.
 */
using System;
using System.Linq;
using System.Windows;
using VocomDevices;
using LorreLor.Data;
using LorreLor.Settings;
using VocomNetworks.AccessPoints;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    internal class PreferredDeviceController
    {
        public PreferredDeviceViewModel ViewModel { get; } = new PreferredDeviceViewModel
        {
            LegacyNoDeviceFoundVisibility = Visibility.Hidden
        };

        public AutoConnectViewModel AutoConnectViewModel { get; } = new AutoConnectViewModel();
        /// <summary>
        /// Same settings as AutoConnectViewModel, but its adapter messages follow only the live
        /// flag; UpdateView reads its adapter availability.
        /// </summary>
        public AutoConnectViewModel AutoConnectInfoViewModel { get; } = new AutoConnectViewModel(adapterInfoOnly: true);

        private readonly FrameworkMaster master;
        private readonly object refreshLock = new object();
        /// <summary>
        /// Lets UpdateView skip the LED hysteresis for a newly shown preferred device on the first
        /// Refresh after construction or after Add.
        /// </summary>
        private bool noInitialHysteresis = true;

        public event EventHandler AddButtonClicked;
        public event EventHandler RemoveButtonClicked;
        /// <summary>
        /// Subscribers receive the preferred device stored before the change and the newly chosen
        /// serial number; their return value is ignored here.
        /// </summary>
        public event Func<PreferredDevice, int, bool> PreferredDeviceSelected;

        public PreferredDeviceController(FrameworkMaster master)
        {
            this.master = master;

            // Refresh is registered as the callback for each completed device-list update cycle.
            master.SetDeviceListUpdateCycleComplete((sender, e) => Refresh(), true);

            // Wiring control events
            ViewModel.AddButtonClicked += (sender, e) =>
            {
                AddButtonClicked?.Invoke(this, EventArgs.Empty);
                // Set after subscribers run and before Refresh, so the refresh caused by adding
                // reads true.
                noInitialHysteresis = true;
                Refresh();
            };

            ViewModel.RemoveButtonClicked += (sender, e) =>
            {
                RemoveButtonClicked?.Invoke(this, EventArgs.Empty);
                Refresh();
            };

            ViewModel.PreferredDeviceSelected += (newPreferredDevice) =>
            {
                // Read before subscribers are invoked, so they receive the previous value even if
                // they update the registry.
                var oldPreferredDevice = Vocom2Registry.PreferredDevice;

                // update quickly so UI updates ASAP and we can check connected state when accessing
                // networks later in Refresh()
                ViewModel.PreferredDevice = ViewModel.CreateDevice(newPreferredDevice.SerialNumber,
                    connectionType: ConnectionType.Unknown);
                PreferredDeviceSelected?.Invoke(oldPreferredDevice, newPreferredDevice.SerialNumber);

                Refresh();
            };
        }

        // -------------------------------------------------------------------------------------------
        // Core refresh method
        public void Refresh()
        {
            // Serializes Refresh calls from the update-cycle callback and UI events; the queued
            // actions run later on the GUI thread, outside this lock.
            lock (refreshLock)
            {
                // Both values are read from the registry on each call, so changes made elsewhere
                // show on the next cycle.
                var isEnabled = Vocom2Registry.IsAutoConnectEnabled;
                var adapter = Vocom2Registry.PreferredWiFiAdapter;

                AutoConnectViewModel.RefreshWiFiAdapter(adapter, isEnabled);
                AutoConnectInfoViewModel.RefreshWiFiAdapter(adapter, isEnabled);

                if (!isEnabled)
                {
                    UpdateLegacyView();
                }
                else
                {
                    var preferredDevice = Vocom2Registry.PreferredDevice;
                    var noHysteresis = noInitialHysteresis;

                    // The access-point pass is queued only when the manager is available; the
                    // device-gate pass below is queued either way.
                    if (VocomAccessPointManager.IsAvailable)
                    {
                        var isPreferredDeviceConnected = VocomAccessPointHelper.IsPreferredDeviceConnected(preferredDevice);

                        // Created on the calling thread and enumerated only inside the queued
                        // action.
                        var networks = new VocomAccessPointList();
                        // Queued to the GUI thread because it changes bound collections;
                        // preferredDevice, isPreferredDeviceConnected and noHysteresis are
                        // captured now, before the queue runs.
                        GuiDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Without an AP connection the pass below gives the same view, so the
                            // read-once hysteresis is counted there alone.
                            if (isPreferredDeviceConnected)
                                UpdateView(preferredDevice, isPreferredDeviceConnected, noHysteresis);

                            // Remove invalid and unavailable EEs
                            ViewModel.RemoveDevicesNotPresent(networks.EnumerateDeviceSerialNumbers(preferredDevice));

                            // Update EEs signal strength
                            foreach (var ssid in networks.EnumerateDeviceWlanQualities(preferredDevice))
                            {
                                // Access-point entries are added with Unknown connection type and
                                // the WLAN quality reported by the list.
                                ViewModel.AddOrUpdateDevice(ssid.Key, ssid.Value, ConnectionType.Unknown);
                            }
                        }));
                    }

                    // Queued after the access-point action on the same dispatcher at the same
                    // priority, so it runs after it.
                    GuiDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A null master or device gate yields an empty list, and UpdateView still
                        // runs.
                        var deviceList = master?.mVocom2DeviceGate?.GetDevices() ?? new System.Collections.Generic.List<Device>();
                        if (deviceList.Count > 0)
                        {
                            foreach (var device in deviceList)
                            {
                                // A DoIP device that is already listed, for example from the
                                // access-point pass, keeps its existing entry; any other device is
                                // added or updated.
                                if (device.ConnectionType != ConnectionType.DoIP || ViewModel.GetDevice(device.NumericSerialNumber) == null)
                                {
                                    // This sets the connection type so we don't get a "Not Connected!" message - must be available or device wouldn't be listed
                                    ViewModel.AddOrUpdateDevice(device.NumericSerialNumber, device.CurrentWlanQuality, device.ConnectionType);
                                }
                            }
                        }

                        // Passes false for the access-point state; when the preferred device is
                        // connected as an AP, the earlier action has already run UpdateView with
                        // true.
                        UpdateView(preferredDevice, false, noHysteresis);
                    }));
                }

                // Cleared before the queued actions run; they read the copy taken above.
                noInitialHysteresis = false;
            }
        }

        // -------------------------------------------------------------------------------------------
        // Legacy UI update
        private void UpdateLegacyView()
        {
            ViewModel.ActiveViewType = PreferredDeviceViewModel.ViewType.Disabled;
            // When the master or the gate is null the comparison is false, so the no-device
            // message is shown.
            ViewModel.LegacyNoDeviceFoundVisibility = master?.mVocom2DeviceGate?.GetDeviceCount() > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        // UI view update
        private void UpdateView(PreferredDevice preferredDevice, bool isPreferredDeviceConnectedAsAP, bool noHysteresis)
        {
            // master may be null, so checking this carefully
            var isPreferredDeviceConnected = preferredDevice.IsSet && (master?.mVocom2DeviceGate?.IsDevicePresent(preferredDevice.SerialNumber.ToString()) == true);

            ViewModel.ActiveViewType = preferredDevice.IsSet ?
                PreferredDeviceViewModel.ViewType.PreferredDeviceOnly :
                PreferredDeviceViewModel.ViewType.NoPreferredDeviceDefined;
            ViewModel.LegacyNoDeviceFoundVisibility = Visibility.Hidden;

            if (preferredDevice.IsSet)
            {
                // Replaced only when the serial differs, so repeated refreshes keep the same
                // device object and its hysteresis state.
                if (ViewModel.PreferredDevice?.SerialNumber != preferredDevice.SerialNumber)
                {
                    ViewModel.PreferredDevice = ViewModel.CreateDevice(preferredDevice.SerialNumber, connectionType: ConnectionType.Unknown);

                    // If not already PreferredDevice, bypass the LED hysteresis when the view changes.
                    if (noHysteresis && !isPreferredDeviceConnected && !isPreferredDeviceConnectedAsAP)
                        ViewModel.PreferredDevice?.ElapseHysteresis();
                }

                // Hide remove button while the preferred device is not connected and its hysteresis has not elapsed.
                bool disableDeviceRemoval =
                    !isPreferredDeviceConnected &&
                    !isPreferredDeviceConnectedAsAP &&
                    AutoConnectInfoViewModel.IsWiFiAdapterAvailable &&
                    ViewModel.PreferredDevice?.HysteresisElapsed == false;

                // Example: not connected, adapter available and hysteresis still running gives
                // Hidden; once it has elapsed, or with no adapter, the button is Visible.
                ViewModel.RemoveButtonVisibility = (disableDeviceRemoval) ? Visibility.Hidden : Visibility.Visible;
            }
            else
            {
                // With no preferred device set, the shown device is cleared and removal is hidden.
                ViewModel.PreferredDevice = null;
                ViewModel.RemoveButtonVisibility = Visibility.Hidden;
            }
        }

        public PreferredDeviceItemViewModel GetDevice(int serialNumber)
        {
            // Returns the first item with that serial number, or null if none is listed.
            return ViewModel.Items.FirstOrDefault(item => item.SerialNumber == serialNumber);
        }

        public PreferredDeviceItemViewModel GetDevice(string serialNumber)
        {
            // Blank or non-numeric input returns null; "1234" looks up serial 1234, while "12a"
            // returns null.
            return string.IsNullOrWhiteSpace(serialNumber) || !int.TryParse(serialNumber, out var serialNumberInt) ? null : GetDevice(serialNumberInt);
        }
    }
}
