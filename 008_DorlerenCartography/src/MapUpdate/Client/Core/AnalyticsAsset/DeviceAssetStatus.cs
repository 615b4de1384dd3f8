/*
 * Protobuf enum of the result a device reports for an asset: OK at zero and two failure codes.
 */
using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    [ProtoContract(Name = "DeviceAssetStatus")]
    public enum DeviceAssetStatus
    {
        [ProtoEnum(Name = "OK", Value = 0)]
        OK = 0,
        [ProtoEnum(Name = "ERROR", Value = 1)]
        ERROR = 1,
        [ProtoEnum(Name = "UNSUPPORTED_ASSET", Value = 2)]
        UNSUPPORTED_ASSET = 2
    }
}
