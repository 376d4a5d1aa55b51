using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using VCIConfig.Dialogs;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;

namespace VCIConfig.UserControls
{
    public partial class TestConnection : UserControl, IDisposable
    {
        private readonly TestConnectionController m_tccController;
        private GridView gridView;
        private GridViewHeaderRowPresenter headerRowPresenter;

        public TestConnection(FrameworkMaster _fmMaster)
        {
            // The device is looked up by the serial number of the gate's current device; with no
            // master or gate the controller receives null. The tests reach the device through the
            // same gate.
            ComTest.ComTestParamsImpl.DeviceGate = _fmMaster?.mVocom2DeviceGate;
            m_tccController = new TestConnectionController(_fmMaster?.mVocom2DeviceGate?.GetDevice(_fmMaster?.mVocom2DeviceGate?.CurrentDevice?.SerialNumber));
            // Subscribed before InitializeComponent so row sizing follows every change to the item
            // list.
            m_tccController.ViewModel.Items.CollectionChanged += (sender, e) => UpdateMargins();
            InitializeComponent();
            DataContext = m_tccController.ViewModel;
        }

        public void Dispose()
        {
            m_tccController.Dispose();
        }

        private void lvwTestConnection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                UpdateMargins();
            }
        }

        /// <summary>
        /// Spreads the list's height over the rows: each row gets a top margin and height,
        /// shrinking the margin first and then the height, never below 20.
        /// </summary>
        private void UpdateMargins()
        {
            // If there are no items then the view will not yet be set up
            if (lvwTestConnection.Items.Count == 0)
            {
                return;
            }

            if (gridView == null)
            {
                // Cached once the view exists; until then the method returns and is retried on the
                // next size or collection change.
                gridView = lvwTestConnection.View as GridView;
                if (gridView == null)
                {
                    return;
                }
            }

            if (headerRowPresenter == null)
            {
                // GetProperty obtains a copy of the internally implemented GridView property HeaderRowPresenter
                headerRowPresenter = gridView.GetType().GetProperty("HeaderRowPresenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gridView) as GridViewHeaderRowPresenter;
                if (headerRowPresenter == null)
                {
                    return;
                }
            }

            int topMargin = Obd2ConnectorItemViewModel.DefaultTopMargin;
            int height = Obd2ConnectorItemViewModel.DefaultHeight;

            try
            {
                double listViewHeight = lvwTestConnection.ActualHeight;
                double headerHeight = headerRowPresenter.ActualHeight;
                Thickness listViewBorders = lvwTestConnection.BorderThickness;

                double totalLvwBorderHeight = listViewBorders.Top + listViewBorders.Bottom;

                // Example: 400 high, header 30, borders 2, 5 items gives (400-30-2)/5 = 73.6 per
                // row.
                double totalSpaceAvailableForOneItem = (listViewHeight - headerHeight - totalLvwBorderHeight) / lvwTestConnection.Items.Count;

                double reducedTopMargin = totalSpaceAvailableForOneItem - height;

                // if we don't even have a little extra space then set the height to what should fit
                if (reducedTopMargin < topMargin)
                {
                    // Negative leftover space is clamped to a zero margin.
                    topMargin = (int)Math.Max(reducedTopMargin, 0);
                }

                // If one not reduced item is bigger than the available space then reduce the height as much as possible
                if (topMargin == 0)
                {
                    // With no margin left the row takes all its share, but at least 20, so rows
                    // can overflow the list.
                    height = (int)Math.Max(totalSpaceAvailableForOneItem, 20);
                }
            }
            catch (Exception exc)
            {
                // On failure the defaults are still applied below.
                Logger.Debug("TestConnection::UpdateMargins reports " + exc.Message, "UpdateMargins");
            }

            foreach (Obd2ConnectorItemViewModel item in m_tccController.Items.InterfaceItems)
            {
                item.TopMargin = topMargin;
                item.Height = height;
            }
        }

        private void InfoButtonClicked(object sender, RoutedEventArgs e)
        {
            MaterialDialog.ShowDialog(this, MaterialDialog.CreateVM().SetContent(LangResources.Resources.MenuAdvancedConnectionTest, LangResources.Resources.AdvancedConnectionTestDescription).SetOkButton(LangResources.Resources.Close));
        }
    }
}
