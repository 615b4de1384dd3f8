/*
 * Maps a CoreGarageContentType to its localized garage category label for display, in one
 * direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using GlobalResources = Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class GarageTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // make sure the value is valid and is the correct type
            if (value == DependencyProperty.UnsetValue || !(value is CoreGarageContentType))
            {
                return targetType.GetDefaultValue();
            }

            switch ((CoreGarageContentType)value)
            {
                case CoreGarageContentType.All:
                    return GlobalResources.GarageAll;
                case CoreGarageContentType.Vehicle:
                    return GlobalResources.GarageVehicles;
                case CoreGarageContentType.Voices:
                    return GlobalResources.GarageVoices;
                // The Collection type is labelled with the GarageBundles text.
                case CoreGarageContentType.Collection:
                    return GlobalResources.GarageBundles;
                // Any enum value without a case here shows as an empty string, rather than the
                // default value or an exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// ConvertBack throws, so this converter only works in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
