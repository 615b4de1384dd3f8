namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreUpdateStatusChangedDelegate event
    /// </summary>
    /// <param name="update">
    /// valid update at the time of event handling
    /// </param>
    /// <param name="status">
    /// valid status at the time of event handling
    /// </param>
    public delegate void CoreUpdateStatusChangedEventHandler (CoreUpdateDto update, CoreUpdateStatusDto status);
}
