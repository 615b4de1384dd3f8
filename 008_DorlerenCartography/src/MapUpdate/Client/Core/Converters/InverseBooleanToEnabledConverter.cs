/*
 * Negates a bound boolean one way, and unset or non-boolean input falls back to GetDefaultValue on
 * the target type. Unlike the neighbouring converters it has no shared Instance, so each use needs
 * its own object.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public class InverseBooleanToEnabledConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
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

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
