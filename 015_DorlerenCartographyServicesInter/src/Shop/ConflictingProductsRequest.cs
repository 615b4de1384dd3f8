namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    using System.Runtime.Serialization;
    using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer;

    /// <summary>
    /// Model of conflicting products request.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ConflictingProductsRequest
    {
        /// <summary>
        /// Gets or sets customer info.
        /// </summary>
        [DataMember(Order = 1)]
        public CustomerInfo CustomerInfo { get; set; }

        /// <summary>
        /// Gets or sets product part number.
        /// </summary>
        [DataMember(Order = 2)]
        public string ProductPartNumber { get; set; }
    }
}
