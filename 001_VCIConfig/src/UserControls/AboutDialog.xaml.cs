/*
 * Code-behind for an about view that only loads its XAML content.
 */
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    public partial class AboutDialog : UserControl
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
