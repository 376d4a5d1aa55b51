/*
 * Code-behind for the view of one connectivity check item; it only loads its XAML.
 */
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectivityCheckItemView.xaml
    /// </summary>
    public partial class ConnectivityCheckItemView : UserControl
    {
        public ConnectivityCheckItemView()
        {
            InitializeComponent();
        }
    }
}
