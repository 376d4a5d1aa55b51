using System.Windows;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A view element holding a value, e.g. a text box or a check box.
    /// </summary>
    public class VisualElement<T> : ValidateableElement
    {
        public VisualElement() { }

        public VisualElement(bool isEnabled, Visibility visibility) : base(isEnabled, visibility) { }

        public T Value
        {
            get { return GetValue<T>(); }
            set
            {
                if (SetValue(value))
                {
                    Validator?.Invoke();
                }
            }
        }
    }
}
