/*
 * Shows a borderless modal WPF window bound to a MaterialDialogViewModel. ShowDialog builds it for
 * an owner, dims the main window while any such dialog is open, and returns whether it closed with
 * a true result. The window keeps its DialogResult and the view model's in step through
 * PropertyChanged and Window_Closed, and closes itself when the connected device changes. The OK
 * action runs either inline under a wait cursor or on a worker thread, as the view model selects.
 * A task supplied by the view model is awaited after loading and sets the result, and the window
 * refuses to close while that task is running.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Threading.Tasks;
using System.Media;
using LangResources = VCIConfig.LangResources;
using VocomDevices;
using LorreLor;
using VocomViewModel.Wpf;
using VocomNetworks;


namespace VCIConfig.Dialogs
{
    /// <summary>
    /// Interaction logic for MaterialDialog.xaml
    /// </summary>
    public partial class MaterialDialog : Window
    {
        // ===== Members =====

        private MaterialDialogViewModel viewModel;

        // ===== Properties =====

        public static int ShownCount { get; private set; } = 0;
        /// <summary>
        /// ShownCount counts nested open dialogs, so this is true while any of them is showing.
        /// </summary>
        public static bool IsShown => ShownCount > 0;

        // ===== [Con|De]structors =====

        private MaterialDialog()
        {
            InitializeComponent();

            // A zero caption height removes the system title bar area, leaving only a 5-pixel
            // resize border.
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 0,
                ResizeBorderThickness = new Thickness(5)
            });
        }

        private MaterialDialog(MaterialDialogViewModel vm) : this()
        {
            if (vm == null)
            { throw new ArgumentNullException(nameof(vm), "View model must not be null"); }

            DataContext = viewModel = vm;
            // Window_Closed removes this subscription by passing the same handler with false.
            viewModel.Master?.SetDeviceChanged(Master_DeviceChanged, true);
            viewModel.PropertyChanged += OnPropertyChanged;

            if (viewModel.IconOverrideVisibility == Visibility.Visible)
            {
                // The window is widened by the icon's width plus its horizontal margins; the
                // override icon takes precedence when both are visible.
                Width += xIconOverride.Width + xIconOverride.Margin.Left + xIconOverride.Margin.Right;
            }
            else if (viewModel.VariantVisibility == Visibility.Visible)
            {
                Width += xIcon.Width + xIcon.Margin.Left + xIcon.Margin.Right;
            }
        }

        // ===== Methods =====

        public static bool ShowDialog(FrameworkElement owner, MaterialDialogViewModel vm, bool displayIcon = true)
        {
            if (displayIcon)
            {
                if (vm?.Master != null)
                {
                    // The variant is taken from the currently connected device so the dialog shows
                    // its icon; without a master this is skipped.
                    vm.SetVariant(vm.Master.mVocom2DeviceGate.CurrentDevice.Variant);
                }
            }
            Window window = owner as Window ?? Util.FindParentOrActiveOrMainWindow(owner);
            UIElement mainWindow = window?.FindName("MainWindow") as UIElement;
            MaterialDialog dialog = new MaterialDialog(vm)
            {
                Owner = window
            };

            try
            {
                // Only the first of nested dialogs dims the main window, and only the last one
                // closing restores it; the finally block keeps the count balanced even if
                // ShowDialog throws.
                if (ShownCount++ == 0 && mainWindow != null)
                { mainWindow.Opacity = 0.45; }

                var result = dialog.ShowDialog();
                // A null result, as after Close without a DialogResult, counts as false.
                return result == true;
            }
            finally
            {
                if (--ShownCount == 0 && mainWindow != null)
                { mainWindow.Opacity = 1; }
            }
        }

        public static MaterialDialogViewModel CreateVM(FrameworkMaster master, string title, string message)
        {
            return new MaterialDialogViewModel(master, title, new[] { message });
        }

        /// <summary>
        /// Without a master the dialog does not follow device changes, e.g. for device-independent
        /// messages.
        /// </summary>
        public static MaterialDialogViewModel CreateVM(FrameworkMaster master = null)
        {
            return new MaterialDialogViewModel(master);
        }

        public static MaterialDialogViewModel CreateTaskVM(FrameworkMaster master, Task<bool> task, string title, string message)
        {
            return new MaterialDialogViewModel(master, task, title, new[] { message });
        }

        private async void Window_Loaded(object sender, EventArgs e)
        {
            await SyncAndFocusInput(viewModel.IsPasswordInput);

            // The laid-out size becomes the minimum, so the user cannot shrink the window below
            // its initial layout.
            MinWidth = ActualWidth;
            MinHeight = ActualHeight;

            if (viewModel.Task != null)
            {
                // Setting DialogResult from the task's bool closes the window.
                var result = await viewModel.Task;
                DialogResult = result;
            }
        }

        private async Task SyncAndFocusInput(bool syncText)
        {
            // Posted with BeginInvoke and awaited, so the work runs on the UI thread after the
            // current handler has returned.
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                if (syncText)
                {
                    if (viewModel.IsPasswordVisible)    // Sync from password box to text box?
                    {
                        viewModel.Input = xPasswordInput.Password;
                    }
                    else    // Sync from text box to password box?
                    {
                        xPasswordInput.Password = viewModel.Input;
                    }
                }

                if (xInput.IsVisible)
                {
                    Activate();
                    xInput.Focus();
                    // The caret is placed at the end of the text with nothing selected.
                    xInput.SelectionStart = xInput.Text?.Length ?? 0;
                    xInput.SelectionLength = 0;
                }

                if (xPasswordInput.IsVisible)
                {
                    xPasswordInput.Focus();
                    WindowHelper.SendMoveCursorEnd();
                }
            }));
        }

        private void Messages_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With GrowOnly, MinHeight follows each larger height, so the message area never
            // shrinks back when the text gets shorter.
            if (sender is FrameworkElement element && viewModel.GrowOnly)
            {
                if (element.MinHeight < e.NewSize.Height)
                {
                    element.MinHeight = e.NewSize.Height;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is refused while the view model's task is still running.
            if (viewModel?.Task?.Status == TaskStatus.Running)
            { e.Cancel = true; }

            base.OnClosing(e);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            viewModel.PropertyChanged -= OnPropertyChanged;
            viewModel.Master?.SetDeviceChanged(Master_DeviceChanged, false);

            // The final result is copied back so the view model holds it after the window is gone.
            viewModel.DialogResult = DialogResult;
        }

        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(viewModel.DialogResult))
            {
                // Setting DialogResult on a modal window closes it.
                DialogResult = viewModel.DialogResult;
            }
            else if (e.PropertyName == nameof(viewModel.IsPasswordVisible))
            {
                await SyncAndFocusInput(true);
            }
        }

        private async void OkButton_Click(object sender, RoutedEventArgs e)
        {
            await PerformOkClick();
        }

        private async void Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return triggers the OK action only when the button is enabled; otherwise a sound
                // plays and the key passes on.
                if (viewModel.IsOkButtonEnabled)
                {
                    await PerformOkClick();
                    e.Handled = true;
                }
                else
                {
                    SystemSounds.Asterisk.Play();
                }
            }
        }

        private void Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only an explicit false from the validator blocks the character; a null validator or
            // true lets it through.
            e.Handled = viewModel.PreviewInputValidator?.Invoke(e) == false;
        }

        private void PasswordInput_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Input = xPasswordInput.Password;
        }

        private async Task PerformOkClick()
        {
            var action = viewModel.OkButtonAction;

            // A changed device closes the window without running the action, so ShowDialog returns
            // false.
            if (viewModel.CheckDeviceChanged())
            {
                this.Close();
            }
            else if (action == null)
            {
                DialogResult = true;
            }
            else if (viewModel.IsOkButtonTask)
            {
                // Task-mode actions run on a thread-pool thread, keeping the UI responsive; after
                // the await the result is set back on the UI thread.
                var result = await Task.Run(() => action(viewModel));
                DialogResult = result;
            }
            else
            {
                try
                {
                    // Inline actions block the UI thread, so a wait cursor is shown meanwhile.
                    Mouse.OverrideCursor = Cursors.Wait;
                    DialogResult = action(viewModel);
                }
                finally
                {
                    // Reset cursor even if the action throws
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Event called when device gate changes the device connected.
        /// </summary>
        private void Master_DeviceChanged(object sender, EventArgs e)
        {
            // The event may arrive on another thread, so the check and Close are posted to the
            // window's dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (viewModel.CheckDeviceChanged())
                { this.Close(); }
            }));
        }
    }
}
