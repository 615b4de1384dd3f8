/*
 * Matches Interface.ProtoBufService.Dto.SoftwareUpdate.SoftwareUpdateOption member for member and
 * Order for Order, but takes UrlDto and ChangeSeverity from Rce.Core.Dto.MapUpdate. The Order
 * values fix the member sequence in the serialized form, and IsReference = true keeps object
 * identity. A change to one of the two classes alone leaves their shapes apart.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dorleren.Cartography.Services.Rce.Core.Dto.MapUpdate;

namespace Dorleren.Cartography.Services.Rce.Core.Dto.SoftwareUpdate
{
    /// <summary>
    /// One software or firmware update offered for a unit. Url points at the file to download and
    /// FilePathOnUnit is where it goes on the unit.
    /// </summary>
    [DataContract(IsReference = true)]
    public class SoftwareUpdateOption
    {
        [DataMember(Order = 1)]
        public string DisplayName { get; set; }

        [DataMember(Order = 2)]
        public string EulaUrl { get; set; }

        [DataMember(Order = 3)]
        public List<string> Changes { get; set; }

        [DataMember(Order = 4)]
        public string FilePathOnUnit { get; set; }

        [DataMember(Order = 5)]
        public bool IsPrimaryFirmware { get; set; }

        [DataMember(Order = 6)]
        public bool IsRecommended { get; set; }

        [DataMember(Order = 7)]
        public bool IsRestartRequired { get; set; }

        [DataMember(Order = 8)]
        public string PartNumber { get; set; }

        [DataMember(Order = 9)]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Typed as the UrlDto of Rce.Core.Dto.MapUpdate, not the UrlDto that the Interface copy
        /// uses.
        /// </summary>
        [DataMember(Order = 10)]
        public UrlDto Url { get; set; }

        [DataMember(Order = 11)]
        public string Locale { get; set; }

        [DataMember(Order = 12)]
        public bool IsReinstall { get; set; }

        /// <summary>
        /// Also taken from Rce.Core.Dto.MapUpdate, like Url.
        /// </summary>
        [DataMember(Order = 13)]
        public ChangeSeverity ChangeSeverity { get; set; }
    }
}
