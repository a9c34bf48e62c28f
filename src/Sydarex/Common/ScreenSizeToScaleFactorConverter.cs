/*
 * One-way converter that turns a numeric value into the X or Y component of ScreenUtils' scale
 * factor, picked by the parameter "ScaleX" or "ScaleY".
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Sydarex.Common
{
	[ValueConversion(typeof(String), typeof(Double))]
	public class ScreenSizeToScaleFactorConverter : IValueConverter
	{
		public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			String p = System.Convert.ToString(parameter, culture);

			Point pt = ScreenUtils.GetScreenIndependentScaleFactor(System.Convert.ToDouble(value, culture));
			// Any other parameter yields 0.
			Double d = p == "ScaleX" ? pt.X : (p == "ScaleY" ? pt.Y : 0);

			// Rounds half to even at two places, so 1.125 becomes 1.12.
			return Math.Round(d, 2,  MidpointRounding.ToEven);
		}

		public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
