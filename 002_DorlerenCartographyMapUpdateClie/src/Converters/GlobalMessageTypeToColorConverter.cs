/*
 * Chooses a brush for a global message from its GlobalMessageType, in one direction only, and uses
 * a fixed black brush in high-contrast mode.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Dorleren.Cartography.MapUpdate.Client.Core;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class GlobalMessageTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // High contrast is checked together with invalid input, so when
            // SystemParameters.HighContrast is on, every message type gets black whatever its
            // value.
            if (value == DependencyProperty.UnsetValue || !(value is GlobalMessageType) || SystemParameters.HighContrast)
            {
                return new SolidColorBrush(Colors.Black);
            }

            var val = (GlobalMessageType)value;
            // Each call builds a new SolidColorBrush. ErrorMessage gets RGB 255,237,188,
            // PriorityMessage gets 255,255,203, and any other type falls to the default of
            // 198,231,188.
            switch (val)
            {
                case GlobalMessageType.ErrorMessage:
                    return new SolidColorBrush(Color.FromRgb(255, 237, 188));
                case GlobalMessageType.PriorityMessage:
                    return new SolidColorBrush(Color.FromRgb(255, 255, 203));
                default:
                    return new SolidColorBrush(Color.FromRgb(198, 231, 188));
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
