/*
 * Customer identity that holds a locale code and a GUID, plus two members marked obsolete that are
 * still serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer
{
    [DataContract(IsReference = true)]
    public class CustomerInfo
    {
        /// <summary>
        /// Orders 1 and 3 stay taken by obsolete members, so a new member that reused those numbers
        /// would be read as the old fields by existing peers.
        /// </summary>
        [Obsolete]
        [DataMember(Order = 1)]
        public string CustomerId { get; set; }

        [DataMember(Order = 2)]
        public string LocaleCode { get; set; }

        [Obsolete]
        [DataMember(Order = 3)]
        public string Username { get; set; }

        [DataMember(Order = 4)]
        public string CustomerGuid { get; set; }
    }
}
