using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// The device-asset service's request. Part of the report server's protobuf messages; fields
    /// are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "DeviceAssetRequest")]
    public class DeviceAssetRequest
    {
        [ProtoMember(1)]
        public DeviceAssetInfoRequest save_asset_request { get; set; }
    }
}
