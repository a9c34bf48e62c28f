/*
 * Converts a boolean to Visible or Hidden and back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Sydarex.Common
{
	[ValueConversion(typeof(Boolean), typeof(Visibility))]
	public class VisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			// False maps to Hidden, not Collapsed, so the element keeps its layout space.
			return (Boolean)value ? Visibility.Visible : Visibility.Hidden;
		}

		public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both Hidden and Collapsed convert back to false.
			return (Visibility)value == Visibility.Visible;
		}
	}
}
