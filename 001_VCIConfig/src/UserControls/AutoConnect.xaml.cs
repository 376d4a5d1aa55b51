/*
 * Hosts the auto-connect preferences page. The constructor takes its view model from the
 * preferred-device controller and loads the stored preferences before the view is built. On load,
 * the page joins the main window view model's save event and mirrors its own dirty flag into it.
 * Dispose removes both subscriptions and clears the dirty flag, so the control must be disposed
 * before it stops taking part in saves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VCIConfig.Dialogs;
using VCIConfig.LangResources;
using VCIConfig.ViewModel;
using VocomViewModel;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for AutoConnect.xaml
    /// </summary>
    public partial class AutoConnect : UserControl, IDisposable
    {
        /// <summary>
        /// Cleared on dispose; once it is null, SavePreferences returns early.
        /// </summary>
        private FrameworkMaster master;
        private readonly MainWindowViewModel m_mmvmViewModel;
        private readonly AutoConnectViewModel autoConnectViewModel;

        private bool disposed;

        public AutoConnect(FrameworkMaster master, MainWindowViewModel mmvmViewModel)
        {
            this.master = master;
            m_mmvmViewModel = mmvmViewModel;
            autoConnectViewModel = master.mPreferredDeviceController.AutoConnectViewModel;
            // Preferences are loaded before any DataContext is assigned, so the settings panel
            // binds to the stored values from the start.
            autoConnectViewModel.LoadPreferences();

            InitializeComponent();
            xAutoConnectSettings.DataContext = autoConnectViewModel;
            // The settings panel binds to the auto-connect view model; the rest of the page binds
            // to the main window view model.
            this.DataContext = mmvmViewModel;
            Loaded += AutoConnect_Loaded;
        }

        private void AutoConnect_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_mmvmViewModel != null)
            {
                // Removing before adding keeps a single subscription even if Loaded fires more
                // than once.
                m_mmvmViewModel.SavePreferences -= SavePreferences;
                m_mmvmViewModel.SavePreferences += SavePreferences;
                // Pushes the current dirty state at once; later changes arrive through the
                // PropertyChanged handler below.
                m_mmvmViewModel.SetPreferencesDirty(autoConnectViewModel.IsDirty, true);
                autoConnectViewModel.PropertyChanged -= AutoConnectViewModel_PropertyChanged;
                autoConnectViewModel.PropertyChanged += AutoConnectViewModel_PropertyChanged;
            }
        }

        private void AutoConnectViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == nameof(autoConnectViewModel.IsDirty))
            {
                m_mmvmViewModel.SetPreferencesDirty(autoConnectViewModel.IsDirty, true);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (m_mmvmViewModel != null)
                    {
                        autoConnectViewModel.PropertyChanged -= AutoConnectViewModel_PropertyChanged;
                        m_mmvmViewModel.SavePreferences -= SavePreferences;
                        m_mmvmViewModel.ResetPreferencesDirty();
                    }
                    xAutoConnectSettings.DataContext = null;
                    this.DataContext = null;
                    master = null;
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        #endregion

        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            {
                // Returns to the default menu through the main window; nothing happens if the main
                // window is not a Vocom2.
                Vocom2 w = Application.Current?.MainWindow as Vocom2;
                w?.DefaultMenuClick(null, null);
            }
        }

        private void SavePreferences(object sender, SaveConfigurationEventArgs e)
        {
            // After Dispose, master is null, so a save raised then is ignored and leaves the event
            // args untouched.
            if (master == null) return;
            e.Handled = true;
            Mouse.OverrideCursor = Cursors.Wait;
            // The &= keeps a failure reported by another subscriber: once Success is false it
            // stays false, and only then is the failure message set.
            e.Success &= autoConnectViewModel.SavePreferences();
            if (!e.Success)
            {
                e.Message = VCIConfig.LangResources.Resources.MsgSetPreferencesFailed;
            }
            Mouse.OverrideCursor = null;
        }
    }
}
