/*
 * Login result that holds the display name, email and customer GUID, plus an obsolete CustomerId.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer
{
    [DataContract(IsReference = true)]
    public class AuthenticateLogInResponse
    {
        /// <summary>
        /// Obsolete only warns callers at compile time. The member keeps its DataMember slot and is
        /// still serialized.
        /// </summary>
        [Obsolete]
        [DataMember(Order = 1)]
        public string CustomerId { get; set; }

        [DataMember(Order = 2)]
        public string DisplayName { get; set; }

        [DataMember(Order = 3)]
        public string Email { get; set; }

        [DataMember(Order = 4)]
        public string CustomerGuid { get; set; }
    }
}
