using System.Windows;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// Enablement and visibility of a part of a view, bound by the view.
    /// </summary>
    public class VisualState : INotifyPropertyChangedDictionaryImpl
    {
        public VisualState() : this(true, Visibility.Visible) { }

        public VisualState(bool isEnabled, Visibility visibility) : base(true, false)
        {
            IsEnabled = isEnabled;
            Visibility = visibility;
        }

        public bool IsEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }

        public Visibility Visibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }

        public void Show(bool isEnabled = true)
        {
            IsEnabled = isEnabled;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// hideContent collapses the part, so it takes no room; otherwise it keeps its room.
        /// </summary>
        public void Hide(bool isEnabled = false, bool hideContent = false)
        {
            IsEnabled = isEnabled;
            Visibility = hideContent ? Visibility.Collapsed : Visibility.Hidden;
        }

        public void SetVisibility(bool isVisible)
        {
            if (isVisible)
                Show();
            else
                Hide();
        }
    }
}
