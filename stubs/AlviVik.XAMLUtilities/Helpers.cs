// A replacement of AlviVik.XAMLUtilities written for this project: string, number, list and image helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media.Imaging;

namespace AlviVik.XAMLUtilities
{
	public static class StringHelpers
	{
		/// <summary>
		/// Invariant culture, ignoring case; nulls are allowed.
		/// </summary>
		public static bool EqualsInvariant(this string a, string b)
		{
			return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Groups the digits of a whole number, e.g. "12500" gives "12,500"; other text is returned
		/// as it is.
		/// </summary>
		public static string CommaFormat(this string text)
		{
			long number;
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				return number.ToString("#,0", CultureInfo.InvariantCulture);
			return text;
		}
	}

	public static class NumberHelpers
	{
		/// <summary>
		/// The number in the text, or defaultValue when there is none.
		/// </summary>
		public static int TryParseInt32Invariant(this string text, int defaultValue = 0)
		{
			int number;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				return number;
			return defaultValue;
		}
	}

	public static class GeneralHelpers
	{
		/// <summary>
		/// A signed bonus: "+3", "-2", "+0".
		/// </summary>
		public static string BonusFormat(int value)
		{
			return value.ToString("+0;-0;+0", CultureInfo.InvariantCulture);
		}
	}

	public static class NumberFormat
	{
		/// <summary>
		/// Numeric format showing positive numbers with a plus sign.
		/// </summary>
		public const string NumberWithSign = "+0;-0;0";
	}

	public static class ListHelpers
	{
		/// <summary>
		/// The first item whose name equals the given one (invariant, ignoring case), or null.
		/// </summary>
		public static T FindByName<T>(IEnumerable<T> items, string name) where T : INamedObject
		{
			return items.FirstOrDefault(i => i.Name.EqualsInvariant(name));
		}
	}

	public static class ImageHelpers
	{
		/// <summary>
		/// The image loaded now from the uri, or null when there is none or it does not load.
		/// </summary>
		public static BitmapImage ImageFromUri(string uri)
		{
			if (string.IsNullOrEmpty(uri))
				return null;
			try
			{
				var image = new BitmapImage();
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
				image.EndInit();
				return image;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
