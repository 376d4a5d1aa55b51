// Stand-in for MaterialDesignThemes.Wpf.DialogHost (see AssemblyInfo.cs).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its Content and, while a dialog is open, the dialog content on top of it; the content
    /// underneath is disabled until the dialog closes.
    /// </summary>
    public class DialogHost : ContentControl
    {
        /// <summary>
        /// Closes the open dialog; the command parameter becomes the result of <see cref="Show"/>.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        private TaskCompletionSource<object> closeCompletion;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => Close(e.Parameter), (sender, e) => e.CanExecute = IsOpen));
            Loaded += (sender, e) => LoadedInstances.Add(this);
            Unloaded += (sender, e) => LoadedInstances.Remove(this);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Shows the content in the one loaded host and completes with the parameter of
        /// <see cref="CloseDialogCommand"/> when the dialog closes.
        /// </summary>
        public static Task<object> Show(object content)
        {
            if (LoadedInstances.Count != 1)
            {
                throw new InvalidOperationException("Show needs exactly one loaded DialogHost, found " + LoadedInstances.Count + ".");
            }
            return LoadedInstances[0].ShowDialog(content);
        }

        private Task<object> ShowDialog(object content)
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("The DialogHost is already open.");
            }
            closeCompletion = new TaskCompletionSource<object>();
            DialogContent = content;
            IsOpen = true;
            return closeCompletion.Task;
        }

        private void Close(object parameter)
        {
            TaskCompletionSource<object> completion = closeCompletion;
            closeCompletion = null;
            IsOpen = false;
            DialogContent = null;
            completion?.SetResult(parameter);
        }
    }
}
