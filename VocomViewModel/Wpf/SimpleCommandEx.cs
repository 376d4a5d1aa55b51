/*
 * Execute checks CanExecute itself, so calling it directly on a disabled or still-running command
 * does nothing. IsEnabled raises CanExecuteChanged only when the value actually changes, which is
 * what makes WPF requery the command.
 */
using System;
using System.Windows.Input;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A command enabled and disabled through IsEnabled. With isLockedWhileExecuting it cannot be
    /// executed again while its action runs (e.g. from a nested message loop of a dialog).
    /// </summary>
    public class SimpleCommandEx : ICommand
    {
        private readonly Action action;
        private readonly bool isLockedWhileExecuting;
        private bool isEnabled;
        private bool isExecuting;

        public SimpleCommandEx(Action action, bool isEnabled = true, bool isLockedWhileExecuting = false)
        {
            this.action = action;
            this.isEnabled = isEnabled;
            this.isLockedWhileExecuting = isLockedWhileExecuting;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// isExecuting can only be true while a locked command's action is running, so an unlocked
        /// command depends on isEnabled alone.
        /// </summary>
        public bool CanExecute(object parameter) => isEnabled && !isExecuting;

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter)) return;

            // The lock is raised before the action, so a re-entrant click from a nested message
            // loop finds CanExecute false.
            isExecuting = isLockedWhileExecuting;
            if (isExecuting) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                action();
            }
            finally
            {
                if (isExecuting)
                {
                    isExecuting = false;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
