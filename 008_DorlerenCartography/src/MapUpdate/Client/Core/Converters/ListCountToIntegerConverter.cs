/*
 * Counts the items of any bound IEnumerable and returns the count as an integer. Unset, null or
 * non-enumerable values yield GetDefaultValue on the target type, and the conversion is one-way.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public class ListCountToIntegerConverter : IValueConverter
	{
		public static ListCountToIntegerConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((value == DependencyProperty.UnsetValue) || (value == null ) || !value.Implements<IEnumerable>())
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				IEnumerable enumerable = (IEnumerable)value;
				// The non-generic sequence goes through Cast<Object> so that LINQ Count can be
				// used. A list of three items yields 3, and an empty one yields 0.
				return enumerable.Cast<Object>().Count();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly ListCountToIntegerConverter s_instance = new ListCountToIntegerConverter();
	}
}
