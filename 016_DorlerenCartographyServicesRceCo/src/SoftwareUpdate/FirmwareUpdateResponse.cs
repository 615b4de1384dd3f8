using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.SoftwareUpdate
{
    /// <summary>
    /// Wraps a SoftwareUpdateOption into this response as required for all JSON which need to be reference serialized
    /// </summary>
    [DataContract(IsReference = true)]
    public class FirmwareUpdateResponse
    {
        /// <summary>
        /// Gets or sets the SoftwareUpdateOption to be returned
        /// </summary>
        [DataMember(Order = 1)]
        public SoftwareUpdateOption UpdateOption { get; set; } 
    }
}
