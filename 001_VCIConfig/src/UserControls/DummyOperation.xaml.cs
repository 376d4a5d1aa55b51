using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Placeholder page for a menu entry without a page of its own.
    /// </summary>
    public partial class DummyOperation : UserControl
    {
        public DummyOperation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The text shown in the middle of the page.
        /// </summary>
        public string Information
        {
            get => xInformation.Text;
            set => xInformation.Text = value;
        }
    }
}
