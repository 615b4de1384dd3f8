namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Delegate for CoreDownloadProgress event
    /// </summary>
    /// <param name="update">
    /// valid update at the time of event handling
    /// </param>
    /// <param name="status">
    /// valid status at the time of event handling
    /// </param>
    public delegate void CoreDownloadProgressEventHandler (CoreUpdateDto update, CoreDownloadStatusDto status);
}
