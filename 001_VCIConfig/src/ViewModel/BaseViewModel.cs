/*
 * Base for view models bound in WPF. NotifyPropertyChanged raises PropertyChanged, and when a
 * property setter calls it without an argument, CallerMemberName fills in that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VCIConfig.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
