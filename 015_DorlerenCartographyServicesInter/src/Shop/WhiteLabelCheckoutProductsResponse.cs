namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Same shape as CompatibleProductsResponse but kept as a separate contract, so the two can
    /// change independently.
    /// </summary>
    [DataContract(IsReference = true)]
    public class WhiteLabelCheckoutProductsResponse
    {
        /// <summary>
        /// List of retrieved ProductDetails based on any input parameters (ProductIds/PartNumbers).
        /// </summary>
        [DataMember(Order = 1)]
        public List<ProductDetails> Products { get; set; }
    }
}
