namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using Device.DataTypes;
    using GLib;
    using Properties;

    /// <summary>
    /// Maps each device data type to its display name; any type without a case falls back to the
    /// generic file name.
    /// </summary>
    public class SyncDataTypeConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || !(value is FitDataType))
            {
                return targetType.GetDefaultValue();
            }

            var type = (FitDataType)value;
            
            // Case order is grouped by display name, not by enum value, so new types can go
            // anywhere; an enum value missing here silently shows the generic name.
            switch (type)
            {
                case FitDataType.FIT_TYPE_4:
                    return Resources.Activities;
                case FitDataType.FIT_TYPE_20:
                    return Resources.ActivitySummary;
                case FitDataType.FIT_TYPE_14:
                    return Resources.BloodPressure;
                case FitDataType.FIT_TYPE_16:
                    return Resources.BroadcastDefinitions;
                case FitDataType.FIT_TYPE_6:
                    return Resources.Courses;
                case FitDataType.FIT_TYPE_30:
                    return Resources.DailyAlert;
                case FitDataType.FIT_TYPE_13:
                    return Resources.Debug;
                // This type and the settings type below use texts shared with other screens rather
                // than sync-specific ones.
                case FitDataType.FIT_TYPE_1:
                    return Resources.NavigationTextDevice;
                case FitDataType.FIT_TYPE_32:
                    return Resources.FitFileMonitoringB;
                case FitDataType.FIT_TYPE_21:
                    return Resources.Glucose;
                case FitDataType.FIT_TYPE_11:
                    return Resources.Goals;
                case FitDataType.FIT_TYPE_8:
                    return Resources.Locations;
                case FitDataType.FIT_TYPE_12:
                    return Resources.Map;
                case FitDataType.FIT_TYPE_15:
                    return Resources.Monitoring;
                case FitDataType.FIT_TYPE_28:
                    return Resources.MonitoringDaily;
                case FitDataType.FIT_TYPE_29:
                    return Resources.PersonalRecords;
                case FitDataType.FIT_TYPE_31:
                    return Resources.RawData;
                case FitDataType.FIT_TYPE_7:
                    return Resources.Schedules;
                case FitDataType.FIT_TYPE_2:
                    return Resources.AppManagementTextSettings;
                case FitDataType.FIT_TYPE_3:
                    return Resources.Sports;
                case FitDataType.FIT_TYPE_10:
                    return Resources.Totals;
                case FitDataType.FIT_TYPE_23:
                    return Resources.TrackingEvents;
                case FitDataType.FIT_TYPE_22:
                    return Resources.TrackingRecords;
                case FitDataType.FIT_TYPE_18:
                    return Resources.UIActiveQuestion;
                case FitDataType.FIT_TYPE_17:
                    return Resources.UIQuestionLibrary;
                case FitDataType.FIT_TYPE_19:
                    return Resources.UIResponse;
                case FitDataType.FIT_TYPE_240:
                    return Resources.UserProfile;
                case FitDataType.FIT_TYPE_25:
                    return Resources.Vector;
                case FitDataType.FIT_TYPE_9:
                    return Resources.WellnessWeight;
                case FitDataType.FIT_TYPE_5:
                    return Resources.Workouts;
                case FitDataType.FIT_TYPE_241:
                    return Resources.Apps;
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
