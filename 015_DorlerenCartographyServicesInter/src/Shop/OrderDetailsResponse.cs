namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Order details response.
    /// </summary>
    [DataContract(IsReference = true)]
    public class OrderDetailsResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrderDetailsResponse"/> class.
        /// </summary>
        public OrderDetailsResponse()
        {
            // Starts empty, not null, so an order without products enumerates without a null
            // check. The public setter can still replace it with null, so code assigning it must
            // keep that rule.
            this.ProductDetails = new Collection<ProductDetails>();
        }

        /// <summary>
        /// Gets or sets order status.
        /// </summary>
        [DataMember(Order = 1)]
        public string OrderStatus { get; set; }

        /// <summary>
        /// Gets or sets product details.
        /// </summary>
        [DataMember(Order = 2)]
        public IEnumerable<ProductDetails> ProductDetails { get; set; }

        /// <summary>
        /// Gets or sets order number.
        /// </summary>
        [DataMember(Order = 3)]
        public string OrderNumber { get; set; }
    }
}
