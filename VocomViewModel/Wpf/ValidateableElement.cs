using System;
using System.Windows;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A view element with a validity the view shows. Validator runs whenever the element's value
    /// changes; it sets IsValid (of this and of related elements). IsValid starts false.
    /// </summary>
    public class ValidateableElement : VisualState
    {
        public ValidateableElement() { }

        public ValidateableElement(bool isEnabled, Visibility visibility) : base(isEnabled, visibility) { }

        public Action Validator { get; set; }

        public bool IsValid { get { return GetValue<bool>(); } set { SetValue(value); } }
    }
}
