/*
 * Code-behind for a drawer list entry that runs the bound item's command when the left button is
 * released.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    public partial class DrawerListItem : UserControl
    {
        public DrawerListItem()
        {
            InitializeComponent();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The command runs only for an enabled item that is neither a combo nor excluded; the
            // base handler runs in every case.
            if (DataContext is DrawerListItemViewModel item && !item.IsCombo && !item.IsExcluded && item.IsEnabled)
            {
                item.Command?.Execute(null);
            }
            base.OnPreviewMouseLeftButtonUp(e);
        }
    }
}
