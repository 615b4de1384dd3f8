/*
 * Computes the left margin of the extras menu from two bound bool flags, as a one-way
 * multi-binding converter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class ExtrasMenuMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // make sure the values are both bool
            var initialMargin = 55;
            // Bad or unresolved input falls back to the full 55-unit left margin rather than a
            // default value.
            if (values.Length != 2 || values.Any(x => x == DependencyProperty.UnsetValue || !(x is bool)))
            {
                return new Thickness(initialMargin, 0, 0, 0);
            }

            // 0 is the value of the isdeviceconnected flag, 1 is the value of the hasupdates flag
            var isDeviceConnected = (bool)values[0];
            var hasUpdates = (bool)values[1];

            // Only a connected device with no updates shifts the menu, since 55 - 20 gives
            // Thickness(35, 0, 0, 0). Every other combination keeps 55.
            if (isDeviceConnected && ! hasUpdates)
            {
                initialMargin -= 20;
            }

            return new Thickness(initialMargin, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
