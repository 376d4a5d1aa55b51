using System;
using System.Windows.Input;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A command that passes its parameter, as a T, to the action. A parameter of another type
    /// passes default(T).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> action;

        public DelegateCommand(Action<T> action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action(parameter is T value ? value : default(T));
    }
}
