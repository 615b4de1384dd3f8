/*
 * Protobuf enum of transaction-level outcomes, kept apart from ServiceStatus: OK at zero, then
 * authentication failure, malformed message and too many service requests.
 */
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    [ProtoContract(Name = "TransactionStatus")]
    public enum TransactionStatus
    {
        [ProtoEnum(Name = "OK", Value = 0)]
        OK = 0,
        [ProtoEnum(Name = "AUTHENTICATION_FAILURE", Value = 1)]
        AUTHENTICATION_FAILURE = 1,
        [ProtoEnum(Name = "MESSAGE_FORMAT_FAILURE", Value = 2)]
        MESSAGE_FORMAT_FAILURE = 2,
        [ProtoEnum(Name = "TOO_MANY_SERVICE_REQUESTS", Value = 3)]
        TOO_MANY_SERVICE_REQUESTS = 3
    }
}
