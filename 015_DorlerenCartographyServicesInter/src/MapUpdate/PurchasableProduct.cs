using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// A map product the unit can buy. No client reads its members yet.
    /// </summary>
    [DataContract(IsReference = true)]
    public class PurchasableProduct
    {
    }
}
