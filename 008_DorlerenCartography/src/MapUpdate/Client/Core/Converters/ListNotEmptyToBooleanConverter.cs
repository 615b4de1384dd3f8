/*
 * Reports true when a bound sequence holds at least one item, the opposite of
 * ListIsEmptyToBooleanConverter, checked with one enumerator step. Unset, null or non-enumerable
 * input yields GetDefaultValue on the target type, and the conversion is one-way.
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
	public class ListNotEmptyToBooleanConverter : IValueConverter
	{
		public static ListNotEmptyToBooleanConverter Instance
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
				// MoveNext returns true as soon as a first item exists, so no full enumeration is
				// needed. An empty sequence gives false.
				return (enumerator.MoveNext());
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly ListNotEmptyToBooleanConverter s_instance = new ListNotEmptyToBooleanConverter();
	}
}
