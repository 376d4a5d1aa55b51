/*
 * Holds the state of one device as bindable properties: pairing, reset and execute flags, its
 * configuration object and its WLAN country code. Each property is stored through the base class's
 * GetValue and SetValue, keyed by the property name, so an assignment that changes a value raises
 * PropertyChanged. Each constructor runs Clear first to give every property its start value, and
 * the copy constructor then calls DeepCopy, which Clone also goes through. Equals compares every
 * field, the configuration by its public property values, and GetHashCode folds the same fields
 * into one number.
 */
using VocomViewModel;
using System;
using System.Linq;
using LorreLor.Data;

namespace VocomDevices
{
    /// <summary>
    /// Flags for one device plus its configuration (name and WLAN settings) and WLAN country code.
    /// </summary>
    public class DeviceConfigurationItem : INotifyPropertyChangedDictionaryImpl, ICloneable, IEquatable<DeviceConfigurationItem>
    {
        /// <summary>
        /// Clear sets Unknown, so Unknown is what an item reads until a type is assigned or copied
        /// in.
        /// </summary>
        public enum VCIConfigurationTypeEnum { Unknown, Base, WLAN }

        public DeviceConfigurationItem()
		{
			// Without Clear the strings would read null and DeviceConfig null, because GetValue
			// returns default(T) for a property never set.
			this.Clear();
		}

        /// <summary>
        /// The serial number is set after Clear because Clear resets it to empty.
        /// </summary>
        public DeviceConfigurationItem(string serialNumberKey)
        {
            this.Clear();
            // This raises PropertyChanged only when the key differs from the empty string Clear
            // just stored.
            this.SerialNumber = serialNumberKey;
        }

        /// <summary>
        /// Clear must run first so that every flag has its start value before the copy.
        /// </summary>
        public DeviceConfigurationItem(DeviceConfigurationItem presentConfiguration)
        {
            this.Clear();
            // Because DeepCopy clears on a null source or an empty serial number, copying such an
            // item gives a cleared item, not a copy of its flags.
            this.DeepCopy(presentConfiguration);
        }
     
        public bool IsValid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string SerialNumber
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        
        public bool CanExecute
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool CanPair
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This starts as PairingType.Pair after Clear, not as the enum's default value.
        /// </summary>
        public PairingType PairingState
        {
            get { return GetValue<PairingType>(); }
            set { SetValue(value); }
        }

        public bool CanReset
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool HasDevice
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool RebootRequired
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public VCIConfigurationTypeEnum ConfigurationType
        {
            get { return GetValue<VCIConfigurationTypeEnum>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The configuration as the gate reads and writes it; Clear starts it as an empty
        /// DeviceConfig1.
        /// </summary>
        public DeviceConfig DeviceConfig
        {
            get { return GetValue<DeviceConfig>(); }
            set { SetValue(value); }
        }

        public string WLANCountryCode
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool DeviceHasWlan
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool DeviceHasUsb
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsSupportingOnlyWpa2
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

		public object Clone()
        {
            // For example, an item with an empty SerialNumber and CanPair true clones to an item
            // with CanPair false, since the copy constructor's DeepCopy clears it.
            return new DeviceConfigurationItem(this);
        }

        /// <summary>
        /// A null source or one without a serial number clears this item, so no partial copy is
        /// made. Each assigned field raises its own PropertyChanged.
        /// </summary>
        public void DeepCopy(DeviceConfigurationItem from)
        {
            if (from == null)
            {
                Clear();
                return;
            }
            if (string.IsNullOrEmpty(from.SerialNumber))
            { 
                Clear();
                return;
            }

            // Fields are copied in the same order Clear sets them. A source whose DeviceConfig is
            // null gives a copy whose DeviceConfig is also null, unlike after Clear.
            IsValid = from.IsValid;
            SerialNumber = from.SerialNumber;
			HasDevice = from.HasDevice;
			CanExecute = from.CanExecute;
            CanPair = from.CanPair;
            PairingState = from.PairingState;
            CanReset = from.CanReset;
            RebootRequired = from.RebootRequired;
            ConfigurationType = from.ConfigurationType;
            // Copies the configuration instead of sharing the source's, so the two items stay
            // independent.
            DeviceConfig = (DeviceConfig)from.DeviceConfig?.Clone();
            WLANCountryCode = from.WLANCountryCode;
            DeviceHasWlan = from.DeviceHasWlan;
            DeviceHasUsb = from.DeviceHasUsb;
            IsSupportingOnlyWpa2 = from.IsSupportingOnlyWpa2;
        }

        public void Clear()
        {
            IsValid = false;
            SerialNumber = string.Empty;
			HasDevice = false;
			CanExecute = false;
            CanPair = false;
            PairingState = PairingType.Pair;
            CanReset = false;
            RebootRequired = false;
            ConfigurationType = VCIConfigurationTypeEnum.Unknown;
            // A fresh DeviceConfig1 means a cleared item never has a null configuration.
            DeviceConfig = new DeviceConfig1();
            WLANCountryCode = string.Empty;
            DeviceHasWlan = false;
            DeviceHasUsb = false;
            IsSupportingOnlyWpa2 = false;
        }

        public bool Equals(DeviceConfigurationItem other)
        {
            // The compound &= runs every comparison even after one fails, so each property getter
            // is read for both items.
            bool result = true;

            if (other == null)
            {
                return false;
            }

            // No operator == is defined in this class, so this tests reference identity.
            if (this == other)
            {
                return true;
            }

            // object.Equals compares the values, and the strings compare by content; two null
            // strings count as equal.
            result &= object.Equals(IsValid, other.IsValid);
            result &= object.Equals(SerialNumber, other.SerialNumber);
            result &= object.Equals(HasDevice, other.HasDevice);
            result &= object.Equals(CanExecute, other.CanExecute);
            result &= object.Equals(CanPair, other.CanPair);
            result &= object.Equals(PairingState, other.PairingState);
            result &= object.Equals(CanReset, other.CanReset);
            result &= object.Equals(RebootRequired, other.RebootRequired);
            result &= object.Equals(ConfigurationType, other.ConfigurationType);
            result &= object.Equals(WLANCountryCode, other.WLANCountryCode);
            result &= object.Equals(DeviceHasWlan, other.DeviceHasWlan);
            result &= object.Equals(DeviceHasUsb, other.DeviceHasUsb);
            result &= object.Equals(IsSupportingOnlyWpa2, other.IsSupportingOnlyWpa2);
            // The configuration is compared by value, property by property, and only configurations
            // of the same type are equal.
            result &= ConfigEquals(DeviceConfig, other.DeviceConfig);
            return result;
        }

        /// <summary>
        /// Both null gives true; exactly one null gives false. Different runtime types give false,
        /// as ReferenceEquals cannot match objects of two types. Same-typed configurations are
        /// compared by reading each public property through reflection and comparing the values
        /// with object.Equals.
        /// </summary>
        private static bool ConfigEquals(DeviceConfig a, DeviceConfig b)
        {
            if (a == null || b == null || a.GetType() != b.GetType())
            {
                return ReferenceEquals(a, b);
            }
            return a.GetType().GetProperties().All(property => object.Equals(property.GetValue(a), property.GetValue(b)));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            // Any object that is not a DeviceConfigurationItem becomes null here, and Equals then
            // returns false.
            return this.Equals(obj as DeviceConfigurationItem);
        }

        /// <summary>
        /// Folds in the same fields as Equals, in the same order, with the unchecked 397 multiply;
        /// of the configuration only its device name. The hash changes whenever a property changes.
        /// </summary>
        public override int GetHashCode()
        {
            // Overflow in the multiplications wraps instead of throwing.
            unchecked
            {
                var result = IsValid.GetHashCode();
                result = (result * 397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
                result = (result * 397) ^ HasDevice.GetHashCode();
                result = (result * 397) ^ CanExecute.GetHashCode();
                result = (result * 397) ^ CanPair.GetHashCode();
                result = (result * 397) ^ PairingState.GetHashCode();
                result = (result * 397) ^ CanReset.GetHashCode();
                result = (result * 397) ^ RebootRequired.GetHashCode();
                result = (result * 397) ^ ConfigurationType.GetHashCode();
                result = (result * 397) ^ (WLANCountryCode != null ? WLANCountryCode.GetHashCode() : 0);
                result = (result * 397) ^ DeviceHasWlan.GetHashCode();
                result = (result * 397) ^ DeviceHasUsb.GetHashCode();
                result = (result * 397) ^ IsSupportingOnlyWpa2.GetHashCode();
                // A null configuration and a configuration with a null DeviceName both add 0.
                result = (result * 397) ^ (DeviceConfig != null ? DeviceConfig.DeviceName?.GetHashCode() ?? 0 : 0);
                return result;
            }
        }
    }
}
