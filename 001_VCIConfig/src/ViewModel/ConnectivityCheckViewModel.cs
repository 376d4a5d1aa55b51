/*
 * Collects the output of a connectivity test run and turns it into rows for a WPF list. Text lines
 * arrive through AddOutput, which groups them into one item per test block. AddError and AddFatal
 * only store lines under a lock until DisplayErrorAndFatal appends them as two summary items.
 * Every change to the bound collection goes through the dispatcher given to the constructor, so
 * these methods can be called from a worker thread. Clear resets the collection, the current block
 * and both stored lists before a new run.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// Class containing the information shown in Test connectivity 
    /// </summary>
    internal class ConnectivityCheckViewModel : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// UI dispatcher; every write to ConnectivityCheckItems and m_cciCurrentItem is marshalled
        /// through it.
        /// </summary>
        private readonly Dispatcher m_dDispatcher;
        private bool m_fIsTesting;
        /// <summary>
        /// Filled by AddError from any thread and emptied by Clear; every access locks the list
        /// itself, and m_sFatalText is handled the same way.
        /// </summary>
        private readonly List<string> m_sErrorText = new List<string>();
        private readonly List<string> m_sFatalText = new List<string>();
        /// <summary>
        /// Item that receives the following output lines; null means the next non-blank line starts
        /// a new item.
        /// </summary>
        private ConnectivityCheckItem m_cciCurrentItem;

        public System.Windows.Input.ICommand BackCommand { get; private set; }
        public System.Windows.Input.ICommand StartCommand { get; private set; }

        /// <summary>
        /// Raises a change notification only when the value actually changes; the CanExecute checks
        /// of both commands read this flag.
        /// </summary>
        public bool IsTesting { get { return m_fIsTesting; } set { if ( value != m_fIsTesting ) { m_fIsTesting = value; NotifyPropertyChanged(); } } }

        public ObservableCollection<ConnectivityCheckItem> ConnectivityCheckItems { get; set; } = new ObservableCollection<ConnectivityCheckItem>();

        /// <summary>
        /// The start action is supplied by the caller, so the work of a test run lives outside this
        /// class, which only gates it through CanExecuteStartCommand.
        /// </summary>
        public ConnectivityCheckViewModel( System.Action<object> _actionExecuteMethod, Dispatcher _dDispatcher )
        {
            m_dDispatcher = _dDispatcher;

            BackCommand = new RelayCommand(ExecuteBackCommand, CanExecuteBackCommand);
            StartCommand = new RelayCommand(_actionExecuteMethod, CanExecuteStartCommand);
        }

        /// <summary>
        /// This method is used to start up the test connectivity automatically when the Test Connectivity page has been loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnViewLoaded( object sender, RoutedEventArgs e )
        {
            // The wait runs on a pool thread so the UI thread is not blocked, and only the Execute
            // call is queued back onto the UI thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                //Ekstra sleep, hvis View er lavet som UserControl og vises i Popup (skal minimum være 333)
                System.Threading.Thread.Sleep(333);

                m_dDispatcher.BeginInvoke((System.Action)(() =>
                {
                    StartCommand.Execute(null);
                }));
            });
        }

        public void OnViewUnloaded( object sender, RoutedEventArgs e )
        {
        }

        private bool CanExecuteBackCommand( object parameter )
        {
            return !IsTesting;
        }

        /// <summary>
        /// Queued asynchronously; nothing happens if there is no dispatcher, no current
        /// application, or the main window is not a Vocom2.
        /// </summary>
        private void ExecuteBackCommand( object parameter )
        {
            m_dDispatcher?.BeginInvoke((System.Action)(() =>
            {
                (System.Windows.Application.Current?.MainWindow as Vocom2)?.DefaultMenuClick(null, null);
            }));
        }

        private bool CanExecuteStartCommand(object parameter)
        {
            return !IsTesting;
        }

        public void Clear()
        {
            // Invoke blocks the caller until the UI thread has finished the reset, so output added
            // afterwards lands in an empty list.
            m_dDispatcher.Invoke((System.Action)(() =>
            {
                // Writes the field directly, so no IsTesting change notification is raised here.
                m_fIsTesting = false;
                m_cciCurrentItem = null;
                ConnectivityCheckItems.Clear();
                lock ( m_sErrorText )
                    m_sErrorText.Clear();
                lock ( m_sFatalText )
                    m_sFatalText.Clear();
            }));
        }

        /// <summary>
        /// Each call is one line of output. A block is a test name line followed by info and result
        /// lines, and a blank line closes it. Example: "CAN", "Bus found", "Result: Okay", "" gives
        /// one item with TestName "CAN", TestInfo "Bus found" and TestResult true.
        /// </summary>
        public void AddOutput( string data )
        {
            Logger.Debug("ConnectivityCheck: " + data);
            m_dDispatcher.Invoke((System.Action)(() =>
            {
                // Null or whitespace closes the current block and leaves its item unchanged.
                if ( string.IsNullOrWhiteSpace(data) )
                {
                    m_cciCurrentItem = null;
                    return;
                }

                if ( m_cciCurrentItem == null )
                {
                    m_cciCurrentItem = new ConnectivityCheckItem { TestName = data };
                    ConnectivityCheckItems.Add(m_cciCurrentItem);
                }
                else
                {
                    // The match ignores case. A result line counts as passed unless it contains
                    // NOT OKAY, so "Result: not okay" gives false and "Result: failed" gives true.
                    // Other lines overwrite TestInfo, so only the last info line of a block is
                    // kept.
                    if ( data.ToUpper().StartsWith("RESULT:") )
                        m_cciCurrentItem.TestResult = !data.ToUpper().Contains("NOT OKAY");
                    else
                        m_cciCurrentItem.TestInfo = data;
                }
            }));
        }

        /// <summary>
        /// Null is ignored, but an empty string is still stored as "ERROR: ". Nothing is shown
        /// until DisplayErrorAndFatal runs.
        /// </summary>
        public void AddError( string data )
        {
            if ( data != null )
            {
                Logger.Warning("ConnectivityCheck ERROR: " + data);
                lock ( m_sErrorText )
                    m_sErrorText.Add("ERROR: " + data);
            }
        }

        /// <summary>
        /// Same as AddError, but for the fatal list.
        /// </summary>
        public void AddFatal( string data )
        {
            if ( data != null )
            {
                Logger.Warning("ConnectivityCheck FATAL: " + data);
                lock ( m_sFatalText )
                    m_sFatalText.Add("FATAL: " + data);
            }
        }

        /// <summary>
        /// Used to put text into ConnectivityCheckItems collection of data into GUI
        /// </summary>
        public void DisplayErrorAndFatal()
        {
            // Adds at most one item per list, each with all its lines joined by CRLF and no
            // TestName. The lists are not emptied here, so a second call before Clear adds the
            // same text again.
            m_dDispatcher.Invoke((System.Action)(() =>
            {
                lock ( m_sErrorText )
                {
                    if ( m_sErrorText.Count > 0 )
                    {
                        // A null TestResult leaves both icons hidden, so errors show as neither
                        // pass nor fail.
                        ConnectivityCheckItem cci = new ConnectivityCheckItem { TestInfo = string.Join("\r\n", m_sErrorText.ToArray()), TestResult = null };
                        ConnectivityCheckItems.Add(cci);
                    }
                }
                lock ( m_sFatalText )
                {
                    if ( m_sFatalText.Count > 0 )
                    {
                        // False shows the failure icon for the fatal lines.
                        ConnectivityCheckItem cci = new ConnectivityCheckItem { TestInfo = string.Join("\r\n", m_sFatalText.ToArray()), TestResult = false };
                        ConnectivityCheckItems.Add(cci);
                    }
                }
            }));
        }

        /// <summary>
        /// One row of the list. Its visibility properties are derived in the setters of TestResult,
        /// TestName and TestInfo, so the view only binds to them.
        /// </summary>
        public class ConnectivityCheckItem : INotifyPropertyChangedDictionaryImpl
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ConnectivityCheckItem"/> class.
            /// </summary>
            public ConnectivityCheckItem()
            {
                // Icons start Hidden, which keeps their space in the layout, while name and info
                // start Collapsed until text is set.
                SuccessVisibility = Visibility.Hidden;
                FailureVisibility = Visibility.Hidden;
                NameVisibility = Visibility.Collapsed;
                InfoVisibility = Visibility.Collapsed;
            }

            /// <summary>
            /// Sets the TestResult.
            /// </summary>
            public bool? TestResult
            {
                get { return GetValue<bool?>(); }
                set
                {
                    SetValue(value);
                    // True shows only the success icon, false shows only the failure icon, and
                    // null hides both.
                    SuccessVisibility = (value == true) ? Visibility.Visible : Visibility.Hidden;
                    FailureVisibility = (value == false) ? Visibility.Visible : Visibility.Hidden;
                }
            }

            /// <summary>
            /// Sets the name of the test.
            /// </summary>
            public string TestName
            {
                get { return GetValue<string>(); }
                set
                {
                    SetValue(value);
                    // Null or empty text collapses the name; TestInfo follows the same rule.
                    NameVisibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            /// <summary>
            /// Sets the TestInfo.
            /// </summary>
            public string TestInfo
            {
                get { return GetValue<string>(); }
                set
                {
                    SetValue(value);
                    InfoVisibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            /// <summary>
            /// Gets the success visibility.
            /// </summary>
            public Visibility SuccessVisibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }

            /// <summary>
            /// Gets the fail visibility.
            /// </summary>
            public Visibility FailureVisibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }

            /// <summary>
            /// Gets the name visibility.
            /// </summary>
            public Visibility NameVisibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }

            /// <summary>
            /// Gets the info visibility.
            /// </summary>
            public Visibility InfoVisibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }

            /// <summary>
            /// Converts to string.
            /// </summary>
            /// <returns>The object as a String</returns>
            public override string ToString()
            {
                return $"TestName: <{TestName}>, TestResult: {TestResult}, TestInfo: <{TestInfo}>";
            }
        }
    }
}
