using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using VCIConfig.LangResources;
using VocomDevices;
using LorreLor.Data;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.Dialogs
{
    public class MaterialDialogViewModel : INotifyPropertyChangedDictionaryImpl
    {
        // Self
        //=================================================================================
        /// <summary>
        /// Do not shrink window on content change. (Default=true)
        /// </summary>
        public bool GrowOnly { get; set; } = true;

        /// <summary>
        /// Base constructor
        /// </summary>
        public MaterialDialogViewModel(FrameworkMaster master)
        {
            Master = master;
            // The serial number is captured once, here, and is the reference for every later
            // CheckDeviceChanged call. A null master or no current device leaves it null.
            SerialNumber = master?.mVocom2DeviceGate.CurrentDevice?.SerialNumber;
            //
            Messages = new ObservableCollection<string>();
            //
            SetProgress(ProgressEnum.Hidden);
        }

        /// <summary>
        /// Simple dialog, see methods to configure
        /// </summary>
        public MaterialDialogViewModel(FrameworkMaster master, string title, params string[] messages) : this(master)
        {
            // Content is set after the base constructor, so Messages already exists when
            // SetContent clears and fills it.
            SetContent(title, messages);
        }

        /// <summary>
        /// Task dialog, see methods to configure
        /// </summary>
        public MaterialDialogViewModel(FrameworkMaster master, Task<bool> task, string title, params string[] messages) : this(master, title, messages)
        {
            Task = task;
            // This overrides the Hidden progress set by the base constructor. A task dialog
            // therefore starts with an indeterminate bar.
            SetProgress(ProgressEnum.Indeterminate);
        }




        // Helper
        //=================================================================================

        /// <summary>
        /// FrameworkMaster reference
        /// </summary>
        public FrameworkMaster Master { get; }

        /// <summary>
        /// Contains serial number of the device, when dialog was created (if available)
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// Task, which runs on dialog open.
        /// (Do not yield IAsyncAction for task)
        /// </summary>
        public Task<bool> Task { get; }

        /// <summary>
        /// If true, the OkButtonAction will run as a task
        /// </summary>
        public bool IsOkButtonTask { get; private set; } = false;

        /// <summary>
        /// The preview input validator is executed before an input update is executed.
        /// The event args has been preview handled.
        /// 
        /// Return true to accept the input or false to deny the input.
        /// </summary>
        public Func<TextCompositionEventArgs, bool> PreviewInputValidator { get; private set; }

        /// <summary>
        /// The input validator is executed on input change.
        /// It prevents the Ok button beeing enabled.
        /// 
        /// Return true to validate the input.
        /// </summary>
        public Func<string, bool> InputValidator { get; private set; }

        /// <summary>
        /// If true, the device has changed compared to SerialNumber
        /// </summary>
        public bool DeviceChanged { get; private set; }




        // Properties
        //=================================================================================

        /// <summary>
        /// Dialog title
        /// </summary>
        public string Title
        {
            get => GetValue<string>();
            set => SafeSetValue(value);
        }

        /// <summary>
        /// Dialog message(s)
        /// </summary>
        public ObservableCollection<string> Messages { get; }

        /// <summary>
        /// Add access to first Messages entry
        /// </summary>
        public string Message
        {
            get => Messages.FirstOrDefault();
            // The message is changed inside a joint change so Message and Messages notify
            // together. An empty list gets a first entry instead of an index error.
            set => JointPropertyChange(delegate {
                if (Messages.Count == 0)
                    Messages.Add(value);
                else
                    Messages[0] = value;
            });
        }

        /// <summary>
        /// Dialog input (null, if not enabled)
        /// </summary>
        public string Input
        {
            get => GetValue<string>();
            set => SafeSetValue(value);
        }

        /// <summary>
        /// Get or set the dialog result
        /// </summary>
        public bool? DialogResult
        {
            get => GetValue<bool?>();
            set => SafeSetValue(value);
        }

        /// <summary>
        /// Icon variant visibility (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(Variant))]
        [ControlledBy(nameof(IconOverrideSource))]
        public Visibility VariantVisibility => !Enum.IsDefined(typeof(Variant), Variant) || !string.IsNullOrWhiteSpace(IconOverrideSource) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Vehicle category for the variant to display
        /// </summary>
        public Variant Variant
        {
            get => GetValue<Variant>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Icon override visibility
        /// </summary>
        [ControlledBy(nameof(IconOverrideSource))]
        public Visibility IconOverrideVisibility => string.IsNullOrWhiteSpace(IconOverrideSource) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Overrides the variant by displaying a source path to an image
        /// </summary>
        public string IconOverrideSource
        {
            get => GetValue<string>();
            // Blank or whitespace-only strings are stored as null. Passing string.Empty therefore
            // removes the override, and IconOverrideVisibility collapses.
            private set => SafeSetValue(string.IsNullOrWhiteSpace(value) ? null : value);
        }

        /// <summary>
        /// Button visibility (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(CancelButtonVisibility))]
        [ControlledBy(nameof(OkButtonVisibility))]
        public Visibility ButtonVisibility => CancelButtonVisibility == Visibility.Visible || OkButtonVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Cancel button visibility (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(CancelButtonText))]
        public Visibility CancelButtonVisibility => string.IsNullOrWhiteSpace(CancelButtonText) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Cancel button text (null, if not set after method or not displayed) (forced upper case, does not require CheckDeviceChanged)
        /// </summary>
        public string CancelButtonText
        {
            // The text is upper-cased on read, not on write. The stored value keeps its original
            // case, and null stays null.
            get => GetValue<string>()?.ToUpper();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Cancel button tooltip text (null, if not set after method or not displayed) (does not require CheckDeviceChanged)
        /// </summary>
        public string CancelButtonToolTipText
        {
            get => GetValue<string>()?.ToUpper();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Ok button visibility (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(CancelButtonText))]
        [ControlledBy(nameof(OkButtonText))]
        [ControlledBy(nameof(OkButtonAction))]
        public Visibility OkButtonVisibility => (string.IsNullOrWhiteSpace(CancelButtonText) && string.IsNullOrWhiteSpace(OkButtonText) && OkButtonAction == null) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Ok button enable state (false if one or more input fields are empty) (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(IsInputEnabled))]
        [ControlledBy(nameof(OkButtonVisibility))]
        public bool IsOkButtonEnabled => OkButtonVisibility == Visibility.Visible && (!IsInputEnabled || (InputValidator != null ? InputValidator(Input) : Input?.Length > 0));

        /// <summary>
        /// Ok button text (null, if not set after method or not displayed) (forced upper case, does not require CheckDeviceChanged)
        /// </summary>
        public string OkButtonText
        {
            get => GetValue<string>()?.ToUpper();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Ok button tooltip text (null, if not set after method or not displayed) (does not require CheckDeviceChanged)
        /// </summary>
        public string OkButtonToolTipText
        {
            get => GetValue<string>()?.ToUpper();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Ok button action (null, if not set after method or not displayed) (does not require CheckDeviceChanged)
        /// </summary>
        public Func<MaterialDialogViewModel, bool> OkButtonAction
        {
            get => GetValue<Func<MaterialDialogViewModel, bool>>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Exception safe method called by CheckDeviceChanged with active device parameter. (does not require CheckDeviceChanged)
        /// </summary>
        public Func<Device, bool> CheckDeviceChangedExAction
        {
            get => GetValue<Func<Device, bool>>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Progress bar visibility (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(Progress))]
        public Visibility ProgressVisibility => Progress == (int)ProgressEnum.Hidden ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Progress bar indeterminate value (does not require CheckDeviceChanged)
        /// </summary>
        [ControlledBy(nameof(Progress))]
        public bool ProgressIsIndeterminate => Progress == (int)ProgressEnum.Indeterminate;

        /// <summary>
        /// Progress, indeterminate, min, max (does not require CheckDeviceChanged)
        /// </summary>
        public int Progress
        {
            get => GetValue<int>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// Detailed progress text
        /// </summary>
        [ControlledBy(nameof(Progress))]
        public string ProgressText => Progress >= (int)ProgressEnum.MinValue && Progress <= (int)ProgressEnum.MaxValue ? $"{Progress}%" : string.Empty;

        /// <summary>
        /// Detailed progress text visibility
        /// </summary>
        public Visibility ProgressTextVisibility => ProgressVisibility;

        /// <summary>
        /// Enable input (automatically enabled, if input value != null or not empty)
        /// </summary>
        [ControlledBy(nameof(Input))]
        [ControlledBy(nameof(InputHint))]
        [ControlledBy(nameof(InputMaxLength))]
        public bool IsInputEnabled => Input != null || !string.IsNullOrEmpty(InputHint) || InputMaxLength > 0;

        /// <summary>
        /// Input textbox
        /// (visible, if not a password input, or if a password input is not in visible mode.
        /// to move focus visibility is collapsed, because a invisible input grabs it)
        /// </summary>
        [ControlledBy(nameof(IsInputEnabled))]
        [ControlledBy(nameof(IsPasswordInput))]
        [ControlledBy(nameof(IsPasswordVisible))]
        public Visibility InputVisibility => !IsInputEnabled || (IsPasswordInput && !IsPasswordVisible) ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Is input invalid (enabled and OkButtonEnabled = false)
        /// </summary>
        [ControlledBy(nameof(IsOkButtonEnabled))]
        public bool IsInputInvalid => InputValidator != null && !IsOkButtonEnabled;

        /// <summary>
        /// Input password textbox
        /// (visible, if a password input is used and if it has not been set to visible)
        /// </summary>
        [ControlledBy(nameof(IsInputEnabled))]
        [ControlledBy(nameof(IsPasswordInput))]
        [ControlledBy(nameof(IsPasswordVisible))]
        public Visibility PasswordVisibility => !IsInputEnabled || !IsPasswordInput || IsPasswordVisible ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Input password button visibility
        /// (visible, if a password input is used)
        /// </summary>
        [ControlledBy(nameof(IsInputEnabled))]
        [ControlledBy(nameof(IsPasswordInput))]
        [ControlledBy(nameof(IsPasswordVisible))]
        public Visibility PasswordButtonVisibility => !IsInputEnabled || !IsPasswordInput ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// Input max length
        /// </summary>
        public int InputMaxLength
        {
            get => GetValue<int>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// The watermark content for the input.
        /// </summary>
        public string InputHint
        {
            get => GetValue<string>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// If true, input is handled as password
        /// </summary>
        public bool IsPasswordInput
        {
            get => GetValue<bool>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// If true, password input is displayed without masking
        /// </summary>
        public bool IsPasswordVisible
        {
            get => GetValue<bool>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// If visible, displays a button, which toggles IsPasswordVisible
        /// </summary>
        public SimpleCommand ViewPasswordButtonCommand
        {
            get => GetValue<SimpleCommand>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// If true, input is activated for QR code scanning and calling Input provider by command
        /// Call provided action on input
        /// </summary>
        public bool IsQRCodeInput
        {
            get => GetValue<bool>();
            private set => SafeSetValue(value);
        }

        /// <summary>
        /// If visible, displays a button, which always calls provided method
        /// </summary>
        [ControlledBy(nameof(IsInputEnabled))]
        [ControlledBy(nameof(IsQRCodeInput))]
        public Visibility QRCodeButtonVisibility => !IsInputEnabled || !IsQRCodeInput ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The command provider
        /// </summary>
        public SimpleCommand QRCodeButtonCommand
        {
            get => GetValue<SimpleCommand>();
            private set => SafeSetValue(value);
        }





        // Methods
        //=================================================================================
        /// <summary>
        /// Set dialog to wait state with specified texts
        /// </summary>
        public MaterialDialogViewModel SetWaitContent(string title, params string[] messages)
        {
            // Content, input and buttons are reset inside one joint change, so bindings never see
            // a half-updated wait dialog.
            JointPropertyChange(delegate {
                SetContent(title, messages);
                RemoveInput();
                RemoveButtons();
                //
                if (ProgressVisibility == Visibility.Collapsed)
                    SetProgress(ProgressEnum.Indeterminate);
            });
            return this;
        }

        /// <summary>
        /// Set or change the main title and content
        /// </summary>
        public MaterialDialogViewModel SetContent(string title, params string[] messages)
        {
            JointPropertyChange(delegate {
                Title = title;
                //
                Messages.Clear();
                // A null messages array fails here, because params only supplies an empty array
                // when no arguments are passed.
                foreach (string message in messages)
                    Messages.Add(message);
            });
            return this;
        }

        /// <summary>
        /// Add a new line with message
        /// </summary>
        public MaterialDialogViewModel AddContent(string message)
        {
            JointPropertyChange(delegate {
                Messages.Add(message);
            });
            return this;
        }

        /// <summary>
        /// Add a new line with message, if the expression is met
        /// </summary>
        public MaterialDialogViewModel AddContentIf(bool expression, string message)
        {
            if (!expression)
                return this;
            //
            return AddContent(message);
        }

        /// <summary>
        /// Specify variant of vehicle category for a new line or an override image
        /// </summary>
        public MaterialDialogViewModel SetVariant(Variant variant)
        {
            Variant = variant;
            return this;
        }

        /// <summary>
        /// Overrides the variant which follows the connected device by displaying a source path to an image.
        /// Parameter string.Empty to remove condition.
        /// </summary>
        public MaterialDialogViewModel SetIconOverrideSource(string iconOverrideSource)
        {
            IconOverrideSource = iconOverrideSource;
            return this;
        }

        /// <summary>
        /// Add a cancel button, which cancels the dialog without an action
        /// </summary>
        public MaterialDialogViewModel SetCancelButton(string text, string tooltip = null)
        {
            CancelButtonText = text;
            CancelButtonToolTipText = tooltip;
            return this;
        }

        /// <summary>
        /// Add an ok button, which must be used to apply an action,
        /// while the SetOkButtonCommand is executed and the dialog is canceled.
        /// 
        /// Add cancel button, if not already specified or second parameter is true.
        /// </summary>
        public MaterialDialogViewModel SetOkButton(string text, string tooltip = null, bool defaultCancel = true)
        {
            OkButtonText = text;
            OkButtonToolTipText = tooltip;
            //
            if (defaultCancel && string.IsNullOrWhiteSpace(CancelButtonText))
            {
                SetCancelButton(Resources.Cancel);
            }
            //
            return this;
        }

        /// <summary>
        /// Action, which is triggered, if the ok button is pressed.
        /// The dialog is still visible while the action is running.
        /// (The dialog is canceled after the method returns)
        ///
        /// Return false to cancel dialog, true to dismiss it.
        /// </summary>
        public MaterialDialogViewModel SetOkButtonAction(Func<MaterialDialogViewModel, bool> action, bool runAsTask = false)
        {
            OkButtonAction = action;
            IsOkButtonTask = runAsTask;
            return this;
        }

        /// <summary>
        /// Exception safe method called by CheckDeviceChanged with active device parameter.
        /// </summary>
        public MaterialDialogViewModel SetCheckDeviceChangedExAction(Func<Device, bool> action)
        {
            CheckDeviceChangedExAction = action;
            return this;
        }

        /// <summary>
        /// Specify special progress value
        /// </summary>
        public MaterialDialogViewModel SetProgress(ProgressEnum value)
        {
            Progress = (int)value;
            return this;
        }

        /// <summary>
        /// Specify a progress discrete progress value.
        /// If jitter is true, all value changes are accepted, otherwise a maximum change is 10%
        /// </summary>
        public MaterialDialogViewModel SetProgress(int value, bool jitter = false)
        {
            // Because of this range check, a call with -1 or -2 through this overload never hides
            // the bar or makes it indeterminate.
            if (value >= (int)ProgressEnum.MinValue && value <= (int)ProgressEnum.MaxValue)
            {
                // Values inside 0..100 are filtered so small backward steps are ignored unless
                // jitter is set. A drop to 0 always applies. Any increase always applies. A
                // decrease applies only when it is larger than 10. From 50, a value of 45 is
                // ignored but 39 is taken. Values outside 0..100 are ignored entirely, so Hidden
                // and Indeterminate can only be set through the ProgressEnum overload.
                if (jitter || value == (int)ProgressEnum.MinValue || value > Progress || Math.Abs(Progress - value) > 10)
                    Progress = value;
            }
            return this;
        }

        /// <summary>
        /// Allow input and place the text below the message area.
        /// </summary>
        public MaterialDialogViewModel SetInput(string input, string hint = null)
        {
            Input = input;
            InputHint = hint;
            return this;
        }

        /// <summary>
        /// Allow input and place the text below the message area. Specify input max length.
        /// </summary>
        public MaterialDialogViewModel SetInput(int maxLength, string input, string hint = null)
        {
            InputMaxLength = maxLength;
            // The max length is set before the input, so IsInputEnabled already accounts for it
            // when Input changes.
            return SetInput(input, hint);
        }

        /// <summary>
        /// The preview input validator is executed before an input update is executed.
        /// The event args has been preview handled.
        /// 
        /// Return true to accept the input or false to deny the input.
        /// </summary>
        public MaterialDialogViewModel SetPreviewInputValidator(Func<TextCompositionEventArgs, bool> previewInputValidator)
        {
            PreviewInputValidator = previewInputValidator;
            return this;
        }

        /// <summary>
        /// The input validator is executed on input change.
        /// It prevents the Ok button beeing enabled.
        /// 
        /// Return true to validate the input.
        /// </summary>
        public MaterialDialogViewModel SetInputValidator(Func<string, bool> inputValidator)
        {
            InputValidator = inputValidator;
            return this;
        }

        /// <summary>
        /// Allow input and place the text below the message area and set input to a mode,
        /// which allows the user to get masked with a button or disabled that function
        /// </summary>
        public MaterialDialogViewModel SetPasswordInput(string input, string hint = null, bool passwordVisible = false)
        {
            IsPasswordInput = true;
            IsPasswordVisible = passwordVisible;
            // The command is created only once, so repeated calls keep the same instance for
            // existing bindings.
            if (ViewPasswordButtonCommand == null)
                ViewPasswordButtonCommand = new SimpleCommand(() => IsPasswordVisible = !IsPasswordVisible);
            return SetInput(input, hint);
        }

        /// <summary>
        /// Allow input and place the text below the message area. And activate QR code input.
        /// </summary>
        public MaterialDialogViewModel SetQRCodeScanner(Func<MaterialDialogViewModel, string> action)
        {
            IsQRCodeInput = true;
            // Only the first action passed is captured. Later calls keep the earlier command and
            // ignore their new action.
            if (QRCodeButtonCommand == null)
                QRCodeButtonCommand = new SimpleCommand(() => {
                    string qrCode = action?.Invoke(this);
                    // Blank scan results leave the current input untouched.
                    if (!string.IsNullOrWhiteSpace(qrCode))
                        Input = qrCode;
                });
            return this;
        }

        /// <summary>
        /// Allow input (password mode) and place the text below the message area. Specify input max length.
        /// </summary>
        public MaterialDialogViewModel SetPasswordInput(int maxLength, string input, string hint = null, bool passwordVisible = false)
        {
            InputMaxLength = maxLength;
            // The max length is set first for the same reason as in the plain input overload.
            return SetPasswordInput(input, hint, passwordVisible);
        }

        /// <summary>
        /// Disable input
        /// </summary>
        public MaterialDialogViewModel RemoveInput()
        {
            JointPropertyChange(delegate {
                Input = null;
                InputHint = null;
                // The validators are plain properties, cleared here together with the notifying
                // input fields.
                InputValidator = null;
                PreviewInputValidator = null;
                InputMaxLength = 0;
                //
                IsPasswordInput = false;
                IsPasswordVisible = false;
                // The QR code flag and command are left untouched here, so the QR button reappears
                // once input is enabled again.
                ViewPasswordButtonCommand = null;
            });
            return this;
        }

        /// <summary>
        /// Disable progress
        /// </summary>
        public MaterialDialogViewModel RemoveProgress()
        {
            JointPropertyChange(delegate {
                // Hidden is -2, which is outside the 0..100 range, so ProgressText becomes empty
                // as well.
                Progress = (int)ProgressEnum.Hidden;
            });
            return this;
        }

        /// <summary>
        /// Disable buttons
        /// </summary>
        public MaterialDialogViewModel RemoveButtons()
        {
            JointPropertyChange(delegate {
                // Clearing the OK text, action and cancel text together collapses
                // OkButtonVisibility and ButtonVisibility.
                OkButtonText = null;
                OkButtonToolTipText = null;
                OkButtonAction = null;
                //
                CancelButtonText = null;
                CancelButtonToolTipText = null;
            });
            return this;
        }

        /// <summary>
        /// Get input
        /// </summary>
        public string GetInput()
        {
            return Input;
        }

        /// <summary>
        /// Call this function, if the Ok button action has been invoked,
        /// to get verification, if the device serial number has changed.
        /// Combine a check with an DialogResult = true expression
        /// </summary>
        public bool CheckDeviceChanged()
        {
            bool deviceChanged = false;
            // Without a master no device can be compared, so the check reports no change.
            if (Master != null)
            {
                Device device = Master.mVocom2DeviceGate.CurrentDevice;
                // A device counts as changed when the gate reports an unknown device, no device is
                // present, or the serial number differs from the one captured at construction. The
                // optional extra check counts too. A null serial number at construction compared
                // with a non-null current one counts as changed.
                deviceChanged =
                    Master.mVocom2DeviceGate.IsUnknownDevice || device == null || SerialNumber != device.SerialNumber ||
                    (CheckDeviceChangedExAction?.Invoke(device) ?? false);
            }
            // DeviceChanged is sticky. Once a check reports a change, the property stays true,
            // even if later checks report no change.
            DeviceChanged |= deviceChanged;
            return deviceChanged;
        }

        /// <summary>
        /// Prevent firing events before all properties are set
        /// </summary>
        public static void JointPropertyChange(Action action) => SafeInvoke(action);

        /// <summary>
        /// Special progress values
        /// </summary>
        public enum ProgressEnum
        {
            /// <summary>
            /// The negative values are markers stored in Progress. They must stay outside the
            /// 0..100 percentage range.
            /// </summary>
            Hidden = -2,
            Indeterminate = -1,
            MinValue = 0,
            MaxValue = 100
        }
    }
}
