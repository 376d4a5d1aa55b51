/*
 * Describes one settings section in a view: a description text that raises change notification,
 * and a visibility that can be set either as a WPF Visibility or as a bool.
 */
using System.Windows;
using VocomViewModel;

namespace Generics.Utils
{
    public class ViewSettingsSection : INotifyPropertyChangedImpl
    {
        public string Description { get => __Description;
            set
            {
                if (value != __Description)
                {
                    __Description = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string __Description = string.Empty;
        public Visibility VisibilityState { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Only Description raises PropertyChanged; setting IsVisible or VisibilityState notifies
        /// no binding. False maps to Collapsed, and a Hidden state reads as false.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return VisibilityState == Visibility.Visible;
            }
            set
            {
                VisibilityState = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
