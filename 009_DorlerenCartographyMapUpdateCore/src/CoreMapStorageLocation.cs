namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Enum of known locations for installed Dorleren maps
    /// </summary>
    public enum CoreMapStorageLocation : int
    {        
         /// <summary>
        /// Location is not specified (this value cannot be used to identify a storage Id)
        /// </summary>
        Unspecified        = 0,

        /// <summary>
        /// Location is not determinable due to mismatching criteria
        /// </summary>
        Unknown        = 1,

        /// <summary>
        /// Map is stored in internal memory
        /// </summary>
        Internal       = 2,

        /// <summary>
        /// Map is stored on removable media
        /// </summary>
        RemovableMedia = 3
    }
}
