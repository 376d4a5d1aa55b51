using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// A combo box: its entries, the selected entry and the selected value, kept in step. A value
    /// no entry holds leaves no entry selected; an entry added later with that value becomes the
    /// selection. Selecting no entry keeps the value.
    /// </summary>
    public class ComboItemList<T> : ValidateableElement
    {
        public ComboItemList(T value)
        {
            Value = value;
        }

        public ComboItemList(ComboItem<T> selectedItem, IEnumerable<ComboItem<T>> items)
        {
            foreach (ComboItem<T> item in items)
            {
                Items.Add(item);
            }
            SelectedItem = selectedItem;
        }

        public ObservableCollection<ComboItem<T>> Items { get; } = new ObservableCollection<ComboItem<T>>();

        public ComboItem<T> SelectedItem
        {
            get { return GetValue<ComboItem<T>>(); }
            set
            {
                if (SetValue(value) && value != null)
                {
                    Value = value.Value;
                }
            }
        }

        public T Value
        {
            get { return GetValue<T>(); }
            set
            {
                if (SetValue(value))
                {
                    if (SelectedItem == null || !Equals(SelectedItem.Value, value))
                    {
                        SetValue(Items.FirstOrDefault(item => Equals(item.Value, value)), nameof(SelectedItem));
                    }
                    Validator?.Invoke();
                }
            }
        }

        public ComboItem<T> Add(T value, string text)
        {
            ComboItem<T> item = new ComboItem<T>(value, text);
            Items.Add(item);
            if (SelectedItem == null && Equals(value, Value))
            {
                SetValue(item, nameof(SelectedItem));
            }
            return item;
        }
    }
}
