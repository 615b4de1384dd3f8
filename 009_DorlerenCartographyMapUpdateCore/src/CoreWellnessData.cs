/*
 * Defines three data-contract enums for wellness settings. Each starts with Unknown at zero, so an
 * unset field holds Unknown. Every value carries EnumMember, so the serializer can write each one
 * by name.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    [DataContract]
    public enum WellnessUnitPreference
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Statute,
        [EnumMember]
        StatuteUK,
        [EnumMember]
        Metric
    }

    [DataContract]
    public enum WellnessGender
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Female,
        [EnumMember]
        Male
    }

    [DataContract]
    public enum WellnessTimeFormat
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Twelve,
        [EnumMember]
        TwentyFour
    }
}
