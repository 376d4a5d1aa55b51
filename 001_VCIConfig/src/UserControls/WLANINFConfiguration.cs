/*
 * A WPF user control for WLAN infrastructure settings. It binds to the Infra part of a WLAN
 * configuration view model and fills an SSID dropdown from the networks that the main window view
 * model reports. PropertyChanged handlers keep the typed SSID and the selected list item in step.
 * Picking a network from the list pre-fills encryption, authentication, cleared credentials and IP
 * modes from that network's data. Certificate handling is passed to a CertificateInfoController,
 * and on load the section layout switches to a compact size when the window is small.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BRIVEFEN.Network;
using Generics.Utils;
using VCIConfig.ViewModel;
using LorreLor;
using VocomViewModel.Wpf;
using LorreLor.Data;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for WLANINFConfiguration.xaml
    /// </summary>
    public partial class WLANINFConfiguration : UserControl
    {
        private readonly MainWindowViewModel m_mmvmViewModel;
        private readonly WlanInfraConfigurationViewModel viewModel;
        private readonly CertificateInfoController certificateInfoController;

        public WLANINFConfiguration(FrameworkMaster master, MainWindowViewModel _mmvmViewModel, WlanConfigurationViewModel viewModel)
        {
            this.InitializeComponent();

            m_mmvmViewModel = _mmvmViewModel;
            // The DataContext is only the Infra sub-view-model, while the certificate controller
            // below receives the whole WLAN configuration view model.
            this.DataContext = this.viewModel = viewModel.Infra;

            certificateInfoController = new CertificateInfoController(master, this, _mmvmViewModel, viewModel);

            // Both SSID sources share one handler, and the handler tells them apart by the sender.
            // Only changes to "Value" are acted on.
            this.viewModel.SSID.PropertyChanged += this.SSIDPropertyChanged;
            this.viewModel.SSIDList.PropertyChanged += this.SSIDPropertyChanged;
            this.viewModel.Authentication.PropertyChanged += this.AuthenticationPropertyChanged;
        }

        #region public

        public void FillSSIDList()
        {
            // The connected network is auto-selected only when no SSID has been entered yet, so an
            // SSID the user already typed is not overwritten.
            bool restoreSelectedSsid = string.IsNullOrEmpty(this.viewModel.SSID.Value);
            var availableNetworks = m_mmvmViewModel.GetAvailableNetworks();
            if (availableNetworks != null)
            {
                bool onlyWpa2 = this.viewModel.IsSupportingOnlyWpa2;
                // Networks with an empty SSID, or with an SSID already in the list, are skipped,
                // so calling this again only adds networks not seen before.
                foreach (NetworkData network in availableNetworks.Where(network => !string.IsNullOrEmpty(network.NetworkSSID) && this.viewModel.SSIDList.Items.All(item => network.NetworkSSID != item.Value.NetworkSSID)))
                {
                    // Underscores are doubled in the display text, so "Lab_1" is shown through
                    // "Lab__1". The item's Value keeps the real SSID, and that is what SyncSSID
                    // compares.
                    var comboItem = this.viewModel.SSIDList.Add(network, network.NetworkSSID.Replace("_", "__"));
                    // A network that fails the connectibility check for the current WPA2-only
                    // setting is still listed, but it is disabled and cannot be picked.
                    comboItem.IsEnabled = NetworkUtil.IsSecuredConnectibleNetwork(network, onlyWpa2);
                    if (restoreSelectedSsid && network.IsConnected && comboItem.IsEnabled)
                    {
                        this.viewModel.SSIDList.SelectedItem = comboItem;
                    }
                }
                // Points the list selection at whichever item matches the current SSID text. If no
                // item matches, the selection becomes null.
                SyncSSID(false);
            }
            else
            {
                // A null network list is reported as a missing WLAN adapter.
                m_mmvmViewModel?.InfoSnackbarMessage(LangResources.Resources.MsgNoWlanAdapterFound, "FillSSIDList");
            }
            // The dropdown is enabled only when it holds items. This covers the no-adapter case
            // too, where the list may stay empty.
            this.viewModel.SSIDList.IsEnabled = this.viewModel.SSIDList.Items.Count > 0;
        }

        public void UpdateCertificateData()
        {
            certificateInfoController.UpdateCertificateData(ConfigApiResult.Success, null);
        }

        public void RestoreRootCertificate()
        {
            certificateInfoController.RestoreRootCertificate();
        }

        #endregion public

        #region private

        private void SSIDPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }
            this.SyncSSID(sender.Equals(this.viewModel.SSIDList));
        }

        /// <summary>
        /// With fromList, the selected item's SSID is copied into the text field, and the network
        /// defaults are applied only when the text actually changes. Setting SSID.Value raises the
        /// text handler, which calls back with fromList false and reselects the same item, so the
        /// inequality check stops the round trip. Without fromList, the item whose SSID equals the
        /// text is selected, or null if none does.
        /// </summary>
        private void SyncSSID(bool fromList)
        {
            string ssid = fromList ? this.viewModel.SSIDList.Value?.NetworkSSID : this.viewModel.SSID.Value;
            ComboItem<NetworkData> selectedComboItem = this.viewModel.SSIDList.Items.FirstOrDefault(item => item.Value.NetworkSSID == ssid);
            if (fromList)
            {
                if (!string.IsNullOrEmpty(ssid))
                {
                    if (this.viewModel.SSID.Value != ssid)
                    {
                        this.viewModel.SSID.Value = ssid;
                        this.ApplySelectedNetwork(selectedComboItem?.Value);
                    }
                }
            }
            else
            {
                this.viewModel.SSIDList.SelectedItem = selectedComboItem;
            }
        }

        /// <summary>
        /// A null network, meaning no matching list item, leaves every setting untouched.
        /// </summary>
        private void ApplySelectedNetwork(NetworkData? network)
        {
            if (network == null)
            {
                return;
            }

            this.viewModel.SSID.Value = network.NetworkSSID;

            // WPA maps to TKIP with enterprise, WPA_PSK to TKIP with PSK, and RSNA to AES with
            // enterprise. RSNA_PSK and every other algorithm fall back to AES with PSK.
            switch (network.AuthAlgorithm)
            {
                case e_DOT11_AUTH_ALGORITHM.WPA:
                    this.viewModel.InitEncryptionAndAuthentication(WlanEncryption.TKIP, WlanAuthType.ENTERPRISE);
                    break;
                case e_DOT11_AUTH_ALGORITHM.WPA_PSK:
                    this.viewModel.InitEncryptionAndAuthentication(WlanEncryption.TKIP, WlanAuthType.PSK);
                    break;
                case e_DOT11_AUTH_ALGORITHM.RSNA:
                    this.viewModel.InitEncryptionAndAuthentication(WlanEncryption.AES, WlanAuthType.ENTERPRISE);
                    break;
                case e_DOT11_AUTH_ALGORITHM.RSNA_PSK:
                default:
                    this.viewModel.InitEncryptionAndAuthentication(WlanEncryption.AES, WlanAuthType.PSK);
                    break;
            }

            // Credentials are cleared on each network change so that values typed for a previous
            // network do not carry over.
            this.viewModel.UserName.Value = string.Empty;
            this.viewModel.AuthPassword.Value = string.Empty;
            this.viewModel.PSK.Value = string.Empty;

            if (network.IsConnected && NetworkUtil.IsIpv4StaticIP(network))
            {
                // Display current IPv4 address & subnet if associated with the selected network
                this.viewModel.IPv4Mode.Value = IPModeEnum.IPAddress;
                this.viewModel.IPv4Address.Value = NetworkUtil.GetMaskedIpv4Address(network)?.ToString();
                // When no mask can be read, the field falls back to 255.255.255.0.
                this.viewModel.IPv4SubnetMask.Value = NetworkUtil.GetIpv4SubnetMask(network)?.ToString() ?? "255.255.255.0";
            }
            else if (network.IsConnected && NetworkUtil.IsIpv4AutoIP(network))
            {
                // APIPA is used (address 169.254.x.y)
                this.viewModel.IPv4Mode.Value = IPModeEnum.APIPA;
            }
            else
            {
                // Because IP is not in valid range or not assigned yet, display defaults: 
                this.viewModel.IPv4Mode.Value = IPModeEnum.DHCP;
            }

            // IPv6 is reset to DHCP and factory wireless mode is switched off whichever IPv4
            // branch was taken.
            this.viewModel.IPv6Mode.Value = IPModeEnum.DHCP;
            this.viewModel.FactoryWirelessMode.Value = false;
        }

        private void AuthenticationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
            {
                return;
            }
            // Any change of the authentication value re-runs the certificate refresh with a
            // success result and no further data.
            certificateInfoController.UpdateCertificateData(ConfigApiResult.Success, null);
        }

        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Input that does not come from a TextBox is left unfiltered.
            if (sender is not TextBox textBox)
            {
                return;
            }

            // Allow input only for numbers
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        private void LoadCertificateClick(object sender, RoutedEventArgs e)
        {
            certificateInfoController.LoadCertificate();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window? window = Window.GetWindow(this);
            // The window's size is compared with 1190 by 781 pixels, converted into WPF units by
            // ScreenUtil. If either dimension is below its limit, the compact layout is used:
            // 165-wide sections, 4/8 header padding and 12-point headers.
            if (window.Width < ScreenUtil.HorizontalPixelsToPoints(1190) || window.Height < ScreenUtil.VerticalPixelsToPoints(781))
            {
                this.xNetworkSettingsSection.Width = 165;
                this.xNetworkCertificateSection.Width = 165;
                this.xNetworkAdvancedSettingsSection.Width = 165;
                this.xIPSettingsSection.Width = 165;
                Thickness margin = new Thickness(4, 8, 4, 8);
                this.xNetworkSettingsHeader.Padding = margin;
                this.xNetworkCertificateHeader.Padding = margin;
                this.xNetworkAdvancedHeader.Padding = margin;
                this.xIPSettingsHeader.Padding = margin;
                this.xNetworkSettingsHeader.FontSize = 12;
                this.xNetworkCertificateHeader.FontSize = 12;
                this.xNetworkAdvancedHeader.FontSize = 12;
                this.xIPSettingsHeader.FontSize = 12;
            }
            else
            {
                // A large enough window gets the regular layout: 208-wide sections, 8/16 header
                // padding and 15-point headers.
                this.xNetworkSettingsSection.Width = 208;
                this.xNetworkCertificateSection.Width = 208;
                this.xNetworkAdvancedSettingsSection.Width = 208;
                this.xIPSettingsSection.Width = 208;
                Thickness margin = new Thickness(8, 16, 8, 16);
                this.xNetworkSettingsHeader.Padding = margin;
                this.xNetworkCertificateHeader.Padding = margin;
                this.xNetworkAdvancedHeader.Padding = margin;
                this.xIPSettingsHeader.Padding = margin;
                this.xNetworkSettingsHeader.FontSize = 15;
                this.xNetworkCertificateHeader.FontSize = 15;
                this.xNetworkAdvancedHeader.FontSize = 15;
                this.xIPSettingsHeader.FontSize = 15;
            }
        }

        #endregion private
    }
}
