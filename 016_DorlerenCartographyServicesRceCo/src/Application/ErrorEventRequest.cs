/*
 * Error report that serializes only EventClientInfo and exposes a client view, derived from it,
 * for IClientServiceRequest.
 */
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.Common;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.Application
{
    [DataContract(IsReference = true)]
    public class ErrorEventRequest : IClientServiceRequest
    {
        [DataMember(Order = 1)]
        public EventClientInfo EventClientInfo { get; set; }

        /// <summary>
        /// Cache for the derived Client; it is not a data member, so it is never serialized and is
        /// null again after deserialization.
        /// </summary>
        private Client m_clientInfo;

        [IgnoreDataMember]
        Client IClientServiceRequest.ClientInfo
        {
            // Built once from EventClientInfo, which must be non-null at the first read;
            // ApplicationName becomes ClientType. Later changes to EventClientInfo are not
            // reflected, because the cached Client is returned.
            get
            {
                if (m_clientInfo == null)
                {
                    m_clientInfo = new Client
                    {
                        ClientType = EventClientInfo.ApplicationName,
                        LocaleCode = EventClientInfo.LocaleCode,
                        OperatingSystemType = EventClientInfo.OperatingSystemType,
                        OperatingSystemVersion = EventClientInfo.OperatingSystemVersion
                    };
                }
                return m_clientInfo;
            }
        }
    }
}
