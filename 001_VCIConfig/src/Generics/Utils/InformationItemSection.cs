using System.Collections.ObjectModel;
using System.Windows;
using VCIConfig;
using VocomViewModel;

namespace Generics.Utils
{
    public class InformationItemSection : INotifyPropertyChangedDictionaryImpl
    {
        public string Description
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// The information items belonging to this subsection
        /// </summary>
        public ObservableCollection<InformationItem> Items { get; set; }

        /// <summary>
        /// An internal backing field providing Visibility state
        /// </summary>
        public Visibility VisibilityState
        {
            get => GetValue<Visibility>();
            set => SetValue(value);
        }

        /// <summary>
        /// Represents the visibility of the subsection
        /// </summary>
        [ControlledBy(nameof(VisibilityState))]
        public bool IsVisible
        {
            // Stored as Visibility so that both properties can bind to one value.
            get => VisibilityState == Visibility.Visible;
            // Collapsed rather than Hidden, so a hidden section takes no layout space.
            set => VisibilityState = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsExpanded
        {
            get => GetValue<bool>();
            set
            {
                // If the expanded state changes
                if (SetValue(value))
                {
                    if (Items != null)
                    {
                        // Set the same state for all items
                        foreach (InformationItem item in Items)
                            item.IsExpanded = value;
                    }
                }
            }
        }
    }
}
