/*
 * Carries an application's name and version for analytics payloads, with DataMember Order values
 * fixing each property's serialization position and protobuf field number.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true)]
    public class ApplicationInfo
    {
        [DataMember(Order = 1)]
        public String Name { get; set; }

        [DataMember(Order = 2)]
        public String Version { get; set; }
    }
}
