using System;
using System.Windows;

namespace Sydarex.Common
{
	internal static class ScreenUtils
	{
		/// <summary>
		/// Scale factors that make 96 units one physical inch on a primary screen with the given
		/// diagonal in inches; e.g. 1920x1080 on 17 inches has about 130 pixels per inch, which gives 1.35.
		/// </summary>
		public static Point GetScreenIndependentScaleFactor(double diagonalInches)
		{
			double w = SystemParameters.PrimaryScreenWidth, h = SystemParameters.PrimaryScreenHeight;
			double f = Math.Sqrt(w * w + h * h) / diagonalInches / 96;
			return new Point(f, f);
		}
	}
}
