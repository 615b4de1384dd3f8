namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model of recommended products response.
    /// </summary>
    [DataContract(IsReference = true)]
    public class RecommendedProductsResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecommendedProductsResponse"/> class.
        /// </summary>
        public RecommendedProductsResponse()
        {
            // Starts empty, not null, so when no product is recommended for the unit and locale,
            // callers still get a sequence to iterate.
            this.Products = new Collection<RecommendedProduct>();
        }

        /// <summary>
        /// Gets or sets products.
        /// </summary>
        [DataMember(Order = 1)]
        public IEnumerable<RecommendedProduct> Products { get; set; }
    }
}
