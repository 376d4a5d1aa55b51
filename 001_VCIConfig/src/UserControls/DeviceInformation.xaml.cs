/*
 * Shows grouped, localized details of the device currently selected in the framework master, and
 * rebuilds them whenever the master reports a device change. UpdateContent clears the item
 * collections, fills them through DeviceContent and binds the section collection to the view; for
 * an unknown device it shows an auto-connect placeholder instead. While a device is shown, a
 * one-second thread-pool timer and the device's PropertyChanged event both refresh one
 * signal-strength row, with the change marshalled to the UI thread. Dispose stops the timer,
 * passes the handler back to the master with false and nulls the collections, after which
 * UpdateContent does nothing.
 */
using Generics.Utils;

using System;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using VCIConfig.LangResources;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VocomNetworks;
using VocomNetworks.AccessPoints;
using VocomViewModel.Wpf;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceInformation.xaml
    /// </summary>
    public partial class DeviceInformation : UserControl, IDisposable
    {
        #region variables
        /// <summary>
        /// Each section added here refers to one of the item collections below, so clearing an item
        /// collection also empties its section in place.
        /// </summary>
        private ObservableCollection<InformationItemSection> Sections = new ObservableCollection<InformationItemSection>();
        private ObservableCollection<InformationItem> GeneralItems = new ObservableCollection<InformationItem>();
        private ObservableCollection<InformationItem> ConnectionItems = new ObservableCollection<InformationItem>();
        private ObservableCollection<InformationItem> SoftwareItems = new ObservableCollection<InformationItem>();
        private ObservableCollection<InformationItem> SmartCableItems = new ObservableCollection<InformationItem>();

        private FrameworkMaster master;
        /// <summary>
        /// Instance fetched from the device gate by serial number; it is the one whose
        /// PropertyChanged is subscribed, so it is kept to remove that subscription when the shown
        /// device changes.
        /// </summary>
        private Device m_liveCurrentDevice = null;
        /// <summary>
        /// Set only when a WLAN network name is shown; while it is null, UpdateWlanQuality does
        /// nothing.
        /// </summary>
        private InformationItem m_signalStrengthItem;
        private System.Threading.Timer m_AccessPointWlanQualityTimer;
        #endregion variables

        #region construct
        public DeviceInformation(FrameworkMaster master)
        {
            this.master = master;
            InitializeComponent();
            Loaded += DeviceInformation_Loaded;
            
            // Created without a due time, so it stays stopped until SetLiveCurrentDevice calls
            // Change(0, 1000); the callback runs on a thread-pool thread, not the UI thread.
            m_AccessPointWlanQualityTimer = new System.Threading.Timer((state) =>
            {
                UpdateWlanQuality();
            });
        }

        /// <summary>
        /// Set by Dispose so that a rebuild already queued on the dispatcher returns early instead
        /// of using the nulled collections.
        /// </summary>
        bool Disposed = false;

        private void DeviceInformation_Loaded(object sender, RoutedEventArgs e)
        {
            // The same handler is passed with true here and with false in __DisposeControl.
            master?.SetDeviceChanged(Master_DeviceChanged, true);
            UpdateContent();
        }

        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }

        private void __DisposeControl()
        {
            // The timer is disposed first so that no further ticks run against fields that are
            // nulled below.
            m_AccessPointWlanQualityTimer?.Dispose();
            m_AccessPointWlanQualityTimer = null;
            master?.SetDeviceChanged(Master_DeviceChanged, false);
            // Clear must run while master is still set, because it calls SetLiveCurrentDevice,
            // which dereferences master without a null check; master is therefore nulled last.
            Clear();
            GeneralItems = null;
            ConnectionItems = null;
            SoftwareItems = null;
            SmartCableItems = null;
            Sections = null;
            master = null;
        }

        #endregion construct  
        private void UpdateContent()
        {
            if (Disposed)
                return;
            if (master == null) { return; }
            // Each rebuild starts from empty collections and passes null to SetLiveCurrentDevice;
            // DeviceContent then sets the live device again.
            Clear();
            if (!master.mVocom2DeviceGate.IsUnknownDevice)
            {
                DeviceContent();
                Sections.Add(new InformationItemSection() { Description = LangResources.Resources.General, Items = GeneralItems, IsExpanded = true });
                Sections.Add(new InformationItemSection() { Description = LangResources.Resources.Connection, Items = ConnectionItems, IsExpanded = true });
                Sections.Add(new InformationItemSection() { Description = LangResources.Resources.Software, Items = SoftwareItems, IsExpanded = true });
                if (master.mVocom2DeviceGate.CurrentDevice.SmartCablePresent)
                {
                    Sections.Add(new InformationItemSection() { Description = LangResources.Resources.SmartCable, Items = SmartCableItems, IsExpanded = true });
                }
                // Setting ItemsSource to null before assigning the same Sections instance makes
                // the view read the collection again, even though the reference is unchanged.
                DevicesInformationView.ItemsSource = null;
                DevicesInformationView.ItemsSource = Sections;

                xNoWiFiAdapterAvailable.Visibility = Visibility.Hidden;
            }
            else
            {
                DevicesInformationView.ItemsSource = null;
                // For an unknown device the list is emptied and the placeholder shows auto-connect
                // information again, also after a known device hid it.
                xNoWiFiAdapterAvailable.DataContext = master.mPreferredDeviceController.AutoConnectInfoViewModel;
                xNoWiFiAdapterAvailable.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Fills the item collections from the gate's current device. Rows for nickname, serial,
        /// MAC and WLAN values are skipped when empty, while variant, state, type and software rows
        /// are always added.
        /// </summary>
        private void DeviceContent()
        {
            if (master == null) { return; }
            Device device = master.mVocom2DeviceGate.CurrentDevice;
            SetLiveCurrentDevice(device);
            if (!string.IsNullOrWhiteSpace(device.Name))
            {
                GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Nickname, Content = device.Name });
            }

            if (!string.IsNullOrWhiteSpace(device.SerialNumber))
            {
                GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.SerialNumber, Content = device.SerialNumber });
            }

            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Variant, Content = device.VariantName });

            if (!device.IsPaired)
            {
                GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Paired, Content = LangResources.Resources.No });
            }
            else
            {
                GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.TesterName, Content = device.TesterId });
            }

            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.State, Content = State2String(device.State) });

            ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.Type, Content = ConnectionType2String(device.ConnectionType) });

            // Formatted as address, percent sign, interface index; for example "fe80::1" with
            // interface index 12 becomes "fe80::1%12".
            string sIPv6IPAddress = string.Empty;

            if (device.IPv6Enable != 0)
            {
                sIPv6IPAddress = device.IPv6Address + "%" + device.InterfaceIndex;
            }


            // IPv4 takes precedence. It is shown for a WLAN connection, or when the registry does
            // not report NDIS IPv4 as disabled for this variant, and only if an address exists.
            // The IPv6 string appears only otherwise, and a netmask only alongside IPv4.
            if ((device.IsWLANConnection || !Vocom2Registry.IsNdisIPv4Disable(device.Variant)) && !string.IsNullOrWhiteSpace(device.IPv4Address))
            {
                ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.IPAddress, Content = device.IPv4Address, IsEnabled = true });
                if (device.IPv4SubnetMaskAvailable && !string.IsNullOrWhiteSpace(device.IPv4SubnetMask))
                {
                    ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.Netmask, Content = device.IPv4SubnetMask, IsEnabled = true });
                }
            }
            else if (!string.IsNullOrWhiteSpace(sIPv6IPAddress))
            {
                ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.IPAddress, Content = sIPv6IPAddress, IsEnabled = true });
            }


            if (!string.IsNullOrWhiteSpace(device.WlanMacAddress))
            {
                ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.MacAddress, Content = device.WlanMacAddress.ToUpper() });
            }

            if (device.IsWLANConnection && !string.IsNullOrWhiteSpace(device.CurrentSSID))
            {
                ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.NetworkName, Content = device.CurrentSSID });

                // The row starts empty and is filled by the immediate UpdateWlanQuality call,
                // whose write is queued on the dispatcher. It is kept in the field so that later
                // timer ticks and property changes update the same row.
                m_signalStrengthItem = new InformationItem() { Description = LangResources.Resources.SignalStrength };
                UpdateWlanQuality();
                ConnectionItems.Add(m_signalStrengthItem);

                ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.SecurityType, Content = device.CurrentWlanAuthType.ToString() });
            }

            // The version gets Secure or Regular appended in parentheses, for example "X
            // (Secure)"; the SmartFusion row joins the firmware and FPGA versions with a hyphen.
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.PackageVersion, Content = device.PackageVersion + " (" + (device.IsSF2SecureFirmwareInstalled ? LangResources.Resources.Secure : LangResources.Resources.Regular) + ")" });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.SmartFusionVersion, Content = device.Sf2FirmwareVersion + "-" + device.Sf2FpgaVersion });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.PackageDate, Content = device.PackageDate });

            if (device.SmartCablePresent)
            {
                SmartCableItems.Add(new InformationItem() { Description = LangResources.Resources.SmartCableSoftwareVersion, Content = device.SmartCableSoftwareVersion });
                SmartCableItems.Add(new InformationItem() { Description = LangResources.Resources.SmartCableHardwareRevision, Content = device.SmartCableHardwareRevision });
                SmartCableItems.Add(new InformationItem() { Description = LangResources.Resources.SmartCableSerialNumber, Content = device.SmartCableSerialNumber });
                SmartCableItems.Add(new InformationItem() { Description = LangResources.Resources.SmartCableProductionDate, Content = device.SmartCableProductionDate });
                SmartCableItems.Add(new InformationItem() { Description = LangResources.Resources.SmartCablePartNumber, Content = device.SmartCablePartNumber });
            }
        }

        /// <summary>
        /// Adds a fixed set of labelled rows with empty content, including boot and app image
        /// version rows that DeviceContent does not produce.
        /// </summary>
        private void EmptyContent()
        {
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Nickname, Content = string.Empty });
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.SerialNumber, Content = string.Empty });
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Variant, Content = string.Empty });
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.Paired, Content = string.Empty });
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.TesterName, Content = string.Empty });
            GeneralItems.Add(new InformationItem() { Description = LangResources.Resources.State, Content = string.Empty });

            ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.Type, Content = string.Empty });
            ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.IPAddress, Content = string.Empty });
            ConnectionItems.Add(new InformationItem() { Description = LangResources.Resources.MacAddress, Content = string.Empty });

            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.PackageVersion, Content = string.Empty });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.PackageDate, Content = string.Empty });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.BootimageVersion, Content = string.Empty });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.AppimageVersion, Content = string.Empty });
            SoftwareItems.Add(new InformationItem() { Description = LangResources.Resources.SmartFusionVersion, Content = string.Empty });
        }

        /// <summary>
        /// The null-conditional calls tolerate collections already nulled by __DisposeControl.
        /// Resetting the signal item stops later timer ticks from writing to a row no longer shown.
        /// </summary>
        private void Clear()
        {
            GeneralItems?.Clear();
            ConnectionItems?.Clear();
            SoftwareItems?.Clear();
            SmartCableItems?.Clear();
            Sections?.Clear();
            SetLiveCurrentDevice(null);
            m_signalStrengthItem = null;
        }

        /// <summary>
        /// Looks up the gate's instance by serial number and compares it by reference with the held
        /// one. Only on a change does it stop the timer (Infinite, Infinite), move the
        /// PropertyChanged subscription, and restart the timer with zero delay and a 1000 ms
        /// period. Rebuilding for the same device therefore neither subscribes twice nor restarts
        /// the timer.
        /// </summary>
        private Device SetLiveCurrentDevice(Device currentDevice)
        {
            Device liveCurrentDevice = master.mVocom2DeviceGate.GetDevice(currentDevice?.SerialNumber);

            if (m_liveCurrentDevice != liveCurrentDevice)
            {
                if (m_liveCurrentDevice != null)
                {
                    m_AccessPointWlanQualityTimer?.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    m_liveCurrentDevice.PropertyChanged -= DevicePropertyChanged;
                }

                m_liveCurrentDevice = liveCurrentDevice;

                if (m_liveCurrentDevice != null)
                {
                    m_liveCurrentDevice.PropertyChanged += DevicePropertyChanged;
                    m_AccessPointWlanQualityTimer?.Change(0, 1000);
                }
            }

            return liveCurrentDevice;
        }

        /// <summary>
        /// Only these two properties are inputs to UpdateWlanQuality, so other property changes are
        /// ignored.
        /// </summary>
        private void DevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentWlanQuality" ||
               e.PropertyName == "ConnectionType")
                UpdateWlanQuality();
        }

        /// <summary>
        /// Called from the timer thread, from PropertyChanged and from DeviceContent. The pattern
        /// match copies both fields into locals, so a Clear that nulls them during this call does
        /// not affect it. WlanIf and WlanDirect read the quality from the device, WlanAp queries
        /// the access point helper by interface GUID, and any other type yields Unknown.
        /// </summary>
        private void UpdateWlanQuality()
        {
            if (m_liveCurrentDevice is Device device && m_signalStrengthItem is InformationItem signalStrengthItem)
            {
                WlanQuality currentWlanQuality;
                switch (device.ConnectionType)
                {
                    case ConnectionType.WlanIf:
                    case ConnectionType.WlanDirect:
                        currentWlanQuality = device.CurrentWlanQuality;
                        break;
                    case ConnectionType.WlanAp:
                        currentWlanQuality = VocomAccessPointHelper.GetDeviceWlanQuality(device.InterfaceGuid);
                        break;
                    default:
                        currentWlanQuality = WlanQuality.Unknown;
                        break;
                }
                // The bound item is changed on the UI thread. The icon path uses the lowercased
                // enum name, so a value named X gives Signal_x_icon.png; Unknown clears the icon.
                Dispatcher.BeginInvoke((Action)(() => 
                {
                    signalStrengthItem.Content = currentWlanQuality.ToString();
                    signalStrengthItem.Icon = (currentWlanQuality != WlanQuality.Unknown) ? "/VCIConfig;component/Resources/Signal_" + currentWlanQuality.ToString().ToLower() + "_icon.png" : null;
                }));        
            }
        }

        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // The change notification may arrive on any thread, so the rebuild is queued on the
            // dispatcher; because it can run after Dispose, UpdateContent checks Disposed.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                UpdateContent();
            }));
        }

        /// <summary>
        /// Known connection types map to localized text; any other value falls back to its enum
        /// name.
        /// </summary>
        private static string ConnectionType2String(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.WlanAp:
                    return LangResources.Resources.StatusConnectionWLANAP;
                case ConnectionType.WlanDirect:
                    return LangResources.Resources.StatusConnectionWLANDirect;
                case ConnectionType.WlanIf:
                    return LangResources.Resources.StatusConnectionWLANIF;
                case ConnectionType.Usb:
                    return LangResources.Resources.StatusConnectionUSB;
                default:
                    return connectionType.ToString();
            }
        }

        /// <summary>
        /// Known states map to localized text; any other value falls back to its enum name.
        /// </summary>
        private static string State2String(State state)
        {
            switch (state)
            {
                case State.Unknown:
                    return LangResources.Resources.StatusUnknown;
                case State.Idle:
                    return LangResources.Resources.StatusIdle;
                case State.Diagnose:
                    return LangResources.Resources.StatusDiagnostic;
                case State.Update:
                    return LangResources.Resources.StatusUpdate;
                case State.Update2:
                    return LangResources.Resources.StatusUpdate2;
                case State.Boot:
                    return LangResources.Resources.StatusBooting;
                case State.Reboot:
                    return LangResources.Resources.StatusReboot;
                default:
                    return state.ToString();
            }
        }
    }
}
