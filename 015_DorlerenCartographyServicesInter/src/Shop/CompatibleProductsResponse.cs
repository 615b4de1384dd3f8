namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Order 1 on Products is part of the wire contract; renumbering breaks existing clients
    /// reading this response.
    /// </summary>
    [DataContract(IsReference = true)]
    public class CompatibleProductsResponse
    {
        /// <summary>
        /// List of retrieved ProductDetails based on any input parameters (ProductIds/PartNumbers).
        /// </summary>
        [DataMember(Order = 1)]
        public List<ProductDetails> Products { get; set; }
    }
}
