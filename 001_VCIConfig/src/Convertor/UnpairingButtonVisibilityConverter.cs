/*
 * Shows the unpairing button using the same four bound values and the same checks as the pairing
 * converter. Visible needs a non-empty serial string, pairing type UnPairing, a false busy flag
 * and connection type None; anything else gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using LorreLor.Data;

namespace VCIConfig.Convertor
{
    class UnpairingButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            string serialstring = values[0] as string;
            if (!String.IsNullOrEmpty(serialstring))
            {
                // This equality test is the only difference from the pairing converter, so for any
                // inputs at most one of the two buttons is visible.
                if (values[1] is PairingType pairingType && pairingType == PairingType.UnPairing)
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
            // The converter is one-way only; writing back throws.
            throw new NotImplementedException();
        }
    }
}
