/*
 * Negates a bound boolean in both directions, so a two-way binding can show the opposite of a flag
 * and write the opposite back. All callers share the one instance exposed through Instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public sealed class BooleanInverseConverter : IValueConverter
	{
		public static BooleanInverseConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unset, null or non-boolean input falls back to GetDefaultValue on the target type
			// instead of throwing.
			if ((value == DependencyProperty.UnsetValue) || !(value is bool))
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				return !((bool)value);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((value == DependencyProperty.UnsetValue) || !(value is bool))
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				return !((bool)value);
			}
		}

		private static readonly BooleanInverseConverter s_instance = new BooleanInverseConverter();
	}
}
