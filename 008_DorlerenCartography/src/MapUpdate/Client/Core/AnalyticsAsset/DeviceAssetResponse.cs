using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// The device-asset service's answer: its status and the answer to the save request. Part of
    /// the report server's protobuf messages; fields are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "DeviceAssetResponse")]
    public class DeviceAssetResponse
    {
        [ProtoMember(1)]
        public DeviceAssetStatus device_asset_status { get; set; }

        [ProtoMember(2)]
        public DeviceAssetInfoResponse save_asset_response { get; set; }
    }
}
