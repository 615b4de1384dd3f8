/*
 * Enumerates the kinds of asset carried in protobuf messages. ProtoEnum pins each member to an
 * explicit wire value and gives it a schema name equal to the C# member name.
 */
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    [ProtoContract(Name = "AssetType")]
    public enum AssetType
    {
        /// <summary>
        /// Only the numeric value goes on the wire, so renumbering a member or reusing a value
        /// breaks decoding of data written with the old numbers; a new member needs an unused
        /// value.
        /// </summary>
        [ProtoEnum(Name = "ErrorShutdownReports", Value = 0)]
        ErrorShutdownReports = 0,
        [ProtoEnum(Name = "UIStats", Value = 1)]
        UIStats = 1,
        [ProtoEnum(Name = "LBA", Value = 2)]
        LBA = 2,
        [ProtoEnum(Name = "GPSData", Value = 3)]
        GPSData = 3,
        [ProtoEnum(Name = "FCDProbes", Value = 4)]
        FCDProbes = 4,
        [ProtoEnum(Name = "POIFeedback", Value = 5)]
        POIFeedback = 5,
        [ProtoEnum(Name = "SpeedCorrections", Value = 6)]
        SpeedCorrections = 6,
        [ProtoEnum(Name = "BatteryLog", Value = 7)]
        BatteryLog = 7,
        [ProtoEnum(Name = "BatteryLogging", Value = 8)]
        BatteryLogging = 8,
        [ProtoEnum(Name = "RDS", Value = 9)]
        RDS = 9
    }
}
