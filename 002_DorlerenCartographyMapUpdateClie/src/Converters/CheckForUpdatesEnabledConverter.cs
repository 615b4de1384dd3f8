/*
 * Enables the check-for-updates control from two bound bools: true only when the first is true and
 * the second is false. A wrong count, an unset value or a non-bool value returns
 * targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using GLib;

    public class CheckForUpdatesEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length != 2 || values.Any(x => x == DependencyProperty.UnsetValue || !(x is bool)))
            {
                return targetType.GetDefaultValue();
            }

            var subscriptionValidated = (bool)values[0];
            var checkingForUpdates = (bool)values[1];

            // A running check disables the control even when the subscription is validated, e.g.
            // true and true gives false.
            return subscriptionValidated && !checkingForUpdates;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
