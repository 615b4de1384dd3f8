/*
 * Turns a TimeSpan estimate into a short text. TimeSpan.MaxValue shows Unknown, anything over
 * three hours shows a fixed long-time text, over an hour shows whole hours rounded up, and
 * anything else shows minutes.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using GLib;
    using Properties;

    public class UpdateEstimatedTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || !(value is TimeSpan))
            {
                return targetType.GetDefaultValue();
            }

            var time = (TimeSpan)value;

            // The sentinel is handled before any minute arithmetic is done on it.
            if (time == TimeSpan.MaxValue)
            {
                return Resources.Unknown;
            }

            // Adding .5 before truncating rounds to the nearest minute, e.g. 2.5 minutes gives 3
            // and 0.4 gives 0.
            var minutes = (int)(time.TotalMinutes + .5);
            if (minutes > 180)
            {
                return Resources.MoreTimeRemaining;
            }

            if (minutes > 60)
            {
                // For example, 90 minutes gives 1.5, which rounds up to 2 hours.
                var hours = Math.Ceiling(minutes / 60d);
                return string.Format("{0} {1}", hours, Resources.Hours);
            }

            if (minutes == 0)
            {
                // Only the Minute text is substituted, so this reads as "<1" followed by that
                // text.
                return string.Format("<1 {1}", minutes, Resources.Minute);
            }
            
            return string.Format("{0} {1}", minutes, Resources.Minute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
