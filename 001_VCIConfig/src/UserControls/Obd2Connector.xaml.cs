using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for Obd2Connector.xaml
    /// </summary>
    public partial class Obd2Connector : UserControl
    {
        /// <summary>
        /// This control only loads its XAML and has no logic of its own.
        /// </summary>
        public Obd2Connector()
        {
            InitializeComponent();
        }
    }
}
