namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Enumeration describing where a unit stores its maps.
    /// </summary>
    public enum MapStorageLocation
    {
        /// <summary>
        /// Used to flag a problem if a storage location was not specified on the server
        /// </summary>
        Unspecified,

        /// <summary>
        /// Storage location is unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Maps are stored in the unit's internal memory
        /// </summary>
        Internal,

        /// <summary>
        /// Maps are stored on removable media
        /// </summary>
        RemovableMedia
    }
}
