namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Unit
{
    /// <summary>
    /// Enumeration to denote what kind of expansion a unit has
    /// </summary>
    public enum ExpansionType
    {
        /// <summary>
        /// Always use ExpansionTypeUnspecified to catch upgrade issues, as an unspecified enum will throw an exception within the Analytics services.
        /// </summary>
        ExpansionTypeUnspecified,
        
        /// <summary>
        /// Indicates the unit doesn't have any expansion
        /// </summary>
        None,
        
        /// <summary>
        /// The unit has a full SD card expansion
        /// </summary>
        FullSD,
        
        /// <summary>
        /// The unit has a MicroSD expansion
        /// </summary>
        MicroSD
    }
}
