namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A product offered by the shop. No client reads its members yet.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ProductDetails
    {
    }
}
