/*
 * Groups the identifying details of an analytics client: the device identifier, application,
 * mobile device, operating system and application state.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    using ProtoBuf;
    using System.Runtime.Serialization;
    [DataContract(IsReference = true)]
    public class ClientInfo
    {
        /// <summary>
        /// Order values, not declaration order, set the serialization sequence and protobuf tags,
        /// so DeviceGuid is written first; renumbering any member breaks compatibility with data
        /// already serialized.
        /// </summary>
        [DataMember(Order = 2)]
        public ApplicationInfo ApplicationInfo { get; set; }

        [DataMember(Order = 5)]
        public ApplicationState ApplicationState { get; set; }

        [DataMember(Order = 1)]
        public string DeviceGuid { get; set; }

        [DataMember(Order = 3)]
        public MobileDeviceInfo MobileDeviceInfo { get; set; }

        [DataMember(Order = 4)]
        public OperatingSystemInfo OperatingSystemInfo { get; set; }

    }

}
