using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.SoftwareUpdate
{
    /// <summary>
    /// No constructor sets the list, so SoftwareUpdateOptions stays null until a caller assigns it.
    /// </summary>
    [DataContract(IsReference = true)]
    public class AllUnitSoftwareUpdatesResponse
    {
        /// <summary>
        /// Gets or sets the list of software updates available from Dorleren for a Unit
        /// </summary>
        [DataMember(Order = 1)]
        public List<SoftwareUpdateOption> SoftwareUpdateOptions { get; set; }
    }
}
