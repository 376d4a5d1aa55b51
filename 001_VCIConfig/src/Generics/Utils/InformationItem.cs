/*
 * Holds one bindable row of information whose values are stored through the dictionary-backed
 * GetValue/SetValue of its base class. BorderThickness is computed on demand from IsEnabled and
 * IsReadOnly, and its attributes name those two inputs.
 */
using System.Windows;
using VCIConfig;
using VocomViewModel;

namespace Generics.Utils
{
    public class InformationItem : INotifyPropertyChangedDictionaryImpl
    {
        [ControlledByAttribute("IsEnabled"), ControlledByAttribute("IsReadOnly")]
        public Thickness BorderThickness
        {
            get
            {
                // There is a bottom border of 1 only when the item is both enabled and editable;
                // otherwise there is no border.
                if (!IsEnabled || IsReadOnly)
                    return new Thickness(0, 0, 0, 0);
                else
                    return new Thickness(0, 0, 0, 1);
            }
        }

        public string Content
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Description
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public string Icon
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public bool IsEnabled
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool IsReadOnly
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        public bool IsExpanded
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// A new item starts disabled and read-only, so it has no border until both flags are
        /// changed.
        /// </summary>
        public InformationItem()
        {
            this.Content = string.Empty;
            this.Description = string.Empty;
            this.IsEnabled = false;
            this.IsReadOnly = true;
            this.Icon = null;
        }
    }
}
