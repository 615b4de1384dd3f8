/*
 * Maps a CoreNotificationLevel to its localized label text. An unset value or a value of another
 * type yields targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using CoreLibrary;
    using GLib;
    using Properties;

    public class NotificationLevelToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || !(value is CoreNotificationLevel))
            {
                return targetType.GetDefaultValue();
            }

            switch ((CoreNotificationLevel)value)
            {
                case CoreNotificationLevel.Critical:
                    return Resources.NotificationCritical;
                case CoreNotificationLevel.Important:
                    return Resources.NotificationImportant;
                // Info and BankedInfo share one label, so the two levels read the same.
                case CoreNotificationLevel.Info:
                case CoreNotificationLevel.BankedInfo:
                    return Resources.NotificationInfo;
                // Any other level, including values outside the listed members, produces an empty
                // string rather than the type default, so the binding still receives a string.
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
