/*
 * Plain wrappers around generated service types. GetMapInfoRequest copies language and part number
 * out of a service request and can build one back. DeviceWarrantyStatusResponse copies the action
 * code, error text and optional warranty flag out of a service response.
 */
namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
    /// <summary>
    /// An object holding the request for the GetMapInfoAsync method.
    /// </summary>
    public class GetMapInfoRequest
    {
        public GetMapInfoRequest() { }

        public GetMapInfoRequest(LmuServiceReference.MapInfoRequest request)
        {
            this.Language = request.Language;
            this.MapPartNumber = request.MapPartNumber;
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the map part number.
        /// </summary>
        /// <value>The map part number.</value>
        public string MapPartNumber { get; set; }

        /// <summary>
        /// Built on first read from the current Language and MapPartNumber, then cached. Changes
        /// made to either property after the first read do not reach the request that is returned.
        /// </summary>
        internal LmuServiceReference.MapInfoRequest Request
        {
            get
            {
                if (m_Request == null)
                {
                    m_Request = new LmuServiceReference.MapInfoRequest();
                    m_Request.Language = this.Language;
                    m_Request.MapPartNumber = this.MapPartNumber;
                }

                return m_Request;
            }
        }

        private LmuServiceReference.MapInfoRequest m_Request;
    }

    public class DeviceWarrantyStatusResponse
    {
        public DeviceWarrantyStatusResponse() { }

        public DeviceWarrantyStatusResponse(LmuServiceReference.DeviceWarrantyResponse response)
        {
            this.ActionCode = response.ActionCode;
            this.ErrorMessage = response.ErrorMessage;
            // Nullable, so a response that gives no warranty answer is kept as null rather than
            // false.
            this.IsUnderWarranty = response.IsUnderWarranty;
        }

        /// <summary>
        /// Gets or sets the action code.
        /// </summary>		
        public int ActionCode { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>		
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is under warranty.
        /// </summary>
        public bool? IsUnderWarranty { get; set; }
    }
}
