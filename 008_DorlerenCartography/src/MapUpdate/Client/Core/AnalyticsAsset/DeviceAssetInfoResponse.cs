using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// The answer to a save request: whether the asset was saved. Part of the report server's
    /// protobuf messages; fields are numbered in the order listed.
    /// </summary>
    [ProtoContract(Name = "DeviceAssetInfoResponse")]
    public class DeviceAssetInfoResponse
    {
        [ProtoMember(1)]
        public bool asset_saved { get; set; }
    }
}
