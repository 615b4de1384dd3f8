namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One line of a shopping cart. No client reads its members yet.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ShoppingCartLine
    {
    }
}
