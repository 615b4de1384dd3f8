using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// One service request of a transaction. Part of the report server's protobuf messages; fields
    /// are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "ServiceRequest")]
    public class ServiceRequest
    {
        [ProtoMember(1)]
        public DeviceAssetRequest device_asset_request { get; set; }
    }
}
