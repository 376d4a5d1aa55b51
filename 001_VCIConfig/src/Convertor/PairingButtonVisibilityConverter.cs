/*
 * Shows a pairing button from four bound values. It is Visible only when the serial string is
 * non-empty, the pairing type is anything but UnPairing, the busy flag is false and the connection
 * type is None. Any other input, including values of the wrong type, gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using LorreLor.Data;

namespace VCIConfig.Convertor
{
    class PairingButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // The multi-binding must supply its values in this order: serial, pairing type, busy
            // flag, connection type.
            string serialstring = values[0] as string;
            if(!String.IsNullOrEmpty(serialstring))
            {
               if (values[1] is PairingType pairingType && pairingType != PairingType.UnPairing)
                {
                   if (values[2] is Boolean isBusy && !isBusy)
                    {
                        if (values[3] is ConnectionType connectionType && connectionType == ConnectionType.None)
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                }
            }
            
            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter supports only one-way bindings, because converting back throws.
            throw new NotImplementedException();
        }
    }
}
