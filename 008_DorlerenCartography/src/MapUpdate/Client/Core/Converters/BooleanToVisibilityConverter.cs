/*
 * Turns a boolean into a Visibility for one-way bindings. True shows the element, and false
 * collapses it so it takes no layout space. A shared instance is exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using System.Globalization;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public sealed class BooleanToVisibilityConverter : IValueConverter
	{
		public static BooleanToVisibilityConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null, unset and non-boolean values all yield GetDefaultValue on the target type, not
			// Collapsed.
			if ((value == DependencyProperty.UnsetValue) || (value == null) || !(value is bool))
			{
				return targetType.GetDefaultValue();
			}
			else
			{
				return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly BooleanToVisibilityConverter s_instance = new BooleanToVisibilityConverter();
	}
}
