/*
 * Turns a bound MenuId into Visible or Collapsed, depending on whether the id is listed in ShowOn.
 * ShowOn is set from XAML text through MenuIdArrayTypeConverter. Because ProvideValue returns the
 * instance itself, the converter can be written inline as a markup extension.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace VCIConfig.Convertor
{
    internal class MenuIdToVisibilityConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        // Type converter that will support setting the visibility by menu id in XAML 
        [TypeConverter(typeof(MenuIdArrayTypeConverter))]
        public MenuId[] ShowOn { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a MenuId counts as Unknown, and Unknown is always collapsed even
            // if ShowOn lists it.
            var menuId = value is MenuId ? (MenuId)value : MenuId.Unknown;
            return menuId != MenuId.Unknown && ShowOn.Contains(menuId) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
