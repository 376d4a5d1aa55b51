using System;
using System.Windows.Input;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A group of radio buttons choosing a T: Value is the current choice the group shows, and
    /// Command (parameter: the button's T) reports a click to the handler given.
    /// </summary>
    public class MenuButton<T> : VisualButton
    {
        public MenuButton(Action<T> selected)
        {
            Command = new DelegateCommand<T>(selected);
        }

        public ICommand Command { get; }

        public T Value { get { return GetValue<T>(); } set { SetValue(value); } }
    }
}
