using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// Asks the server to save one device asset: its bytes, type, data source and the device's
    /// timestamp. Part of the report server's protobuf messages; fields are numbered in the order
    /// listed.
    /// </summary>
    [ProtoContract(Name = "DeviceAssetInfoRequest")]
    public class DeviceAssetInfoRequest
    {
        [ProtoMember(1)]
        public byte[] asset_data { get; set; }

        [ProtoMember(2)]
        public AssetType asset_type { get; set; }

        [ProtoMember(3)]
        public string datasource { get; set; }

        [ProtoMember(4)]
        public string timestamp { get; set; }
    }
}
