/*
 * Shop request contract that adds a settable sequence of product part numbers to
 * IClientServiceRequest.
 */
using System.Collections.Generic;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    public interface IShopServiceRequest : IClientServiceRequest
    {
        IEnumerable<string> ProductPartNumbers { get; set; }
    }
}
