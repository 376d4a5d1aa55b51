/*
 * A WPF settings page for the per-module log levels and the log stream size of the device gate
 * behind FrameworkMaster. The constructor reads the current values through GetLogLevel into the
 * text boxes and radio buttons, then stores them as one text snapshot. Every edit rebuilds that
 * text and compares it with the snapshot, reporting dirty and valid state to MainWindowViewModel.
 * When the view model raises SavePreferences, each value is written back with SetLogLevel and the
 * snapshot is retaken. Dispose unhooks the view model and clears the lists, after which
 * UpdateContent does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VCIConfig.ViewModel;
using VocomDevices.LocateDllApi.Constants;
using LorreLor;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// Interaction logic for LoggingPreferences.xaml
    /// </summary>
    public partial class LoggingPreferences : UserControl, IDisposable
    {
        /// <summary>
        /// Source of mVocom2DeviceGate for all reads and writes; set to null on dispose, which
        /// makes UpdateContent and SavePreferences return early.
        /// </summary>
        private FrameworkMaster master;
        private readonly MainWindowViewModel m_mmvmViewModel;
        /// <summary>
        /// Holds whether the stream size input is acceptable; CheckForChanges recomputes it and the
        /// size text box binds to it once it becomes that box's DataContext in the Loaded handler.
        /// </summary>
        private readonly SizeValidator sizeValidator = new SizeValidator();


        /// <summary>
        /// Pairs a logging key used with the gate with the text box that shows its level.
        /// </summary>
        private class LoggingModul
        {
            public string Name { get; set; }

            public TextBox View { get; set; }

            /// <summary>
            /// Default until a GetLogLevel call for this key succeeds.
            /// </summary>
            public string Value { get; set; } = VocomLoggingDefines.VocomLoggingLevelEnum.ALL_LEVEL.ToString();
        }

        /// <summary>
        /// One entry per level text box; UpdateContent, SavePreferences and GetAllSettingsString
        /// all walk this list in the same order.
        /// </summary>
        private List<LoggingModul> mModule;
        private readonly LoggingModul mStreamSize;
        /// <summary>
        /// A single context menu shared by all eight level buttons; mCurrentLevel records which
        /// text box it fills.
        /// </summary>
        private ContextMenu mLogLevelsMenu = null;
        private TextBox mCurrentLevel = null;
        /// <summary>
        /// Text snapshot of the last read or saved state; while it is null, CheckForChanges reports
        /// nothing.
        /// </summary>
        private string oldSettings = null;
        private bool Disposed = false;

        #region Konstruktor

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="master">framework master</param>
        public LoggingPreferences(FrameworkMaster master, MainWindowViewModel mmvmViewModel)
        {
            this.master = master;

            m_mmvmViewModel = mmvmViewModel;
            DataContext = mmvmViewModel;

            // Must run before the module list is built, because the list takes the named text
            // boxes that InitializeComponent creates.
            InitializeComponent();
            Loaded += LoggingPreferences_Loaded;

            mModule = new List<LoggingModul>()
            {
                new LoggingModul()
                {
                    Name = "J2534",
                    View = xJ2534Level,
                },

                new LoggingModul()
                {
                    Name = "J2534-1",
                    View = xJ2534_1Level
                },

                new LoggingModul()
                {
                    Name = "RP1210C",
                    View = xRP1210CLevel
                },

                new LoggingModul()
                {
                    Name = "VocomConfiguration",
                    View = xConfigLevel
                },

                new LoggingModul()
                {
                    Name = "VocomLocate",
                    View = xLocateLevel
                },

                new LoggingModul()
                {
                    Name = "VocomService",
                    View = xServiceLevel
                },

                new LoggingModul()
                {
                    Name = "VocomConfiguratorGUI",
                    View = xVCIConfigLevel
                },

                new LoggingModul()
                {
                    Name = $"VocomMonitor",
                    View = xMonitorLevel
                }
            };

            // The stream size shares the log level API under its own key. It has no View, so the
            // per-module loops skip it. Its value is either "INFINITE" or a size given as digits,
            // and stays "INFINITE" when the read fails.
            mStreamSize = new LoggingModul()
            {
                Name = "_StreamSize",
                Value = "INFINITE"
            };

            // The menu copies font settings from xJ2534Level, so it too needs InitializeComponent
            // first.
            __InitLogLevelContexMenu();

            // UpdateContent checks radio buttons, which raises the Checked handlers; they reach
            // CheckForChanges, but oldSettings is still null, so no dirty state is reported before
            // the baseline exists.
            UpdateContent();
            // Taken after UpdateContent so the baseline matches what the controls show; at this
            // point IsLoaded is false, so the first comparison happens in the Loaded handler.
            oldSettings = GetAllSettingsString();
        }

        #endregion

        #region Event handler

        private void LoggingPreferences_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_mmvmViewModel is not null)
            {
                // Loaded can fire more than once, so the handler is removed before it is added;
                // this keeps a single subscription and stops a save from writing everything twice.
                m_mmvmViewModel.SavePreferences -= SavePreferences;
                m_mmvmViewModel.SavePreferences += SavePreferences;
            }

            // First comparison against the baseline, now that IsLoaded is true; it also sets
            // sizeValidator.IsValid before the size box is bound to it on the next line.
            CheckForChanges();

            xLimitedSizeValue.DataContext = sizeValidator;
        }

        #endregion

        #region Zerstörung

        /// <summary>
        /// Steuerelement freigeben
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
            __DisposeControl();
        }

        /// <summary>
        /// Steuerelement freigeben
        /// </summary>
        private void __DisposeControl()
        {

            if (m_mmvmViewModel is not null)
            {
                m_mmvmViewModel.SavePreferences -= SavePreferences;
                // Clears the dirty flag this page set on the view model, so leaving the page does
                // not leave a pending save state behind.
                m_mmvmViewModel.ResetPreferencesDirty();
            }

            DataContext = null;

            // Liste löschen
            if (mModule != null)
            {
                mModule.Clear();
            }

            // Menü entfernen
            if (mLogLevelsMenu != null)
            {
                if (mLogLevelsMenu.Items != null)
                {
                    mLogLevelsMenu.Items.Clear();
                }
            }

            mModule = null;
            mLogLevelsMenu = null;
            mCurrentLevel = null;
            master = null;
        }

        #endregion

        /// <summary>
        /// Aktuelle Anzeige aktualisieren
        /// </summary>
        private void UpdateContent()
        {
            if (Disposed)
                return;

            // Überprüfen, ob Master vorhanden
            if (master == null)
                return;

            string level = null;

            for (int i = 0; i < mModule.Count; i++)
            {
                LoggingModul refElement = mModule[i];

                // On failure the value and the text box keep what they had; the level variable is
                // reused for the stream size read below.
                if (master.mVocom2DeviceGate.GetLogLevel(refElement.Name, out level) == LocateApiResult.Vocom2Ok)
                {
                    refElement.Value = level;

                    if (refElement.View != null)
                    {
                        refElement.View.Text = refElement.Value;
                    }
                }
            }

            if (master.mVocom2DeviceGate.GetLogLevel(mStreamSize.Name, out level) == LocateApiResult.Vocom2Ok)
            {
                mStreamSize.Value = level;
            }

            // "INFINITE" selects the unlimited option and leaves the size box as it is; any other
            // value, for example "1048576", selects the limited option and goes into the size box
            // unchanged.
            if (mStreamSize.Value == "INFINITE")
            {
                xUnlimitedSize.IsChecked = true;
                return;
            }

            xLimitedSize.IsChecked = true;
            xLimitedSizeValue.Text = mStreamSize.Value;
        }

        /// <summary>
        /// ViewModel Aufruf zum Speichern der Logging Einstellungen
        /// </summary>
        private void SavePreferences(object sender, SaveConfigurationEventArgs e)
        {
            // Überprüfen, ob Master vorhanden
            if (master == null)
                return;

            // Marking the event handled tells the caller this page took care of the save;
            // e.Success is only ever cleared here, never set to true.
            e.Handled = true;
            Mouse.OverrideCursor = Cursors.Wait;

            // Loglevel 
            StringBuilder buffer = new StringBuilder();

            for (int i = 0; i < mModule.Count; i++)
            {
                LoggingModul refElement = mModule[i];

                // A module whose View is null is written with an empty string.
                buffer.Clear();

                if (refElement.View != null)
                {
                    buffer.Append(refElement.View.Text);
                }

                // A failing module does not stop the loop; the remaining modules are still
                // written, and only the overall success flag records the failure.
                if (master.mVocom2DeviceGate.SetLogLevel(refElement.Name, buffer.ToString()) != LocateApiResult.Vocom2Ok)
                {
                    e.Success = false;
                }
            }

            // Stream Größe
            buffer.Clear();
            // IsChecked is a nullable bool; Convert.ToBoolean turns null into false, so an
            // undetermined state writes the typed size.
            if (Convert.ToBoolean(xUnlimitedSize.IsChecked))
            {
                buffer.Append("INFINITE");
            }
            else
            {
                buffer.Append(xLimitedSizeValue.Text);
            }

            if (master.mVocom2DeviceGate.SetLogLevel(mStreamSize.Name, buffer.ToString()) != LocateApiResult.Vocom2Ok)
            {
                e.Success = false;
            }

            // The snapshot is retaken from the controls, so the following CheckForChanges normally
            // finds no difference, returns false and, on a loaded page, tells the view model the
            // page is clean and valid again.
            oldSettings = GetAllSettingsString();
            e.Success &= !CheckForChanges();

            if (!e.Success)
            {
                e.Message = LangResources.Resources.MsgSetPreferencesFailed;
            }

            Mouse.OverrideCursor = null;
        }

        #region Zahlengenaue Eingabe

        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e == null)
                return;

            if (!(sender is TextBox))
                return;

            // Cancels the input when the last character of the composed text is not a digit, so
            // the size box accepts only digits typed in.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        #endregion

        #region Content - Anzeige anpassen

        private void LoggingPreferencesViewSizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        #endregion

        #region Navigation

        /// <summary>
        /// Zurück auf den Default
        /// </summary>
        private void GoBackClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no application or the main window is not a Vocom2.
            Vocom2 masterWindow = Application.Current?.MainWindow as Vocom2;

            if (masterWindow != null)
            {
                masterWindow.DefaultMenuClick(null, null);
            }
        }

        #endregion

        /// <summary>
        /// Zeigt das Log Level Context Menü (Aufruf durch Benutzer)
        /// </summary>
        private void OpenLogLevelMenuClick(object sender, RoutedEventArgs e)
        {
            Button target = sender as Button;
            if (target == null)
                return;

            if (target.ContextMenu == null)
                return;

            // Maps the clicked button to its text box; for a button not listed here mCurrentLevel
            // keeps its earlier value.
            if (target == xJ2534Btn)
            {
                mCurrentLevel = xJ2534Level;
            }

            if (target == xJ2534_1Btn)
            {
                mCurrentLevel = xJ2534_1Level;
            }

            if (target == xRP1210CBtn)
            {
                mCurrentLevel = xRP1210CLevel;
            }

            if (target == xConfigBtn)
            {
                mCurrentLevel = xConfigLevel;
            }

            if (target == xLocateBtn)
            {
                mCurrentLevel = xLocateLevel;
            }

            if (target == xServiceBtn)
            {
                mCurrentLevel = xServiceLevel;
            }

            if (target == xVCIConfigBtn)
            {
                mCurrentLevel = xVCIConfigLevel;
            }

            if (target == xMonitorBtn)
            {
                mCurrentLevel = xMonitorLevel;
            }

            // The menu opens below the chosen text box, not below the button that was clicked.
            target.ContextMenu.PlacementTarget = mCurrentLevel;
            target.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            target.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Log Level Context Menü Menüeintrag wurde ausgewählt 
        /// </summary>
        private void LogLevelContextMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Überprüfen, ob ein Log Level ausgewählt ist
            if (mCurrentLevel == null)
                return;

            MenuItem target = sender as MenuItem;
            if (target != null)
            {
                // The header is the enum name of the level, so the box receives text such as
                // "ERROR_LEVEL", which is then passed to SetLogLevel as is when saving.
                mCurrentLevel.Text = target.Header as string;
            }

            // Reset so a later menu item click does nothing until a level button opens the menu
            // again.
            mCurrentLevel = null;
            CheckForChanges();
        }

        /// <summary>
        /// Context Menu für das Auswählen des Log Levels erzeugen
        /// </summary>
        private void __InitLogLevelContexMenu()
        {
            // Builds the menu once; later calls keep the existing one.
            if (mLogLevelsMenu != null)
                return;

            mLogLevelsMenu = new ContextMenu();
            mLogLevelsMenu.FontSize = xJ2534Level.FontSize;
            mLogLevelsMenu.FontWeight = xJ2534Level.FontWeight;

            // Sets the colour only when the resource is found as a SolidColorBrush; otherwise the
            // menu keeps its default foreground.
            SolidColorBrush foreground = TryFindResource("BrushComplement-4") as SolidColorBrush;
            if (foreground != null)
            {
                mLogLevelsMenu.Foreground = foreground;
            }

            MenuItem newItem = new MenuItem();
            newItem.Header = VocomLoggingDefines.VocomLoggingLevelEnum.ALL_LEVEL.ToString();
            newItem.Tag = VocomLoggingDefines.VocomLoggingLevelEnum.ALL_LEVEL;
            newItem.Click += LogLevelContextMenuItemClick;
            mLogLevelsMenu.Items.Add(newItem);

            newItem = new MenuItem();
            newItem.Header = VocomLoggingDefines.VocomLoggingLevelEnum.ERROR_LEVEL.ToString();
            newItem.Tag = VocomLoggingDefines.VocomLoggingLevelEnum.ERROR_LEVEL;
            newItem.Click += LogLevelContextMenuItemClick;
            mLogLevelsMenu.Items.Add(newItem);

            newItem = new MenuItem();
            newItem.Header = VocomLoggingDefines.VocomLoggingLevelEnum.INFO_LEVEL.ToString();
            newItem.Tag = VocomLoggingDefines.VocomLoggingLevelEnum.INFO_LEVEL;
            newItem.Click += LogLevelContextMenuItemClick;
            mLogLevelsMenu.Items.Add(newItem);

            newItem = new MenuItem();
            newItem.Header = VocomLoggingDefines.VocomLoggingLevelEnum.OFF.ToString();
            newItem.Tag = VocomLoggingDefines.VocomLoggingLevelEnum.OFF.ToString();
            newItem.Click += LogLevelContextMenuItemClick;
            mLogLevelsMenu.Items.Add(newItem);

            newItem = new MenuItem();
            newItem.Header = VocomLoggingDefines.VocomLoggingLevelEnum.WARN.ToString();
            newItem.Tag = VocomLoggingDefines.VocomLoggingLevelEnum.WARN;
            newItem.Click += LogLevelContextMenuItemClick;
            mLogLevelsMenu.Items.Add(newItem);

            // Menüs setzen
            xJ2534Btn.ContextMenu = mLogLevelsMenu;
            xJ2534_1Btn.ContextMenu = mLogLevelsMenu;
            xRP1210CBtn.ContextMenu = mLogLevelsMenu;
            xConfigBtn.ContextMenu = mLogLevelsMenu;
            xLocateBtn.ContextMenu = mLogLevelsMenu;
            xServiceBtn.ContextMenu = mLogLevelsMenu;
            xVCIConfigBtn.ContextMenu = mLogLevelsMenu;
            xMonitorBtn.ContextMenu = mLogLevelsMenu;
        }

        #region Change Detection

        private void xUnlimitedSize_Checked(object sender, RoutedEventArgs e)
        {
            CheckForChanges();
        }

        private void xLimitedSize_Checked(object sender, RoutedEventArgs e)
        {
            CheckForChanges();
        }

        private void xLimitedSizeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckForChanges();
        }

        /// <summary>
        /// Builds one line per key from what the controls show now, not from the Value fields, for
        /// example "J2534: ERROR_LEVEL" and "_StreamSize: INFINITE"; two states count as equal only
        /// if every line matches.
        /// </summary>
        private string GetAllSettingsString()
        {
            StringBuilder response = new StringBuilder();

            foreach (var item in mModule)
            {
                response.AppendLine($"{item.Name}: {item.View?.Text}");
            }

            // Matches the save logic, so the size text is ignored while the unlimited option is
            // checked.
            if (xUnlimitedSize.IsChecked == true)
            {
                response.AppendLine($"{mStreamSize.Name}: INFINITE");
            }
            else
            {
                response.AppendLine($"{mStreamSize.Name}: {xLimitedSizeValue.Text}");
            }

            return response.ToString();
        }

        /// <summary>
        /// Returns true when the controls differ from the last snapshot; before the baseline exists
        /// or while not loaded it returns false and reports nothing to the view model.
        /// </summary>
        private bool CheckForChanges()
        {
            bool result = false;
            if (oldSettings != null && IsLoaded)
            {
                result = oldSettings != GetAllSettingsString();
                // && binds tighter than ||, so unlimited is always valid, and limited needs a
                // nonzero uint: "4096" passes, while "0", "" or "5000000000" (above uint.MaxValue)
                // fail.
                sizeValidator.IsValid = xUnlimitedSize.IsChecked == true || uint.TryParse(xLimitedSizeValue.Text, out uint res) && res != 0;
                
                if (m_mmvmViewModel is not null)
                {
                    m_mmvmViewModel.SetPreferencesDirty(result, sizeValidator.IsValid);
                }
            }

            return result;
        }

        /// <summary>
        /// IsValid is read and written through the base class's GetValue and SetValue.
        /// </summary>
        private class SizeValidator : VocomViewModel.INotifyPropertyChangedDictionaryImpl
        {
            public bool IsValid
            {
                get => GetValue<bool>();
                set => SetValue(value);
            }
        }
        #endregion
    }
}
