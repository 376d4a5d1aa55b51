/*
 * Base for WLAN configuration view models. It finds every property value that raises
 * PropertyChanged, subscribes once to each, and re-raises their changes on this object as
 * "propertyName.innerName". Suspended silences that forwarding during bulk updates and, when
 * turned off, raises a single "." notification instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    public abstract class WlanConfigurationBaseViewModel : VocomViewModel.INotifyPropertyChangedImpl
    {
        public abstract bool IsValid { get; }

        private bool suspended;

        public bool IsSupportingOnlyWpa2 { get; }

        protected bool Suspended
        {
            get { return this.suspended; }
            set
            {
                if (this.suspended != value)
                {
                    this.suspended = value;
                    if (!value)
                    {
                        this.NotifyPropertyChanged(".");
                    }
                }
            }
        }

        public abstract void Validate();

        public abstract void ReadFromConfiguration(VocomDevices.DeviceConfigurationItem deviceWlanConfiguration);
        public abstract void WriteToConfiguration(VocomDevices.DeviceConfigurationItem deviceWlanConfiguration);

        /// <summary>
        /// Maps each observed source object to the name of the property that exposed it, which is
        /// used to build forwarded names.
        /// </summary>
        private readonly Dictionary<object, string> observedProperties = new Dictionary<object, string>();

        protected WlanConfigurationBaseViewModel(bool isSupportingOnlyWpa2) : base(true, false)
        {
            this.IsSupportingOnlyWpa2 = isSupportingOnlyWpa2;
            ObserveProperties();
        }

        /// <summary>
        /// Runs from the base constructor and again from derived constructors. The ContainsKey
        /// check keeps an already registered source from being subscribed twice.
        /// </summary>
        protected void ObserveProperties()
        {
            foreach (var info in GetType().GetRuntimeProperties())
            {
                if (info.GetValue(this) is INotifyPropertyChanged source)
                {
                    if (!this.observedProperties.ContainsKey(source))
                    {
                        this.observedProperties.Add(source, info.Name);
                        source.PropertyChanged += ObservedPropertyChanged;
                    }
                }
            }
        }

        private void ObservedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Suspended) { return; }

            // A change to SSID's Value, for example, is re-raised as "SSID.Value".
            NotifyPropertyChanged(this.observedProperties[sender] + "." + e.PropertyName);
        }

        /// <summary>
        /// Every listed element gets the same validator delegate.
        /// </summary>
        protected static void SetValidator(Action validator, params ValidateableElement[] items)
        {
            foreach (var item in items)
            {
                item.Validator = validator;
            }
        }
    }
}
