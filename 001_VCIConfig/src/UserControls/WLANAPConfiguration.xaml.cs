/*
 * Adjusts the access-point settings page. It binds the page to the AP part of the shared WLAN view
 * model and sizes its two section headers to the host window when it loads. It also blocks
 * non-digit typing in numeric boxes and moves focus to the client-count box when the
 * limited-clients option is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VCIConfig.UserControls
{
    using ViewModel;

    /// <summary>
    /// Interaction logic for WLANAPConfiguration.xaml
    /// </summary>
    public partial class WLANAPConfiguration : UserControl
    {
        public WLANAPConfiguration(WlanConfigurationViewModel viewModel)
        {
            InitializeComponent();
            // The bindings resolve against viewModel.AP, not the whole WLAN view model that the
            // sibling pages receive.
            DataContext = viewModel.AP;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Both thresholds are converted to points so they compare in the same units as
            // Window.Width and Window.Height; if either dimension is smaller, the headers use the
            // compact padding and font.
            if (window.Width < Generics.Utils.ScreenUtil.HorizontalPixelsToPoints(1190) ||
                window.Height < Generics.Utils.ScreenUtil.VerticalPixelsToPoints(781))
            {
                var padding = new Thickness(4, 8, 4, 8);
                xNetworkSettingsHeaderAP.Padding = padding;
                xIPSettingsHeaderAP.Padding = padding;

                xNetworkSettingsHeaderAP.FontSize = 12;
                xIPSettingsHeaderAP.FontSize = 12;
            }
            else
            {
                var padding = new Thickness(8, 16, 8, 16);
                xNetworkSettingsHeaderAP.Padding = padding;
                xIPSettingsHeaderAP.Padding = padding;

                xNetworkSettingsHeaderAP.FontSize = 15;
                xIPSettingsHeaderAP.FontSize = 15;
            }
        }

        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (!(sender is TextBox))
            {
                return;
            }

            // Only the last character of the composed text is tested; for example, "5" passes,
            // while "a" sets Handled so the box never receives it.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        private void OnLimitedClientsClicked(object sender, RoutedEventArgs e)
        {
            xClientsNoBox.Focus();
        }
    }
}
