/*
 * Reports true when a bound sequence has no items, found by asking its enumerator for a first
 * element rather than by counting. Unset, null or non-enumerable input yields GetDefaultValue on
 * the target type, and the conversion is one-way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public sealed class ListIsEmptyToBooleanConverter : IValueConverter
	{
		public static ListIsEmptyToBooleanConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((value == DependencyProperty.UnsetValue) || (value == null) || !value.Implements<IEnumerable>())
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				IEnumerable enumerable = (IEnumerable)value;
				IEnumerator enumerator = enumerable.GetEnumerator();
				// A single MoveNext is enough, because false means there is no first item. An
				// empty list gives true, and a list with one or more items gives false without the
				// rest being walked.
				return !(enumerator.MoveNext());
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly ListIsEmptyToBooleanConverter s_instance = new ListIsEmptyToBooleanConverter();
	}
}
