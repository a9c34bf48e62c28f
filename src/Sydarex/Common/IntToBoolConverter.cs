/*
 * Two-way converter between an integer value and a flag saying whether it equals the converter
 * parameter, as when a group of toggles each stands for one number.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Sydarex.Common
{
	[ValueConversion(typeof(Int32), typeof(Boolean))]
	public class IntToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both sides are converted to Int32, so value 2 with parameter "2" gives true.
			return System.Convert.ToInt32(value) == System.Convert.ToInt32(parameter);
		}

		public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unchecking yields UnsetValue, which leaves the bound source unchanged; only the
			// checked control writes its parameter back.
			return System.Convert.ToBoolean(value) ? parameter : DependencyProperty.UnsetValue;
		}
	}
}
