using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Customer;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Shop
{
    /// <summary>
    /// The shopping cart response DTO used for serialization.
    /// </summary>
    public class ShoppingCartResponse 
    {
        #region properties
        /// <summary>
        /// Gets or sets the cart lines.
        /// </summary>
        /// <value>The cart lines.</value>
        [DataMember(Order = 1)]
        public IEnumerable<ShoppingCartLine> CartLines { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ShoppingCartResponse"/> class.
        /// </summary>
        public ShoppingCartResponse()
        {
            // A new response starts with an empty list rather than null, so code that builds one
            // can enumerate CartLines before any lines are set.
            CartLines = new Collection<ShoppingCartLine>();
        }

    }
        
    /// <summary>
    /// The apply promotion code request DTO used for serialization.
    /// </summary>
    [DataContract(IsReference=true)]
    
    public class ApplyPromotionCodeRequest
    {
        #region properties
        /// <summary>
        /// Gets or sets the cart lines.
        /// </summary>
        /// <value>The cart lines.</value>
        [DataMember(Order = 1)] 
        public IEnumerable<ShoppingCartLine> CartLines { get; set; }
        
        /// <summary>
        /// Gets or sets the customer info.
        /// </summary>
        /// <value>The customer info.</value>
        [DataMember(Order = 2)] 
        public CustomerInfo CustomerInfo { get; set; }
        /// <summary>
        /// Gets or sets the promotion codes.
        /// </summary>
        /// <value>The promotion codes.</value>
        [DataMember(Order = 3)]
        public IEnumerable<string> PromotionCodes { get; set; }
        #endregion
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyPromotionCodeRequest"/> class.
        /// </summary>
        public ApplyPromotionCodeRequest()
        {
            // DataContractSerializer does not run this constructor when it reads a [DataContract]
            // type, so a received request missing these members can carry null lists; the empty
            // defaults hold only for requests built in code.
            CartLines = new Collection<ShoppingCartLine>();
            // Collection<string> keeps order and allows duplicate codes.
            PromotionCodes = new Collection<string>();
        }

    }
}
