/*
 * Code-behind for one pin of the OBD2 connector drawing; its Text property reads and writes the
 * text of the Number element.
 */
using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for Obd2Pin.xaml
    /// </summary>
    public partial class Obd2Pin : UserControl
    {
        public Obd2Pin()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => Number.Text;
            set => Number.Text = value;
        }
    }
}
