/*
 * Multi-binding converter that answers whether every bound value equals the first one. A null
 * array, fewer than two values or any unset value yields GetDefaultValue on the target type.
 * Otherwise the result is a boolean, and ConvertBack is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public sealed class ObjectsEqualToBooleanConverter : IMultiValueConverter
	{
		public static ObjectsEqualToBooleanConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// At least two values are supported.
			if ((values == null) || (values.Length < 2) || values.Any(x => x == DependencyProperty.UnsetValue))
			{
				return targetType.GetDefaultValue();
			}

			Boolean result = true;

			// Each later value is compared with values[0] through that first value's Equals, with
			// null equal only to null. The first mismatch returns false; for example (2, 2, 3)
			// fails at index 2.
			for (Int32 i = 1; i < values.Length; ++i)
			{
				if (values[0] == null)
				{
					if (values[i] != null)
						return false;
				}
				else
				{
					if (!values[0].Equals(values[i]))
					{
						return false;
					}
				}
			}

			return result;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static readonly ObjectsEqualToBooleanConverter s_instance = new ObjectsEqualToBooleanConverter();
	}
}
