/*
 * Code-behind of the preferred device bar. It passes the device list's opened and closed events to
 * the view model in its DataContext, and does nothing while that context is not a
 * PreferredDeviceViewModel.
 */
using System;
using System.Windows.Controls;

using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// The preferred device bar; its DataContext is the <see cref="PreferredDeviceViewModel"/>.
    /// </summary>
    public partial class PreferredDeviceView : UserControl
    {
        public PreferredDeviceView()
        {
            InitializeComponent();
        }

        private void OnDeviceListOpened(object sender, EventArgs e)
        {
            (DataContext as PreferredDeviceViewModel)?.OnDeviceListOpened();
        }

        private void OnDeviceListClosed(object sender, EventArgs e)
        {
            (DataContext as PreferredDeviceViewModel)?.OnDeviceListClosed();
        }
    }
}
