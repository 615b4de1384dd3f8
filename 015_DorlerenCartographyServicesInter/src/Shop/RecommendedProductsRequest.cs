namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Model of recommended product requst.
    /// </summary>
    [DataContract(IsReference = true)]
    public class RecommendedProductsRequest
    {
        /// <summary>
        /// Gets or sets unit id.
        /// </summary>
        [DataMember(Order = 1)]
        public long UnitId { get; set; }

        /// <summary>
        /// Gets or sets locale.
        /// </summary>
        [DataMember(Order = 2)]
        public string Locale { get; set; }
    }
}
