/*
 * Shows the USB settings of a WlanConfigurationViewModel and, once loaded, sizes its header for
 * small or large windows.
 */
using System.Windows;
using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for USBConfiguration.xaml
    /// </summary>
    public partial class USBConfiguration : System.Windows.Controls.UserControl
    {
        public USBConfiguration(WlanConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Adjusts padding and font size of the header to the window size
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // Compact header when the window is narrower than 1190 pixels or lower than 781
            // pixels, both converted to points; only when both are at least that size does the
            // larger padding and font apply.
            if (window.Width < Generics.Utils.ScreenUtil.HorizontalPixelsToPoints(1190) || window.Height < Generics.Utils.ScreenUtil.VerticalPixelsToPoints(781))
            {
                xUSBSettingsHeader.Padding = new Thickness(4, 8, 4, 8);
                xUSBSettingsHeader.FontSize = 12;
            }
            else
            {
                xUSBSettingsHeader.Padding = new Thickness(8, 16, 8, 16);
                xUSBSettingsHeader.FontSize = 15;
            }
        }
    }
}
