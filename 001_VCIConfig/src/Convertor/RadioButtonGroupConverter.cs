/*
 * Binds a group of radio buttons to one value. Each button carries its own parameter, and
 * IsChecked is true when the bound value matches that parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VCIConfig.Convertor
{
    internal class RadioButtonGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameters given in XAML are strings. The ToString comparison lets an enum value
            // such as DHCP match the parameter "DHCP".
            return value != null && (value.Equals(parameter) || value.ToString().Equals(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = Binding.DoNothing;
            // Only a button that becomes checked writes back. Unchecking returns
            // Binding.DoNothing, so the button that loses the check does not overwrite the value
            // the newly checked one set.
            if (value as bool? == true)
            {
                if (parameter != null)
                {
                    if (parameter.GetType().Equals(targetType))
                    {
                        result = parameter;
                    }
                    else
                    {
                        // A string parameter is converted through the target type's TypeDescriptor
                        // converter, for example "DHCP" into the enum value. If no conversion is
                        // possible, the source stays unchanged.
                        var tc = System.ComponentModel.TypeDescriptor.GetConverter(targetType);
                        if (tc.CanConvertFrom(parameter.GetType()))
                        {
                            result = tc.ConvertFrom(parameter);
                        }
                    }
                }
            }
            return result;
        }
    }
}
