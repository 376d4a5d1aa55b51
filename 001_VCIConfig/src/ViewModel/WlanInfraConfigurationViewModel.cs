/*
 * Holds the editable fields of a WLAN infrastructure configuration for one device.
 * ReadFromConfiguration copies a DeviceConfigurationItem into visual elements, the validators
 * judge those elements, and WriteToConfiguration copies them back. Each validator returns at once
 * while Suspended is true, so the constructor and ReadFromConfiguration set it, fill the fields,
 * clear it and then call Validate once. Validation also drives visibility: the authentication type
 * shows or hides the user name, password, PSK and certificate settings, and the IPv4 and IPv6
 * modes show or hide the address fields. IsValid combines every element's flag with a certificate
 * check for the EAP types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using BRIVEFEN.Network;
using Generics.Utils;
using VocomDevices;
using LorreLor;
using LorreLor.Data;
using LorreLor.Settings;
using VCIConfig.LangResources;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    public class WlanInfraConfigurationViewModel : WlanConfigurationBaseViewModel
    {
        /// <summary>
        /// Built once by the static constructor and shared by every instance as the CountryCode
        /// choices; its first entry is the initial selection.
        /// </summary>
        private static readonly IEnumerable<ComboItem<string>> wifiCountryCodeList;
        /// <summary>
        /// These ranges come from Vocom2Limits and are used by ValidateAuthPassword, ValidatePsk
        /// and ValidateRoamingThreshold; each getter reads the static value again on every call.
        /// </summary>
        private Vocom2Limits.Range WlanInfraUserPasswordLimits => Vocom2Limits.WlanInfraUserPassword;
        private Vocom2Limits.Range WlanInfraPSKLimits => Vocom2Limits.WlanInfraPSK;
        private Vocom2Limits.Range WlanInfraRoamingThresholdLimits => Vocom2Limits.WlanInfraRoamingThreshold;

        /// <summary>
        /// WriteToConfiguration falls back to this when RoamingThreshold text is not a byte; for
        /// example "300", "-1" or "" all write 20.
        /// </summary>
        private byte DefaultWlanInfraRoamingThreshold => 20; // default value

        /// <summary>
        /// The flags are only as current as the last validator run. Validators force fields hidden
        /// by the current modes to valid (PSK under EAP, IPv4Address under DHCP, HostIdentifier
        /// with factory wireless off), so those fields do not make this false.
        /// </summary>
        public override bool IsValid => !(IsClientCertificateMissing || IsCaCertificateMissing) &&
               FactoryWirelessMode.IsValid &&
                HostIdentifier.IsValid &&
                CountryCode.IsValid &&
                SSID.IsValid &&
                UserName.IsValid && 
                PSK.IsValid && 
                AuthPassword.IsValid &&
                Authentication.IsValid &&
                Encryption.IsValid &&
                FrequencyBand24GHz.IsValid &&
                FrequencyBand5GHz.IsValid &&
                IPv4Mode.IsValid &&
                IPv4Address.IsValid &&
                IPv4SubnetMask.IsValid &&
                IPv4Gateway.IsValid &&
                DnsServerIP.IsValid &&
                IPv6Mode.IsValid &&
                IPv6Address.IsValid &&
                IPv6PrefixLength.IsValid &&
                RoamingThreshold.IsValid;

        public CertificateInfoViewModel CertificateInfo { get; }
        public VisualState Settings { get; }
        public VisualState NetworkSettings { get; }
        public VisualState CertificateSettings { get; }
        public VisualState AdvancedSettings { get; }
        public VisualState IPSettings { get; }
        public VisualElement<bool> FactoryWirelessMode { get; }
        public VisualElement<string> HostIdentifier { get; }
        public ComboItemList<NetworkData> SSIDList { get; }
        public ComboItemList<string> CountryCode { get; }
        public VisualElement<string> SSID { get; }
        public VisualElement<string> UserName { get; }
        public VisualElement<string> PSK { get; }
        public VisualElement<string> AuthPassword { get; }
        public VisualElement<bool> PSKOrAuthPassword { get; }
        public ComboItemList<WlanAuthType> Authentication { get; }
        public ComboItemList<WlanEncryption> Encryption { get; }
        public VisualElement<bool> FrequencyBand24GHz { get; }
        public VisualElement<bool> FrequencyBand5GHz { get; }
        public VisualElement<bool> FrequencyBands { get; }
        public VisualElement<string> DnsServerIP { get; }
        public ComboItemList<IPModeEnum> IPv4Mode { get; }
        public VisualElement<string> IPv4Address { get; }
        public VisualElement<string> IPv4SubnetMask { get; }
        public VisualElement<string> IPv4Gateway { get; }
        public ComboItemList<IPModeEnum> IPv6Mode { get; }
        public VisualElement<string> IPv6Address { get; }
        public VisualElement<string> IPv6PrefixLength { get; }
        public VisualElement<string> RoamingThreshold { get; }

        /// <summary>
        /// EAP-TLS needs a client certificate. A null CertificateInfo or ClientCert counts as
        /// missing, because the null-conditional result is not true.
        /// </summary>
        public bool IsClientCertificateMissing => Authentication.Value == WlanAuthType.EapTls && CertificateInfo?.ClientCert?.IsPresent != true;
        /// <summary>
        /// EAP-PEAP needs the server (CA) certificate, and a null anywhere in the chain counts as
        /// missing in the same way.
        /// </summary>
        public bool IsCaCertificateMissing => Authentication.Value == WlanAuthType.EapPeap && CertificateInfo?.ServerCert?.IsPresent != true;

        /// <summary>
        /// Copies each key/value pair of WiFiCountryCodes.WiFiCountryCodeList into a ComboItem,
        /// keeping the source's enumeration order, so the constructor's First() picks the first
        /// pair.
        /// </summary>
        static WlanInfraConfigurationViewModel()

        {
            List<ComboItem<string>> wifiCountryCodes = new List<ComboItem<string>>();

            foreach (var pair in WiFiCountryCodes.WiFiCountryCodeList)
            {
                wifiCountryCodes.Add(new ComboItem<string>(pair.Key, pair.Value));
            }

            wifiCountryCodeList = wifiCountryCodes;
        }

        /// <summary>
        /// isSupportingOnlyWpa2 goes to the base class and also marks the WPA and WPA/WPA2
        /// encryption items invalid below.
        /// </summary>
        public WlanInfraConfigurationViewModel(bool isSupportingOnlyWpa2) : base(isSupportingOnlyWpa2)
        {
            CertificateInfo = new CertificateInfoViewModel();

            Settings = new VisualState();
            NetworkSettings = new VisualState();
            CertificateSettings = new VisualState();
            AdvancedSettings = new VisualState();
            IPSettings = new VisualState();
            FactoryWirelessMode = new VisualElement<bool>() { IsValid = true };
            HostIdentifier = new VisualElement<string>();
            // SSIDList starts with a null value and gets no items here; it is not part of IsValid.
            SSIDList = new ComboItemList<NetworkData>(null) { IsValid = true };
            CountryCode = new ComboItemList<string>(wifiCountryCodeList.First(), wifiCountryCodeList) { IsValid = true };
            SSID = new VisualElement<string>();
            UserName = new VisualElement<string>();
            PSK = new VisualElement<string>();
            AuthPassword = new VisualElement<string>();
            PSKOrAuthPassword = new VisualElement<bool>() { IsValid = true };
            Authentication = new ComboItemList<WlanAuthType>(WlanAuthType.WpaPsk) { IsValid = true };
            Encryption = new ComboItemList<WlanEncryption>(WlanEncryption.Wpa2);
            FrequencyBand24GHz = new VisualElement<bool>();
            FrequencyBand5GHz = new VisualElement<bool>();
            FrequencyBands = new VisualElement<bool>();
            DnsServerIP = new VisualElement<string>();
            IPv4Mode = new ComboItemList<IPModeEnum>(IPModeEnum.DHCP) { IsValid = true };
            IPv4Address = new VisualElement<string>();
            IPv4SubnetMask = new VisualElement<string>();
            IPv4Gateway = new VisualElement<string>();
            IPv6Mode = new ComboItemList<IPModeEnum>(IPModeEnum.DHCP) { IsValid = true };
            IPv6Address = new VisualElement<string>();
            IPv6PrefixLength = new VisualElement<string>();
            RoamingThreshold = new VisualElement<string>();

            // While suspended, every validator call triggered by adding items or registering
            // validators returns early. The flags are computed once by the Validate call after
            // Suspended is cleared.
            Suspended = true;

            // Appended to both EAP labels, so they read as the resource text followed by the
            // enterprise tag in parentheses, while WPA-PSK keeps its plain label.
            string EnterpriseTag = $" ({Resources.Enterprise})";
            Authentication.Add(WlanAuthType.WpaPsk, Resources.ConfigWlanAuthTypeWpaPsk);
            Authentication.Add(WlanAuthType.EapTls, $"{Resources.ConfigWlanAuthTypeEapTls}{EnterpriseTag}");
            Authentication.Add(WlanAuthType.EapPeap, $"{Resources.ConfigWlanAuthTypeEapPeap}{EnterpriseTag}");

            // Add returns the item, and its IsValid marks whether that choice is allowed.
            // ValidateEncryption rejects a selected item flagged invalid, so with
            // isSupportingOnlyWpa2 only Wpa2 passes.
            Encryption.Add(WlanEncryption.Wpa, Resources.ConfigWlanEncryptionWpa).IsValid = !isSupportingOnlyWpa2;
            Encryption.Add(WlanEncryption.Wpa2, Resources.ConfigWlanEncryptionWpa2).IsValid = true;
            Encryption.Add(WlanEncryption.WpaWpa2, Resources.ConfigWlanEncryptionWpaWpa2).IsValid = !isSupportingOnlyWpa2;

            IPv4Mode.Add(IPModeEnum.DHCP, Resources.ConfigIpModeDHCP);
            IPv4Mode.Add(IPModeEnum.APIPA, Resources.ConfigIpModeAPIPA);
            IPv4Mode.Add(IPModeEnum.IPAddress, Resources.UseIPAddress);
            // IPv6 offers only DHCP or a fixed address; there is no APIPA choice.
            IPv6Mode.Add(IPModeEnum.DHCP, Resources.ConfigIpModeDHCP);
            IPv6Mode.Add(IPModeEnum.IPAddress, Resources.UseIPAddress);

            // Pairs each validator with the elements it judges. Authentication is listed with
            // UserName, AuthPassword and PSK because its checks read all four.
            SetValidator(ValidateSsid, SSID);
            SetValidator(ValidateAuthentication, Authentication, UserName, AuthPassword, PSK);
            SetValidator(ValidateEncryption, Encryption);
            SetValidator(ValidateRoamingThreshold, RoamingThreshold);
            SetValidator(ValidateFrequencyBands, FrequencyBand24GHz, FrequencyBand5GHz);
            // HostIdentifier and FactoryWirelessMode are listed here because the host identifier
            // and DNS rules depend on the IPv4 mode and on factory wireless mode.
            SetValidator(ValidateIPv4SettingsAndUnicast, IPv4Mode, IPv4Address, IPv4SubnetMask, IPv4Gateway, DnsServerIP, HostIdentifier, FactoryWirelessMode);
            SetValidator(ValidateIPv6Settings, IPv6Mode, IPv6Address, IPv6PrefixLength);

            // Subscribed so that turning factory wireless mode on fills an empty host identifier
            // with the local host name.
            FactoryWirelessMode.PropertyChanged += FactoryWirelessModePropertyChanged;

            ObserveProperties();

            Suspended = false;

            Validate();
        }

        /// <summary>
        /// Sets both combos from configuration values. When the device supports only WPA2 and the
        /// value is Wpa2, the encryption combo offers no real choice and is hidden. Any other
        /// value, such as Wpa on such a device, stays visible so its invalid state can be seen.
        /// </summary>
        public void InitEncryptionAndAuthentication(WlanEncryption encryption, WlanAuthType authentication)
        {
            Authentication.Value = authentication;
            Encryption.Value = encryption;

            if (IsSupportingOnlyWpa2 && encryption == WlanEncryption.Wpa2)
            {
                Encryption.Hide(false);
            }
            else
            {
                Encryption.Show();
            }
        }

        /// <summary>
        /// Shows the infrastructure settings of the configuration, the reverse of
        /// WriteToConfiguration: "OFF" or nothing in FactoryWirelessMode means off, any other text
        /// is the host identifier; channels 1-14 tick 2.4 GHz, 36 and up 5 GHz; the IP fields hold
        /// the mode name or the address. Validates once at the end.
        /// </summary>
        public override void ReadFromConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            // Suspending stops the validators and the factory wireless handler from running on
            // half-filled fields. This means an empty host identifier that is read in is not
            // replaced by the local host name.
            Suspended = true;
            DeviceConfig config = deviceWlanConfiguration.DeviceConfig;

            CountryCode.Value = deviceWlanConfiguration.WLANCountryCode;
            // For example, "OFF" or an empty value gives false with an empty host identifier,
            // while "myhost" gives true with "myhost" as the host identifier.
            bool factoryWirelessMode = !String.IsNullOrEmpty(config.FactoryWirelessMode) && config.FactoryWirelessMode != "OFF";
            FactoryWirelessMode.Value = factoryWirelessMode;
            HostIdentifier.Value = factoryWirelessMode ? config.FactoryWirelessMode : string.Empty;
            SSID.Value = config.WlanInfraSSID;
            UserName.Value = config.WlanInfraUserName;
            PSK.Value = config.WlanInfraPSK;
            AuthPassword.Value = config.WlanInfraUserPassword;
            InitEncryptionAndAuthentication(config.WlanInfraEncryption, config.WlanInfraAuthType);

            // A null value becomes "", which splits to one empty entry. Entries that fail to parse
            // become 0, which falls in neither band. For example, "1,6,36" gives [1,6,36] and sets
            // both bands, while null gives [0] and sets neither.
            List<int> channels = (config.WlanInfraAllowedChannels ?? string.Empty).Split(',')
                .Select(channel => int.TryParse(channel.Trim(), out int number) ? number : 0).ToList();
            FrequencyBand24GHz.Value = channels.Any(channel => channel >= 1 && channel <= 14);
            FrequencyBand5GHz.Value = channels.Any(channel => channel >= 36);

            DnsServerIP.Value = config.WlanInfraNameserverIP;
            // The mode and the address are both derived from the single WlanInfraIP string by
            // NetworkUtil; the address comes back through the out parameter.
            IPv4Mode.Value = NetworkUtil.GetIPv4Mode(config.WlanInfraIP, out string ipv4Address);
            IPv4Address.Value = ipv4Address;
            IPv4SubnetMask.Value = config.WlanInfraNetmask;
            IPv4Gateway.Value = config.WlanInfraGateway;
            IPv6Mode.Value = NetworkUtil.GetIPv6Mode(config.WlanInfraIP6, out string ipv6Address);
            IPv6Address.Value = ipv6Address;
            IPv6PrefixLength.Value = config.WlanInfraSubPrefixLength6;
            // The stored byte is shown as text; ValidateRoamingThreshold later checks it against
            // the roaming threshold range.
            RoamingThreshold.Value = config.WlanInfraRoamingThreshold.ToString();

            Suspended = false;
            Validate();
        }

        /// <summary>
        /// Does not check IsValid; callers decide whether to write. Fields that do not apply to the
        /// current modes are left as they already are in config, not cleared.
        /// </summary>
        public override void WriteToConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            DeviceConfig config = deviceWlanConfiguration.DeviceConfig;

            deviceWlanConfiguration.WLANCountryCode = CountryCode.Value;
            // "OFF" is the same marker that ReadFromConfiguration treats as off, so the two
            // methods round-trip.
            config.FactoryWirelessMode = (FactoryWirelessMode.Value) ? HostIdentifier.Value : "OFF";
            config.WlanInfraSSID = SSID.Value;

            // Credentials are written only for the types that use them: the user name for both EAP
            // types, the PSK for WPA-PSK, and the user password only for EAP-PEAP.
            if (Authentication.Value == WlanAuthType.EapPeap || Authentication.Value == WlanAuthType.EapTls)
            {
                config.WlanInfraUserName = UserName.Value;
            }

            if (Authentication.Value == WlanAuthType.WpaPsk)
            {
                config.WlanInfraPSK = PSK.Value;
            }

            if (Authentication.Value == WlanAuthType.EapPeap)
            {
                config.WlanInfraUserPassword = AuthPassword.Value;
            }

            config.WlanInfraAuthType = Authentication.Value;
            config.WlanInfraEncryption = Encryption.Value;

            // Both bands give the 2.4 GHz list followed by the 5 GHz list, and neither gives "".
            // ReadFromConfiguration turns these lists back into the same two band flags.
            config.WlanInfraAllowedChannels = 
                (FrequencyBand24GHz.Value ? ("1,2,3,4,5,6,7,8,9,10,11,12,13" + (FrequencyBand5GHz.Value ? ",36,40,44,48,52,56,60,64,100,104,108,112,116,120,124,128,132,136,140,149,153,157,161,165" : "")) :
                (FrequencyBand5GHz.Value ? "36,40,44,48,52,56,60,64,100,104,108,112,116,120,124,128,132,136,140,149,153,157,161,165" : ""));

            config.WlanInfraNameserverIP = DnsServerIP.Value;
            config.WlanInfraIP = NetworkUtil.SetIPv4Mode(IPv4Mode.Value, IPv4Address.Value);
            // The netmask and gateway are stored only for a fixed address; under DHCP or APIPA the
            // existing config values stay.
            if (IPv4Mode.Value == IPModeEnum.IPAddress)
            {
                config.WlanInfraNetmask = IPv4SubnetMask.Value;
                config.WlanInfraGateway = IPv4Gateway.Value;
            }

            config.WlanInfraIP6 = NetworkUtil.SetIPv6Mode(IPv6Mode.Value, IPv6Address.Value);
            if (IPv6Mode.Value == IPModeEnum.IPAddress)
            {
                config.WlanInfraSubPrefixLength6 = IPv6PrefixLength.Value;
            }

            // byte.TryParse fails on text that is out of the 0-255 range or not numeric, and then
            // the default of 20 is written.
            config.WlanInfraRoamingThreshold = byte.TryParse(RoamingThreshold.Value, out byte result) ? result : DefaultWlanInfraRoamingThreshold;
        }
        /// <summary>
        /// Runs every validator. It must be called after Suspended is cleared, because each
        /// validator returns early while suspended.
        /// </summary>
        public override void Validate()
        {
            ValidateSsid();
            ValidateEncryption();
            ValidateAuthentication();
            ValidateRoamingThreshold();
            ValidateFrequencyBands();
            ValidateIPv4SettingsAndUnicast();
            ValidateIPv6Settings();
        }

        private void ValidateSsid()
        {
            if (Suspended)
            {
                return;
            }

            // Only null or empty text is rejected; an SSID made of spaces passes.
            SSID.IsValid = !String.IsNullOrEmpty(SSID.Value);
        }

        private void ValidateEncryption()
        {
            if (Suspended)
            {
                return;
            }

            // Invalid when nothing is selected or when the selected item was flagged invalid in
            // the constructor.
            Encryption.IsValid = Encryption.SelectedItem != null && Encryption.SelectedItem.IsValid;
        }

        /// <summary>
        /// Runs the three field checks first, then derives the combined password flag, then sets
        /// visibility for the current authentication type.
        /// </summary>
        private void ValidateAuthentication()
        {
            if (Suspended)
            {
                return;
            }

            ValidateAuthUser();
            ValidateAuthPassword();
            ValidatePsk();

            // Whichever of PSK and AuthPassword does not apply was just reset to true, so this
            // reflects only the active one.
            PSKOrAuthPassword.IsValid = (PSK.IsValid && AuthPassword.IsValid);

            // No case covers other values, so any other type leaves visibility unchanged.
            switch (Authentication.Value)
            {
                case WlanAuthType.WpaPsk:
                    PSK.Show();
                    UserName.Hide(false);
                    AuthPassword.Hide(false);
                    PSKOrAuthPassword.Show();
                    CertificateSettings.Hide(false);
                    break;
                
                case WlanAuthType.EapPeap:
                    UserName.Show();
                    AuthPassword.Show();
                    PSKOrAuthPassword.Show();
                    CertificateSettings.Show();
                    PSK.Hide(false);
                    break;

                // EAP-TLS shows only the user name and certificate settings; both password fields
                // are hidden, and the client certificate requirement is enforced through
                // IsClientCertificateMissing.
                case WlanAuthType.EapTls:
                    UserName.Show();
                    CertificateSettings.Show();
                    PSK.Hide(false);
                    AuthPassword.Hide(false);
                    PSKOrAuthPassword.Hide(false);
                    break;
            }
        }

        private void ValidateAuthUser()
        {
            if (Suspended)
            {
                return;
            }

            // A user name is required for both EAP types and ignored for WPA-PSK.
            WlanAuthType currentAuthType = Authentication.Value;
            if (currentAuthType == WlanAuthType.EapPeap || currentAuthType == WlanAuthType.EapTls)
            {
                UserName.IsValid = !String.IsNullOrEmpty(UserName.Value);
            }
            else
            {
                UserName.IsValid = true; // Reset to valid
            }
        }

        private void ValidateAuthPassword()
        {
            if (Suspended)
            {
                return;
            }

            if (Authentication.Value == WlanAuthType.EapPeap)
            { 
                // A value of exactly five spaces passes without the range check; any other value
                // must be in range according to Vocom2Limits.InRange.
                AuthPassword.IsValid = AuthPassword.Value == "     " || Vocom2Limits.InRange(WlanInfraUserPasswordLimits, AuthPassword.Value);
            }
            else
            {
                AuthPassword.IsValid = true; // Reset to valid
            }
        }

        private void ValidatePsk()
        {
            if (Suspended)
            {
                return;
            }

            if (Authentication.Value == WlanAuthType.WpaPsk)
            {
                // The same rule applies to the PSK: exactly five spaces passes, and otherwise the
                // PSK range decides.
                PSK.IsValid = PSK.Value == "     " || Vocom2Limits.InRange(WlanInfraPSKLimits, PSK.Value);
            }
            else
            {
                PSK.IsValid = true; // Reset to valid
            }
        }

        private void ValidateRoamingThreshold()
        {
            if (Suspended)
            {
                return;
            }

            // Text that is not an integer is invalid; an integer such as 20 passes only if it lies
            // within WlanInfraRoamingThresholdLimits.
            RoamingThreshold.IsValid = int.TryParse(RoamingThreshold.Value, out int rt) && Vocom2Limits.InRange(WlanInfraRoamingThresholdLimits, rt);
        }
        
        private void ValidateFrequencyBands()
        {
            if (Suspended)
            {
                return;
            }

            // At least one band must be ticked. All three flags share the result, so both
            // checkboxes are marked when neither is ticked.
            bool validFrequencyBand = FrequencyBand24GHz.Value || FrequencyBand5GHz.Value;
            FrequencyBands.IsValid = validFrequencyBand;
            FrequencyBand24GHz.IsValid = validFrequencyBand;
            FrequencyBand5GHz.IsValid = validFrequencyBand;
        }

        private void SetDefaultHostIdentifierIfMissing()
        {
            // The default applies only with factory wireless on, IPv4 not in APIPA, and an empty
            // host identifier. In APIPA mode the validator accepts only an IPv4 address, so a host
            // name would fail there.
            if (FactoryWirelessMode.Value && IPv4Mode.Value != IPModeEnum.APIPA && String.IsNullOrEmpty(HostIdentifier.Value))
            {
                HostIdentifier.Value = GetLocalHostName();
            }
        }

        private void FactoryWirelessModePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores other property changes and any change made while suspended.
            if (e.PropertyName != nameof(FactoryWirelessMode.Value) || Suspended )
            {
                return;
            }

            SetDefaultHostIdentifierIfMissing();
        }

        /// <summary>
        /// Resolves "localhost" through DNS. If the lookup throws or returns an empty name, it logs
        /// at debug level and uses Environment.MachineName instead.
        /// </summary>
        private static string GetLocalHostName()
        {
            try
            {
                string hostName = System.Net.Dns.GetHostEntry("localhost").HostName;
                if (!String.IsNullOrEmpty(hostName))
                {
                    return hostName;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Get local host name failed: " + ex.Message, nameof(GetLocalHostName));
            }

            return Environment.MachineName;
        }

        /// <summary>
        /// Address, mask, gateway and DNS are checked only in IPAddress mode; otherwise they keep
        /// their initial true. Host identifier checks apply whenever factory wireless mode is on.
        /// Visibility is set at the end from the same two conditions.
        /// </summary>
        private void ValidateIPv4SettingsAndUnicast()
        {
            if (Suspended)
            {
                return;
            }

            bool factoryWirelessEnabled = FactoryWirelessMode.Value;
            bool useIPAddress = IPv4Mode.Value == IPModeEnum.IPAddress;
            bool isApipaMode = IPv4Mode.Value == IPModeEnum.APIPA;
            bool validIPAddress = true;
            bool validSubnetMask = true;
            bool validGatewayIPAddress = true;
            bool dnsServerIpEmpty = false;
            bool validDNSIPAddress = true;
            bool validHostID = true;

            // The checks run in order: parse all three, check the mask shape, then check the
            // address and gateway against the mask, and finally check the gateway relative to the
            // address. Each later step runs only when its inputs passed.
            if (useIPAddress)
            {
                IPAddress newIPAddress = NetworkUtil.TryParseIpv4Address(IPv4Address.Value);
                IPAddress newNetMask = NetworkUtil.TryParseIpv4Address(IPv4SubnetMask.Value);
                IPAddress newGatewayIPAddress = NetworkUtil.TryParseIpv4Address(IPv4Gateway.Value);
                validIPAddress = newIPAddress != null;
                validSubnetMask = newNetMask != null;
                validGatewayIPAddress = newGatewayIPAddress != null;

                if (validSubnetMask)
                {
                    validSubnetMask = NetworkUtil.IsValidIpv4SubnetMask(newNetMask);
                }

                if (validIPAddress & validSubnetMask)
                {
                    validIPAddress = NetworkUtil.IsValidIpv4Address(newIPAddress, newNetMask);
                }

                if (validGatewayIPAddress & validSubnetMask)
                {
                    validGatewayIPAddress = NetworkUtil.IsValidIpv4Address(newGatewayIPAddress, newNetMask);
                }

                if (validIPAddress & validGatewayIPAddress & validSubnetMask)
                {
                    validGatewayIPAddress = NetworkUtil.IsValidIpv4GatewayAddress(newIPAddress, newNetMask, newGatewayIPAddress);
                }

                // An empty gateway overrides the earlier result: it is allowed, except when
                // factory wireless mode is on.
                if (String.IsNullOrEmpty(IPv4Gateway.Value))
                {
                    validGatewayIPAddress = !factoryWirelessEnabled;
                }

                // The DNS server is optional, but when given it must be an IPv4 address.
                dnsServerIpEmpty = String.IsNullOrEmpty(DnsServerIP.Value);
                validDNSIPAddress = dnsServerIpEmpty || NetworkUtil.IsIpv4Address(DnsServerIP.Value);
            }

            if (factoryWirelessEnabled)
            {
                // In APIPA mode only an IPv4 literal is accepted; in other modes a host name is
                // also accepted. For example, "myhost" passes under DHCP but fails under APIPA.
                validHostID = isApipaMode ? NetworkUtil.IsIpv4Address(HostIdentifier.Value) : 
                                            NetworkUtil.IsIpv4Address(HostIdentifier.Value) || NetworkUtil.IsHostName(HostIdentifier.Value);

                 // A host name identifier with an empty DNS server marks the DNS field invalid.
                 // dnsServerIpEmpty can only be true in IPAddress mode, so this applies only to a
                 // fixed address.
                 if (dnsServerIpEmpty && NetworkUtil.IsHostName(HostIdentifier.Value))
                {
                    validDNSIPAddress = false;
                }
            }

            IPv4Address.IsValid = validIPAddress;
            IPv4SubnetMask.IsValid = validSubnetMask;
            IPv4Gateway.IsValid = validGatewayIPAddress;
            DnsServerIP.IsValid = validDNSIPAddress;
            HostIdentifier.IsValid = validHostID;

            // Visibility follows the same flags used above, so hidden fields are exactly those
            // left valid.
            HostIdentifier.SetVisibility(factoryWirelessEnabled);
            IPv4Address.SetVisibility(useIPAddress);
            IPv4SubnetMask.SetVisibility(useIPAddress);
            IPv4Gateway.SetVisibility(useIPAddress);
            DnsServerIP.SetVisibility(useIPAddress);
        }

        /// <summary>
        /// In IPAddress mode it shows the address and prefix length and checks both; otherwise it
        /// hides them and resets them to valid so they do not affect IsValid.
        /// </summary>
        private void ValidateIPv6Settings()
        {
            if (Suspended)
            {
                return;
            }

            bool ipValid = true;
            bool prefixValid = true;

            if (IPv6Mode.Value == IPModeEnum.IPAddress)
            {
                ipValid = NetworkUtil.TryParseIpv6Address(IPv6Address.Value) != null;
                // The prefix length stays text, and NetworkUtil.IsIpv6PrefixLength decides what
                // counts as valid.
                prefixValid = NetworkUtil.IsIpv6PrefixLength(IPv6PrefixLength.Value);
                IPv6Address.Show();
                IPv6PrefixLength.Show();
            }
            else
            {
                IPv6Address.Hide(false);
                IPv6PrefixLength.Hide(false);
            }

            IPv6Address.IsValid = ipValid;
            IPv6PrefixLength.IsValid = prefixValid;
        }
    }
}
