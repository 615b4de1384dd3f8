/*
 * Data contract request carrying client info and product part numbers, serialized as members 1
 * then 2, and usable wherever an IShopServiceRequest is expected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using System.Xml.Serialization;

using Client = Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common.Client;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    [DataContract(IsReference = true)]
    public class WhiteLabelCheckoutProductsRequest : IShopServiceRequest
    {
        /// <summary>
        /// Retrieve Products based on Products list from WhiteLabel. 
        /// </summary>
        [DataMember(Order = 1)]
        public Client ClientInfo { get ; set ; }

        /// <summary>
        /// Implements the interface's settable property; it is never initialized here, so it stays
        /// null until set.
        /// </summary>
        [DataMember(Order = 2)]
        public IEnumerable<string> ProductPartNumbers { get; set; }
    }
}
