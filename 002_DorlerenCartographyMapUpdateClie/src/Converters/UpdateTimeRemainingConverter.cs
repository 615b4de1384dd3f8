/*
 * Turns a whole-minute count into a localized remaining-time phrase chosen by range. Over 180
 * gives a fixed long-time text, 61 to 180 gives whole hours rounded up, exactly 1 gives the
 * singular form, 0 gives an empty string, and any other count gives the plural form. Non-long
 * input gives targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using GLib;
    using Properties;

    public class UpdateTimeRemainingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || !(value is long))
            {
                return targetType.GetDefaultValue();
            }

            var minutes = (long)value;

            if (minutes > 180)
            {
                return Resources.MoreTimeRemaining;
            }

            if (minutes > 60)
            {
                // For example, 125 minutes gives 2.08, which rounds up to 3 hours.
                var hours = Math.Ceiling(minutes / 60d);
                return string.Format(Resources.HoursRemaining, hours);
            }

            if (minutes == 1)
            {
                return string.Format(Resources.MinuteRemaining, "1");
            }

            if (minutes == 0)
            {
                return "";
            }
            // Negative counts also reach this line and are passed through unchanged.
            return string.Format(Resources.MinutesRemaining, minutes);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
