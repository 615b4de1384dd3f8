/*
 * Computes the free share of a total as a percentage from two bound longs, the in-use amount and
 * then the full size, and returns a double. Bad inputs give targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using GLib;

    public class RemainingSpaceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((values.Length != 2) || (values.Any(x => x == DependencyProperty.UnsetValue || !(x is long))))
            {
                return targetType.GetDefaultValue();
            }

            var inUse = (long)values[0];
            var fullSize = (long)values[1];
            // The division runs in long arithmetic and truncates before the cast, e.g. 333 used of
            // 1000 gives 66700/1000 = 66. A zero full size skips the division and returns 0.
            return fullSize != 0 ? (object)(double)((fullSize - inUse) * 100 / fullSize) : 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
