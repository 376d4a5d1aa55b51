using Generics.Utils;
using System;
using System.ComponentModel;
using System.Linq;

namespace VCIConfig
{
    /// <summary>
    /// Flags for one device plus nested base and WLAN configuration. Changes inside the nested
    /// items are raised again here with a prefixed property name.
    /// </summary>
    public class DeviceConfigurationItem : INotifyPropertyChangedDictionaryImpl, ICloneable, IEquatable<DeviceConfigurationItem>
    {
        public enum VCIConfigurationTypeEnum { Unknown, Base, WLAN }

        public DeviceConfigurationItem()
		{
			this.Clear();
		}

        /// <summary>
        /// The serial number is set after Clear because Clear resets it to empty.
        /// </summary>
        public DeviceConfigurationItem(string serialNumberKey)
        {
            this.Clear();
            this.SerialNumber = serialNumberKey;
        }

        /// <summary>
        /// Clear must run first because it creates the nested items. Without it DeepCopy would call
        /// DeepCopy on a null BaseConfiguration.
        /// </summary>
        public DeviceConfigurationItem(DeviceConfigurationItem presentConfiguration)
        {
            this.Clear();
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

        public Device.PairingTypeEnum PairingState
        {
            get { return GetValue<Device.PairingTypeEnum>(); }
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
        /// The nested items are created once in Clear and then only copied into, so their
        /// PropertyChanged subscriptions stay attached.
        /// </summary>
        public BaseConfigurationItem BaseConfiguration
        {
            get { return GetValue<BaseConfigurationItem>(); }
            private set { SetValue(value); }
        }

        public WlanConfigurationItem WlanConfiguration
        {
            get { return GetValue<WlanConfigurationItem>(); }
            private set { SetValue(value); }
        }

		public object Clone()
        {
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

            IsValid = from.IsValid;
            SerialNumber = from.SerialNumber;
			HasDevice = from.HasDevice;
			CanExecute = from.CanExecute;
            CanPair = from.CanPair;
            PairingState = from.PairingState;
            CanReset = from.CanReset;
            RebootRequired = from.RebootRequired;
            ConfigurationType = from.ConfigurationType;
            // Copies into the existing nested instances instead of sharing the source's, so the
            // two items stay independent.
            BaseConfiguration.DeepCopy(from.BaseConfiguration);
            WlanConfiguration.DeepCopy(from.WlanConfiguration);
        }

        public void Clear()
        {
            IsValid = false;
            SerialNumber = string.Empty;
			HasDevice = false;
			CanExecute = false;
            CanPair = false;
            PairingState = Device.PairingTypeEnum.Pair;
            CanReset = false;
            RebootRequired = false;
            ConfigurationType = VCIConfigurationTypeEnum.Unknown;
            // Nested items are created and subscribed only on the first Clear. Later calls reset
            // them in place, so a handler is never attached twice.
            if (BaseConfiguration == null)
            {
                BaseConfiguration = new BaseConfigurationItem();
                BaseConfiguration.PropertyChanged += BaseConfigurationItem_PropertyChanged;
            }
            else
            {
                BaseConfiguration.Clear();
            }
            if (WlanConfiguration == null)
            {
                WlanConfiguration = new WlanConfigurationItem();
                WlanConfiguration.PropertyChanged += WlanConfigurationItem_PropertyChanged;
            }
            else
            {
                WlanConfiguration.Clear();
            }
        }


        /// <summary>
        /// Example: a change of Name in the nested item is raised here as "BaseConfiguration.Name".
        /// </summary>
        private void BaseConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs("BaseConfiguration." + e?.PropertyName));
        }

        private void WlanConfigurationItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs("WlanConfiguration." + e?.PropertyName));
        }

        public bool Equals(DeviceConfigurationItem other)
        {
            bool result = true;

            if (other == null)
            {
                return false;
            }

            if (this == other)
            {
                return true;
            }

            result &= object.Equals(IsValid, other.IsValid);
            result &= object.Equals(SerialNumber, other.SerialNumber);
            result &= object.Equals(HasDevice, other.HasDevice);
            result &= object.Equals(CanExecute, other.CanExecute);
            result &= object.Equals(CanPair, other.CanPair);
            result &= object.Equals(PairingState, other.PairingState);
            result &= object.Equals(CanReset, other.CanReset);
            result &= object.Equals(RebootRequired, other.RebootRequired);
            result &= object.Equals(ConfigurationType, other.ConfigurationType);
            // Nested items are compared through their own Equals, so by value.
            result &= object.Equals(BaseConfiguration, other.BaseConfiguration);
            result &= object.Equals(WlanConfiguration, other.WlanConfiguration);
            return result;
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
            return this.Equals(obj as DeviceConfigurationItem);
        }

        /// <summary>
        /// Folds in the same fields as Equals, in the same order, with the unchecked 397 multiply.
        /// The hash changes whenever a property changes.
        /// </summary>
        public override int GetHashCode()
        {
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
                result = (result * 397) ^ (BaseConfiguration != null ? BaseConfiguration.GetHashCode() : 0);
                result = (result * 397) ^ (WlanConfiguration != null ? WlanConfiguration.GetHashCode() : 0);
                return result;
            }
        }
    }
}
