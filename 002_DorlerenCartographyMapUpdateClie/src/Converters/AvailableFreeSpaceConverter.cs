/*
 * Decides whether the first of two bound long values is at least as large as the second, returning
 * a bool to a multi-binding. A wrong value count, an unset value or a non-long value yields
 * targetType.GetDefaultValue() instead.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using GLib;

    public class AvailableFreeSpaceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values.Length != 2) || (values.Any(x => x == DependencyProperty.UnsetValue || !(x is long))))
            {
                return targetType.GetDefaultValue();
            }

            var fileSize = (long)values[0];
            var mapSize = (long)values[1];
            // Equal sizes count as enough, e.g. 500 and 500 gives true.
            return fileSize >= mapSize;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
