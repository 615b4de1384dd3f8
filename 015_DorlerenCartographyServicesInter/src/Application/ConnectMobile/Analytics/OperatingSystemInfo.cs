/*
 * Holds the operating system's name and version, serialized as fields 1 and 2.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application.ConnectMobile.Analytics
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;
    /// <summary>
    /// IsReference lets DataContractSerializer write a shared instance once and refer back to it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class OperatingSystemInfo
    {
        [DataMember(Order = 1)]
        public String Name { get; set; }

        [DataMember(Order = 2)]
        public String Version { get; set; }

    }
}
