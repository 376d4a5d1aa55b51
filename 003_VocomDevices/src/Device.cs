using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using LorreLor.Data;
using LorreLor.Settings;
using VocomDevices.LocateDllApi.Constants;
using VocomViewModel;

namespace VocomDevices
{
    /// <summary>
    ///     Device class
    /// </summary>
    public class Device : INotifyPropertyChangedDictionaryImpl
    {
        #region Tooltips

        /// <summary>
        ///     Default tooltip text
        /// </summary>
        private string ToolTip;

        /// <summary>
        ///     The program's localized strings (variant names, tooltips)
        /// </summary>
        private readonly IDeviceLangResources Resources;

        #endregion

        /// <summary>
        ///     Asks the GUI program to re-evaluate its commands (the configurator sets
        ///     CommandManager.InvalidateRequerySuggested); it runs on the GUI thread.
        /// </summary>
        public static Action InvalidateRequerySuggested { get; set; }

        /// <summary>
        ///     Standard constructor
        /// </summary>
        public Device(IDeviceLangResources langResources)
        : base(true)
        {
            Resources = langResources;
            // Clear gives every stored value a defined start, with string properties set to empty
            // strings, which HasChanged relies on.
            Clear();
        }

        /// <summary>
        ///     Constructor with given unique identifier
        /// </summary>
        /// <param name="serialNumberKey">Serial number / Unique identifier</param>
        public Device(string serialNumberKey, IDeviceLangResources langResources)
        : base(true)
        {
            Resources = langResources;
            Clear();
            // A null or empty key stores an empty string, so SerialNumber is never null. An empty
            // serial is what DeepCopy treats as having no device to copy.
            SerialNumber = (string.IsNullOrEmpty(serialNumberKey)) ? string.Empty : serialNumberKey;
        }

        /// <summary>
        ///     Constructor with given device
        /// </summary>
        /// <param name="presentDevice">Reference device</param>
        public Device(Device presentDevice)
        : base(true)
        {
            Resources = presentDevice?.Resources;
            // Clear is not called first. If presentDevice is null or has no serial, DeepCopy
            // clears this instance; otherwise it copies the listed properties. InUse, ValidTime,
            // RebootState and GetDeviceStatusTask are never copied and keep their language
            // defaults: false, 0, RebootTypeEnum.Unknown (value 0) and null. IsStandard is not
            // copied either.
            DeepCopy(presentDevice);
        }

        #region DO IP types

        /// <summary>
        /// Enumeration of status types.
        /// </summary>
        public enum DoipStatusEnum
        {
            NotAvailable     = 0,
            Detecting        = 1,
            NoDoipDetected   = 2,
            DoipVariantA     = 3,
            DoipVariantB     = 4
        }

        #endregion

        #region content data changed types

        /// <summary>
        ///     DataContent types
        /// </summary>
        public enum DataContentTypeEnum
        {
            /// <summary>
            /// Unknown means the two records carry different serial numbers; Equals and Changed are
            /// returned only for the same serial.
            /// </summary>
            Unknown = 0,
            Equals  = 1,
            Changed = 2
        }

        #endregion



        #region SW status types

        /// <summary>
        ///     SW status types
        /// </summary>
        public enum SWStatusEnum
        {
            Unknown = 0,
            Low     = 1,
            Match   = 2,
            High    = 3
        }

        #endregion

        #region reboot flags

        /// <summary>
        ///     RebootFlags
        /// </summary>
        public enum RebootTypeEnum
        {
            /// <summary>
            /// RebootState is an auto-property, so it starts at Unknown because that member has the
            /// value 0.
            /// </summary>
            Unknown      = 0,
            Instigation  = 1,
            Reboot       = 2,
            Timeout      = 3
        }

        #endregion

        #region Serial number - SerialNumber

        /// <summary>
        ///     Gets or sets the serial number of the VCI device
        /// </summary>
        public string SerialNumber
        {
            get { return GetValue<string>("SerialNumber"); }
            set { SetValue(value, "SerialNumber"); }
        }

        #endregion

        #region Identifier - Identifier

        /// <summary>
        ///     Gets or sets the name or indentifier of the VCI device
        /// </summary>
        public string Identifier
        {
            get { return GetValue<string>("Identifier"); }
            set { SetValue(value, "Identifier"); }
        }

        #endregion

        #region Name - Name

        /// <summary>
        ///     Gets or sets the name of the VCI device
        /// </summary>
        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue(value, "Name"); }
        }

        #endregion

        #region Variant - Variant

        /// <summary>
        ///     Gets or sets the variant of the VCI device
        /// </summary>
        public Variant Variant
        {
            get { return GetValue<Variant>("Variant"); }
            set { SetValue(value, "Variant"); }
        }

        #endregion

        #region Variant - VarianName

        /// <summary>
        ///     Gets the name of the variant of the VCI device
        /// </summary>
        [ControlledBy("Variant")]
        public string VariantName
        {
            get
            {
                // Any value other than 1, 2 or 3 gives an empty name. This includes 0, which Clear
                // sets.
                switch (Variant)
                {
                    case Variant.Vocom_1:
                        return (Resources?.Variant1Naming);
                    case Variant.Vocom_2:
                        return (Resources?.Variant2Naming);
                    case Variant.Vocom_3:
                        return (Resources?.Variant3Naming);
                    default:
                        return string.Empty;
                }
            }
        }

        #endregion

        #region timestamp - DateTime

        /// <summary>
        ///     Gets or sets the timestamp of the VCI device
        /// </summary>
        public uint DateTime
        {
            get { return GetValue<uint>("DateTime"); }
            set { SetValue(value, "DateTime"); }
        }

        #endregion

        #region state - State

        /// <summary>
        ///     Gets or sets the state of the VCI device
        /// </summary>
        public State State
        {
            get { return GetValue<State>("State"); }
            set
            {
                State oldState = GetValue<State>("State");
                // The old value must be read before SetValue; read afterwards, it would always
                // equal the new value and no change would ever be detected.
                SetValue(value, "State");

                //-----------------------------------------------------------------
                // State was changed -> refresh the UI
                //-----------------------------------------------------------------
                if (value != oldState)
                {
                    // The requery is posted only on an actual change. WPF re-evaluates CanExecute
                    // by itself only after input events, so a state reported by a background poll
                    // would otherwise leave command buttons in their old enabled state.
                    // Post queues the call without waiting, so this setter never blocks on
                    // the UI thread. Clear and DeepCopy also go through this setter, so they can
                    // post the requery as well. Without a GUI context (no GUI program) it runs
                    // here at once.
                    Action requery = InvalidateRequerySuggested;
                    if (requery != null)
                    {
                        if (GuiContext != null)
                            GuiContext.Post(state => requery(), null);
                        else
                            requery();
                    }
                }
            }
        }

        #endregion

        #region SW status - SWStatus

        /// <summary>
        ///     Gets or sets the status of the VCI device
        /// </summary>
        public SWStatusEnum SWStatus
        {
            get { return GetValue<SWStatusEnum>("SWStatus"); }
            set { SetValue(value, "SWStatus"); }
        }

        #endregion

        #region MVCI connection type - ConnectionType

        /// <summary>
        ///     Gets or sets the connection state of the VCI device
        /// </summary>
        public ConnectionType ConnectionType
        {
            get { return GetValue<ConnectionType>("ConnectionType"); }
            set
            {
                SetValue(value, "ConnectionType");
            }
        }

        #endregion

        #region Hysteresis state - HysteresisState

        /// <summary>
        ///     Gets or sets the hysteresis status of the VCI device
        /// </summary>
        public State HysteresisState
        {
            get { return GetValue<State>("HysteresisState"); }
            set { SetValue(value, "HysteresisState"); }
        }

        #endregion

        #region Hysteresis time - HysteresisTime

        /// <summary>
        ///     Gets or sets the hysteresis time of the VCI device
        /// </summary>
        public long HysteresisTime
        {
            get { return GetValue<long>("HysteresisTime"); }
            set { SetValue(value, "HysteresisTime"); }
        }

        #endregion

        #region EditRebootEnabled

        /// <summary>
        /// Returns if EditReboot buttons enabled or not
        /// </summary>
        [ControlledBy("State")]
        [ControlledBy("DisableChanges")]
        public bool EditRebootEnabled
        {
            get
            {
                // Both conditions must hold. A device in Diagnostic can never edit or reboot. A
                // variant 1 device that is Idle over WLANAP with PairAnother is also blocked,
                // through DisableChanges.
                return ((State == State.Idle) &&
                        (!DisableChanges));
            }
        }

        #endregion

        #region DisableChanges

        /// <summary>
        /// Returns if writing IP configuration changes is allowed (false) or not (true).
        /// </summary>
        [ControlledBy("Variant")]
        [ControlledBy("ConnectionType")]
        [ControlledBy("PairingState")]
        public bool DisableChanges
        {
            get
            {
                // With variant 3, changes are always allowed. For other variants over WLANAP,
                // WLANIF or WLANDirect, NotPair and PairAnother give true, while Pair and Unknown
                // give false. Over USB or an Unknown connection it is false for every pairing
                // state. Example: variant 1, WLANDirect, PairAnother gives true.
                bool retVal = false;

                // Always allow changing the IP configuration when a
                // Testerpresent-VCI (variant 3) is connected
                if (Variant != Variant.Vocom_3)
                {
                    // Disable changes only when the device is connected via WLAN and is
                    // not paired or has the status "PairAnother", which means that another controller is paired.
                    switch (ConnectionType)
                    {
                        case ConnectionType.WLANAP:
                        case ConnectionType.WLANIF:
                        case ConnectionType.WLANDirect:
                            if ((PairingState == PairingType.NotPair) ||
                                (PairingState == PairingType.PairAnother))
                            {
                                retVal = true;
                            }
                            break;
                        default:
                            break;
                    }
                }

                return retVal;
            }
        }

        #endregion

        #region IsWLANConnection

        /// <summary>
        /// Return if device is connected via WLAN or not
        /// </summary>
        [ControlledBy("ConnectionType")]
        public bool IsWLANConnection
        {
            get
            {
                switch (ConnectionType)
                {
                    case ConnectionType.WLANAP:
                    case ConnectionType.WLANIF:
                    case ConnectionType.WLANDirect:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #endregion

        #region IsUSBConnection

        /// <summary>
        /// Return if device is connected via USB or not
        /// </summary>
        [ControlledBy("ConnectionType")]
        public bool IsUSBConnection
        {
            get
            {
                return (ConnectionType == ConnectionType.USB);
            }
        }

        #endregion

        #region IPv4Enable

        /// <summary>
        /// Gets or sets IPv4 enable status (0 = disable, 1 = Enable)
        /// </summary>
        public byte IPv4Enable
        {
            get { return GetValue<byte>("IPv4Enable"); }
            set { SetValue(value, "IPv4Enable"); }
        }

        #endregion

        #region IPv6Enable

        /// <summary>
        /// Gets or sets IPv6 enable status (0 = disable, 1 = Enable)
        /// </summary>
        public byte IPv6Enable
        {
            get { return GetValue<byte>("IPv6Enable"); }
            set { SetValue(value, "IPv6Enable"); }
        }

        #endregion

        #region IPv4Address

        /// <summary>
        /// Gets or sets the IPv4 address
        /// </summary>
        public string IPv4Address
        {
            get { return GetValue<string>("IPv4Address"); }
            set { SetValue(value, "IPv4Address"); }
        }

        #endregion

        #region IPv6Address

        /// <summary>
        /// Gets or sets the IPv6 address
        /// </summary>
        public string IPv6Address
        {
            get { return GetValue<string>("IPv6Address"); }
            set { SetValue(value, "IPv6Address"); }
        }

        #endregion

        #region WlanSignalStrength

        /// <summary>
        /// Gets or sets the WLAN signal strength
        /// </summary>
        public string WlanSignalStrength
        {
            get { return GetValue<string>("WlanSignalStrength"); }
            set { SetValue(value, "WlanSignalStrength"); }
        }

        #endregion

        #region TesterId - TesterId

        /// <summary>
        ///     Gets or sets the identifier, which vci device is currently used for diagnostic
        /// </summary>
        public string TesterId
        {
            get { return GetValue<string>("TesterId"); }
            set { SetValue(value, "TesterId"); }
        }

        #endregion

        #region InUse

        /// <summary>
        ///     Gets or sets the flag, which vci device is actually used for diagnostic
        /// </summary>
        public bool InUse { get; set; }

        #endregion

        #region IPv6Index - IPv6Index

        /// <summary>
        ///     Gets or sets the index of current used IPv6 address
        /// </summary>
        public int IPv6Index
        {
            get { return GetValue<int>("IPv6Index"); }
            set { SetValue(value, "IPv6Index"); }
        }

        #endregion

        #region Pairing state - PairingState

        /// <summary>
        ///     Gets or sets the pairing state of the VCI device
        /// </summary>
        public PairingType PairingState
        {
            get { return GetValue<PairingType>("PairingState"); }
            set { SetValue(value, "PairingState"); }
        }

        #endregion

        #region IsPaired

        /// <summary>
        /// Return if device is paired or not (for GUI)
        /// </summary>
        [ControlledBy("PairingState")]
        public bool IsPaired
        {
            get
            {
                return (PairingState == PairingType.Pair) ? true : false;
            }
        }

        #endregion

        #region IsPaired2

        /// <summary>
        /// Return if device is paired or not (for GUI, only for Variant1 and not via USB)
        /// </summary>
        [ControlledBy("PairingState")]
        [ControlledBy("Variant")]
        [ControlledBy("ConnectionType")]
        public bool IsPaired2
        {
            get
            {
                // ConnectionType Unknown is not USB, so a paired variant 1 device whose connection
                // type is still Unknown counts as paired here.
                return ((PairingState == PairingType.Pair) && (Variant == Variant.Vocom_1) && !(ConnectionType == ConnectionType.USB)) ? true : false;
            }
        }

        #endregion

        #region UpdateStatusBoot - UpdateStatusBoot

        /// <summary>
        ///     Gets or sets the update status of the boot image
        /// </summary>
        public byte UpdateStatusBoot
        {
            get { return GetValue<byte>("UpdateStatusBoot"); }
            set { SetValue(value, "UpdateStatusBoot"); }
        }

        #endregion

        #region UpdateStatusApp - UpdateStatusApp

        /// <summary>
        ///     Gets or sets the update status of the app image
        /// </summary>
        public byte UpdateStatusApp
        {
            get { return GetValue<byte>("UpdateStatusApp"); }
            set { SetValue(value, "UpdateStatusApp"); }
        }

        #endregion

        #region CurrentImageBoot - CurrentImageBoot

        /// <summary>
        ///     Gets or sets the current update status of the boot image 
        /// </summary>
        public byte CurrentImageBoot
        {
            get { return GetValue<byte>("CurrentImageBoot"); }
            set { SetValue(value, "CurrentImageBoot"); }
        }

        #endregion

        #region CurrentImageApp - CurrentImageApp

        /// <summary>
        ///     Gets or sets the current update status of the app image
        /// </summary>
        public byte CurrentImageApp
        {
            get { return GetValue<byte>("CurrentImageApp"); }
            set { SetValue(value, "CurrentImageApp"); }
        }

        #endregion

        #region PackageVersion - PackageVersion

        /// <summary>
        ///     Gets or sets the package version, which vci device is anticipating for update
        /// </summary>
        public string PackageVersion
        {
            get { return GetValue<string>("PackageVersion"); }
            set { SetValue(value, "PackageVersion"); }
        }

        #endregion

        #region PackageData - PackageData

        /// <summary>
        ///     Gets or sets the package date, which vci device is anticipating for update
        /// </summary>
        public string PackageData
        {
            get { return GetValue<string>("PackageData"); }
            set { SetValue(value, "PackageData"); }
        }

        #endregion

        #region VersionBootimage - VersionBootimage

        /// <summary>
        ///     Gets or sets the current date of the boot image 
        /// </summary>
        public string VersionBootimage
        {
            get { return GetValue<string>("VersionBootimage"); }
            set { SetValue(value, "VersionBootimage"); }
        }

        #endregion

        #region VersionAppimage - VersionAppimage

        /// <summary>
        ///     Gets or sets the current date of the app image
        /// </summary>
        public string VersionAppimage
        {
            get { return GetValue<string>("VersionAppimage"); }
            set { SetValue(value, "VersionAppimage"); }
        }

        #endregion

        #region uKl15 - uKl15

        /// <summary>
        ///     Gets or sets the condition of the Kl15 signal
        /// </summary>
        public byte uKl15
        {
            get { return GetValue<byte>("uKl15"); }
            set { SetValue(value, "uKl15"); }
        }

        #endregion

        #region uKl30 - uKl30

        /// <summary>
        ///     Gets or sets the condition of the Kl30 signal
        /// </summary>
        public byte uKl30
        {
            get { return GetValue<byte>("uKl30"); }
            set { SetValue(value, "uKl30"); }
        }

        #endregion

        #region Hardware version CPU - HardwareVersionCPU

        /// <summary>
        ///     Gets or sets the hardware version CPU of the VCI device
        /// </summary>
        public string HardwareVersionCPU
        {
            get { return GetValue<string>("HardwareVersionCPU"); }
            set { SetValue(value, "HardwareVersionCPU"); }
        }

        #endregion

        #region Hardware version vehicle - HardwareVersionVehicle

        /// <summary>
        ///     Gets or sets the hardware version vehicle of the VCI device
        /// </summary>
        public string HardwareVersionVehicle
        {
            get { return GetValue<string>("HardwareVersionVehicle"); }
            set { SetValue(value, "HardwareVersionVehicle"); }
        }

        #endregion

        #region Hardware version product - HardwareVersionProduct

        /// <summary>
        ///     Gets or sets the hardware version product of the VCI device
        /// </summary>
        public string HardwareVersionProduct
        {
            get { return GetValue<string>("HardwareVersionProduct"); }
            set { SetValue(value, "HardwareVersionProduct"); }
        }

        #endregion

        #region Wlan MAC address - WlanMacAddress

        /// <summary>
        ///     Gets or sets the wlan MAC address of the VCI device
        /// </summary>
        public string WlanMacAddress
        {
            get { return GetValue<string>("WlanMacAddress"); }
            set { SetValue(value, "WlanMacAddress"); }
        }

        #endregion

        #region Kl30mV - Kl30mV

        /// <summary>
        ///     Gets or sets the current value of the Kl30 signal in mV
        /// </summary>
        public uint Kl30mV
        {
            get { return GetValue<uint>("Kl30mV"); }
            set { SetValue(value, "Kl30mV"); }
        }

        #endregion

        #region Kl30V - Kl30V

        /// <summary>
        ///     Gets the current value of the Kl30 signal in V
        /// </summary>
        [ControlledBy("Kl30mV")]
        public float Kl30V
        {
            // The cast to float comes before the division, because uint division would truncate
            // 12650 mV to 12. With the cast, 12650 mV gives 12.65 V, to float precision.
            get { return (((float)Kl30mV) / 1000f); }
        }

        #endregion

        #region Kl15mV - Kl15mV

        /// <summary>
        ///     Gets or sets the current value of the Kl15 signal in mV
        /// </summary>
        public uint Kl15mV
        {
            get { return GetValue<uint>("Kl15mV"); }
            set { SetValue(value, "Kl15mV"); }
        }

        #endregion

        #region Kl15V - Kl15V

        /// <summary>
        ///     Gets the current value of the Kl15 signal in V
        /// </summary>
        [ControlledBy("Kl15mV")]
        public float Kl15V
        {
            // Same conversion as Kl30V: 4800 mV gives 4.8 V.
            get { return (((float)Kl15mV) / 1000f); }
        }

        #endregion

        #region OBD8mV - OBD8mV

        /// <summary>
        ///     Gets or sets the current value of the OBD8 signal in mV
        /// </summary>
        public uint OBD8mV
        {
            get { return GetValue<uint>("OBD8mV"); }
            set { SetValue(value, "OBD8mV"); }
        }

        #endregion

        #region OBD8V - OBD8V

        /// <summary>
        ///     Gets the current value of the OBD8 signal in V
        /// </summary>
        [ControlledBy("OBD8mV")]
        public float OBD8V
        {
            // Same conversion as Kl30V.
            get { return (((float)OBD8mV) / 1000f); }
        }

        #endregion

        #region DigIn3mV - DigIn3mV

        /// <summary>
        ///     Gets or sets the current value of the DigIn3 signal in mV
        /// </summary>
        public uint DigIn3mV
        {
            get { return GetValue<uint>("DigIn3mV"); }
            set { SetValue(value, "DigIn3mV"); }
        }

        #endregion

        #region DigIn3V - DigIn3V

        /// <summary>
        ///     Gets the current value of the DigIn3 signal in V
        /// </summary>
        [ControlledBy("DigIn3mV")]
        public float DigIn3V
        {
            // Same conversion as Kl30V.
            get { return (((float)DigIn3mV) / 1000f); }
        }

        #endregion

        #region Temperature - Temperature

        /// <summary>
        ///     Gets or sets the temperature of the CPU
        /// </summary>
        public int Temperature
        {
            get { return GetValue<int>("Temperature"); }
            set { SetValue(value, "Temperature"); }
        }

        #endregion

        #region KeyOn - KeyOn

        /// <summary>
        ///     Gets or sets the condition of the Keyon signal
        /// </summary>
        public bool KeyOn
        {
            get { return GetValue<bool>("KeyOn"); }
            set { SetValue(value, "KeyOn"); }
        }

        #endregion

        #region DigIn1 - DigIn1

        /// <summary>
        ///     Gets or sets the condition of the DigIn1 signal
        /// </summary>
        public bool DigIn1
        {
            get { return GetValue<bool>("DigIn1"); }
            set { SetValue(value, "DigIn1"); }
        }

        #endregion

        #region DigIn2 - DigIn2

        /// <summary>
        ///     Gets or sets the condition of the DigIn2 signal
        /// </summary>
        public bool DigIn2
        {
            get { return GetValue<bool>("DigIn2"); }
            set { SetValue(value, "DigIn2"); }
        }

        #endregion

        #region DigIn3 - DigIn3

        /// <summary>
        ///     Gets or sets the condition of the DigIn3 signal
        /// </summary>
        public bool DigIn3
        {
            get { return GetValue<bool>("DigIn3"); }
            set { SetValue(value, "DigIn3"); }
        }

        #endregion

        #region EOL - EOL

        /// <summary>
        ///     Gets or sets the EOL bit (true = EOL is present, false = no EOL)
        /// </summary>
        public bool EOL
        {
            get { return GetValue<bool>("EOL"); }
            set { SetValue(value, "EOL"); }
        }

        #endregion

        #region DoipState - DoipState

        /// <summary>
        ///     Gets or sets the do ip vci state
        /// </summary>
        public DoipStatusEnum DoipState
        {
            get { return GetValue<DoipStatusEnum>("DoipState"); }
            set { SetValue(value, "DoipState"); }
        }

        #endregion

        #region LatUpdate - LastUpdate

        /// <summary>
        ///     Gets or sets the last updated information
        /// </summary>
        public string LastUpdate
        {
            get { return GetValue<string>("LastUpdate"); }
            set { SetValue(value, "LastUpdate"); }
        }

        #endregion

        #region SmartCablePresent - SmartCablePresent

        /// <summary>
        ///     Gets or sets, if the smart cable is present
        /// </summary>
        public bool SmartCablePresent
        {
            get { return GetValue<bool>("SmartCablePresent"); }
            set { SetValue(value, "SmartCablePresent"); }
        }

        #endregion

        #region SmartCableSoftwareVersion - SmartCableSoftwareVersion

        /// <summary>
        ///     Gets or sets the smart cable software version
        /// </summary>
        public string SmartCableSoftwareVersion
        {
            get { return GetValue<string>("SmartCableSoftwareVersion"); }
            set { SetValue(value, "SmartCableSoftwareVersion"); }
        }

        #endregion

        #region SmartCableHardwareRevision - SmartCableHardwareRevision

        /// <summary>
        ///     Gets or sets the smart cable hardware revision
        /// </summary>
        public string SmartCableHardwareRevision
        {
            get { return GetValue<string>("SmartCableHardwareRevision"); }
            set { SetValue(value, "SmartCableHardwareRevision"); }
        }

        #endregion

        #region SmartCableSerialNumber - SmartCableSerialNumber

        /// <summary>
        ///     Gets or sets the smart cable serial number
        /// </summary>
        public string SmartCableSerialNumber
        {
            get { return GetValue<string>("SmartCableSerialNumber"); }
            set { SetValue(value, "SmartCableSerialNumber"); }
        }

        #endregion

        #region SmartCableProductionDate - SmartCableProductionDate

        /// <summary>
        ///     Gets or sets the smart cable production date
        /// </summary>
        public string SmartCableProductionDate
        {
            get { return GetValue<string>("SmartCableProductionDate"); }
            set { SetValue(value, "SmartCableProductionDate"); }
        }

        #endregion

        #region SmartCablePartNumber - SmartCablePartNumber

        /// <summary>
        ///     Gets or sets the smart cable part number
        /// </summary>
        public string SmartCablePartNumber
        {
            get { return GetValue<string>("SmartCablePartNumber"); }
            set { SetValue(value, "SmartCablePartNumber"); }
        }

        #endregion

        #region Sf2FirmwareVersion - Sf2FirmwareVersion

        /// <summary>
        ///     Gets or sets the SF2 firmware version
        /// </summary>
        public string Sf2FirmwareVersion
        {
            get { return GetValue<string>("Sf2FirmwareVersion"); }
            set { SetValue(value, "Sf2FirmwareVersion"); }
        }

        #endregion

        #region Sf2FpgaVersion - Sf2FpgaVersion

        /// <summary>
        ///     Gets or sets the SF2 FPGA version
        /// </summary>
        public string Sf2FpgaVersion
        {
            get { return GetValue<string>("Sf2FpgaVersion"); }
            set { SetValue(value, "Sf2FpgaVersion"); }
        }

        #endregion

        #region CurrentSSID - CurrentSSID

        /// <summary>
        /// Gets or sets the current SSID 
        /// </summary>
        public string CurrentSSID
        {
            get { return GetValue<string>("CurrentSSID"); }
            set { SetValue(value, "CurrentSSID"); }
        }

        #endregion

        #region CurrentWlanAuthType - CurrentWlanAuthType

        /// <summary>
        /// Gets or sets the current WLAN authentification type
        /// </summary>
        public WlanAuthType CurrentWlanAuthType
        {
            get { return GetValue<WlanAuthType>("CurrentWlanAuthType"); }
            set { SetValue(value, "CurrentWlanAuthType"); }
        }

        #endregion

        #region CurrentWlanEncrType - CurrentWlanEncrType

        /// <summary>
        /// Gets or sets the current WLAN encryption type
        /// </summary>
        public WlanEncryption CurrentWlanEncrType
        {
            get { return GetValue<WlanEncryption>("CurrentWlanEncrType"); }
            set { SetValue(value, "CurrentWlanEncrType"); }
        }

        #endregion

        #region CurrentWlanQuality - CurrentWlanQuality

        /// <summary>
        /// Gets or sets the current WLAN quality
        /// </summary>
        public WlanQuality CurrentWlanQuality
        {
            get { return GetValue<WlanQuality>("CurrentWlanQuality"); }
            set { SetValue(value, "CurrentWlanQuality"); }
        }

        #endregion

        #region CurrentVbatQuality - CurrentVbatQuality

        /// <summary>
        /// Gets or sets the current battery level
        /// </summary>
        public BatteryQuality CurrentVbatQuality
        {
            get { return GetValue<BatteryQuality>("CurrentVbatQuality"); }
            set { SetValue(value, "CurrentVbatQuality"); }
        }

        #endregion

        #region IsStandard - IsStandard

        /// <summary>
        /// Gets or sets the WLAN base mode
        /// </summary>
        public bool IsStandard
        {
            get { return GetValue<bool>("IsStandard"); }
            set { SetValue(value, "IsStandard"); }
        }

        #endregion

        #region ValidTime - ValidTime

        /// <summary>
        ///     Gets or sets the valid time of the VCI device
        /// </summary>
        public long ValidTime { get; set; }

        #endregion

        #region RebootState - RebootState

        /// <summary>
        ///     Gets or sets the current reboot flag
        /// </summary>
        public RebootTypeEnum RebootState { get; set; }

        #endregion

        #region IsReboot - IsReboot

        /// <summary>
        ///     Gets if the VCI device has the actual reboot status
        /// </summary>
        public bool IsReboot
        {
            get
            {
                // Timeout and Unknown do not count as rebooting.
                return (((RebootState == RebootTypeEnum.Instigation)
                    || (RebootState == RebootTypeEnum.Reboot))) ? true : false;
            }
        }

        #endregion

        #region IsTransient - IsTransient

        /// <summary>
        ///     Gets if the VCI device is in a transient status
        /// </summary>
        public bool IsTransient
        {
            get
            {
                // An Unknown state counts as transient, so a freshly cleared device stays
                // transient until a real state arrives. Idle or Diagnostic is still transient
                // while RebootState is Instigation or Reboot.
                return (IsReboot) || ((State != State.Idle) && (State != State.Diagnostic));
            }
        }

        #endregion

        #region Standard Task - GetDeviceStatusTask

        /// <summary>
        ///     Get or sets the standard task
        /// </summary>
        public Task GetDeviceStatusTask { get; set; }

        #endregion

        #region Tooltip for ConnectionType - ConnectionToolTip

        /// <summary>
        ///     Gets the ToolTip of the Connection status
        /// </summary>
        [ControlledBy("ConnectionType")]
        public string ConnectionToolTip
        {
            get
            {
                // The ToolTip field is shared by all three tooltip getters, and each one
                // overwrites it. Only the returned string is reliable. The enum member name is
                // used verbatim, for example "... - WLANAP", so renaming a ConnectionType
                // member changes the text the user sees.
                ToolTip = Resources?.ToolTipDeviceConnection + " - " + ConnectionType.ToString();
                return ToolTip;
            }
        }

        #endregion

        #region Tooltip for State - StateToolTip

        /// <summary>
        ///     Gets the ToolTip of the State status
        /// </summary>
        [ControlledBy("State")]
        public string StateToolTip
        {
            get
            {
                // As with the connection tooltip, the State member name is shown as is, e.g.
                // "... - Update2".
                ToolTip = Resources?.ToolTipDeviceState + " - " + State.ToString();
                return ToolTip;
            }
        }

        #endregion

        #region Tooltip for PairingState - PairToolTip

        /// <summary>
        ///     Gets the ToolTip of the IsPaired2 status
        /// </summary>
        [ControlledBy("IsPaired2")]
        [ControlledBy("PairingState")]
        [ControlledBy("Variant")]
        public string PairToolTip
        {
            get
            {
                // Switch for pairing
                ToolTip = Resources?.PairingNotInfo;
                // Only variant 1 gets pairing-specific text; every other variant keeps
                // PairingNotInfo. A variant 1 device over USB with PairingState Pair also keeps
                // PairingNotInfo, because IsPaired2 is false and the state is not PairAnother.
                // ConnectionType affects this text only through IsPaired2.
                if (Variant == Variant.Vocom_1)
                {
                    if (IsPaired2)
                    {
                        ToolTip = Resources?.Paired;
                    }
                    else if (PairingState == PairingType.PairAnother)
                    {
                        ToolTip = Resources?.PairingIsOtherInfo;
                    }
                }
                return ToolTip;
            }
        }

        #endregion

        #region NumericSerialNumber

        /// <summary>
        ///     Gets the serial number as a number; 0 when it is empty or not a number
        /// </summary>
        [ControlledBy("SerialNumber")]
        public int NumericSerialNumber
        {
            get { return int.TryParse(SerialNumber, out int serialNumber) ? serialNumber : 0; }
        }

        #endregion

        #region IsPreferredDevice

        /// <summary>
        ///     Gets if this device is the preferred device stored in the registry
        /// </summary>
        public bool IsPreferredDevice
        {
            get
            {
                PreferredDevice preferredDevice = Vocom2Registry.PreferredDevice;
                return preferredDevice.IsSet && (preferredDevice.SerialNumber == NumericSerialNumber);
            }
        }

        #endregion

        #region IsUpdating - SetUpdating

        /// <summary>
        ///     Gets if a firmware update of this device is running (set through SetUpdating)
        /// </summary>
        public bool IsUpdating
        {
            get { return GetValue<bool>("IsUpdating"); }
            private set { SetValue(value, "IsUpdating"); }
        }

        public void SetUpdating(bool updating)
        {
            IsUpdating = updating;
        }

        #endregion

        #region CanExecute

        /// <summary>
        ///     Gets if the device takes commands: a listed device that is ready or in diagnosis and
        ///     not being updated. Screens that change the configuration also require Idle and no
        ///     reboot.
        /// </summary>
        [ControlledBy("SerialNumber")]
        [ControlledBy("State")]
        [ControlledBy("IsUpdating")]
        public bool CanExecute
        {
            get
            {
                return !string.IsNullOrEmpty(SerialNumber) && !IsUpdating &&
                       ((State == State.Idle) || (State == State.Diagnostic));
            }
        }

        #endregion

        #region ContainsDeviceStatus

        /// <summary>
        ///     Gets or sets if the device status (voltages, smart cable, firmware, WLAN link) has
        ///     been read at least once
        /// </summary>
        public bool ContainsDeviceStatus
        {
            get { return GetValue<bool>("ContainsDeviceStatus"); }
            set { SetValue(value, "ContainsDeviceStatus"); }
        }

        #endregion

        #region Interfaces of the variant

        [ControlledBy("Variant")]
        public bool HasUsbInterface
        {
            get { return Variant != Variant.Unknown; }
        }

        [ControlledBy("Variant")]
        public bool HasWlanInterface
        {
            get { return Vocom2Helper.HasWlanInterface(Variant); }
        }

        [ControlledBy("Variant")]
        public bool HasDoIPInterface
        {
            get { return Variant == Variant.DoIP; }
        }

        /// <summary>
        ///     Adapters with an individual access point key (from the first TPM serial number of
        ///     their variant on) are built for RED conformity and allow WPA2 only
        /// </summary>
        [ControlledBy("SerialNumber")]
        public bool IsSupportingOnlyWpa2
        {
            get { return Vocom2Helper.HasIndividualPsk(NumericSerialNumber); }
        }

        /// <summary>
        ///     Gets or sets if the WLAN configuration has been checked for RED conformity since the
        ///     device was selected
        /// </summary>
        public bool IsRedConformityChecked
        {
            get { return GetValue<bool>("IsRedConformityChecked"); }
            set { SetValue(value, "IsRedConformityChecked"); }
        }

        #endregion

        #region IsSF2SecureFirmwareInstalled

        [ControlledBy("Sf2FirmwareVersion")]
        public bool IsSF2SecureFirmwareInstalled
        {
            get { return VocomFirmwareDefines.IsSecureFirmwareVersion(Sf2FirmwareVersion); }
        }

        #endregion

        #region PairingEnabled

        /// <summary>
        ///     Gets if this computer may pair the device: it reported to be free or paired to this
        ///     computer, not to another tester
        /// </summary>
        [ControlledBy("PairingState")]
        public bool PairingEnabled
        {
            get { return (PairingState == PairingType.Idle) || (PairingState == PairingType.Pair); }
        }

        #endregion

        #region PackageDate

        [ControlledBy("PackageData")]
        public string PackageDate
        {
            get { return PackageData; }
        }

        #endregion

        #region Local network interface - InterfaceIndex, InterfaceGuid, IPv4SubnetMask

        /// <summary>
        ///     Gets the index of this computer's network interface the device answers on (the zone
        ///     of its IPv6 address)
        /// </summary>
        [ControlledBy("IPv6Index")]
        public int InterfaceIndex
        {
            get { return IPv6Index; }
        }

        /// <summary>
        ///     Gets the id of that interface; Guid.Empty when it is not found or its id is no GUID
        /// </summary>
        public Guid InterfaceGuid
        {
            get { return Guid.TryParse(GetLocalInterface()?.Id, out Guid guid) ? guid : Guid.Empty; }
        }

        /// <summary>
        ///     Gets the IPv4 subnet mask of that interface, which the device shares; empty when the
        ///     interface has no IPv4 address
        /// </summary>
        public string IPv4SubnetMask
        {
            get
            {
                UnicastIPAddressInformation address = GetLocalInterface()?.GetIPProperties().UnicastAddresses
                    .FirstOrDefault(item => item.Address.AddressFamily == AddressFamily.InterNetwork && item.IPv4Mask != null);
                return address?.IPv4Mask.ToString() ?? string.Empty;
            }
        }

        [ControlledBy("IPv4Enable")]
        public bool IPv4SubnetMaskAvailable
        {
            get { return IPv4Enable != 0 && !string.IsNullOrEmpty(IPv4SubnetMask); }
        }

        private NetworkInterface GetLocalInterface()
        {
            if (InterfaceIndex <= 0) return null;
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(item =>
                    item.Supports(NetworkInterfaceComponent.IPv6) &&
                    item.GetIPProperties().GetIPv6Properties()?.Index == InterfaceIndex);
            }
            catch (NetworkInformationException)
            {
                return null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Raises PropertyChanged for a value that changed without its setter, e.g. a
        ///     temperature shown in another unit
        /// </summary>
        public void ForceNotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        ///     Performs a deep copy of the reference device given via parameter
        /// </summary>
        public void DeepCopy(Device presentDevice)
        {
            // Check, if the reference device is not null or the default device is initialized
            if (presentDevice == null)
            {
                // A null source leaves this instance fully cleared rather than partly copied.
                Clear();
                return;
            }
            // An empty serial is treated like a null source, because a record without a serial
            // cannot be matched by HasChanged.
            if (string.IsNullOrEmpty(presentDevice.SerialNumber))
            {
                Clear();
                return;
            }

            // Perform deep copy
            SerialNumber                = presentDevice.SerialNumber;
            // Each assignment goes through the property setter, so change notifications fire one
            // by one, and the State assignment may post a command requery. Strings are immutable,
            // so sharing their references gives the same result as copying them. IsStandard,
            // InUse, ValidTime, RebootState and GetDeviceStatusTask are not part of the copy and
            // keep their current values.
            Name                        = presentDevice.Name;
            Identifier                  = presentDevice.Identifier;
            Variant                     = presentDevice.Variant;
            DateTime                    = presentDevice.DateTime;
            State                       = presentDevice.State;
            SWStatus                    = presentDevice.SWStatus;
            ConnectionType              = presentDevice.ConnectionType;
            IPv4Enable                  = presentDevice.IPv4Enable;
            IPv6Enable                  = presentDevice.IPv6Enable;
            IPv4Address                 = presentDevice.IPv4Address;
            IPv6Address                 = presentDevice.IPv6Address;
            WlanSignalStrength          = presentDevice.WlanSignalStrength;
            TesterId                    = presentDevice.TesterId;
            IPv6Index                   = presentDevice.IPv6Index;
            PairingState                = presentDevice.PairingState;
            UpdateStatusBoot            = presentDevice.UpdateStatusBoot;
            UpdateStatusApp             = presentDevice.UpdateStatusApp;
            CurrentImageBoot            = presentDevice.CurrentImageBoot;
            CurrentImageApp             = presentDevice.CurrentImageApp;
            PackageVersion              = presentDevice.PackageVersion;
            PackageData                 = presentDevice.PackageData;
            VersionBootimage            = presentDevice.VersionBootimage;
            VersionAppimage             = presentDevice.VersionAppimage;
            HardwareVersionCPU          = presentDevice.HardwareVersionCPU;
            HardwareVersionVehicle      = presentDevice.HardwareVersionVehicle;
            HardwareVersionProduct      = presentDevice.HardwareVersionProduct;
            WlanMacAddress              = presentDevice.WlanMacAddress;
            uKl15                       = presentDevice.uKl15;
            uKl30                       = presentDevice.uKl30;
            HysteresisState             = presentDevice.HysteresisState;
            HysteresisTime              = presentDevice.HysteresisTime;
            Kl30mV                      = presentDevice.Kl30mV;
            Kl15mV                      = presentDevice.Kl15mV;
            OBD8mV                      = presentDevice.OBD8mV;
            DigIn3mV                    = presentDevice.DigIn3mV;
            Temperature                 = presentDevice.Temperature;
            KeyOn                       = presentDevice.KeyOn;
            DigIn1                      = presentDevice.DigIn1;
            DigIn2                      = presentDevice.DigIn2;
            DigIn3                      = presentDevice.DigIn3;
            EOL                         = presentDevice.EOL;
            DoipState                   = presentDevice.DoipState;
            LastUpdate                  = presentDevice.LastUpdate;
            SmartCablePresent           = presentDevice.SmartCablePresent;
            SmartCableSoftwareVersion   = presentDevice.SmartCableSoftwareVersion;
            SmartCableHardwareRevision  = presentDevice.SmartCableHardwareRevision;
            SmartCableSerialNumber      = presentDevice.SmartCableSerialNumber;
            SmartCableProductionDate    = presentDevice.SmartCableProductionDate;
            SmartCablePartNumber        = presentDevice.SmartCablePartNumber;
            Sf2FirmwareVersion          = presentDevice.Sf2FirmwareVersion;
            Sf2FpgaVersion              = presentDevice.Sf2FpgaVersion;
            CurrentSSID                 = presentDevice.CurrentSSID;
            CurrentWlanAuthType         = presentDevice.CurrentWlanAuthType;
            CurrentWlanEncrType         = presentDevice.CurrentWlanEncrType;
            CurrentWlanQuality          = presentDevice.CurrentWlanQuality;
            CurrentVbatQuality          = presentDevice.CurrentVbatQuality;
            ContainsDeviceStatus        = presentDevice.ContainsDeviceStatus;
            IsUpdating                  = presentDevice.IsUpdating;
        }

        /// <summary>
        ///     Clears the content of the device
        /// </summary>
        public void Clear()
        {
            // CurrentWlanQuality, CurrentVbatQuality, IsStandard, InUse, ValidTime, RebootState
            // and GetDeviceStatusTask are not reset here and keep their current values.
            SerialNumber                = string.Empty;
            Name                        = string.Empty;
            Identifier                  = string.Empty;
            Variant                     = Variant.Unknown;
            DateTime                    = 0;
            State                       = State.Unknown;
            SWStatus                    = SWStatusEnum.Unknown;
            ConnectionType              = ConnectionType.Unknown;
            IPv4Enable                  = 0;
            IPv6Enable                  = 0;
            IPv4Address                 = string.Empty;
            IPv6Address                 = string.Empty;
            WlanSignalStrength          = string.Empty;
            TesterId                    = string.Empty;
            IPv6Index                   = 0;
            PairingState                = PairingType.Unknown;
            UpdateStatusBoot            = 0;
            UpdateStatusApp             = 0;
            CurrentImageBoot            = 0;
            CurrentImageApp             = 0;
            PackageVersion              = string.Empty;
            PackageData                 = string.Empty;
            VersionBootimage            = string.Empty;
            VersionAppimage             = string.Empty;
            HardwareVersionCPU          = string.Empty;
            HardwareVersionVehicle      = string.Empty;
            HardwareVersionProduct      = string.Empty;
            WlanMacAddress              = string.Empty;
            uKl15                       = 0;
            uKl30                       = 0;
            HysteresisState             = State.Unknown;
            HysteresisTime              = 0;
            Kl30mV                      = 0;
            Kl15mV                      = 0;
            OBD8mV                      = 0;
            DigIn3mV                    = 0;
            Temperature                 = 0;
            KeyOn                       = false;
            DigIn1                      = false;
            DigIn2                      = false;
            DigIn3                      = false;
            EOL                         = false;
            // NotAvailable is the reset value, and HasDynamicDataChanged compares it like any
            // other DoIP state.
            DoipState                   = DoipStatusEnum.NotAvailable;
            LastUpdate                  = string.Empty;
            SmartCablePresent           = false;
            SmartCableSoftwareVersion   = string.Empty;
            SmartCableHardwareRevision  = string.Empty;
            SmartCableSerialNumber      = string.Empty;
            SmartCableProductionDate    = string.Empty;
            SmartCablePartNumber        = string.Empty;
            Sf2FirmwareVersion          = string.Empty;
            Sf2FpgaVersion              = string.Empty;
            CurrentSSID                 = string.Empty;
            // The auth type resets to WPA_PSK, not to a zero member. HasChanged compares it, so a
            // cleared device differs from a record reporting any other auth type.
            CurrentWlanAuthType         = WlanAuthType.WPA_PSK;
            CurrentWlanEncrType         = WlanEncryption.Unknown;
            ContainsDeviceStatus        = false;
            IsUpdating                  = false;
            IsRedConformityChecked      = false;
        }

        /// <summary>
        ///     Returns if the content of the device has been changed
        /// </summary>
        public DataContentTypeEnum HasChanged(Device presentDevice)
        {
            // Checking if the content of the device has been changed
            if (!SerialNumber.Equals(presentDevice.SerialNumber))
            {
                // The serial number is compared first, so records of two different devices never
                // report Equals or Changed; callers get Unknown and should treat the pair as
                // unrelated. presentDevice must not be null. The string properties of this
                // instance must not be null either, because Equals is called on them; the
                // constructors and Clear set them to empty strings.
                return DataContentTypeEnum.Unknown;
            }
            // Only the first difference is reported, and string comparison is ordinal and
            // case-sensitive ("abc" and "ABC" give Changed). Not compared here: DateTime,
            // WlanSignalStrength, HysteresisState, HysteresisTime, LastUpdate, CurrentWlanQuality,
            // CurrentVbatQuality, IsStandard and the measurements checked in
            // HasDynamicDataChanged. A change limited to these fields returns Equals.
            if (!Name.Equals(presentDevice.Name))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!Identifier.Equals(presentDevice.Identifier))
            {
                return DataContentTypeEnum.Changed;
            }
            if (Variant != presentDevice.Variant)
            {
                return DataContentTypeEnum.Changed;
            }
            if (State != presentDevice.State)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SWStatus != presentDevice.SWStatus)
            {
                return DataContentTypeEnum.Changed;
            }
            if (ConnectionType != presentDevice.ConnectionType)
            {
                return DataContentTypeEnum.Changed;
            }
            if (IPv4Enable != presentDevice.IPv4Enable)
            {
                return DataContentTypeEnum.Changed;
            }
            if (IPv6Enable != presentDevice.IPv6Enable)
            {
                return DataContentTypeEnum.Changed;
            }
            if (!IPv4Address.Equals(presentDevice.IPv4Address))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!IPv6Address.Equals(presentDevice.IPv6Address))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!TesterId.Equals(presentDevice.TesterId))
            {
                return DataContentTypeEnum.Changed;
            }
            if (IPv6Index != presentDevice.IPv6Index)
            {
                return DataContentTypeEnum.Changed;
            }
            if (PairingState != presentDevice.PairingState)
            {
                return DataContentTypeEnum.Changed;
            }
            if (UpdateStatusBoot != presentDevice.UpdateStatusBoot)
            {
                return DataContentTypeEnum.Changed;
            }
            if (UpdateStatusApp != presentDevice.UpdateStatusApp)
            {
                return DataContentTypeEnum.Changed;
            }
            if (CurrentImageBoot != presentDevice.CurrentImageBoot)
            {
                return DataContentTypeEnum.Changed;
            }
            if (CurrentImageApp != presentDevice.CurrentImageApp)
            {
                return DataContentTypeEnum.Changed;
            }
            if (!PackageVersion.Equals(presentDevice.PackageVersion))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!PackageData.Equals(presentDevice.PackageData))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!VersionBootimage.Equals(presentDevice.VersionBootimage))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!VersionAppimage.Equals(presentDevice.VersionAppimage))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!HardwareVersionCPU.Equals(presentDevice.HardwareVersionCPU))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!HardwareVersionVehicle.Equals(presentDevice.HardwareVersionVehicle))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!HardwareVersionProduct.Equals(presentDevice.HardwareVersionProduct))
            {
                return DataContentTypeEnum.Changed;
            }
            if (!WlanMacAddress.Equals(presentDevice.WlanMacAddress))
            {
                return DataContentTypeEnum.Changed;
            }
            if (uKl15 != presentDevice.uKl15)
            {
                return DataContentTypeEnum.Changed;
            }
            if (uKl30 != presentDevice.uKl30)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCablePresent != presentDevice.SmartCablePresent)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCableSoftwareVersion != presentDevice.SmartCableSoftwareVersion)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCableHardwareRevision != presentDevice.SmartCableHardwareRevision)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCableSerialNumber != presentDevice.SmartCableSerialNumber)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCableProductionDate != presentDevice.SmartCableProductionDate)
            {
                return DataContentTypeEnum.Changed;
            }
            if (SmartCablePartNumber != presentDevice.SmartCablePartNumber)
            {
                return DataContentTypeEnum.Changed;
            }
            if (Sf2FirmwareVersion != presentDevice.Sf2FirmwareVersion)
            {
                return DataContentTypeEnum.Changed;
            }
            if (Sf2FpgaVersion != presentDevice.Sf2FpgaVersion)
            {
                return DataContentTypeEnum.Changed;
            }
            if (CurrentSSID != presentDevice.CurrentSSID)
            {
                return DataContentTypeEnum.Changed;
            }
            if (CurrentWlanAuthType != presentDevice.CurrentWlanAuthType)
            {
                return DataContentTypeEnum.Changed;
            }
            if (CurrentWlanEncrType != presentDevice.CurrentWlanEncrType)
            {
                return DataContentTypeEnum.Changed;
            }
            if (ContainsDeviceStatus != presentDevice.ContainsDeviceStatus)
            {
                return DataContentTypeEnum.Changed;
            }
            if (IsUpdating != presentDevice.IsUpdating)
            {
                return DataContentTypeEnum.Changed;
            }

            return DataContentTypeEnum.Equals;
        }

        /// <summary>
        ///     Returns if the content of the device has been changed without static data
        /// </summary>
        public DataContentTypeEnum HasDynamicDataChanged(Device presentDevice)
        {
            // Covers the values that change while the device runs: supply and input voltages,
            // temperature, digital inputs, EOL and DoIP state. All other fields are left to
            // HasChanged. presentDevice must not be null. Records of two different devices are
            // unrelated, as in HasChanged.
            if (!SerialNumber.Equals(presentDevice.SerialNumber))
            {
                return DataContentTypeEnum.Unknown;
            }
            if (Kl30mV != presentDevice.Kl30mV)
            {
                return DataContentTypeEnum.Changed;
            }
            if (Kl15mV != presentDevice.Kl15mV)
            {
                return DataContentTypeEnum.Changed;
            }
            if (OBD8mV != presentDevice.OBD8mV)
            {
                return DataContentTypeEnum.Changed;
            }
            if (DigIn3mV != presentDevice.DigIn3mV)
            {
                return DataContentTypeEnum.Changed;
            }
            if (Temperature != presentDevice.Temperature)
            {
                return DataContentTypeEnum.Changed;
            }
            if (KeyOn != presentDevice.KeyOn)
            {
                return DataContentTypeEnum.Changed;
            }
            if (DigIn1 != presentDevice.DigIn1)
            {
                return DataContentTypeEnum.Changed;
            }
            if (DigIn2 != presentDevice.DigIn2)
            {
                return DataContentTypeEnum.Changed;
            }
            if (DigIn3 != presentDevice.DigIn3)
            {
                return DataContentTypeEnum.Changed;
            }
            if (EOL != presentDevice.EOL)
            {
                return DataContentTypeEnum.Changed;
            }
            if (DoipState != presentDevice.DoipState)
            {
                return DataContentTypeEnum.Changed;
            }

            return HasChanged(presentDevice);
        }

        #endregion
    }
}
