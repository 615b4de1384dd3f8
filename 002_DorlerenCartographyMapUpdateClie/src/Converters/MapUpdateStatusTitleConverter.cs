/*
 * Picks the update status title from three bound bools (checking, has updates, check failed) and
 * tests them in a fixed priority. A wrong count, an unset value or a non-bool value yields
 * targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using GLib;
    using Properties;

    public class MapUpdateStatusTitleConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (values.Length != 3 || values.Any(x => x == DependencyProperty.UnsetValue || !(x is bool)))
            {
                return targetType.GetDefaultValue();
            }

            var checkingForUpdates = (bool)values[0];
            var hasUpdates = (bool)values[1];
            var updateCheckFailed = (bool)values[2];

            // Found updates win over everything else, e.g. with updates true, checking and failed
            // both true still give HasUpdates.
            if (hasUpdates)
            {
                return Resources.HasUpdates;
            }

            if (checkingForUpdates)
            {
                return Resources.CheckingUpdates;
            }

            // A failure flag only shows once no check is running.
            if (updateCheckFailed)
            {
                return Resources.UpdateCheckFailed;
            }

            // Reached only when all three flags are false.
            return Resources.UpToDate;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
