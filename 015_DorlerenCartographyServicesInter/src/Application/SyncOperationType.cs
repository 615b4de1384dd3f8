namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Application
{
    /// <summary>
    /// The kind of sync operation a sync event reports. No client sets a value yet, so only the
    /// unspecified zero value is declared.
    /// </summary>
    public enum SyncOperationType
    {
        /// <summary>
        /// Operation type was not specified.
        /// </summary>
        Unspecified
    }
}
