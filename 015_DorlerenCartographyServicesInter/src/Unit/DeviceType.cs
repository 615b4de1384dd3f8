namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Enumeration describing what primary purpose a device was designed for.  
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Used to flag a problem if a device type was not specified on the server
        /// </summary>
        Unspecified,

        /// <summary>
        /// Device type is unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// Indicates device type is automotive
        /// </summary>
        Automotive,

        /// <summary>
        /// Indicates device type is golf
        /// </summary>
        Golf,

        /// <summary>
        /// Indicates device type is fitness
        /// </summary>
        Fitness,

        /// <summary>
        /// Indicates device type is outdoor/recreational
        /// </summary>
        Outdoor,

        /// <summary>
        /// Indicates device type is aviation/portable.  This is probably many devices that were not tagged as such.
        /// </summary>
        AviationPortable
    }
}
