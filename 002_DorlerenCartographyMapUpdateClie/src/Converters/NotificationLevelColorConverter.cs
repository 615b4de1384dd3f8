/*
 * Maps a CoreNotificationLevel to the brush used to color a notification, in one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class NotificationLevelColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // make sure the value is valid and are the correct type
            if (value == DependencyProperty.UnsetValue || !(value is CoreNotificationLevel))
            {
                return Brushes.Black;
            }

            var val = (CoreNotificationLevel)value;
            // Important builds a new RGB 227,112,26 brush on each call, while the other cases
            // return predefined shared brushes. Any level not listed here falls through to
            // DarkRed.
            switch (val)
            {
                case CoreNotificationLevel.Important:
                    return new SolidColorBrush(Color.FromRgb(227, 112, 26));
                case CoreNotificationLevel.Info:
                case CoreNotificationLevel.Current:
                    return Brushes.Black;
                default:
                    return Brushes.DarkRed;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
