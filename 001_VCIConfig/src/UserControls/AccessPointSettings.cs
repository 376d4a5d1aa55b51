/*
 * Binding objects for the access point settings page. AccessPointSettings builds two titled
 * sections and one instance each of the network settings, IP settings and validation flags, and
 * exposes them through public setters. The network settings are plain auto-properties with
 * defaults, so a change is only announced when NotifyChangedState is called. The validation flags
 * are kept in the dictionary-backed store of their base class, and a single computed property
 * combines them.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using ViewModel = VCIConfig.ViewModel;
using VCIConfig.LangResources;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Network settings of AP mode
    /// </summary>
    public class __AccessPointNetworkSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// View password
        /// </summary>
        public bool ViewPassword { get; set; }
        /// <summary>
        /// Password changed
        /// </summary>
        public bool PasswordChanged { get; set; }
        /// <summary>
        /// Selected encryption
        /// </summary>
        public int SelectedEncryptionEnum { get; set; } = 1;
        /// <summary>
        /// Selected channel
        /// </summary>
        public int SelectedChannelEnum { get; set; } = 11;
        /// <summary>
        /// Notify changed
        /// </summary>
        public void NotifyChangedState()
        {
            // ViewPassword is an auto-property, so setting it raises nothing by itself; a caller
            // toggles it and then calls this method so bindings re-read it. The other three
            // properties are never announced here.
            NotifyPropertyChanged(nameof(ViewPassword));
        }
    }
    /// <summary>
    /// IP settings of AP mode
    /// </summary>
    public class __AccessPointIPSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Notify changed
        /// </summary>
        public void NotifyChangedState()
        { }
    }
    /// <summary>
    /// One flag per checked field of the access point form, each read and written through the base
    /// class's GetValue/SetValue store rather than a backing field.
    /// </summary>
    public class __InputValidationAP : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// Same value as __InputValidation.DummyPassword; each class keeps its own copy.
        /// </summary>
        public const String DummyPassword = "     ";

        public bool SsidInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool PskPasswordInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv4AddressInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv4SubnetMaskInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv4MinAddressInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv4MaxAddressInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv4MinOrMaxAddressInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool NumberClientsInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Computed on every read from all eight flags and never stored; one true flag is enough,
        /// e.g. only NumberClientsInvalid set still yields true.
        /// </summary>
        public bool AnyInvalid
        {
            get
            {
                return SsidInvalid
                    || PskPasswordInvalid
                    || IPv4AddressInvalid
                    || IPv4SubnetMaskInvalid
                    || IPv4MinAddressInvalid
                    || IPv4MaxAddressInvalid
                    || IPv4MinOrMaxAddressInvalid
                    || NumberClientsInvalid;
            }
        }
    }
    /// <summary>
    /// AccessPointSettings
    /// </summary>
    public class AccessPointSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// NetworkSettings section
        /// </summary>
        public ViewSettingsSection NetworkSettingsSection
        { get; set; }
        /// <summary>
        /// IP settings section
        /// </summary>
        public ViewSettingsSection IPSettingsSection
        { get; set; }
        /// <summary>
        /// IP settings
        /// </summary>
        public __AccessPointIPSettings IPSettings
        { get; set; }
        /// <summary>
        /// Network settings
        /// </summary>
        public __AccessPointNetworkSettings NetworkSettings
        { get; set; }
        /// <summary>
        /// Input validation
        /// </summary>
        public __InputValidationAP Validation
        { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public AccessPointSettings()
        {
            // Section titles are read from the localized resources once, when the object is built.
            NetworkSettingsSection = new ViewSettingsSection { Description = Resources.NetworkSettings };
            IPSettingsSection = new ViewSettingsSection { Description = Resources.IPSettings };
            NetworkSettings = new __AccessPointNetworkSettings();
            IPSettings = new __AccessPointIPSettings();
            // All five members are created here, so none is null after construction unless a
            // caller replaces it through the public setters.
            Validation = new __InputValidationAP();
        }
        /// <summary>
        /// NotifyChangedState
        /// </summary>
        public void NotifyChangedState()
        { }
    }
}
