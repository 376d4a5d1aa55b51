namespace VocomViewModel.Wpf
{
    /// <summary>
    /// An entry of a ComboItemList: the value and the text shown. A disabled entry is listed but
    /// cannot be picked; an invalid one can be picked but fails validation. Both start true.
    /// </summary>
    public class ComboItem<T> : INotifyPropertyChangedDictionaryImpl
    {
        public ComboItem(T value, string text) : base(true, false)
        {
            Value = value;
            Text = text;
            IsValid = true;
            IsEnabled = true;
        }

        public T Value { get; }

        public string Text { get; }

        public bool IsValid { get { return GetValue<bool>(); } set { SetValue(value); } }

        public bool IsEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
    }
}
