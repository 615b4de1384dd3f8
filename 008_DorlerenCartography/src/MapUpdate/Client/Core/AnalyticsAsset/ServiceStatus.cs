/*
 * Protobuf enum of service-level result codes: zero means OK, and values 1 through 11 each name a
 * distinct failure, such as missing parameters, out-of-range values, location authorization or a
 * timeout.
 */
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    [ProtoContract(Name = "ServiceStatus")]
    public enum ServiceStatus
    {
        /// <summary>
        /// In protobuf an enum field that is absent decodes as its zero member, so a message that
        /// carries no status reads as OK.
        /// </summary>
        [ProtoEnum(Name = "OK", Value = 0)]
        OK = 0,
        [ProtoEnum(Name = "PROVIDER_UNAVAILABLE", Value = 1)]
        PROVIDER_UNAVAILABLE = 1,
        [ProtoEnum(Name = "MISSING_PARAMETERS", Value = 2)]
        MISSING_PARAMETERS = 2,
        [ProtoEnum(Name = "OUT_OF_RANGE_VALUES", Value = 3)]
        OUT_OF_RANGE_VALUES = 3,
        [ProtoEnum(Name = "UNKNOWN_SERVICE", Value = 4)]
        UNKNOWN_SERVICE = 4,
        [ProtoEnum(Name = "NOT_AUTHORIZED_AT_LOCATION", Value = 5)]
        NOT_AUTHORIZED_AT_LOCATION = 5,
        [ProtoEnum(Name = "DATA_UNAVAILABLE", Value = 6)]
        DATA_UNAVAILABLE = 6,
        [ProtoEnum(Name = "UNHANDLED_EXCEPTION", Value = 7)]
        UNHANDLED_EXCEPTION = 7,
        [ProtoEnum(Name = "INVALID_INPUT", Value = 8)]
        INVALID_INPUT = 8,
        [ProtoEnum(Name = "INTERNAL_ERROR", Value = 9)]
        INTERNAL_ERROR = 9,
        [ProtoEnum(Name = "BAD_PROVIDER", Value = 10)]
        BAD_PROVIDER = 10,
        [ProtoEnum(Name = "SERVICE_TIME_OUT", Value = 11)]
        SERVICE_TIME_OUT = 11
    }
}
