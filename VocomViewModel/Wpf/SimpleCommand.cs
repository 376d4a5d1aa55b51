using System;
using System.Windows.Input;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A command that can always execute and ignores its parameter.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Action action;

        public SimpleCommand(Action action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action();
    }
}
