/*
 * Error report request whose serialized form holds only EventClientInfo. It also satisfies
 * Common.IClientServiceRequest by building a Common.Client from that info when the property is
 * first read.
 */
namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    using System.Runtime.Serialization;
    [DataContract(IsReference = true)]
    public class ErrorEventRequest : Common.IClientServiceRequest
    {
        /// <summary>
        /// Cache for the interface property. It is not a data member, so it is not serialized, and
        /// after deserialization it is rebuilt on the first read.
        /// </summary>
        private Common.Client m_clientInfo;

        [DataMember(Order = 1)]
        public EventClientInfo EventClientInfo { get; set; }

        [IgnoreDataMember]
        Common.Client Common.IClientServiceRequest.ClientInfo
        {
            get
            {
                // Built only once, so later changes to EventClientInfo are not reflected.
                // EventClientInfo must be set before the first read, because its members are read
                // directly.
                if (this.m_clientInfo == null)
                {
                    this.m_clientInfo = new Common.Client
                    {
                        ClientType = this.EventClientInfo.ApplicationName,
                        LocaleCode = this.EventClientInfo.LocaleCode,
                        OperatingSystemType = this.EventClientInfo.OperatingSystemType,
                        OperatingSystemVersion = this.EventClientInfo.OperatingSystemVersion
                    };
                }
                return this.m_clientInfo;
            }
        }
    }
}
