using ProtoBuf;

namespace Dorleren.Cartography.MapUpdate.Client.Core.AnalyticsAsset
{
    /// <summary>
    /// One service's answer: its status, an error text when it failed, and the device-asset
    /// service's response. Part of the report server's protobuf messages; fields are numbered in
    /// the order listed.
    /// </summary>
    [ProtoContract(Name = "ServiceResponse")]
    public class ServiceResponse
    {
        [ProtoMember(1)]
        public ServiceStatus service_status { get; set; }

        [ProtoMember(2)]
        public string service_err_msg { get; set; }

        [ProtoMember(3)]
        public DeviceAssetResponse device_asset_response { get; set; }
    }
}
