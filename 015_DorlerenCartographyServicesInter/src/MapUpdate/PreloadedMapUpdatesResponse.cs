/*
 * Response that carries auto-check settings, a list of map updates and a list of purchasable
 * products.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    [DataContract(IsReference = true)]
    public class PreloadedMapUpdatesResponse
    {
        [DataMember(Order = 1)]
        public AutoCheckSettings AutoCheckSettings { get; set; }

        [DataMember(Order = 2)]
        public List<MapUpdateInfo> MapUpdates { get; set; }

        [DataMember(Order = 3)]
        public List<PurchasableProduct> PurchasableProducts { get; set; }
    }
}
