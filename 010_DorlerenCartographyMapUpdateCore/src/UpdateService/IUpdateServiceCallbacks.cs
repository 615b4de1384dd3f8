namespace Dorleren.Cartography.MapUpdate.CoreService.UpdateService
{
    /// <summary>
    /// Callback contract of IUpdateService; it has no callbacks yet.
    /// </summary>
    internal interface IUpdateServiceCallbacks
    {
    }
}
