/*
 * Binding objects for the infrastructure settings page. __FrequencyItem forms a tree of selectable
 * frequency bands. The IP and network settings keep every value in the dictionary-backed store of
 * their base class through GetValue and SetValue. The network settings keep the derived
 * InstallTlsCertificate in step: the setters of SelectedSecurityEnum and InstallCertificate each
 * recompute it after storing their own value. __InputValidation holds one error flag per checked
 * input and combines them in AnyInvalid. InfrastructureSettings builds four titled sections and
 * one instance each of these objects, plus the certificate information.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using System.Collections.ObjectModel;
using ViewModel = VCIConfig.ViewModel;
using VCIConfig.LangResources;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Frequency band item
    /// </summary>
    public class __FrequencyItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public __FrequencyItem()
        {
            // Children starts empty, so a leaf needs no setup, and a band adds sub-bands here,
            // which lets the items nest to any depth.
            Children = new ObservableCollection<__FrequencyItem>();
        }
        /// <summary>
        /// Name
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        public String Value { get; set; }
        /// <summary>
        /// Checked
        /// </summary>
        public Boolean Checked { get; set; }
        /// <summary>
        /// Children
        /// </summary>
        public ObservableCollection<__FrequencyItem> Children { get; set; }
    }
    /// <summary>
    /// IP settings of infrastructure mode
    /// </summary>
    public class __InfrastructureIPSettings : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// IsIPv4Enable
        /// </summary>
        public bool IsIPv4AddressEnable
        {
            // Every property of this class reads and writes the base class's store rather than a
            // backing field.
            get { return GetValue<bool>(); } set { SetValue(value); }
        }
        /// <summary>
        /// IsIPv6Enable
        /// </summary>
        public bool IsIPv6AddressEnable
        {
            get { return GetValue<bool>(); } set { SetValue(value); }
        }
        /// <summary>
        /// Selected IPv4Mode enum
        /// </summary>
        public Int32 SelectedIPv4ModeEnum
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Selected IPv6Mode enum
        /// </summary>
        public Int32 SelectedIPv6ModeEnum
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// IsNameServerEnable
        /// </summary>
        public bool IsNameServerEnable
        {
            get { return GetValue<bool>(); } set { SetValue(value); }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public __InfrastructureIPSettings()
        {
            // The constructor writes every property, so each one has a value in the store from the
            // start: both address kinds and the name server are off, and both mode indexes are 1.
            IsIPv4AddressEnable = false;
            IsIPv6AddressEnable = false;
            SelectedIPv4ModeEnum = 1;
            SelectedIPv6ModeEnum = 1;
            IsNameServerEnable = false;
        }
    }
    /// <summary>
    /// Network settings of infrastructure mode
    /// </summary>
    public class __InfrastructureNetworkSettings : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// View password
        /// </summary>
        public bool ViewPassword
        { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// PSKChanged
        /// </summary>
        public bool PSKChanged
        { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// UserPasswordChanged
        /// </summary>
        public bool UserPasswordChanged
        { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// View Certificate password
        /// </summary>
        public bool ViewCertificatePassword
        { get { return GetValue<bool>(); } set { SetValue(value); } }
        /// <summary>
        /// Selected Security enum
        /// </summary>
        public Int32 SelectedSecurityEnum
        {
            get { return GetValue<Int32>(); }
            set
            {
                // The value is stored first and the derived flag recomputed second, because
                // UpdateInstallTlsCertificate reads this property back.
                SetValue(value);
                UpdateInstallTlsCertificate();
            }
        }
        /// <summary>
        /// Selected Encryption enum
        /// </summary>
        public Int32 SelectedEncryptionEnum
        {
            get { return GetValue<Int32>(); }
            set
            {
                // Unlike security, the encryption index has no effect on InstallTlsCertificate.
                SetValue(value);
            }
        }
        /// <summary>
        /// Install own certificate
        /// </summary>
        public bool InstallCertificate
        {
            get { return GetValue<bool>(); }
            set
            {
                // Same order as in SelectedSecurityEnum: store first, then recompute, since the
                // update reads this property.
                SetValue(value);
                UpdateInstallTlsCertificate();
            }
        }
        /// <summary>
        /// Install TLS certificate
        /// </summary>
        public bool InstallTlsCertificate
        {
            get { return GetValue<bool>(); }
            // The private setter means InstallTlsCertificate changes only through
            // UpdateInstallTlsCertificate, never directly from outside.
            private set { SetValue(value); }
        }
        /// <summary>
        /// IsCertificateValid
        /// </summary>
        public bool IsCertificateValid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// IsFactoryWirelessModeEnable
        /// </summary>
        public bool IsFactoryWirelessModeEnable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Unlike the other properties here, this one is not set in the constructor.
        /// </summary>
        public double ColumnWidth
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public __InfrastructureNetworkSettings()
        {
            ViewPassword = false;
            PSKChanged = false;
            UserPasswordChanged = false;
            ViewCertificatePassword = false;
            SelectedSecurityEnum = 0;  // must match index in front-end
            SelectedEncryptionEnum = 1;
            // The constructor's own setters for SelectedSecurityEnum and InstallCertificate each
            // run UpdateInstallTlsCertificate, so InstallTlsCertificate is false after
            // construction (security 0, certificate off).
            InstallCertificate = false;
            IsCertificateValid = false;
            IsFactoryWirelessModeEnable = false;
        }

        private void UpdateInstallTlsCertificate()
        {
            // True only when both conditions hold. For example, security index 2 with
            // InstallCertificate false gives false, and then turning InstallCertificate on gives
            // true.
            InstallTlsCertificate =
                InstallCertificate &&
                SelectedSecurityEnum == 2;
        }
    }
    /// <summary>
    /// One flag per checked input of the infrastructure form, each kept in the base class's store.
    /// </summary>
    public class __InputValidation : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// Same value as __InputValidationAP.DummyPassword; each class keeps its own copy.
        /// </summary>
        public const String DummyPassword = "     ";

        public bool SsidInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool HostIdentifierInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool DnsInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool DnsInvalidByStaticAddress
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool DnsInvalidByHostIdentifier
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool AuthUserInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool AuthPasswordInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool PskPasswordInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool PskOrAuthPasswordInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool CertificatePasswordInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool CertificatePresentInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool CertificateFileInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool RoamingThresholdInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool FrequencyBandInvalid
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
        public bool IPv4GatewayInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv6AddressInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IPv6PrefixInvalid
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Computed on every read from all nineteen flags and never stored; any single true flag
        /// makes it true, e.g. only IPv6PrefixInvalid set.
        /// </summary>
        public bool AnyInvalid
        {
            get
            {
                return SsidInvalid
                    || HostIdentifierInvalid
                    || DnsInvalid
                    || DnsInvalidByStaticAddress
                    || DnsInvalidByHostIdentifier
                    || AuthUserInvalid
                    || AuthPasswordInvalid
                    || PskPasswordInvalid
                    || PskOrAuthPasswordInvalid
                    || CertificatePasswordInvalid
                    || CertificatePresentInvalid
                    || CertificateFileInvalid
                    || RoamingThresholdInvalid
                    || FrequencyBandInvalid
                    || IPv4AddressInvalid
                    || IPv4SubnetMaskInvalid
                    || IPv4GatewayInvalid
                    || IPv6AddressInvalid
                    || IPv6PrefixInvalid;
            }
        }
    }
    /// <summary>
    /// InfrastructureSettings
    /// </summary>
    public class InfrastructureSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// NetworkSettings section
        /// </summary>
        public ViewSettingsSection NetworkSettingsSection
        { get; set; }
        /// <summary>
        /// EAP certificate section
        /// </summary>
        public ViewSettingsSection NetworkEAPCertificateSection
        { get; set; }
        /// <summary>
        /// Advanced network settings section
        /// </summary>
        public ViewSettingsSection NetworkAdvancedSettingsSection
        { get; set; }
        /// <summary>
        /// Network settings
        /// </summary>
        public __InfrastructureNetworkSettings NetworkSettings
        { get; set; }
        /// <summary>
        /// IP settings section
        /// </summary>
        public ViewSettingsSection IPSettingsSection
        { get; set; }
        /// <summary>
        /// Ip settings
        /// </summary>
        public __InfrastructureIPSettings IPSettings
        { get; set; }
        /// <summary>
        /// Certificate informations
        /// </summary>
        public ViewModel.CertificateInfoViewModel CertificateInfo
        { get; set; }
        /// <summary>
        /// Input validation
        /// </summary>
        public __InputValidation Validation
        { get; set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public InfrastructureSettings()
        {
            // All four section titles are read from the localized resources once, when the object
            // is built.
            NetworkSettingsSection = new ViewSettingsSection { Description = Resources.NetworkSettings };
            NetworkEAPCertificateSection = new ViewSettingsSection { Description = Resources.Certificate };
            NetworkAdvancedSettingsSection = new ViewSettingsSection { Description = Resources.NetworkAdvancedSettings };
            IPSettingsSection = new ViewSettingsSection { Description = Resources.IPSettings };
            IPSettings = new __InfrastructureIPSettings();
            NetworkSettings = new __InfrastructureNetworkSettings();
            CertificateInfo = new ViewModel.CertificateInfoViewModel();
            // Every member is created here, so none is null after construction unless a caller
            // replaces it through the public setters.
            Validation = new __InputValidation();
        }
    }
}
