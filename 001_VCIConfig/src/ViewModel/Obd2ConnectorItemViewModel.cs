/*
 * View-model for one OBD2 connector row, showing a test state, result text, baud rate and status
 * icon. The constructor colours the given pins through the inherited SetColor and fixes the row's
 * background brush. SetState moves the row between TrafficState values: it fills IsSelected,
 * Baudrate and Result for that state and picks StateIcon from a table indexed by the state's
 * numeric value. StateIconKind and RefreshCommand are small holders the view binds to.
 * TrafficState has alias names that share values with the main states.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VCIConfig.LangResources;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    internal class Obd2ConnectorItemViewModel : Obd2ConnectorViewModel
    {
        #region Properties
        public bool IsSelected { get { return GetValue<bool>(); } set { SetValue(value); } }   // selected must be enabled
        public string Description { get; }
        public string DummyDescription { get { return GetValue<string>(); } set { SetValue(value); } }
        public Brush BackgroundBrush { get; }
        public int Priority { get; set; }
        public bool PinOnly { get; set; }        // special case: only pins, no traffic
        /// <summary>
        /// Always the opposite of PinOnly, with no storage of its own.
        /// </summary>
        public bool IsInterface { get { return !PinOnly; } }
        /// <summary>
        /// Static defaults copied into TopMargin and Height by the constructor; later changes to
        /// the instance values do not affect them.
        /// </summary>
        public static int DefaultTopMargin { get { return 20; } }
        public int TopMargin { get { return GetValue<int>(); } set { SetValue(value); } }
        public static int DefaultHeight { get { return 40; } }
        public int Height { get { return GetValue<int>(); } set { SetValue(value); } }

        #region Result
        /// <summary>
        /// Written only by SetState, which leaves it unchanged for NoTraffic when updateViewOnFail
        /// is false.
        /// </summary>
        public TrafficState State
        {
            get { return GetValue<TrafficState>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// Used when setting state to Traffic
        /// </summary>
        public string Baudrate { get { return GetValue<string>(); } set { SetValue(value); } }

        public string DummyBaudrate { get { return GetValue<string>(); } set { SetValue(value); } }

        public string Result { get { return GetValue<string>(); } set { SetValue(value); } }
        public string DummyResult { get { return GetValue<string>(); } set { SetValue(value); } }

        /// <summary>
        /// Indexed by (int)TrafficState, so the entry order must stay NotTested, NotSupported,
        /// NotDetected, NoTraffic, Traffic, Testing, TestCancelled, and a new state needs an entry
        /// at its value. The resistor icons use size 12 and the rest use the default size 16.
        /// </summary>
        private static readonly StateIconKind[] StateIcons = {
            StateIconKind.None,
            new StateIconKind(PackIconKind.Resistor, 12, Color.FromRgb(0x8E, 0x94, 0x8C)),  // ColorGray
            new StateIconKind(PackIconKind.Resistor, 12, Color.FromRgb(0x8E, 0x94, 0x8C)),
            new StateIconKind(PackIconKind.CancelCircle, Color.FromRgb(0xE8, 0x48, 0x49)),  // Red
            new StateIconKind(PackIconKind.CheckCircleOutline, Color.FromRgb(0x28, 0xAC, 0x60)),    // Green
            new StateIconKind(PackIconKind.TestTube, Color.FromRgb(0x20, 0x26, 0x2E)),
            new StateIconKind(PackIconKind.CancelCircle, Color.FromRgb(0x8E, 0x94, 0x8C)),
        };
        public StateIconKind StateIcon
        {
            get { return GetValue<StateIconKind>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// None returns a fresh disabled, collapsed instance on every access, so rows never share
        /// one RefreshCommand.
        /// </summary>
        public RefreshCommand Refresh { get; set; } = RefreshCommand.None;

        #endregion Result
        #endregion Properties
        /// <summary>
        /// Each listed pin number gets pinColor; with no pin numbers, only the background brush is
        /// set.
        /// </summary>
        public Obd2ConnectorItemViewModel(string description, PinColor pinColor, params int[] coloredPinNumbers)
        {
            TopMargin = DefaultTopMargin;
            Height = DefaultHeight;
            StateIcon = StateIconKind.None;

            Description = description;
            BackgroundBrush = Obd2PinViewModel.GetBackgroundBrush(pinColor);
            for ( int i=0; i<coloredPinNumbers.Length; ++i )
                SetColor( coloredPinNumbers[i], pinColor );

           
        }

        #region Methods
        /// <summary>
        /// Sets the ConnectionTest state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="resultText">The result text.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="continuous">if set to <c>true</c> [continuous].</param>
        /// <param name="updateViewOnFail">if set to <c>true</c> is always update the view.</param>
        public void SetState( TrafficState state, string resultText = null, string baudRate = null, bool continuous = false, bool updateViewOnFail = true )
        {
            // With updateViewOnFail false, a NoTraffic result leaves State as it was, but
            // IsSelected, Baudrate, Result and StateIcon below are still updated.
            if ( updateViewOnFail ||  state != TrafficState.NoTraffic )
                State = state;

            // Detected, Success and Cancelled share values with Traffic, NotTested and
            // TestCancelled, so they take those cases.
            switch ( state )
            {
                case TrafficState.NotTested:
                    IsSelected = false;
                    Baudrate = string.Empty;
                    Result = resultText ?? Resources.ConnectionTestResult_NotTested;
                    break;
                case TrafficState.NotSupported:
                    IsSelected = false;
                    Baudrate = string.Empty;
                    Result = resultText ?? Resources.ConnectionTestResult_NotSupported;
                    break;
                case TrafficState.NotDetected:
                    IsSelected = false;
                    Baudrate = string.Empty;
                    Result = resultText ?? Resources.ConnectionTestResult_NotDetected;
                    break;
                case TrafficState.NoTraffic:
                    // NoTraffic and Traffic keep the row selected only during continuous testing.
                    IsSelected = continuous;
                    Baudrate = string.Empty;
                    Result = resultText ?? Resources.ConnectionTestResult_NoTraffic;
                    break;
                case TrafficState.Traffic:
                    IsSelected = continuous;
                    Baudrate = baudRate ?? string.Empty;
                    // Empty text or "0" falls back to the standard traffic text; any other text is
                    // shown as it is.
                    if ( string.IsNullOrEmpty(resultText) || resultText == "0" )
                        Result = Resources.ConnectionTestResult_Traffic;
                    else
                        Result = resultText;
                    break;
                // Testing and TestCancelled leave Baudrate as it was.
                case TrafficState.Testing:
                    IsSelected = true;
                    Result = resultText ?? Resources.ConnectionTestResult_Testing;
                    break;
                case TrafficState.TestCancelled:
                    IsSelected = false;
                    Result = resultText ?? Resources.ConnectionTestResult_NotTested;
                    break;
                // Reached only for a value outside the enum; for example, (TrafficState)9 with
                // text "x" gives Result "9 x".
                default:
                    IsSelected = false;
                    Result = string.IsNullOrEmpty(resultText) ? state.ToString() : $"{state} {resultText}";
                    break;
            }

            // Values 0 to 6 index the table directly, so Traffic (4) picks the check-circle entry;
            // an undefined value such as 9 would fall outside the table and gets the shared None
            // icon instead.
            StateIcon = System.Enum.IsDefined(typeof(TrafficState), state) ? StateIcons[(int)state] : StateIconKind.None;
        }
        #endregion Methods

        #region Subclasses
        /// <summary>
        /// Fixed description of an icon; each instance makes its own SolidColorBrush from the
        /// colour.
        /// </summary>
        public class StateIconKind
        {
            /// <summary>
            /// One shared transparent circle, used when no state icon applies.
            /// </summary>
            public static StateIconKind None { get; } = new StateIconKind(PackIconKind.CircleOutline, Colors.Transparent);

            public PackIconKind Kind { get; }
            public SolidColorBrush Foreground { get; }
            public int Size { get; }
            /// <summary>
            /// Uses the default size of 16.
            /// </summary>
            public StateIconKind(PackIconKind kind, Color color) : this(kind, 16, color) { }
            public StateIconKind(PackIconKind kind, int size, Color color)
            {
                Kind = kind;
                Foreground = new SolidColorBrush(color);
                Size = size;
            }
        }

        /// <summary>
        /// Bindable state of a row's refresh button; a row starts with RefreshCommand.None, and the
        /// public setter lets callers replace it.
        /// </summary>
        public class RefreshCommand : INotifyPropertyChangedDictionaryImpl
        {
            /// <summary>
            /// Gets the command.
            /// </summary>
            public ICommand Command { get { return GetValue<ICommand>(); } set { SetValue(value); } }
            /// <summary>
            /// Gets the tool tip.
            /// </summary>
            public string ToolTip { get { return GetValue<string>(); } set { SetValue(value); } }
            /// <summary>
            /// Gets a value indicating whether [is running].
            /// </summary>
            public bool IsRunning { get { return GetValue<bool>(); } set { SetValue(value); } }
            /// <summary>
            /// Gets a value indicating whether this instance is enabled.
            /// </summary>
            public bool IsEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
            /// <summary>
            /// Gets the visibility.
            /// </summary>
            public Visibility Visibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }
            /// <summary>
            /// Initializes a new, disabled and collapsed refresh command.
            /// </summary>
            public RefreshCommand() : base(true, false)
            {
                // Every property is set explicitly, so a new command has no action and no tooltip,
                // is not running, and is disabled and collapsed.
                Command = null;
                ToolTip = null;
                IsRunning = false;
                IsEnabled = false;
                Visibility = Visibility.Collapsed;
            }
            /// <summary>
            /// Gets a new refresh command without a command.
            /// </summary>
            /// <value>
            /// The none.
            /// </value>
            public static RefreshCommand None { get { return new RefreshCommand(); } }
        }

        /// <summary>
        /// The numeric values index StateIcons, so they must stay 0 to 6 in this order.
        /// </summary>
        public enum TrafficState
        {
            NotTested = 0,
            NotSupported = 1,   // Displayed in gray, no value
            NotDetected = 2,
            NoTraffic = 3,
            Traffic = 4,        // Displayed in green
            Testing = 5,
            TestCancelled = 6,
            /// <summary>
            /// A test found its interface: shown as Traffic, with the detected baud rate.
            /// </summary>
            Detected = Traffic,
            /// <summary>
            /// A pass ended normally with the line still testing, i.e. it showed no result (a
            /// failed CAN2 test is not shown): back to NotTested.
            /// </summary>
            Success = NotTested,
            /// <summary>
            /// The aliases add no new values, so Enum.IsDefined and the switch in SetState treat
            /// them as their target states, and ToString of such a value may return either name.
            /// </summary>
            Cancelled = TestCancelled,
        }
        #endregion Subclasses
    }
}
