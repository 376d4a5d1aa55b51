/*
 * Holds one device's WLAN settings for editing: USB only (WLAN off), access point, WiFi Direct and
 * infrastructure, with the access point and infrastructure pages held in child view models.
 * ReadFromConfiguration stores a clone of the device configuration as the baseline.
 * WriteToConfiguration copies the chosen type and the active page's values into an item, and
 * HasChanged compares the baseline with such a copy. A change of the type or of the WiFi Direct
 * flag runs ValidateWlanType, which shows one settings group, hides the others and sets the radio
 * buttons to the type.
 */
using System;
using VCIConfig.LangResources;
using LorreLor.Data;
using VocomViewModel;
using VocomViewModel.Wpf;
using VocomDevices;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// All WLAN config related values are stored at WlanConfigurationViewModel, so the ViewModel preserves old
    /// values if user goes to e.g. AP, goes back to infra and finally back to AP.
    /// </summary>
    public class WlanConfigurationViewModel : WlanConfigurationBaseViewModel
    {
        /// <summary>
        /// Clone of the last configuration read. It is the baseline for HasChanged and the template
        /// for the private WriteToConfiguration copy, so ReadFromConfiguration must run first.
        /// </summary>
        private DeviceConfigurationItem storedWlanConfiguration;

        public override bool IsValid
        {
            get
            {
                // Only the page of the chosen type must be valid. For Infrastructure, WLANType and
                // Infra must be valid and AP is not checked; for Off or WiFiDirect, only WLANType
                // counts.
                return WLANType.IsValid &&
                       (WLANType.Value != WlanType.Infrastructure || Infra.IsValid) &&
                       (WLANType.Value != WlanType.AccessPoint || AP.IsValid);
            }
        }

        public string SerialNumber { get; }

        /// <summary>
        /// Before the first read, null == false gives false. Otherwise the current values are
        /// written into a clone of the baseline and compared with it through
        /// DeviceConfigurationItem.Equals.
        /// </summary>
        public bool HasChanged => storedWlanConfiguration?.Equals(WriteToConfiguration()) == false;
        /// <summary>
        /// Same pattern for the country code alone; the result is also false when the stored
        /// country code is null.
        /// </summary>
        public bool HasCountryCodeChanged => storedWlanConfiguration?.WLANCountryCode?.Equals(WriteToConfiguration().WLANCountryCode) == false;

        public VisualElement<WlanType> WLANType { get; }
        public VisualElement<string> WLANTypeDescription { get; }
        public MenuButton<WlanType> USBRadioButton { get; }
        public MenuButton<WlanType> WlanAPRadioButton { get; }
        public MenuButton<WlanType> WlanInfraRadioButton { get; }
        public VisualButton RestoreButton { get; }

        public VisualState USBSettings { get; }
        public WlanInfraConfigurationViewModel Infra { get; }
        public WlanAPConfigurationViewModel AP { get; }

        /// <summary>
        /// Builds the pages' view models for the device in deviceConfiguration and reads its
        /// configuration, which becomes the baseline of HasChanged. The USB choice (WLAN off) is
        /// offered when the device has USB, the AP and infrastructure choices when it has WLAN.
        /// </summary>
        public WlanConfigurationViewModel(DeviceConfigurationItem deviceConfiguration) : base(deviceConfiguration.IsSupportingOnlyWpa2)
        {
            SerialNumber = deviceConfiguration.SerialNumber;
            WLANType = new VisualElement<WlanType>() { IsValid = true };
            WLANTypeDescription = new VisualElement<string>() { IsValid = true };
            USBRadioButton = new MenuButton<WlanType>(OnUsbRadioButtonSelected);
            WlanAPRadioButton = new MenuButton<WlanType>(OnWlanAPRadioButtonSelected);
            WlanInfraRadioButton = new MenuButton<WlanType>(OnWlanInfraRadioButtonSelected);
            RestoreButton = new VisualButton();
            RestoreButton.Hide();
            USBSettings = new VisualState();
            Infra = new WlanInfraConfigurationViewModel(IsSupportingOnlyWpa2);
            AP = new WlanAPConfigurationViewModel(IsSupportingOnlyWpa2);

            USBRadioButton.SetVisibility(deviceConfiguration.DeviceHasUsb);
            WlanAPRadioButton.SetVisibility(deviceConfiguration.DeviceHasWlan);
            WlanInfraRadioButton.SetVisibility(deviceConfiguration.DeviceHasWlan);

            // A change of the type, or of the WiFi Direct flag on the AP page, switches the
            // settings shown.
            SetValidator(ValidateWlanType, WLANType, AP.WiFiDirect);
            // Called again here because the base constructor ran before these properties were
            // assigned.
            ObserveProperties();

            ReadFromConfiguration(deviceConfiguration);
        }

        public override void ReadFromConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            // Suspended stops ValidateWlanType and ToggleWiFiDirect from reacting while the type
            // and the WiFi Direct flag are set one after the other; Validate then runs once on the
            // finished state.
            Suspended = true;

            // The clone keeps later changes to the caller's item out of the baseline.
            DeviceConfigurationItem clonedItem = (DeviceConfigurationItem)deviceWlanConfiguration.Clone();
            WLANType.Value = clonedItem.DeviceConfig.WlanType;
            // The flag is derived from the type. For example, a stored WiFiDirect type sets the
            // flag to true and leaves WLANType as WiFiDirect.
            AP.WiFiDirect.Value = clonedItem.DeviceConfig.WlanType == WlanType.WiFiDirect;
            Infra.ReadFromConfiguration(clonedItem);
            AP.ReadFromConfiguration(clonedItem);

            storedWlanConfiguration = clonedItem;
            Suspended = false;
            Validate();
        }

        private DeviceConfigurationItem WriteToConfiguration()
        {
            // Working on a clone keeps the fields this model does not edit and leaves the baseline
            // unchanged.
            DeviceConfigurationItem config = (DeviceConfigurationItem)storedWlanConfiguration.Clone();
            WriteToConfiguration(config);
            return config;
        }

        public override void WriteToConfiguration(DeviceConfigurationItem deviceWlanConfiguration)
        {
            DeviceConfig deviceCfg = deviceWlanConfiguration.DeviceConfig;
            deviceCfg.WlanType = WLANType.Value;
            // Only the active page writes its values. For Off and WiFiDirect, only the type is
            // set, and the other fields keep what the item already held.
            if (deviceCfg.WlanType == WlanType.AccessPoint)
            {
                AP.WriteToConfiguration(deviceWlanConfiguration);
            }
            else if (deviceCfg.WlanType == WlanType.Infrastructure)
            {
                Infra.WriteToConfiguration(deviceWlanConfiguration);
            }
        }

        public override void Validate()
        {
            ValidateWlanType();
        }
        private void ValidateWlanType()
        {
            // Nothing happens while suspended, so the shown groups and radio buttons can lag
            // behind until Validate runs.
            if (Suspended) return;

            switch (WLANType.Value)
            {
                case WlanType.Off:
                    USBSettings.Show(true);
                    AP.Settings.Hide(false, true);
                    Infra.Settings.Hide(false, true);
                    WLANTypeDescription.Value = Resources.ToolTipConfigWlanOff;
                    break;

                case WlanType.AccessPoint:
                case WlanType.WiFiDirect:
                    // If the flag and the type disagree, ToggleWiFiDirect changes WLANType and
                    // returns true, and the validation run triggered by that change does the rest.
                    // For example, with type AccessPoint and the flag set, the type becomes
                    // WiFiDirect; the next run then hides the AP and IP groups and shows the AP
                    // page.
                    if (ToggleWiFiDirect()) return;
                    AP.Settings.Show(true);
                    USBSettings.Hide(false, true);
                    Infra.Settings.Hide(false, true);
                    WLANTypeDescription.Value = Resources.ToolTipConfigWlanAccessPoint;
                    AP.Validate();
                    break;

                case WlanType.Infrastructure:
                    Infra.Settings.Show(true);
                    USBSettings.Hide(false, true);
                    AP.Settings.Hide(false, true);
                    WLANTypeDescription.Value = Resources.ToolTipConfigWlanInfrastructure;
                    Infra.Validate();
                    break;

                default:
                    // Any type not handled above raises an exception.
                    throw new
                    InvalidOperationException("ValidateWlanType: WLANType " + WLANType.Value.ToString() + " is not supported.");
            }

            // Each button receives the current type after every switch, including one made by
            // ToggleWiFiDirect.
            USBRadioButton.Value = WLANType.Value;
            WlanAPRadioButton.Value = WLANType.Value;
            WlanInfraRadioButton.Value = WLANType.Value;
        }

        private bool ToggleWiFiDirect()
        {
            // Returns false while suspended, so the caller carries on with the type as set.
            if (Suspended) return false;

            // Changing Access Point to WiFi Direct Access Point, or vice versa, triggers
            // this method.
            if (AP.WiFiDirect.Value)
            {
                if (WLANType.Value == LorreLor.Data.WlanType.AccessPoint)
                {
                    WLANType.Value = LorreLor.Data.WlanType.WiFiDirect;
                    return true;
                }
                // The type and the flag agree on WiFi Direct, so the AP and IP groups are hidden.
                AP.APSettings.Hide(false, true);
                AP.IPSettings.Hide(false, true);
            }
            else
            {
                if (WLANType.Value == LorreLor.Data.WlanType.WiFiDirect)
                {
                    WLANType.Value = LorreLor.Data.WlanType.AccessPoint;
                    return true;
                }
                // Plain access point, so both groups are shown again.
                AP.APSettings.Show(true);
                AP.IPSettings.Show(true);
            }
            return false;
        }

        private void OnUsbRadioButtonSelected(WlanType wlanType)
        {
            // Each of the three radio handlers only sets the type; the validator registered on
            // WLANType does the rest.
            WLANType.Value = wlanType;
        }

        private void OnWlanAPRadioButtonSelected(WlanType wlanType)
        {
            WLANType.Value = wlanType;
        }

        private void OnWlanInfraRadioButtonSelected(WlanType wlanType)
        {
            WLANType.Value = wlanType;
        }
    }
}
