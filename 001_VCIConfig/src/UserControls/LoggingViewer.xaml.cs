/*
 * A control that holds master and offers a back button to the previous menu. Dispose sets Disposed
 * first, then unregisters Master_DeviceChanged from master and drops master and DataContext. The
 * handler queues UpdateState on the dispatcher, which returns early after dispose or with no
 * master and otherwise does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaktionslogik für LoggingViewer.xaml
    /// </summary>
    public partial class LoggingViewer : UserControl, IDisposable
    {
        private bool Disposed;

        public FrameworkMaster master { get; set; }

        #region Public methods

        public LoggingViewer(FrameworkMaster master)
        {
            this.master = master;
            this.InitializeComponent();
        }

        public void Dispose()
        {
            this.Disposed = true;

            this.__DisposeControl();
        }

        private void __DisposeControl()
        {
            if (this.master != null)
            {
                this.master.SetDeviceChanged(this.Master_DeviceChanged, false);
            }
            this.DataContext = null;
            this.master = null;
        }

        #endregion
        #region Event Handlers

        void Master_DeviceChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>this.UpdateState())); 
        }

        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            // Goes back only when the main window is a Vocom2.
            var mainWindow = Application.Current.MainWindow as Vocom2;
            mainWindow?.PreviousMenuClick(null, null);
        }

        #endregion

        private void UpdateState()
        {
            if(this.Disposed) return;
            if(this.master == null) return;

            
        }
    }
}
