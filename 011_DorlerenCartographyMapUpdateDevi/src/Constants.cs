/*
 * Collects shared fixed values: two lookup tables mapping data kinds to FitDataTypeEntry records,
 * byte codes for command pipe responses and ANT-FS types, XML namespace strings, manufacturer
 * numbers and a relative XML path. Const members are compiled into every assembly that reads them,
 * so changing one means rebuilding those callers. The two static readonly dictionaries are built
 * once, when the type is initialized, and are then shared by every user. Apart from those two
 * tables, nothing here holds state.
 */
namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    using System.Collections.Generic;

    /// <summary>
    /// Constants for dealing with common values that are needed...
    /// </summary>
    public static class Constants
    {
        public const string IqAppsDataType = "IQApps";

        // Ant filesystem firmware and FIT data types.
        public const byte AntFSFirmwareType = 1;
        /// <summary>
        /// Both ANT-FS codes are bytes; 128 sets the high bit, so code that casts it to sbyte sees
        /// a negative number.
        /// </summary>
        public const byte AntFSFitDataType = 128;
        
        /// <summary>
        /// Keyed by FitDataType, and each entry repeats its key as the first constructor argument.
        /// The second argument is a FIT_TYPE string and the third a name string, and either is
        /// empty when a kind lacks it; six entries have a non-empty third argument: Activities,
        /// Courses, Device, Goals, Workouts and UserProfile. Example:
        /// FitDataTypes[FitDataType.Courses] gives the entry with "FIT_TYPE_6" and
        /// "FitnessCourses", while a kind missing from the table throws KeyNotFoundException from
        /// the indexer. A duplicate key here would make Add throw, and reading either dictionary
        /// would then fail with TypeInitializationException. The readonly modifier fixes only the
        /// reference, so an entry changed by one caller is seen by all.
        /// </summary>
        public static readonly Dictionary<FitDataType, FitDataTypeEntry> FitDataTypes = new Dictionary<FitDataType, FitDataTypeEntry>
            {
                {
                    FitDataType.Activities,
                    new FitDataTypeEntry(FitDataType.Activities, "FIT_TYPE_4", "FitnessHistory")
                },
                {
                    FitDataType.ActivitySummary,
                    new FitDataTypeEntry(FitDataType.ActivitySummary, "FIT_TYPE_20", string.Empty)
                },
                {
                    FitDataType.BloodPressure,
                    new FitDataTypeEntry(FitDataType.BloodPressure,"FIT_TYPE_14", string.Empty)
                },
                {
                    FitDataType.BroadcastDefinitions,
                    new FitDataTypeEntry(FitDataType.BroadcastDefinitions, "FIT_TYPE_16", string.Empty)
                },
                {
                    FitDataType.Courses,
                    new FitDataTypeEntry(FitDataType.Courses, "FIT_TYPE_6", "FitnessCourses")
                },
                {
                    FitDataType.DailyAlert,
                    new FitDataTypeEntry(FitDataType.DailyAlert, "FIT_TYPE_30", string.Empty)
                },
                {
                    FitDataType.Debug,
                    new FitDataTypeEntry(FitDataType.Debug, "FIT_TYPE_13", string.Empty)
                },
                {
                    FitDataType.Device,
                    new FitDataTypeEntry(FitDataType.Device, "FIT_TYPE_1", "FitBinary")
                },
                {
                    FitDataType.FitFileMonitoringB,
                    new FitDataTypeEntry(FitDataType.FitFileMonitoringB, "FIT_TYPE_32", string.Empty)
                },
                {
                    FitDataType.Glucose,
                    new FitDataTypeEntry(FitDataType.Glucose, "FIT_TYPE_21", string.Empty)
                },
                {
                    FitDataType.Goals,
                    new FitDataTypeEntry(FitDataType.Goals, "FIT_TYPE_11", "FitnessActivityGoals")
                },
                {
                    FitDataType.Locations,
                    new FitDataTypeEntry(FitDataType.Locations, "FIT_TYPE_8", string.Empty)
                },
                {
                    FitDataType.Map,
                    new FitDataTypeEntry(FitDataType.Map, "FIT_TYPE_12", string.Empty)
                },
                {
                    FitDataType.Monitoring,
                    new FitDataTypeEntry(FitDataType.Monitoring, "FIT_TYPE_15", string.Empty)
                },
                {
                    FitDataType.MonitoringDaily,
                    new FitDataTypeEntry(FitDataType.MonitoringDaily, "FIT_TYPE_28", string.Empty)
                },
                {
                    FitDataType.PersonalRecords,
                    new FitDataTypeEntry(FitDataType.PersonalRecords, "FIT_TYPE_29", string.Empty)
                },
                {
                    FitDataType.RawData,
                    new FitDataTypeEntry(FitDataType.RawData, "FIT_TYPE_31", string.Empty)
                },
                {
                    FitDataType.Schedules,
                    new FitDataTypeEntry(FitDataType.Schedules, "FIT_TYPE_7", string.Empty)
                },
                {
                    FitDataType.Sports,
                    new FitDataTypeEntry(FitDataType.Sports, "FIT_TYPE_3", string.Empty)
                },
                {
                    FitDataType.Totals,
                    new FitDataTypeEntry(FitDataType.Totals, "FIT_TYPE_10", string.Empty)
                },
                {
                    FitDataType.TrackingEvents,
                    new FitDataTypeEntry(FitDataType.TrackingEvents, "FIT_TYPE_23", string.Empty)
                },
                {
                    FitDataType.TrackingRecords,
                    new FitDataTypeEntry(FitDataType.TrackingRecords, "FIT_TYPE_22", string.Empty)
                },
                {
                    FitDataType.UIActiveQuestion,
                    new FitDataTypeEntry(FitDataType.UIActiveQuestion, "FIT_TYPE_18", string.Empty)
                },
                {
                    FitDataType.UIQuestionLibrary,
                    new FitDataTypeEntry(FitDataType.UIQuestionLibrary, "FIT_TYPE_17", string.Empty)
                },
                {
                    FitDataType.UIResponse,
                    new FitDataTypeEntry(FitDataType.UIResponse, "FIT_TYPE_19", string.Empty)
                },
                {
                    FitDataType.Settings,
                    new FitDataTypeEntry(FitDataType.Settings, "FIT_TYPE_2", string.Empty)
                },
                {
                    FitDataType.Vector,
                    new FitDataTypeEntry(FitDataType.Vector, "FIT_TYPE_25", string.Empty)
                },
                {
                    FitDataType.Weight,
                    new FitDataTypeEntry(FitDataType.Weight, "FIT_TYPE_9", string.Empty)
                },
                {
                    FitDataType.Workouts,
                    new FitDataTypeEntry(FitDataType.Workouts, "FIT_TYPE_5", "FitnessWorkouts")
                },
                {
                    FitDataType.UserProfile,
                    new FitDataTypeEntry(FitDataType.UserProfile, string.Empty, "FitnessUserProfile")
                },
                {
                    FitDataType.SegmentLeaders,
                    new FitDataTypeEntry(FitDataType.SegmentLeaders, "FIT_TYPE_34", string.Empty)
                },
                {
                    FitDataType.Invalid,
                    new FitDataTypeEntry(FitDataType.Invalid, string.Empty, string.Empty)
                }
            };

        /// <summary>
        /// Keyed by a plain word instead of the enum: Activities is keyed as History and
        /// UserProfile as Profile. The five entries reuse the kind and name string of the matching
        /// FitDataTypes entries but have an empty FIT_TYPE string, and each is a separate object.
        /// Keys use the default ordinal, case-sensitive comparer, so TcxDataTypes["History"] yields
        /// the Activities entry while "history" throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, FitDataTypeEntry> TcxDataTypes = new Dictionary<string, FitDataTypeEntry>
            {
                {
                    "History", 
                    new FitDataTypeEntry(FitDataType.Activities, string.Empty, "FitnessHistory")
                },
                {
                    "Courses",
                    new FitDataTypeEntry(FitDataType.Courses, string.Empty, "FitnessCourses")
                },
                {
                    "Goals",
                    new FitDataTypeEntry(FitDataType.Goals, string.Empty, "FitnessActivityGoals")
                },
                {
                    "Workouts",
                    new FitDataTypeEntry(FitDataType.Workouts, string.Empty, "FitnessWorkouts")
                },
                {
                    "Profile",
                    new FitDataTypeEntry(FitDataType.UserProfile, string.Empty, "FitnessUserProfile")
                }
            };

        /// <summary>
        /// The four response codes are distinct, so a response byte matches at most one of them,
        /// and any byte above 3 matches none.
        /// </summary>
        public const byte CommandPipeResponseNoError = 0;
        public const byte CommandPipeResponseFailed = 1;
        public const byte CommandPipeResponseRejected = 2;
        public const byte CommandPipeResponseNotSupported = 3;

        /// <summary>
        /// XML namespace names compare as exact strings, so a change of case, scheme or trailing
        /// slash stops elements written under the old value from matching. DeviceXNSUrl and
        /// DeviceXNSUrlV1 differ only in their final version segment and name two separate
        /// namespaces.
        /// </summary>
        public const string DefaultNSUrl = "http://www.dorleren.com/xmlschemas/DorlerenDevice/v2";
        public const string DTLXNSUrl = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/DataTypeLocation/v1";
        public const string DeviceXNSUrl = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/v2";
        public const string DeviceXNSUrlV1 = "http://www.dorleren.com/xmlschemas/DorlerenDeviceExtensions/v1";        
        public const string LangXNSUrl = "http://www.dorleren.com/xmlschemas/Language/v1";
        public const string OEMDeviceXNSUrl = "http://www.dorleren.com/xmlschemas/DorlerenOEMDeviceExtensions/v1";
        public const string SupportedDeviceLanguagesURL = "http://www.dorleren.com/xmlschemas/SupportedDeviceLanguages/v1";
        public const string IqAppsUrl = "http://www.dorleren.com/xmlschemas/IqExt/v1";

        /// <summary>
        /// These are ushort values, the same type as DeviceIdentifier.ManufacturerID, so
        /// comparisons need no cast.
        /// </summary>
        public const ushort DorlerenManufacturerID = 1;
        public const ushort DorlerenBinaryManufacturerID = 2;

        /// <summary>
        /// The verbatim literal keeps the backslash as a separator. The path has no drive or
        /// leading separator, so it must be combined with a root directory to locate the file.
        /// </summary>
        public const string DorlerenXmlPath = @"Dorleren\DorlerenDevice.xml";
        public const string UnknownAntDevice = "Unknown ANT Device";        
    }
}
