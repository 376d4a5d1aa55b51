/*
 * Formats an integer Celsius reading as text in the unit chosen through the static TargetUnit. It
 * works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VCIConfig.Convertor
{
	public class TemperatureConverter: IValueConverter
	{
		/// <summary>
		/// The unit is static, so changing it affects every instance and every binding at once.
		/// Only 'C' and 'F' are accepted.
		/// </summary>
		private static char _targetUnit = 'C';

		public static char TargetUnit
		{
			get => _targetUnit;
			set
			{
				switch (value)
				{
				case 'C':
				case 'F':
					_targetUnit = value;
					return;
				}
				throw new NotSupportedException(string.Format("The temperature unit '{0}' is not supported", value));
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int celsius = (int)value;
			if (celsius == -273)
			{
				return "-";
			}
			else if (TargetUnit == 'F')
			{
				// Example: 37 °C gives 37 * 9 / 5 = 66.6, rounded to 67, plus 32 gives "99°F". An
				// input of -273 is rendered as "-" before this line is reached.
				return ((int)Math.Round((celsius * 9f) / 5f) + 32).ToString() + "°F";
			}
			else
			{
				return celsius.ToString() + "°C";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
