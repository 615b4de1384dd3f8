/*
 * Shows the short runtime type name of a bound object, without its namespace, for one-way
 * bindings. A shared instance is exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public class TypeNameToStringConverter : IValueConverter
	{
		public static TypeNameToStringConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unlike the boolean converters, any non-null object is accepted. Only unset or null
			// input yields GetDefaultValue on the target type.
			if ((value == DependencyProperty.UnsetValue ) || (value == null ))
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				return value.GetType().Name;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly TypeNameToStringConverter s_instance = new TypeNameToStringConverter();
	}
}
