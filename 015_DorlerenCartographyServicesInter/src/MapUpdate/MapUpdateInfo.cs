/*
 * Carries one offered map update as a protobuf data contract. Each DataMember Order is the field's
 * number on the wire, so renumbering or reusing an Order breaks messages exchanged with peers
 * built against the current numbers.
 */
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.MapUpdate
{
    /// <summary>
    /// One map update offered for a unit. The server sends it in PreloadedMapUpdatesResponse and
    /// the client sends it back in ActivateMapUpdateRequest.
    /// </summary>
    [DataContract(IsReference = true)]
    public class MapUpdateInfo
    {
        [DataMember(Order = 1)]
        public string DisplayName { get; set; }

        [DataMember(Order = 2)]
        public string EulaUrl { get; set; }

        [DataMember(Order = 3)]
        public bool IsReinstall { get; set; }

        [DataMember(Order = 4)]
        public int MajorVersion { get; set; }

        [DataMember(Order = 5)]
        public int MinorVersion { get; set; }

        [DataMember(Order = 6)]
        public string PartNumber { get; set; }

        [DataMember(Order = 7)]
        public string ProductGroup { get; set; }

        [DataMember(Order = 8)]
        public string ProductKey { get; set; }

        /// <summary>
        /// An UpdateType that is never set holds 0, which is MapUpdateTypeUnspecified, so an
        /// omitted type shows up as unspecified rather than as Lifetime.
        /// </summary>
        [DataMember(Order = 9)]
        public MapUpdateType UpdateType { get; set; }

        [DataMember(Order = 10)]
        public bool CanAutoStartDownload { get; set; }

        [DataMember(Order = 11)]
        public string ReleaseNotes { get; set; }
    }
}
