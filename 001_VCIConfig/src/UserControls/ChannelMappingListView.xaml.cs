/*
 * Code-behind for a list view of channel mappings; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for ChannelMappingListView.xaml
    /// </summary>
    public partial class ChannelMappingListView : UserControl
    {
        public ChannelMappingListView()
        {
            InitializeComponent();
        }
    }
}
