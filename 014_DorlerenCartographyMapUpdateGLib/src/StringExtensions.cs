/*
 * String helpers for case-insensitive comparison and replacement, and for converting text to typed
 * values by reflection, which the XML parsing helpers call for element text.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;

using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class StringExtensions
	{
		public static bool EqualsIgnoreCase(this string str, string other)
		{
			return str.Equals(other, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Nullable targets give null for blank input. Other types use Enum.Parse, DateTime or
		/// TimeSpan handling, invariant-culture Parse for floating-point and decimal types, or the
		/// type's public static Parse(string).
		/// </summary>
		public static T? Parse<T>(this string input)
		{
			var type = typeof(T);

			var underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null)
			{
				// For non-nullable targets, blank text is passed on to the parsers unchanged.
				if (string.IsNullOrWhiteSpace(input))
				{
					return default;
				}

				type = underlyingType;
			}

			// Enum.Parse accepts member names or numeric strings and is case-sensitive in this
			// overload.
			if (type.IsEnum)
			{
				return (T)Enum.Parse(type, input);
			}

			if (type == typeof(DateTime))
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					// RoundtripKind preserves the Kind written by the "o" format; if parsing
					// throws, control falls through to the generic DateTime.Parse(string) below.
					return (T)(object)DateTime.Parse(input, null, DateTimeStyles.RoundtripKind);
				}
				catch
				{
					// fall back to the type's Parse method
				}
#pragma warning restore CA1031 // Do not catch general exception types
			}

			if (type == typeof(TimeSpan))
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					// First tries the ISO 8601 duration form such as PT1H30M; on failure
					// TimeSpan.Parse(string) below handles forms like 01:30:00.
					return (T)(object)XmlConvert.ToTimeSpan(input);
				}
				catch
				{
					// fall back to the type's Parse method
				}
#pragma warning restore CA1031 // Do not catch general exception types
			}

			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
			{
				// Parsed with the invariant culture, so "1.5" is read as one and a half whatever
				// the machine culture.
				var invariantMethod = type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) });
				return (T?)invariantMethod!.Invoke(null, new object[] { input, CultureInfo.InvariantCulture });
			}

			// Any other type, such as int, needs a public static Parse(string), which runs with
			// the current culture.
			var method = type.GetMethod("Parse", new[] { typeof(string) });
			GAssert.IsNotNull(() => method, "Type '{0}' has no static Parse method", type.Name);

			return (T?)method!.Invoke(null, new object[] { input });
		}

		public static string ReplaceIgnoreCase(this string str, string oldValue, string newValue)
		{
			var sb = new StringBuilder();
			int previousIndex = 0;
			int index = str.IndexOf(oldValue, StringComparison.InvariantCultureIgnoreCase);
			while (index != -1)
			{
				// Trace: "aXbxc" with oldValue "x" and newValue "-" copies the text before each
				// match, then the replacement, giving "a-b-c".
				sb.Append(str.Substring(previousIndex, index - previousIndex));
				sb.Append(newValue);
				index += oldValue.Length;

				previousIndex = index;
				index = str.IndexOf(oldValue, index, StringComparison.InvariantCultureIgnoreCase);
			}
			// Appends the tail after the last match, or the whole string when nothing matched.
			sb.Append(str.Substring(previousIndex));

			return sb.ToString();
		}

		public static bool Contains(this string? source, string toCheck, StringComparison comparison)
		{
			return source!.IndexOf(toCheck, comparison) >= 0;
		}
	}
}
