/*
 * Translates a FitDataType member into the localized display name for that sync data category. It
 * returns targetType.GetDefaultValue() when the value is unset or of another type. Most members
 * map to a resource of the same name, and a few use resources with other names. Every member not
 * listed in the switch falls through to a generic file label, so a member added to FitDataType
 * without a case here shows under that label rather than failing.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using Device.DataTypes;
    using GLib;
    using Properties;

    public class SyncDataTypeConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue is tested first because the source may not yet have supplied a value
            // during binding setup. The type check keeps the cast below from throwing.
            if (value == DependencyProperty.UnsetValue || !(value is FitDataType))
            {
                return targetType.GetDefaultValue();
            }

            var type = (FitDataType)value;
            
            switch (type)
            {
                // No cases are grouped: each listed member returns its own resource string, with
                // no fall-through between them.
                case FitDataType.Activities:
                    return Resources.Activities;
                case FitDataType.ActivitySummary:
                    return Resources.ActivitySummary;
                case FitDataType.BloodPressure:
                    return Resources.BloodPressure;
                case FitDataType.BroadcastDefinitions:
                    return Resources.BroadcastDefinitions;
                case FitDataType.Courses:
                    return Resources.Courses;
                case FitDataType.DailyAlert:
                    return Resources.DailyAlert;
                case FitDataType.Debug:
                    return Resources.Debug;
                // Device reuses the navigation text resource instead of a dedicated sync resource.
                case FitDataType.Device:
                    return Resources.NavigationTextDevice;
                case FitDataType.FitFileMonitoringB:
                    return Resources.FitFileMonitoringB;
                case FitDataType.Glucose:
                    return Resources.Glucose;
                case FitDataType.Goals:
                    return Resources.Goals;
                case FitDataType.Locations:
                    return Resources.Locations;
                case FitDataType.Map:
                    return Resources.Map;
                case FitDataType.Monitoring:
                    return Resources.Monitoring;
                case FitDataType.MonitoringDaily:
                    return Resources.MonitoringDaily;
                case FitDataType.PersonalRecords:
                    return Resources.PersonalRecords;
                case FitDataType.RawData:
                    return Resources.RawData;
                case FitDataType.Schedules:
                    return Resources.Schedules;
                // Settings shares its label with the app-management settings text.
                case FitDataType.Settings:
                    return Resources.AppManagementTextSettings;
                case FitDataType.Sports:
                    return Resources.Sports;
                case FitDataType.Totals:
                    return Resources.Totals;
                case FitDataType.TrackingEvents:
                    return Resources.TrackingEvents;
                case FitDataType.TrackingRecords:
                    return Resources.TrackingRecords;
                case FitDataType.UIActiveQuestion:
                    return Resources.UIActiveQuestion;
                case FitDataType.UIQuestionLibrary:
                    return Resources.UIQuestionLibrary;
                case FitDataType.UIResponse:
                    return Resources.UIResponse;
                case FitDataType.UserProfile:
                    return Resources.UserProfile;
                case FitDataType.Vector:
                    return Resources.Vector;
                // Weight uses the wellness weight resource.
                case FitDataType.Weight:
                    return Resources.WellnessWeight;
                case FitDataType.Workouts:
                    return Resources.Workouts;
                // IQApps is shown with the general Apps label.
                case FitDataType.IQApps:
                    return Resources.Apps;
                // Covers every member without its own case, such as a newly added type, by showing
                // the generic FitFile label, so any valid input still returns a string.
                default:
                    return Resources.FitFile;    
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
