/*
 * Helper extensions shared across the program. LambdaComparer and LambdaEqualityComparer turn
 * delegates into the framework comparer types, and the list binary search and the case-insensitive
 * membership test build on them. The other helpers stand alone: a nullable dictionary lookup, an
 * inclusive date range test that accepts bounds in either order, trace output tagged with the
 * caller's runtime type, WPF drawing that snaps strokes to device pixels through guideline sets,
 * and invariant-culture string comparison and integer parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;

namespace Sydarex.Common
{
	internal class LambdaComparer<T> : Comparer<T>
	{
		private readonly Func<T, T, int> c;

		public LambdaComparer(Func<T, T, int> c) { this.c = c; }

		public override int Compare(T x, T y)
		{
			return c(x, y);
		}
	}

	internal class LambdaEqualityComparer<T> : EqualityComparer<T>
	{
		private readonly Func<T, T, bool> c;
		private readonly Func<T, int>     h;

		public LambdaEqualityComparer(Func<T, T, bool> c, Func<T, int> h) { this.c = c; this.h = h; }

		public override bool Equals(T x, T y)
		{
			return c(x, y);
		}

		public override int GetHashCode(T x)
		{
			return h(x);
		}
	}

	internal static class CollectionExtensions
	{
		/// <summary>
		/// The list must already be sorted in the order f defines. The result follows
		/// List.BinarySearch, which returns a negative complement of the insertion point when x is
		/// absent.
		/// </summary>
		public static int BinarySearch<T>(this List<T> xs,
			T x,
			Func<T, T, int> f)
		{
			return xs.BinarySearch(x, new LambdaComparer<T>(f));
		}

		/// <summary>
		/// Null means the key is absent, so a stored default such as 0 can still be told apart from
		/// a missing entry.
		/// </summary>
		public static TValue? ValueOrNull<TKey, TValue>(this Dictionary<TKey, TValue> d,
			TKey k)
			where TValue : struct
		{
			TValue v;

			return d.TryGetValue(k, out v)
				? v
				: (TValue?) null;
		}
	}

	internal static class DateTimeExtensions
	{
		/// <summary>
		/// Both ends are inclusive and the bounds may come in either order; when d0 equals d1, only
		/// that exact instant matches.
		/// </summary>
		public static bool Between(this DateTime self,
			DateTime d0,
			DateTime d1)
		{
			return d0 < d1
				? d0 <= self && self <= d1
				: d1 <= self && self <= d0;
		}
	}

	internal static class DebugExtensions
	{
		public static void WriteTraceLine(this object o,
			string s)
		{
			Trace.WriteLine(string.Format("{0}: {1}", o.GetType(), s));
		}
	}

	internal static class DrawingExtensions
	{
		public static void DrawDeviceLine(this DrawingContext c,
			Pen pen,
			Point p0,
			Point p1)
		{
			// Guidelines sit half a pen width past each endpoint, for example 0.5 for a 1-unit
			// pen. Pop removes them so later drawing is not affected.
			var t = pen.Thickness / 2.0;
			c.PushGuidelineSet(new GuidelineSet(
				                   new double[] { p0.X + t, p1.X + t },
				                   new double[] { p0.Y + t, p1.Y + t }));
			c.DrawLine(pen, p0, p1);
			c.Pop();
		}

		public static void DrawDeviceRectangle(this DrawingContext c,
			Brush brush,
			Pen pen,
			Rect r)
		{
			// Without a pen only the fill is drawn, so no offset is needed.
			var t = (pen == null) ? 0 : (pen.Thickness / 2.0);
			c.PushGuidelineSet(new GuidelineSet(
				                   new double[] { r.Left + t, r.Right + t },
				                   new double[] { r.Top + t, r.Bottom + t }));
			c.DrawRectangle(brush, pen, r);
			c.Pop();
		}
	}

	internal static class StringExtensions
	{
		public static bool IgnoreCaseEquals(this string x,
			string y)
		{
			return string.Equals(x, y, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool IgnoreCaseOneOf(this string x,
			params string[] xs)
		{
			// The hash lowercases invariantly so that strings equal apart from case hash alike,
			// matching the equality delegate.
			return xs.Contains(x,
				new LambdaEqualityComparer<string>(
					(a, b) => string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase),
					s => s.ToLowerInvariant().GetHashCode()));
		}

		public static int ParseInt(this string s)
		{
			return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public static int ParseIntOrDefault(this string s)
		{
			int val;

			// Blank, null, non-numeric or out-of-range text gives 0, which cannot be told apart
			// from a parsed zero.
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out val)
				? val
				: 0;
		}
	}
}
