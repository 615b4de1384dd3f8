/*
 * Maps an enabled flag to a text brush. Enabled gives black, or white when the system
 * high-contrast setting is on, and disabled gives gray. The conversion is one-way, and one shared
 * instance is exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib;
using System.Windows.Media;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public sealed class BooleanIsEnabledToBrushConverter : IValueConverter
	{
		public static BooleanIsEnabledToBrushConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unset, null or non-boolean input is drawn gray, the same as disabled, rather than
			// getting the target type's default.
			if ((value == DependencyProperty.UnsetValue) || !(value is bool))
			{
				return Brushes.Gray;
			}
			else
			{
				if ((bool)value)
				{
					if (!SystemParameters.HighContrast)
					{
						// Enabled: black text outside high-contrast themes.
						return Brushes.Black;
					}
					else
					{
						// Enabled: white text in high-contrast themes.
						return Brushes.White;
					}
				}
				else
				{
					// Disabled: gray text.
					return Brushes.Gray;
				}
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only: a brush cannot be mapped back to a flag.
			throw new NotSupportedException();
		}
		private static readonly BooleanIsEnabledToBrushConverter s_instance = new BooleanIsEnabledToBrushConverter();
	}
}
