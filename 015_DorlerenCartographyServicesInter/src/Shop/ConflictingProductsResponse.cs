namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model of conflicting products response.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ConflictingProductsResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictingProductsResponse"/> class.
        /// </summary>
        public ConflictingProductsResponse()
        {
            // Starts empty rather than null, so a response that finds no conflicting products can
            // still be enumerated by callers without a null check.
            this.ConflictingProductDetails = new Collection<ProductDetails>();
        }

        /// <summary>
        /// Gets or sets product details.
        /// </summary>
        [DataMember(Order = 1)]
        public IEnumerable<ProductDetails> ConflictingProductDetails { get; set; }
    }
}
