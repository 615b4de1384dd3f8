/*
 * Maps wellness settings between serialized string values and the enums for unit preference, time
 * format and gender, and defines a DTO that carries a user's wellness profile. The static
 * extension class keeps one string-to-enum dictionary per enum: the Create methods look a string
 * up by key, while ToJsonString scans for the entry whose value matches. The DTO can travel
 * through the data contract serializer or through its own XElement Serialize and Deserialize pair,
 * which use the same element names, and Log writes every field to a log writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{

    public static class CoreWellnessDataExtensions
    {
        /// <summary>
        /// Each table serves both directions, so adding a pair here makes it both parse and print;
        /// values must stay unique, or ToJsonString returns whichever matching entry the
        /// enumeration meets first.
        /// </summary>
        private static Dictionary<string, WellnessUnitPreference> s_jsonToUnitPreference =
            new Dictionary<string, WellnessUnitPreference>
                {
                    {"metric", WellnessUnitPreference.Metric},
                    {"statute_uk", WellnessUnitPreference.StatuteUK},
                    {"statute_us", WellnessUnitPreference.Statute},
                };

        // Translate between Serialized enum and csharp enum
        private static Dictionary<string, WellnessTimeFormat> s_jsonToTimeFormat =
            new Dictionary<string, WellnessTimeFormat>
                {
                    {"time_twelve_hr", WellnessTimeFormat.Twelve}, {"time_twenty_four_hr", WellnessTimeFormat.TwentyFour}
                };

        private static Dictionary<string, WellnessGender> s_jsonToGender = new Dictionary<string, WellnessGender>
            {
                {"MALE", WellnessGender.Male}, {"FEMALE", WellnessGender.Female}
            };

        /// <summary>
        /// Keys are matched case-sensitively with the dictionary's default comparer, so "Metric" is
        /// not found while "metric" maps to Metric; a null argument makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public static WellnessUnitPreference CreateUnitPreference(string jsonPreference)
        {
            WellnessUnitPreference unitPreference = WellnessUnitPreference.Statute;
            s_jsonToUnitPreference.TryGetValue(jsonPreference, out unitPreference);

            return (unitPreference);
        }

        /// <summary>
        /// Reverse lookup by a linear scan of the table; for an enum value with no entry,
        /// FirstOrDefault yields a default pair whose Key is null, so the method returns null.
        /// </summary>
        public static string ToJsonString(this WellnessUnitPreference units)
        {
            return s_jsonToUnitPreference.FirstOrDefault(x => x.Value == units).Key;
        }

        /// <summary>
        /// Gender keys are uppercase, so "male" does not match "MALE".
        /// </summary>
        public static WellnessGender CreateGender(string jsonGender)
        {
            WellnessGender gender = WellnessGender.Male;
            s_jsonToGender.TryGetValue(jsonGender, out gender);

            return (gender);
        }

        // We have to translate from the JSON string to the enum class
        public static WellnessTimeFormat CreateTimeFormat(string jsonTimeFormat)
        {
            WellnessTimeFormat timeFormat = WellnessTimeFormat.Twelve;
            s_jsonToTimeFormat.TryGetValue(jsonTimeFormat, out timeFormat);

            return (timeFormat);
        }

        public static string ToJsonString(this WellnessGender gender)
        {
            return s_jsonToGender.FirstOrDefault(x => x.Value == gender).Key;
        }

        public static string ToJsonString(this WellnessTimeFormat timeFormat)
        {
            return s_jsonToTimeFormat.FirstOrDefault(x => x.Value == timeFormat).Key;
        }
    }

    [DataContract]
    public class CoreWellnessDataDto : IExtensibleDataObject, IGSerializable, IGLoggable
    {
        /// <summary>
        /// Keeps members this contract does not know about, so data contract deserialization
        /// followed by serialization does not drop them.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;
        [DataMember]
        public WellnessUnitPreference UnitPreference { get; set; }
        [DataMember]
        public WellnessGender Gender { get; set; }
        [DataMember]
        public Double Height { get; set; }
        [DataMember]
        public Double Weight { get; set; }
        [DataMember]
        public Int32 ActivityLevel { get; set; }
        /// <summary>
        /// Stored as seconds since midnight; for example 22:30 is 22*3600 + 30*60 = 81000. Nothing
        /// here checks that the value falls within one day.
        /// </summary>
        [DataMember]
        public Int32 SleepSecondsFromMidnight { get; set; }
        [DataMember]
        public Int32 WakeSecondsFromMidnight { get; set; }
        [DataMember]
        public DateTime Birthdate { get; set; }
        [DataMember]
        public WellnessTimeFormat TimeFormat { get; set; }
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #endregion

        #region IGSerializable Members

        public XElement Serialize(string elementName)
        {
            return new XElement(elementName).AddElement("UnitPreference", UnitPreference).AddElement("Gender", Gender)
                .AddElement("Height", Height).AddElement("Weight", Weight).AddElement("ActivityLevel", ActivityLevel)
                .AddElement("SleepSecondsFromMidnight", SleepSecondsFromMidnight).AddElement(
                    "WakeSecondsFromMidnight",
                    WakeSecondsFromMidnight).AddElement("Birthdate", Birthdate).AddElement("TimeFormat", TimeFormat);
        }

        /// <summary>
        /// Reads each field from the element named exactly as Serialize wrote it, so renaming an
        /// element on one side alone breaks the round trip.
        /// </summary>
        public void Deserialize(XElement xml)
        {
            UnitPreference = xml.ParseElementAnyNS<WellnessUnitPreference>("UnitPreference");
            Gender = xml.ParseElementAnyNS<WellnessGender>("Gender");
            Height = xml.ParseElementAnyNS<Double>("Height");
            Weight = xml.ParseElementAnyNS<Double>("Weight");
            ActivityLevel = xml.ParseElementAnyNS<Int32>("ActivityLevel");
            SleepSecondsFromMidnight = xml.ParseElementAnyNS<Int32>("SleepSecondsFromMidnight");
            WakeSecondsFromMidnight = xml.ParseElementAnyNS<Int32>("WakeSecondsFromMidnight");
            Birthdate = xml.ParseElementAnyNS<DateTime>("Birthdate");
            TimeFormat = xml.ParseElementAnyNS<WellnessTimeFormat>("TimeFormat");
        }

        #endregion

        #region IGLoggable Members

        public virtual void Log(GLogWriter writer)
        {
            writer.Log(UnitPreference, "UnitPreference");
            writer.Log(Gender, "Gender");
            writer.Log(Height, "Height");
            writer.Log(Weight, "Weight");
            writer.Log(ActivityLevel, "ActivityLevel");
            writer.Log(SleepSecondsFromMidnight, "SleepSecondsFromMidnight");
            writer.Log(WakeSecondsFromMidnight, "WakeSecondsFromMidnight");
            writer.Log(Birthdate, "Birthdate");
            writer.Log(TimeFormat, "TimeFormat");
        }

        #endregion
    }
}
