/*
 * Edits the access point part of a WLAN device configuration. Each setting is a visual element
 * that carries its own value and validity flag, and IsValid is the conjunction of those flags. The
 * constructor attaches validators to groups of elements, and Validate runs every check in a fixed
 * order. The constructor and ReadFromConfiguration set Suspended around bulk updates, so
 * validators and forwarded change notifications stay quiet until all values are in place, and then
 * validate once. WriteToConfiguration copies the values back into the same configuration, mapping
 * the unlimited-clients option to a limit of 0.
 */
using Generics.Utils;
using System;
using System.Windows;
using LorreLor.Data;
using LorreLor.Settings;
using VocomViewModel;
using VocomViewModel.Wpf;
using VisualState = VocomViewModel.Wpf.VisualState;
using VCIConfig.LangResources;
using VocomDevices;

namespace VCIConfig.ViewModel
{
    public class WlanAPConfigurationViewModel : WlanConfigurationBaseViewModel
    {
        private Vocom2Limits.Range WlanAPPSKLimits => Vocom2Limits.WlanAPPSK;

        private Vocom2Limits.Range WlanAPMaxClientsLimits => Vocom2Limits.WlanAPMaxClients;

        /// <summary>
        /// IPv4Range is not read here. ValidateIPv4Settings sets its flag from the begin and end
        /// flags, and those are read.
        /// </summary>
        public override bool IsValid => SSID.IsValid & BroadcastSSID.IsValid & PSK.IsValid & Encryption.IsValid & Channel.IsValid & UnlimitedClients.IsValid & MaxClients.IsValid & IPv4Address.IsValid & IPv4SubnetMask.IsValid & DHCPServerEnabled.IsValid & IPv4RangeBegin.IsValid & IPv4RangeEnd.IsValid & WiFiDirect.IsValid;

        public VisualState Settings { get; } = new VisualState(true, Visibility.Visible);

        public VisualState APSettings { get; } = new VisualState(true, Visibility.Visible);

        public VisualState IPSettings { get; } = new VisualState(true, Visibility.Visible);

        public VisualElement<string> SSID { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<bool> BroadcastSSID { get; } = new VisualElement<bool>(true, Visibility.Visible) { IsValid = true };

        public VisualElement<string> PSK { get; } = new VisualElement<string>(true, Visibility.Visible);

        public ComboItemList<WlanEncryption> Encryption { get; } = new ComboItemList<WlanEncryption>(WlanEncryption.Wpa2);

        /// <summary>
        /// Defaults to channel 11, the top of the 1 to 11 list that the constructor fills.
        /// </summary>
        public ComboItemList<byte> Channel { get; } = new ComboItemList<byte>(11) { IsValid = true };

        public VisualElement<bool> UnlimitedClients { get; } = new VisualElement<bool>(true, Visibility.Visible) { IsValid = true };

        public VisualElement<string> MaxClients { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<string> IPv4Address { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<string> IPv4SubnetMask { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<bool> DHCPServerEnabled { get; } = new VisualElement<bool>(true, Visibility.Visible) { IsValid = true };

        public VisualElement<string> IPv4RangeBegin { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<string> IPv4RangeEnd { get; } = new VisualElement<string>(true, Visibility.Visible);

        public VisualElement<bool> IPv4Range { get; } = new VisualElement<bool>(true, Visibility.Visible);

        public VisualElement<bool> WiFiDirect { get; } = new VisualElement<bool>(true, Visibility.Visible) { IsValid = true };

        public WlanAPConfigurationViewModel(bool isSupportingOnlyWpa2) : base(isSupportingOnlyWpa2)
        {
            // Suspended is on while items and validators are set up, so each validator returns
            // early. Turning it off sends the base class's catch-all notification, and Validate
            // then runs every check once.
            Suspended = true;
            // On WPA2-only devices, the WPA and mixed options stay in the list but are marked
            // invalid, so ValidateEncryption rejects them if one is selected, for example from a
            // read configuration.
            Encryption.Add(WlanEncryption.Wpa, Resources.ConfigWlanEncryptionWpa).IsValid = !isSupportingOnlyWpa2;
            Encryption.Add(WlanEncryption.Wpa2, Resources.ConfigWlanEncryptionWpa2).IsValid = true;
            Encryption.Add(WlanEncryption.WpaWpa2, Resources.ConfigWlanEncryptionWpaWpa2).IsValid = !isSupportingOnlyWpa2;
            for (byte i = 1; i <= 11; i++)
            {
                // Each label joins the localized channel text, a hyphen and the channel number.
                Channel.Add(i, Resources.Channel + "-" + i);
            }
            SetValidator(this.ValidateSsid, this.SSID);
            SetValidator(this.ValidatePskPassword, this.PSK);
            SetValidator(this.ValidateEncryption, this.Encryption);
            // One IPv4 validator serves the address, mask, DHCP switch and both range ends,
            // because their validity depends on one another.
            SetValidator(this.ValidateIPv4Settings, IPv4Address, IPv4SubnetMask, DHCPServerEnabled, IPv4RangeBegin, IPv4RangeEnd);
            SetValidator(this.ValidateNumberClients, UnlimitedClients, MaxClients);
            // Registers this class's observable elements. The base constructor has already
            // registered the ones it found, and those are skipped.
            ObserveProperties();
            Suspended = false;

            Validate();
        }
        /// <summary>
        /// The combo is hidden only when a WPA2-only device is set to WPA2, the one valid choice
        /// there. Otherwise it is shown, including when a WPA2-only device holds an option marked
        /// invalid.
        /// </summary>
        public void InitEncryption(WlanEncryption encryption)
        {
            Encryption.Value = encryption;
            if (this.IsSupportingOnlyWpa2 && encryption == WlanEncryption.Wpa2)
            {
                Encryption.Hide(hideContent: true);
            }
            else
            {
                Encryption.Show();
            }
        }

        /// <summary>
        /// Shows the access point settings of the configuration; a client limit of 0 means
        /// unlimited. Validates once at the end.
        /// </summary>
        public override void ReadFromConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            Suspended = true;
            var config = deviceWlanConfiguration.DeviceConfig;
            SSID.Value = config.WlanAPSSID;
            BroadcastSSID.Value = config.WlanAPBroadcastSSID;
            PSK.Value = config.WlanAPPSK;
            InitEncryption(config.WlanAPEncryption);
            // Channel and client limit need the configuration to be a DeviceConfig1; any other
            // type throws InvalidCastException here.
            Channel.Value = ((DeviceConfig1)config).WlanAPChannel;
            byte maxClients = ((DeviceConfig1)config).WlanAPMaxClients;
            // A stored limit of 0 ticks UnlimitedClients and leaves the text empty, while 8 shows
            // "8".
            UnlimitedClients.Value = maxClients == 0;
            MaxClients.Value = maxClients == 0 ? string.Empty : maxClients.ToString();
            IPv4Address.Value = config.WlanAPOwnIP;
            IPv4SubnetMask.Value = config.WlanAPNetmask;
            DHCPServerEnabled.Value = config.WlanAPDHCPServer;
            IPv4RangeBegin.Value = config.WlanAPDHCPServerRangeBegin;
            IPv4RangeEnd.Value = config.WlanAPDHCPServerRangeEnd;
            Suspended = false;
            Validate();
        }

        /// <summary>
        /// Writes the fields back into the same configuration object. The client limit becomes 0
        /// when unlimited is ticked or the text is not a byte, so "12" writes 12 while "300" or ""
        /// writes 0. The DHCP range is written only when the server is enabled, so with the server
        /// disabled the stored range stays as it was.
        /// </summary>
        public override void WriteToConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            // Settings
            var config = deviceWlanConfiguration.DeviceConfig;
            config.WlanAPSSID = SSID.Value;
            config.WlanAPBroadcastSSID = BroadcastSSID.Value;
            config.WlanAPPSK = PSK.Value;
            config.WlanAPEncryption = Encryption.Value;
            ((DeviceConfig1)config).WlanAPChannel = Channel.Value;
            // Advanced settings
            byte maxClients;
            ((DeviceConfig1)config).WlanAPMaxClients = UnlimitedClients.Value || !byte.TryParse(MaxClients.Value, out maxClients) ? (byte)0 : maxClients;
            config.WlanAPOwnIP = IPv4Address.Value;
            config.WlanAPNetmask = IPv4SubnetMask.Value;
            config.WlanAPDHCPServer = DHCPServerEnabled.Value;
            if (config.WlanAPDHCPServer)
            {
                config.WlanAPDHCPServerRangeBegin = IPv4RangeBegin.Value;
                config.WlanAPDHCPServerRangeEnd = IPv4RangeEnd.Value;
            }
        }

        /// <summary>
        /// Runs every check whatever the earlier ones found, and each check returns early while
        /// Suspended is on.
        /// </summary>
        public override void Validate()
        {
            this.ValidateSsid();
            this.ValidateEncryption();
            this.ValidatePskPassword();
            this.ValidateIPv4Settings();
            this.ValidateNumberClients();
        }

        private void ValidateSsid()
        {
            if (this.Suspended) { return; }
            // A null or empty SSID is invalid, and any other text passes.
            this.SSID.IsValid = !string.IsNullOrEmpty(this.SSID.Value);
        }

        private void ValidateEncryption()
        {
            if (this.Suspended) { return; }
            // Fails when nothing is selected or when the selected item was marked invalid in the
            // constructor.
            this.Encryption.IsValid = (this.Encryption.SelectedItem != null) && this.Encryption.SelectedItem.IsValid;
        }

        private void ValidatePskPassword()
        {
            if (this.Suspended) { return; }
            var x = this.PSK.Value == "     "; //Workaround for VCT/VC5 device,  only "     " means keep current password
            this.PSK.IsValid = x || Vocom2Limits.InRange(this.WlanAPPSKLimits, this.PSK.Value);
        }

        private void ValidateIPv4Settings()
        {
            if (this.Suspended) { return; }

            // The flags start true, so when DHCP is off and the range checks are skipped, both
            // range ends stay valid.
            bool validIp4Address = true;
            bool validIp4SubnetMask = true;
            bool validIp4RangeBegin = true;
            bool validIp4RangeEnd = true;

            // A value that does not parse yields null. That marks only its own field invalid and
            // skips every later check that needs it.
            var address = this.IPv4Address.Value.TryParseIpv4Address();
            var mask = this.IPv4SubnetMask.Value.TryParseIpv4Address();
            validIp4Address = address != null;
            validIp4SubnetMask = mask != null;
            if (validIp4SubnetMask)
            {
                validIp4SubnetMask = mask.IsValidIpv4SubnetMask();
            }
            // The address is checked against the mask only when both parsed and the mask passed
            // the subnet mask check.
            if (validIp4Address & validIp4SubnetMask)
            {
                validIp4Address = address.IsValidIpv4Address(mask);
            }
            if (this.DHCPServerEnabled.Value)
            {
                var begin = this.IPv4RangeBegin.Value.TryParseIpv4Address();
                var end = this.IPv4RangeEnd.Value.TryParseIpv4Address();
                validIp4RangeBegin = begin != null;
                validIp4RangeEnd = end != null;
                // Each range end must be a valid address for the mask and must pass the gateway
                // check against the device address. A failure marks only that end.
                if (validIp4RangeBegin & validIp4SubnetMask)
                {
                    validIp4RangeBegin = begin.IsValidIpv4Address(mask);
                }
                if (validIp4Address & validIp4RangeBegin & validIp4SubnetMask)
                {
                    validIp4RangeBegin = address.IsValidIpv4GatewayAddress(mask, begin);
                }
                if (validIp4RangeEnd & validIp4SubnetMask)
                {
                    validIp4RangeEnd = end.IsValidIpv4Address(mask);
                }
                if (validIp4Address & validIp4RangeEnd & validIp4SubnetMask)
                {
                    validIp4RangeEnd = address.IsValidIpv4GatewayAddress(mask, end);
                }
                if (validIp4RangeBegin & validIp4RangeEnd)
                {
                    // A reversed range marks only the end invalid. Addresses are compared as
                    // numbers in network byte order, in which they count up.
                    if (NetworkUtil.ToUInt32(begin) > NetworkUtil.ToUInt32(end))
                    {
                        validIp4RangeEnd = false;
                    }
                }
                if (validIp4Address & validIp4RangeBegin & validIp4RangeEnd)
                {
                    // The device's own address must not fall inside the DHCP range, or it could be
                    // handed out; both ends are then flagged. An address that did not parse is
                    // flagged on its own.
                    if ((NetworkUtil.ToUInt32(address) >= NetworkUtil.ToUInt32(begin)) && (NetworkUtil.ToUInt32(address) <= NetworkUtil.ToUInt32(end)))
                    {
                        validIp4RangeBegin = false;
                        validIp4RangeEnd = false;
                    }
                }
                // The range fields are shown only while DHCP is on. When they are hidden, their
                // flags keep their initial true values.
                this.IPv4Range.Show();
                this.IPv4RangeBegin.Show();
                this.IPv4RangeEnd.Show();
            }
            else
            {
                this.IPv4Range.Hide(hideContent: true);
                this.IPv4RangeBegin.Hide(hideContent: true);
                this.IPv4RangeEnd.Hide(hideContent: true);
            }
            // The results are written at the end, so each element's flag is set once per run, and
            // IPv4Range combines both ends.
            this.IPv4Address.IsValid = validIp4Address;
            this.IPv4SubnetMask.IsValid = validIp4SubnetMask;
            this.IPv4Range.IsValid = validIp4RangeBegin & validIp4RangeEnd;
            this.IPv4RangeBegin.IsValid = validIp4RangeBegin;
            this.IPv4RangeEnd.IsValid = validIp4RangeEnd;
        }

        private void ValidateNumberClients()
        {
            if (this.Suspended) { return; }
            // The text box is disabled while unlimited is ticked, and its text is not checked
            // then. Otherwise it must parse as a byte, so "256" or "-1" fails, and it must lie
            // within the WlanAPMaxClients limits.
            this.MaxClients.IsEnabled = !this.UnlimitedClients.Value;
            byte clients;
            this.MaxClients.IsValid = this.UnlimitedClients.Value || (byte.TryParse(this.MaxClients.Value, out clients)
                && Vocom2Limits.InRange(this.WlanAPMaxClientsLimits, clients));
        }
    }
}
