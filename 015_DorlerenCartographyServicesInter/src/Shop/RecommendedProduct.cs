namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class representing details about online product
    /// </summary>
    [DataContract(IsReference = true)]
    public class RecommendedProduct : ProductDetails
    {
        /// <summary>
        /// Gets or sets the product purchase URL.
        /// </summary>
        [DataMember(Order = 1)]
        public string PurchaseUrl { get; set; }
    }
}
